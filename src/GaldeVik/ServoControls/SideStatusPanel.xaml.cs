/*
 * Shows one snapshot of drive readings per call. A caller passes a StatusRead to disTimer_Tick,
 * which rewrites every reading, colours the five input and four output indicators, lights the
 * state buttons and formats the raw status and control words. The panel keeps no state between
 * calls, so each call fully replaces what the last one drew. It touches WPF elements directly, so
 * calls must come on the UI thread. SetVersionInfo and SetVersionVisible show or hide the version
 * line apart from the readings.
 */
using GaldeVik.GeneralService;
using GaldeVik.Protocol;
using log4net;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GaldeVik.ServoControls
{
    /// <summary>
    /// Interaction logic for SideStatusPanel.xaml
    /// </summary>
    public partial class SideStatusPanel : UserControl
    {
        public SideStatusPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is an ordinary public method, not a timer handler, so whoever calls it decides how
        /// often the display refreshes.
        /// </summary>
        public void disTimer_Tick(StatusRead shStat)
        {
            // Active inputs and outputs are painted this green and inactive ones gray, with a new
            // brush built for each indicator on every call.
            System.Windows.Media.Color colorOn = System.Windows.Media.Color.FromArgb(255, 55, 225, 55);
            System.Windows.Media.Color colorOff = System.Windows.Media.Colors.Gray;

            // The "0.####" format keeps at most four decimals and drops trailing zeros, so 1.23456
            // shows as 1.2346 and 2.5000 as 2.5.
            tb_AI0.Text = shStat.ShowAI0.ToString("0.####");
            tb_AI1.Text = shStat.ShowAI1.ToString("0.####");
            tb_BusbarV.Text = shStat.ShowBusbarV.ToString();
            tb_ServoTempr.Text = shStat.ServoTemp.ToString();
            tb_MotorRPM.Text = shStat.ShowMotorRPM.ToString();
            tb_OutA.Text = shStat.ShowOutA.ToString("0.####");
            tb_OutV.Text = shStat.ShowOutV.ToString("0.####");
            tb_EncoderInc.Text = shStat.ShowEncoder.ToString();

            tb_PowerOut.Text = shStat.ShowPowerOut.ToString();
            tb_SetRPM.Text = shStat.ShowSetRPM.ToString();
            tb_AO1.Text = shStat.ShowAO1.ToString("0.####");

            //输入口
            if (shStat.DI.IO[0])
                DI1.Background = new SolidColorBrush(colorOn);
            else
                DI1.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
            if (shStat.DI.IO[1])
                DI2.Background = new SolidColorBrush(colorOn);
            else
                DI2.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
            if (shStat.DI.IO[2])
                DI3.Background = new SolidColorBrush(colorOn);
            else
                DI3.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
            if (shStat.DI.IO[3])
                DI4.Background = new SolidColorBrush(colorOn);
            else
                DI4.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
            if (shStat.DI.IO[4])
                DI5.Background = new SolidColorBrush(colorOn);
            else
                DI5.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);

            //输出口
            if (shStat.DO.IO[0])
                DO1.Background = new SolidColorBrush(colorOn);
            else
                DO1.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
            if (shStat.DO.IO[1])
                DO2.Background = new SolidColorBrush(colorOn);
            else
                DO2.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
            if (shStat.DO.IO[2])
                DO3.Background = new SolidColorBrush(colorOn);
            else
                DO3.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
            if (shStat.DO.IO[3])
                DO4.Background = new SolidColorBrush(colorOn);
            else
                DO4.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);

            //PDS状态
            if (shStat.StatusWord402.IsReady)
                btnReady.Background = Brushes.Green;
            else
                btnReady.Background = System.Windows.SystemColors.MenuBarBrush;


            if (shStat.StatusWord402.SwitchOn)
                btnPwrOn.Background = Brushes.Green;
            else
                btnPwrOn.Background = System.Windows.SystemColors.MenuBarBrush;

            if (shStat.StatusWord402.OP)
                btnOP.Background = Brushes.Green;
            else
                btnOP.Background = System.Windows.SystemColors.MenuBarBrush;

            // Fault is the only state shown in red; a cleared flag returns any state button to the
            // system menu-bar brush.
            if (shStat.StatusWord402.Fault)
                btnFault.Background = Brushes.Red;
            else
                btnFault.Background = System.Windows.SystemColors.MenuBarBrush;


            // Convert drops leading zeros, so the binary text is as short as the value allows
            // until the next steps pad and group it.
            string strBin = Convert.ToString(shStat.StatusWord402.RawStatusWord, 2);
            // The width becomes the next multiple of four above the digit count, capped at 16: 3
            // digits pad to 4, 4 to 8, 10 to 12, and 12 or more to 16. For example, 0x237 gives
            // 1000110111, which has 10 digits, so FourBitsOfCount is 2 and the string is padded to
            // 12.
            int FourBitsOfCount = strBin.Length / 4;
            int maxLengthOfTheStr = 0;
            switch (FourBitsOfCount)
            {
                case 0:
                    maxLengthOfTheStr = 4;
                    break;
                case 1:
                    maxLengthOfTheStr = 8;
                    break;
                case 2:
                    maxLengthOfTheStr = 12;
                    break;
                case 3:
                    maxLengthOfTheStr = 16;
                    break;
                default:
                    maxLengthOfTheStr = 16;
                    break;
            }

            //填充0
            strBin = strBin.PadLeft(maxLengthOfTheStr, '0');

            //4位添加一个空格
            StringBuilder sb = new StringBuilder(strBin);

            // Each insert makes the string one longer, so a step of five lands after the next
            // group of four: 001000110111 becomes 0010 0011 0111.
            for (int i = 4; i < sb.Length; i += 5)
            {
                sb.Insert(i, " ");
            }
            strBin = sb.ToString();

            // The label shows hex on the first line and the grouped bits on the second, for
            // example 237h: then 0010 0011 0111.
            lbStatusWrd.Content = shStat.StatusWord402.RawStatusWord.ToString("X") + "h:\n" + strBin;

            //控制字
            strBin = Convert.ToString(shStat.ControlWord, 2);
            // Unlike the status word, the control word stays on one line with no padding or
            // grouping.
            lbContrlWrd.Content = shStat.ControlWord.ToString("X") + "h:" + strBin;


            lbOperationMode402.Content = shStat.ModeOfOperation;
            //新加调试口显示
            tb_TargetPos.Text = shStat.TargetPos.ToString();
            tb_TargetTorque.Text = shStat.TargetTorq.ToString("0.###");
            tb_ActTorque.Text = shStat.ActTorq.ToString("0.###");
            tb_Prob1Pos.Text = shStat.Probe1Pos.ToString();
            tb_Prob2Pos.Text = shStat.Probe2Pos.ToString();
        }

        private void CollapSideButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Collapsed removes the panel from layout instead of only hiding it. The text is replaced
        /// in both cases, so the version is current whenever the panel is shown again.
        /// </summary>
        public void SetVersionInfo(bool visible_, ServoVersion version)
        {
            if (visible_)
            {
                VersionPanel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                VersionPanel.Visibility = System.Windows.Visibility.Collapsed;
            }

            VersionTxt.Text = version.VersionStr;
        }

        /// <summary>
        /// Changes only visibility and keeps the text that SetVersionInfo last wrote.
        /// </summary>
        public void SetVersionVisible(bool visible_)
        {
            if (visible_)
            {
                VersionPanel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                VersionPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
