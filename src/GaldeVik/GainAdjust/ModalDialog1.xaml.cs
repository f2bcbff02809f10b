/*
 * Window code-behind that builds the dialog's controls and shows a fixed message box when its
 * single menu item is clicked, saving nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace GaldeVik.GainAdjust
{
    /// <summary>
    /// ModalDialog1.xaml 的交互逻辑
    /// </summary>
    public partial class ModalDialog1 : Window
    {
        public ModalDialog1()
        {
            InitializeComponent();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("你点击了保存到EEP的menuItem");
        }
    }
}
