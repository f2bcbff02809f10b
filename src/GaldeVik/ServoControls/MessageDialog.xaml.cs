/*
 * The message window that ModalDialogHandler shows. SetModalDialog fills in the title line, the
 * body, the theme icon, the two button texts and the optional check box. The window records which
 * button closed it in ClickedButton; a window closed any other way (the title bar, the handler's
 * timer) keeps EButtons.None.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using GaldeVik.Properties;

namespace GaldeVik.ServoControls
{
    /// <summary>
    /// The icon shown beside the message.
    /// </summary>
    public enum EDialogTheme
    {
        INFO,
        WARNING,
        ERROR
    }

    /// <summary>
    /// The button that closed a MessageDialog. OK is the first (yes) button, Cancel the second.
    /// </summary>
    public enum EButtons
    {
        None,
        OK,
        Cancel
    }

    /// <summary>
    /// MessageDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MessageDialog : Window
    {
        public EButtons ClickedButton = EButtons.None;

        public MessageDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A string body is shown as wrapped text; any other body is shown as it is. An empty
        /// first button text shows the plain OK text, so every dialog can be closed with a button;
        /// an empty second button text hides the second button.
        /// </summary>
        public void SetModalDialog(string _header, object _body, EDialogTheme _eTheme, string _btnYES, string _btnNO, bool _isShowCheckBox)
        {
            this.Title = _header;
            this.tbHeader.Text = _header;

            if (_body is string)
            {
                this.ccBody.Content = new TextBlock() { Text = (string)_body, TextWrapping = TextWrapping.Wrap };
            }
            else
            {
                this.ccBody.Content = _body;
            }

            Icon themeIcon;
            switch (_eTheme)
            {
                case EDialogTheme.WARNING: themeIcon = SystemIcons.Warning; break;
                case EDialogTheme.ERROR: themeIcon = SystemIcons.Error; break;
                default: themeIcon = SystemIcons.Information; break;
            }
            this.imgTheme.Source = Imaging.CreateBitmapSourceFromHIcon(themeIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            this.BTN_Yes.Content = string.IsNullOrEmpty(_btnYES) ? ResourceString.OKButtonText : _btnYES;
            this.BTN_No.Content = _btnNO;
            this.BTN_No.Visibility = string.IsNullOrEmpty(_btnNO) ? Visibility.Collapsed : Visibility.Visible;

            this.CHECK_IsShowThisMessageAgain.Visibility = _isShowCheckBox ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BTN_Yes_Click(object sender, RoutedEventArgs e)
        {
            ClickedButton = EButtons.OK;
            this.Close();
        }

        private void BTN_No_Click(object sender, RoutedEventArgs e)
        {
            ClickedButton = EButtons.Cancel;
            this.Close();
        }
    }
}
