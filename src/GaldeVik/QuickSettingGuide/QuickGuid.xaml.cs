/*
 * Hosts the four setup pages in one frame and steps through them with Previous and Next, then
 * refreshes the bound parameter page on Finish. The pages are created with the guide, and ParaLink
 * hands one controller to all four. BindPage supplies the parameter page that Finish updates.
 * selectedIndex, from 0 to 3, is the position state: each button changes it, and PageChanges
 * rebuilds the frame content, the title and the button states from it. Finish sets an Applied
 * flag, getting focus clears it, and checkApplied reports it.
 */
using System.Windows;
using System.Windows.Controls;
using GaldeVik.Protocol;
using GaldeVik.MenuTabFrame;
using GaldeVik.ServoControls;
using GaldeVik.Properties;

namespace GaldeVik.QuickSettingGuide
{
    /// <summary>
    /// QuickGuid.xaml 的交互逻辑
    /// </summary>
    public partial class QuickGuid : Page
    {
        private const int MOTOR_PG = 1;
        private const int ENCODER_PG = 2;
        private const int IO_PG = 4;
        private const int CMD_PG = 3;
        private const int MAX_PG = 3;

        /// <summary>
        /// Each page is created once and reused, so entered values and visibility survive moving
        /// back and forth.
        /// </summary>
        private MotorPage motorPage = new MotorPage();
        private EncoderPage encoderPage = new EncoderPage();
        private CmdChannelPage cmdChannelPage = new CmdChannelPage();
        private IOPage IOPage = new IOPage();

        /// <summary>
        /// Null until BindPage is called; while it is null, Finish does nothing.
        /// </summary>
        private ParameterPage parameterPage;

        /// <summary>
        /// Position in the wizard: 0 motor, 1 encoder, 2 command channel, 3 I/O.
        /// </summary>
        private int selectedIndex = 0;
        private int curPage = 0;
        private bool Applied = false;

        public QuickGuid()
        {
            InitializeComponent();
            // Starts on the motor page to match selectedIndex 0. Previous and Finish start
            // disabled in the markup.
            prjFrame.Content = motorPage;
            tbTitle.Text = this.FindResource("QuickSetting_MotorSet").ToString();
            NextBTN.IsEnabled = true;
            motorPage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            motorPage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            encoderPage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            encoderPage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            cmdChannelPage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            cmdChannelPage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            IOPage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            IOPage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        }

        /// <summary>
        /// All four pages get the same controller instance.
        /// </summary>
        public void ParaLink(ParaControl paraCtrl_)
        {
            motorPage.ParaLink(paraCtrl_);
            encoderPage.ParaLink(paraCtrl_);
            IOPage.ParaLink(paraCtrl_);
            cmdChannelPage.ParaLink(paraCtrl_);
        }

        private void PreviousBTN_Click(object sender, RoutedEventArgs e)
        {
            // Clamped at 0: pressing Previous at 0 gives -1, which is reset to 0, and the motor
            // page is shown again.
            selectedIndex--;
            if (selectedIndex < 0)
            {
                selectedIndex = 0;
            }
            PageChanges();
        }

        private void NextBTN_Click(object sender, RoutedEventArgs e)
        {
            // Clamped at 3, the I/O page, which is the last position PageChanges handles.
            selectedIndex++;
            if (selectedIndex > 3)
                selectedIndex = 3;
            PageChanges();
        }

        /// <summary>
        /// Sets the content and title for selectedIndex, then the buttons: Finish only at 3, Next
        /// everywhere but 3, Previous everywhere but 0. For example, at 2 the command channel page
        /// shows with Previous and Next enabled and Finish disabled.
        /// </summary>
        private void PageChanges()
        {
            switch (selectedIndex)
            {
                case 0:
                    prjFrame.Content = motorPage;
                    tbTitle.Text = this.FindResource("QuickSetting_MotorSet").ToString();
                    break;
                case 1:
                    prjFrame.Content = encoderPage;
                    tbTitle.Text = this.FindResource("QuickSetting_EncoderSet").ToString();
                    break;
                case 2:
                    prjFrame.Content = cmdChannelPage;
                    tbTitle.Text = this.FindResource("QuickSetting_CmdModeSet").ToString();
                    break;
                case 3:
                    prjFrame.Content = IOPage;
                    tbTitle.Text = this.FindResource("QuickSetting_IOSet").ToString();
                    break;
            }

            if (selectedIndex == 3)
            {
                FinishBTN.IsEnabled = true;
                NextBTN.IsEnabled = false;
            }
            else
            {
                FinishBTN.IsEnabled = false;
                NextBTN.IsEnabled = true;
            }

            if (selectedIndex == 0)
            {
                PreviousBTN.IsEnabled = false;
            }
            else
                PreviousBTN.IsEnabled = true;

        }

        /// <summary>
        /// Must be called before Finish for Finish to have any effect.
        /// </summary>
        public void BindPage(ParameterPage page)
        {
            parameterPage = page;
        }

        /// <summary>
        /// Refreshes the parameter grid, marks the guide as applied and shows a confirmation
        /// dialog. With no page bound, nothing happens and Applied is left as it was.
        /// </summary>
        private void FinishBTN_Click(object sender, RoutedEventArgs e)
        {
            if (parameterPage != null)
            {
                parameterPage.UpdateDatagrid();
                Applied = true;
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.SuccessFinish, EDialogTheme.INFO, ResourceString.OKButtonText, string.Empty, false, false);
            }
        }   

        private void btn_MotorSet_Click(object sender, RoutedEventArgs e)
        {
            curPage = 1;
            PageChanges();
        }

        private void btn_EncoderSet_Click(object sender, RoutedEventArgs e)
        {
            curPage = 2;
            PageChanges();
        }

        private void btn_CmdModeSet_Click(object sender, RoutedEventArgs e)
        {
            curPage = 3;
            PageChanges();
        }

        private void btn_IOSet_Click(object sender, RoutedEventArgs e)
        {
            curPage = 4;
            PageChanges();
        }
    
        private void MenuCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PageChanges();
        }

        /// <summary>
        /// True only if Finish has run since the guide last received focus.
        /// </summary>
        public bool checkApplied()
        {
            return Applied;
        }

        public void ClearAppliedFlag()
        {
            Applied = true;
        }

        private void QiuckSet_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void QiuckSet_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles, so focus reaching any element inside the guide clears the flag,
            // including the buttons. When Finish is clicked, its click handler then sets the flag
            // again.
            Applied = false;
        }
    }
}
