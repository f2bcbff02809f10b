/*
 * Loads the travel-limit, run-direction and maximum-speed parameters from the shared parameter
 * list into the page, checks typed values, jogs the motor in velocity mode while a jog button is
 * pressed, and writes the settings to the drive. The constructor takes the parameter, command and
 * status controllers once from App.ProtocolUpLayerMan1, and every handler shares them. A periodic
 * TimerTick call enables the inputs only while the user is logged in and connected, and copies the
 * actual position into nowlimitSet. setfu and setplus copy that position into the lower and upper
 * limits. write_Click then validates every field, checks the limit window against that position,
 * sends the values and raises SatrtRefreshEvent on success.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GaldeVik.PageEvent;
using GaldeVik.Protocol;
using GaldeVik.Protocol.ParaCtrl;
using GaldeVik.ServoControls;
using log4net;
 

namespace GaldeVik.GainAdjust
{
    public partial class LimitSetting 
    {
        /// <summary>
        /// write_Click raises this with new WriteToRunRefreshActionEventArgs only after
        /// SetRunDirection reports success, so subscribers get one refresh request per successful
        /// write.
        /// </summary>
        public event WriteToRunActionEventHandler SatrtRefreshEvent;
        private ParaControl myparaControl;
        private CommandSend mycmdSendCtrl;
        private StatusRead mystatReadCtrl;
        private GaldeVik.MenuTabControl.RunningTabCtrl m_RunningTabCtrl;
        public bool flagStopE = false;
        /// <summary>
        /// Holds run direction code 0, 1 or 2. The Checked handlers of rundirection_1 to
        /// rundirection_3 set it, including when ParaLink checks them, and write_Click sends it. It
        /// stays 0 if no button was ever checked.
        /// </summary>
        private int RunDirectionSet;
        /// <summary>
        /// Holds the result of the last SetRunDirection call in write_Click. Only a true result
        /// leads to the success dialog and the refresh event.
        /// </summary>
        private bool res_write= false;
        private ParasSettingTabCtrl m_parasettingtabctrl = null;
        public LimitSetting()
        {
            InitializeComponent();
           
            // The three controllers are cached here, so every handler talks to the protocol layer
            // objects that existed when the page was built.
            myparaControl = App.ProtocolUpLayerMan1.paraCtrl;
            mycmdSendCtrl = App.ProtocolUpLayerMan1.cmdSendCtrl;
            mystatReadCtrl = App.ProtocolUpLayerMan1.statReadCtrl;

            // The fields are filled only when the parameter list is already loaded. If it is null
            // or empty here, RefreashParaList must be called later to show the drive values.
            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null && App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
            {
                ParaLink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
            }

            // Every input starts disabled. TimerTick enables the inputs once the user is logged in
            // and the link is up, and enables the jog buttons once the status reader reports
            // Enable.
            JogVel_Value.IsEnabled = false;
            JogAcc_Value.IsEnabled = false;
            _limitSet.IsEnabled = false;
            nowlimitSet.IsEnabled = false;
            pluslimitSet.IsEnabled = false;
            write.IsEnabled = false;
            PointPosRunBtn.IsEnabled = false;
            PointNegRunBtn.IsEnabled = false;
            speed_1.IsEnabled = false;
            setfu.IsEnabled = false;
            setplus.IsEnabled = false;
            rundirection_1.IsEnabled = false;
            rundirection_2.IsEnabled = false;
            rundirection_3.IsEnabled = false;
            TipValue();

        }
        public void TipValue()
        {
            //允许的设定值范围
            JogVel_Value.ToolTip = string.Format(Properties.ResourceString.Range +  "[{0},{1}]", "0", "5000");
            // These tooltips state the same ranges that the KeyDown handlers and write_Click
            // check: jog speed and maximum speed 0 to 5000, jog acceleration 0 to 3000, and both
            // limits ±2147483647.
            JogAcc_Value.ToolTip = string.Format(Properties.ResourceString.Range + "[{0},{1}]", "0", "3000");
            _limitSet.ToolTip = string.Format(Properties.ResourceString.Range + "[{0},{1}]", "-2147483647", "2147483647");
            pluslimitSet.ToolTip = string.Format(Properties.ResourceString.Range + "[{0},{1}]", "-2147483647", "2147483647");
            speed_1.ToolTip = string.Format(Properties.ResourceString.Range + "[{0},{1}]", "0", "5000");
        }
        public void RefreashParaList()
        {
            // Uses the same guard as the constructor. It can be called again after the list
            // reloads, because ParaLink only overwrites the text boxes and radio buttons.
            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null && App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
            {
                ParaLink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
            }
        }

        public void Refresh()
        {
            // Resets the jog fields to 100 and 10, both inside the ranges checked by the jog and
            // write handlers. The limit, speed and direction fields are left as they are.
            JogVel_Value.Text = "100";
            JogAcc_Value.Text = "10";
        }

        public void ParaLink(System.Collections.Generic.List<ParaCtrl.ParaDef> paraList)
        {
            // Copies the four parameters with matching indices into the page: 0x6407 into the
            // lower limit _limitSet, 0x6406 into pluslimitSet, 0x6408 into speed_1, and 0x6405
            // into the direction radio buttons. Other indices are ignored, and if an index appears
            // twice the later entry wins.
            foreach (ParaCtrl.ParaDef para in paraList)
            {
                if (para.ParaIndex.paraInd == 0x6407)
                {
                    _limitSet.Text = para.ParaValue;
                }
                else if (para.ParaIndex.paraInd == 0x6406)
                {
                    pluslimitSet.Text = para.ParaValue;
                }
                else if (para.ParaIndex.paraInd == 0x6405)
                {
                    // The direction value is read as "code:text", and only the part before the
                    // first colon is compared. For "1:..." indexStr is "1", so rundirection_2 is
                    // checked and its Checked handler sets RunDirectionSet to 1. Without a colon,
                    // indexStr stays empty and no button changes.
                    int splitIndex = para.ParaValue.IndexOf(':');
                    string indexStr = "";
                    if (splitIndex != -1)
                        indexStr = para.ParaValue.Substring(0, splitIndex);
                    if (indexStr == "0")
                        rundirection_1.IsChecked = true;
                    else if (indexStr == "1")
                        rundirection_2.IsChecked = true;
                    else if (indexStr == "2")
                        rundirection_3.IsChecked = true;
                }
                else if (para.ParaIndex.paraInd == 0x6408)
                {
                    speed_1.Text = para.ParaValue;
                }
            }
        }

        private void JogAcc_Value_KeyDown(object sender, KeyEventArgs e)
        {


            try
            {
                // Checks only when Enter is pressed, and only warns. An out-of-range value such as
                // 3500 is reported but left in the box, and write_Click rejects it later.
                if (e.Key == Key.Return)
                {

                    // Convert.ToInt32 throws FormatException for empty or non-numeric text and
                    // OverflowException beyond the int range. Both go to the catch below.
                    if (Convert.ToInt32(JogAcc_Value.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ErrorMaximum + "3000", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    }
                    else if (Convert.ToInt32(JogAcc_Value.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ErrorMinimum + "0", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    }

                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Prompt, Properties.ResourceString.EnterValidIntegerNumber, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                // After bad text, the box is reset to "0" and refocused with the caret at the
                // start so the user can retype at once.
                JogAcc_Value.Text = "0";
                JogAcc_Value.Focus();
                JogAcc_Value.SelectionStart = 0;
            }
        }

        private void JogVel_Value_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Uses the same Enter-only check as JogAcc_Value_KeyDown, with the jog speed range
                // 0 to 5000. For example, "-5" gives the minimum message and stays in the box.
                if (e.Key == Key.Return)
                {
                    if (Convert.ToInt32(JogVel_Value.Text) > 5000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ErrorMaximum + "5000", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    }
                    else if (Convert.ToInt32(JogVel_Value.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ErrorMinimum + "0", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    }
                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Prompt, Properties.ResourceString.EnterValidIntegerNumber, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                JogVel_Value.Text = "0";
                JogVel_Value.Focus();
                JogVel_Value.SelectionStart = 0;
            }


        }

        private void PointPosRunBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a jog in the positive command direction. Jog speed and acceleration are first
            // checked with TryParse. Each failure shows its own message and returns before
            // anything is sent to the drive.
            try
            {
                int result, result_1;
                bool b_return = Int32.TryParse(JogVel_Value.Text, out result);
                if (b_return)
                {
                    if (Convert.ToInt32(JogVel_Value.Text) > 5000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                        return;
                    }
                    else if (Convert.ToInt32(JogVel_Value.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }

                bool b_return2 = Int32.TryParse(JogAcc_Value.Text, out result_1);
                if (b_return2)
                {
                    if (Convert.ToInt32(JogAcc_Value.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelAccSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                        return;
                    }
                    else if (Convert.ToInt32(JogAcc_Value.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelAccSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelAccSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }

                // Order of writes: switch the drive to velocity mode, send the jog speed as a
                // percentage, then use the jog acceleration value for both acceleration and
                // deceleration.
                myparaControl.paraSingleCtrl.SetServoOperationMode(OperationMode.VelocityMode);
                // Speed is sent as a percentage of MotorRSpeed. A jog speed of 1500 with
                // MotorRSpeed 3000 gives 1500 / 3000 * 100 = 50.
                mycmdSendCtrl.WriteVelocity((float)(Convert.ToDouble(JogVel_Value.Text) / Convert.ToDouble(myparaControl.MotorRSpeed.ParaValue) * 100));
                myparaControl.paraSingleCtrl.SetVelocityAcc(Convert.ToInt32(JogAcc_Value.Text));
                myparaControl.paraSingleCtrl.SetVelocityDec(Convert.ToInt32(JogAcc_Value.Text));

                // If the button is not checked, cmdVelCCW is cleared before cmdVelCW is set, so
                // the two are not requested together. If it is checked, the negative button is
                // unchecked and cmdVelCW is cleared instead.
                if (!PointPosRunBtn.IsChecked)
                {
                    mycmdSendCtrl.WriteCommand(ControlCommand.cmdVelCCW, false);
                    mycmdSendCtrl.WriteCommand(ControlCommand.cmdVelCW, true);
                }
                else
                {
                    PointNegRunBtn.IsChecked = false;
                    mycmdSendCtrl.WriteCommand(ControlCommand.cmdVelCW, false);
                }
            }

            catch
            {
                // Any exception in the try ends here, including ones raised by the controller
                // calls, and resets the jog speed box to "0".
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Prompt, Properties.ResourceString.EnterValidNumber, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                JogVel_Value.Text = "0";
                JogVel_Value.SelectionStart = 0;
            }
        }

        private void PointPosRunBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button stops the positive jog by clearing cmdVelCW and writing speed
            // 0. Exceptions are swallowed, so a failed write shows no dialog.
            try
            {
                PointPosRunBtn.IsChecked = false;
                mycmdSendCtrl.WriteCommand(ControlCommand.cmdVelCW, false);
                mycmdSendCtrl.WriteVelocity((float)0);
            }
            catch
            { }
        }

        private void PointNegRunBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mirrors PointPosRunBtn_MouseDown for the negative direction, using cmdVelCCW. Here
            // acceleration and deceleration are written before the speed.
            try
            {
                int result, result_1;
                bool b_return = Int32.TryParse(JogVel_Value.Text, out result);
                if (b_return)
                {
                    if (Convert.ToInt32(JogVel_Value.Text) > 5000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                        return;
                    }
                    else if (Convert.ToInt32(JogVel_Value.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }

                bool b_return2 = Int32.TryParse(JogAcc_Value.Text, out result_1);
                if (b_return2)
                {
                    if (Convert.ToInt32(JogAcc_Value.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelAccSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                        return;
                    }
                    else if (Convert.ToInt32(JogAcc_Value.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelAccSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelAccSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }

                myparaControl.paraSingleCtrl.SetServoOperationMode(OperationMode.VelocityMode);
                myparaControl.paraSingleCtrl.SetVelocityAcc(Convert.ToInt32(JogAcc_Value.Text));
                myparaControl.paraSingleCtrl.SetVelocityDec(Convert.ToInt32(JogAcc_Value.Text));
                mycmdSendCtrl.WriteVelocity((float)(Convert.ToDouble(JogVel_Value.Text) / Convert.ToDouble(myparaControl.MotorRSpeed.ParaValue) * 100));

                // A first press checks this button, unchecks the positive one, and clears cmdVelCW
                // before setting cmdVelCCW. A press while it is already checked unchecks it and
                // clears cmdVelCCW, which stops the command.
                if (!PointNegRunBtn.IsChecked)
                {
                    PointNegRunBtn.IsChecked = true;
                    PointPosRunBtn.IsChecked = false;
                    mycmdSendCtrl.WriteCommand(ControlCommand.cmdVelCW, false);
                    mycmdSendCtrl.WriteCommand(ControlCommand.cmdVelCCW, true);
                }
                else
                {
                    PointNegRunBtn.IsChecked = false;
                    mycmdSendCtrl.WriteCommand(ControlCommand.cmdVelCCW, false);
                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Prompt, Properties.ResourceString.EnterValidNumber, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                JogVel_Value.Text = "0";
                JogVel_Value.SelectionStart = 0;
            }
        }

        private void PointNegRunBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clears the negative jog command and writes speed 0, mirroring
            // PointPosRunBtn_MouseUp, and also swallows exceptions.
            try
            {
                PointNegRunBtn.IsChecked = false;
                mycmdSendCtrl.WriteCommand(ControlCommand.cmdVelCCW, false);
                mycmdSendCtrl.WriteVelocity((float)0);
            }
            catch
            { }
        }

        private void _limitSet_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter-only check for the lower limit. Any text that parses as an int is accepted
                // silently, except int.MinValue.
                if (e.Key == Key.Return)
                {
                    if (Convert.ToInt32(_limitSet.Text) > Int32.MaxValue )
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ErrorMaximum + Int32.MaxValue, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    }
                    else if (Convert.ToInt32(_limitSet.Text) < -Int32.MaxValue)
                    {
                        // Only -2147483648 reaches this message, because -Int32.MaxValue is
                        // -2147483647, one above int.MinValue. The value stays in the box.
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ErrorMinimum + -Int32.MaxValue, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    }
                }
            }
            catch
            {
                // Text that is not an integer, or that lies outside the int range, resets the box
                // to "0".
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Prompt, Properties.ResourceString.EnterValidIntegerNumber, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                _limitSet.Text = "0";
                _limitSet.Focus();
                _limitSet.SelectionStart = 0;
            }
        }

        private void pluslimitSet_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Follows the same rules as _limitSet_KeyDown, applied to the upper limit
                // pluslimitSet.
                if (e.Key == Key.Return)
                {
                    if (Convert.ToInt32(pluslimitSet.Text) > Int32.MaxValue)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ErrorMaximum + Int32.MaxValue, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    }
                    else if (Convert.ToInt32(pluslimitSet.Text) < -Int32.MaxValue)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ErrorMinimum + -Int32.MaxValue, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    }
                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Prompt, Properties.ResourceString.EnterValidIntegerNumber, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                pluslimitSet.Text = "0";
                pluslimitSet.Focus();
                pluslimitSet.SelectionStart = 0;
            }
        }

        private void write_Click(object sender, RoutedEventArgs e)
        {
            int jogvel, jogacc, speed, _limit, pluslimit;
            // Validates the five fields in a fixed order: jog speed, jog acceleration, maximum
            // speed, lower limit, upper limit. The first failure shows its message and returns, so
            // nothing is written unless every field parses and is in range.
            bool b_res = Int32.TryParse(JogVel_Value.Text, out jogvel);

            if (b_res)
            {
                if (Convert.ToInt32(JogVel_Value.Text) > 5000)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.MaxJOGVelSetError + "5000", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }
                else if (Convert.ToInt32(JogVel_Value.Text) < 0)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.MinJOGVelSetError + "0", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                return;
            }

            bool b_res2 = Int32.TryParse(JogAcc_Value.Text, out jogacc);
            if (b_res2)
            {
                if (Convert.ToInt32(JogAcc_Value.Text) > 3000)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.MaxJOGVelAccSetError + "3000", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }
                else if (Convert.ToInt32(JogAcc_Value.Text) < 0)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.MinJOGVelAccSetError + "0", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.JOGVelAccSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                return;
            }

            bool b_res3 = Int32.TryParse(speed_1.Text, out speed);
            if (b_res3)
            {
                if (Convert.ToInt32(speed_1.Text) > 5000)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.MaxAutoMaxSpeedSetError + "5000", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }
                else if (Convert.ToInt32(speed_1.Text) < 0)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.MinAutoMaxSpeedSetError + "0", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.AutoMaxSpeedSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                return;
            }

            bool b_res4 = Int32.TryParse(_limitSet.Text, out _limit);
            if (b_res4)
            {
                if (Convert.ToInt32(_limitSet.Text) > Int32.MaxValue)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.Max_limitValueSetError + "2147483647", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }
                else if (Convert.ToInt32(_limitSet.Text) < -Int32.MaxValue)
                {
                    // As in _limitSet_KeyDown, only -2147483648 fails this minimum check. The same
                    // holds for the upper limit below.
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.Min_limitValueSetError + "-2147483647", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString._limitValueSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                return;
            }

            bool b_res5 = Int32.TryParse(pluslimitSet.Text, out pluslimit);
            if (b_res5)
            {
                if (Convert.ToInt32(pluslimitSet.Text) > Int32.MaxValue)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.MaxpluslimitValueSetError + "2147483647", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }
                else if (Convert.ToInt32(pluslimitSet.Text) < -Int32.MaxValue)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.MinpluslimitValueSetError + "-2147483647", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    return;
                }
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.pluslimitValueSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                return;
            }

            // Multiplying by the electronic gear ratio (molecule over denominator) scales the
            // limits and the current position, so they can be compared with a margin derived from
            // the encoder bit count.
            int encoderPulseNum = Convert.ToInt32(myparaControl.paraSingleCtrl.GetEncNum());
            double Electronic_distance = Convert.ToDouble(myparaControl.paraSingleCtrl.GetElectroicGearsMolecule())
                / myparaControl.paraSingleCtrl.GetElectroicGearsDenominator();

            double Limit_distance = (Convert.ToDouble(pluslimitSet.Text) - Convert.ToDouble(_limitSet.Text)) * Electronic_distance;
            // encoderValue is one hundredth of 2 raised to GetEncNum. With GetEncNum 17 it is 0.01
            // * 131072 = 1310.72.
            double encoderValue = 0.01 * (1 << encoderPulseNum);
            double plus_limitSetPos = Convert.ToDouble(pluslimitSet.Text) * Electronic_distance + encoderValue;//正向限位设定位置
            double _limitSetPos = Convert.ToDouble(_limitSet.Text) * Electronic_distance - encoderValue;//负向限位设定位置
            double nowlimitSetPos = Convert.ToDouble(nowlimitSet.Text) * Electronic_distance;
            // The window must be wider than half that margin, and the current position must lie
            // inside it after the margin is added outward on both sides. Example: with gear 1/1,
            // encoderValue 1310.72 and limits -10000 and 10000, the distance is 20000 > 655.36 and
            // the window runs from -11310.72 to 11310.72. A position of 0 passes, and so does
            // 11000.
            if (Limit_distance > 0.5 * encoderValue && plus_limitSetPos > nowlimitSetPos && _limitSetPos < nowlimitSetPos)
            {
                // Only this branch writes the limits. Both other branches return before any
                // further write.
                myparaControl.paraSingleCtrl.SetMinRange(Convert.ToInt32(_limitSet.Text));
                myparaControl.paraSingleCtrl.SetMaxRange(Convert.ToInt32(pluslimitSet.Text));
            }
            else if (!(Limit_distance > 0.5 * encoderValue))
            {
                // Reached when the window is too narrow or inverted. For example, lower 500 and
                // upper 100 give a negative distance and land here.
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ParameterSetError, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                return;
            }
            else
            {
                // Reached when the window is wide enough but the current position lies outside it,
                // even with the margin.
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.NowPositionNotInRange, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                return;
            }
            // The remaining settings are sent only after the limits. The jog acceleration is
            // written here as acceleration only, and the jog speed is sent again as a percentage
            // of MotorRSpeed.
            myparaControl.paraSingleCtrl.SetRunMaxSpeed(Convert.ToInt32(speed_1.Text));
            myparaControl.paraSingleCtrl.SetVelocityAcc(Convert.ToInt32(JogAcc_Value.Text));
            mycmdSendCtrl.WriteVelocity((float)(Convert.ToDouble(JogVel_Value.Text) / Convert.ToDouble(myparaControl.MotorRSpeed.ParaValue) * 100));
            // Only the run-direction result decides success. The results of the earlier writes are
            // not checked here.
            res_write = myparaControl.paraSingleCtrl.SetRunDirection(RunDirectionSet);
            if(res_write)
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ParameterDownloadSucceeded, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
             
                // The shared flag is set before the event is raised, so any handler of
                // SatrtRefreshEvent already sees it set.
                ParasSettingTabCtrl.GlobalVarWriteFlag.Write1 = true;
                WriteToRunRefreshActionEventArgs et = new WriteToRunRefreshActionEventArgs();
                SatrtRefreshEvent(this, et);

            }           
             

        }

        public void TimerTick(StatusRead shStat)
        {
            // Called with a status snapshot. The jog buttons follow mystatReadCtrl.Enable
            // regardless of login. All other inputs need both GlobalPara.HasLogin and an open
            // App.CommLayer connection.
            if (mystatReadCtrl.Enable)
            {
                PointPosRunBtn.IsEnabled = true;
                PointNegRunBtn.IsEnabled = true;
            }
            else
            {
                PointPosRunBtn.IsEnabled = false;
                PointNegRunBtn.IsEnabled = false;
            }
            if (GeneralService.GlobalPara.HasLogin && App.CommLayer.IsConnect)
            {
                JogVel_Value.IsEnabled = true;
                JogAcc_Value.IsEnabled = true;
                _limitSet.IsEnabled = true;
                nowlimitSet.IsEnabled = true;
                pluslimitSet.IsEnabled = true;
                write.IsEnabled = true;
                speed_1.IsEnabled = true;
                setfu.IsEnabled = true;
                setplus.IsEnabled = true;
                rundirection_1.IsEnabled = true;
                rundirection_2.IsEnabled = true;
                rundirection_3.IsEnabled = true;
                // nowlimitSet is refreshed from shStat.ActPos only in this branch, on every tick,
                // so text typed into it is replaced on the next tick. While logged out or
                // disconnected it keeps the last position shown.
                nowlimitSet.Text = shStat.ActPos.ToString();
            }
            else
            {
                JogVel_Value.IsEnabled = false;
                JogAcc_Value.IsEnabled = false;
                _limitSet.IsEnabled = false;
                nowlimitSet.IsEnabled = false;
                pluslimitSet.IsEnabled = false;
                write.IsEnabled = false;
                speed_1.IsEnabled = false;
                setfu.IsEnabled = false;
                setplus.IsEnabled = false;
                rundirection_1.IsEnabled = false;
                rundirection_2.IsEnabled = false;
                rundirection_3.IsEnabled = false;
            }
        }

        private void speed_1_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter-only range check for the maximum run speed, 0 to 5000, matching
                // write_Click. Out-of-range values are only reported; bad text is reset to "0".
                if (e.Key == Key.Return)
                {
                    if (Convert.ToInt32(speed_1.Text) > 5000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ErrorMaximum + "5000", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    }
                    else if (Convert.ToInt32(speed_1.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ErrorMinimum + "0", EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                    }
                }
            }
            catch (Exception)
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Prompt, Properties.ResourceString.EnterValidIntegerNumber, EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                speed_1.Text = "0";
                speed_1.Focus();
                speed_1.SelectionStart = 0;
            }
        }

        private void rundirection_1_Checked(object sender, RoutedEventArgs e)
        {
            // Each direction button stores its code when checked. Handling only Checked is enough
            // because the three buttons share one parent panel, so WPF unchecks the others.
            RunDirectionSet = 0;
        }

        private void rundirection_2_Checked(object sender, RoutedEventArgs e)
        {
            RunDirectionSet = 1;
        }

        private void rundirection_3_Checked(object sender, RoutedEventArgs e)
        {
            RunDirectionSet = 2;
        }


        private void setfu_Click(object sender, RoutedEventArgs e)
        {
            // Takes the current position as the lower limit by copying the text of nowlimitSet.
            // Nothing is checked until Enter or write_Click, where the margin lets a copied
            // position pass the window check.
            _limitSet.Text = nowlimitSet.Text;
        }

        private void setplus_Click(object sender, RoutedEventArgs e)
        {
            // Takes the current position as the upper limit pluslimitSet in the same way as
            // setfu_Click.
            pluslimitSet.Text = nowlimitSet.Text;
        }

    }
}
