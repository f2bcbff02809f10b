/*
 * Runs the servo page: six mode radio buttons each show one panel and switch the drive's operation
 * mode, and each panel checks its text boxes before it writes setpoints and start/stop command
 * bits. The writes go through the shared command, status and parameter controllers taken from
 * App.ProtocolUpLayerMan1. TimerTick runs once per status poll. It enables or disables controls by
 * connection, login and servo-enable state, colours the current position against the software
 * limits, and unlocks the positioning start buttons once a move counts as finished. The
 * positioning handlers and TimerTick share OneWayFlag, OneWayFlag2, FlagForStart, FlagBackStart,
 * FlagStopNow, TargetPosValue, ModeOperation and SetSpeed: a start sets these and a later tick
 * reads or clears them. Loaded attaches the connection, login and mode-change handlers and
 * Unloaded detaches them, while ConnectedEvent and DisconnectedEvent move their control resets
 * onto the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Threading;
using GaldeVik.MenuTabFrame;
using System.Collections.Generic;
using GaldeVik.GeneralService;
using GaldeVik.Protocol;
using GaldeVik.ServoControls;
using static GaldeVik.GeneralService.ConfigurationProcess;
using GaldeVik.Protocol.ParaCtrl;
using GaldeVik.Properties;
using GaldeVik.PageEvent;

namespace GaldeVik.MenuTabControl
{
    /// <summary>
    /// Interaction logic for RunningTabCtrl.xaml
    /// </summary>
    public partial class RunningTabCtrl : UserControl, BasePageInterface
    {
        /// <summary>
        /// Set by BindControlPage through an "as" cast, so a page of any other type leaves it null.
        /// </summary>
        SignalGraphPage sigGraphPage ;
        /// <summary>
        /// These four are the shared controllers from App.ProtocolUpLayerMan1, copied in the
        /// constructor. cmdSendCtrl writes setpoints and command bits, statReadCtrl holds polled
        /// status, paraCtrl reads and writes drive parameters and selfLearningCtrl supplies the
        /// auto-tuning option list.
        /// </summary>
        CommandSend cmdSendCtrl;
        StatusRead statReadCtrl;
        ParaControl paraCtrl;
        SelfLearningComCtrl selfLearningCtrl;
        MainWindow mainWindow;
        bool controlresult;
        /// <summary>
        /// Records which panel ControlChoiced showed last: 0 positioning, 1 point jog, 2 velocity,
        /// 3 torque, 4 auto-tuning. The positioning case reads it to check the previous mode button
        /// again when it refuses a switch. It starts at 0, the same value as positioning.
        /// </summary>
        int flagnowmodel;
        /// <summary>
        /// Set to true by EStopBtn_Click after the brake and servo-off commands are sent. It is
        /// public so other code can read it, and nothing on this page sets it back to false.
        /// </summary>
        public bool EStopflag = false;
        bool repeatPos = true;
        /// <summary>
        /// Counts the timer ticks during which the drive reports self-learning. TimerTick shows the
        /// completion prompt only after more than 4 such ticks, and btnStop_Click resets the count
        /// so a manual stop gives no prompt.
        /// </summary>
        int checkSelflearningCheck = 0;
        /// <summary>
        /// Record whether each software limit was taken from the current position on this page.
        /// Once one of them is set, setting the other checks that the lower limit stays strictly
        /// below the upper one.
        /// </summary>
        bool _isSetFuLimit = false;
        bool _isSetPlusLimit = false;
        int temp = 0;
        /// <summary>
        /// Repeat-mode positioning state that TimerTick reads. A start sets its direction flag and
        /// clears FlagStopNow, which locks the start controls. A stop or a loss of servo enable
        /// sets FlagStopNow, which unlocks them again.
        /// </summary>
        bool FlagForStart = false;
        bool FlagBackStart = false;
        bool FlagStopNow = false;
        /// <summary>
        /// Single-move positioning state. A forward start sets OneWayFlag and a reverse start sets
        /// OneWayFlag2, and TimerTick clears each one once the position is within tolerance of
        /// TargetPosValue.
        /// </summary>
        bool OneWayFlag = false;
        bool OneWayFlag2 = false;

        /// <summary>
        /// The expected end position, in position counts, of the latest single move. startFor_Click
        /// or startBack_Click computes it before the start bits are written.
        /// </summary>
        double TargetPosValue = 0;
        /// <summary>
        /// Copies of the drive's operation mode and set speed, refreshed every tick while logged
        /// in. Both start handlers refuse to start while mode is 3 and SetSpeed is not zero.
        /// </summary>
        byte ModeOperation = 0;
        float SetSpeed = 0;
        /// <summary>
        /// Raised after a software limit is written so that subscribers can reload. It is invoked
        /// without a null check, so a subscriber must be attached before setfu or setplus is
        /// clicked.
        /// </summary>
        public event RunRefreshActionEventHandler SatrtRefreshEvent;
        /// <summary>
        /// Culture dictionary loaded once, when the object is built, from the relative component
        /// path Cultures\Culture_&lt;Language&gt;.xaml. addControlData reads the parameter labels
        /// from it, so a later language change does not relabel these items.
        /// </summary>
        ResourceDictionary resourceManager = System.Windows.Application.LoadComponent(
        new System.Uri("Cultures\\Culture_" + ConfigurationSoftware.Language + ".xaml", System.UriKind.Relative))
        as ResourceDictionary;
        //To notify operation mode has changed due to a parameter change
        bool notifyOptModeChange = false;
        /// <summary>
        /// Holds the list reference that PosStackPanel_MouseMove read last. It is the controller's
        /// own list, not a copy.
        /// </summary>
        List<ParaCtrl.ParaDef> nowList = new List<ParaCtrl.ParaDef>();


        /// <summary>
        /// Drive-side lower and upper software limits read in PosStackPanel_MouseMove. They are
        /// compared with the text boxes to decide whether the boxes need reloading.
        /// </summary>
        int minLimitValue = 0,maxLimitValue = 0;

        public RunningTabCtrl()
        {
            // InitializeComponent must run first, because ParaLink and addControlData write into
            // named controls.
            InitializeComponent();

            this.cmdSendCtrl = App.ProtocolUpLayerMan1.cmdSendCtrl;
            this.statReadCtrl = App.ProtocolUpLayerMan1.statReadCtrl;
            this.paraCtrl = App.ProtocolUpLayerMan1.paraCtrl;
            this.selfLearningCtrl = App.ProtocolUpLayerMan1.selfLearnCtrl;
            //get the latest parameters in paralist
            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null && App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
            {
                ParaLink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
            }
            addControlData();
        }

        public void BindControlPage(Page page)
        {
            this.sigGraphPage = page as SignalGraphPage;
        }


        /// <summary>
        /// Returns false only when IsDataChanged reports changes and the user answers No in the
        /// modal dialog. IsDataChanged below always returns false, so leaving the page always goes
        /// ahead.
        /// </summary>
        public bool IsCanExitPage()
        {
            if (IsDataChanged())
            {
                bool valRet = ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.AreYouSureToExitThisPage,
                    EDialogTheme.INFO, ResourceString.Yes, ResourceString.No);
                if (valRet == false)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return true;
        }

        public bool IsDataChanged()
        {
            return false;
        }

        public bool DoShowAxisCombo()
        {
            return false;
        }

        public void AxisChanged(string axis)
        {

        }

        /// <summary>
        /// Raised by the communication layer, so the reset is queued to the UI thread with
        /// BeginInvoke rather than run here. After a connect, every mode button is unchecked but
        /// enabled, every panel is hidden until a mode is chosen, and the auto-tuning list is
        /// reloaded.
        /// </summary>
        public void ConnectedEvent(Object sender, EventArgs e)
        {
            System.Action action = delegate ()
            {
                PosCheckBtn.IsChecked = false;
                PointCheckBtn.IsChecked = false;
                SelfTuningBtn.IsChecked = false;
                VelCheckBtn.IsChecked = false;
                TorqCheckBtn.IsChecked = false;
                AdvBtn.IsChecked = false;
                PosCheckBtn.IsEnabled = true;
                PointCheckBtn.IsEnabled = true;
                SelfTuningBtn.IsEnabled = true;
                VelCheckBtn.IsEnabled = true;
                TorqCheckBtn.IsEnabled = true;
                AdvBtn.IsEnabled = true;
                PosStackPanel.Visibility = Visibility.Collapsed;
                PointStackPanel.Visibility = Visibility.Collapsed;
                VelStackPanel.Visibility = Visibility.Collapsed;
                TorqStackPanel.Visibility = Visibility.Collapsed;
                SelfLearningPanel.Visibility = Visibility.Collapsed;
                UpdateSelfLearningComboBox();


                // After a reconnect, the first velocity or point-jog run sends 0 unless the user
                // types a new speed.
                tb_Velocity.Text = "0";
                tb_PointVelocity.Text = "0";
            };
            this.Dispatcher.BeginInvoke(action, null);
        }

        /// <summary>
        /// Unlike ConnectedEvent, this waits on Dispatcher.Invoke, so the mode buttons, run buttons
        /// and panels are already disabled and hidden when the handler returns.
        /// </summary>
        public void DisconnectedEvent(Object sender, EventArgs e)
        {
            System.Action action = delegate ()
            {
                PosCheckBtn.IsChecked = false;
                PointCheckBtn.IsChecked = false;
                SelfTuningBtn.IsChecked = false;
                VelCheckBtn.IsChecked = false;
                TorqCheckBtn.IsChecked = false;
                AdvBtn.IsChecked = false;
                PosCheckBtn.IsEnabled = false;
                PointCheckBtn.IsEnabled = false;
                SelfTuningBtn.IsEnabled = false;
                VelCheckBtn.IsEnabled = false;
                TorqCheckBtn.IsEnabled = false;
                AdvBtn.IsEnabled = false;
                SelfLearningPanel.Visibility = Visibility.Collapsed;
                VelStackPanel.Visibility = Visibility.Collapsed;
                TorqStackPanel.Visibility = Visibility.Collapsed;
                PointStackPanel.Visibility = Visibility.Collapsed;
                PosStackPanel.Visibility = Visibility.Collapsed;
                PointPosRunBtn.IsEnabled = false;
                PointNegRunBtn.IsEnabled = false;
                PointPosRunBtn0.IsEnabled = false;
                PointNegRunBtn0.IsEnabled = false;
                VelRunBtn.IsEnabled = false;
                VelStopBtn.IsEnabled = false;
                TorqueRunBtn.IsEnabled = false;
                TorqueStopBtn.IsEnabled = false;
                PosStackPanel.IsEnabled = false;
                PointStackPanel.IsEnabled = false;
                VelStackPanel.IsEnabled = false;
                TorqStackPanel.IsEnabled = false;
                SelfLearningPanel.IsEnabled = false;
            };
            // Dispatcher.Invoke throws TaskCanceledException when the dispatcher shuts down before
            // the action runs, which can happen if the link closes while the application exits.
            // That case is ignored.
            try
            {
                this.Dispatcher.Invoke(action);
            }
            catch (System.Threading.Tasks.TaskCanceledException) { }
        }

        public void LoginEvent(Object sender, SimpleEventArgs<byte> e)
        {
           
        }

        /// <summary>
        /// Called with the latest status and writes control properties directly, so it must run on
        /// the UI thread. The order matters: enable state first, then connection and login, which
        /// refresh nowlimitSet, then the limit colouring and positioning checks that read
        /// nowlimitSet.
        /// </summary>
        public void TimerTick(StatusRead shStat)
        {
            // Any speed beyond ±1 r/min counts as moving: the velocity run button turns light grey
            // and the torque run button red. At standstill the velocity button is green and the
            // torque button grey. A reading of exactly 1 or -1 counts as stopped.
            if (App.ProtocolUpLayerMan1.statReadCtrl.ShowMotorRPM > 1 || App.ProtocolUpLayerMan1.statReadCtrl.ShowMotorRPM < -1)
            {
                VelRunBtn.Foreground = new SolidColorBrush(Color.FromArgb(255, 228, 228, 228));
                TorqueRunBtn.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                VelRunBtn.Foreground = new SolidColorBrush(Colors.Green);
                TorqueRunBtn.Foreground = new SolidColorBrush(Color.FromArgb(255, 228, 228, 228));
            }
            // While the drive reports self-learning, the warning label shows and the tick count
            // grows. When the flag drops after more than 4 such ticks, the completion prompt
            // appears once and the count returns to 0. A shorter run only hides the label and
            // leaves the count unchanged.
            if (statReadCtrl.SelfLearning)
            {
                lbLearning.Visibility = Visibility.Visible;
                checkSelflearningCheck++;
            }
            else
            {
                if (checkSelflearningCheck > 4)
                {
                    checkSelflearningCheck = 0;
                    ServoControls.MessageBoxEx.Show(ResourceString.Completed, ResourceString.Prompt, System.Windows.Forms.MessageBoxButtons.OK, 2000);
                }
                lbLearning.Visibility = Visibility.Hidden;
            }
            // The run panels and the emergency-stop button follow the servo-enable bit.
            if (statReadCtrl.Enable)
            {
                PosStackPanel.IsEnabled = true;
                PointStackPanel.IsEnabled = true;
                TorqStackPanel.IsEnabled = true;
                VelStackPanel.IsEnabled = true;
                SelfLearningPanel.IsEnabled = true;
                EStopBTN.IsEnabled = true;
            }
            else
            {
                PosStackPanel.IsEnabled = false;
                PointStackPanel.IsEnabled = false;
                TorqStackPanel.IsEnabled = false;
                VelStackPanel.IsEnabled = false;
                SelfLearningPanel.IsEnabled = false;
                EStopBTN.IsEnabled = false;
                // Losing enable sets the stop and single-move flags and unlocks the positioning
                // start controls, so a move cut short by a disable does not leave them locked.
                FlagStopNow = true;
                OneWayFlag = true;
                OneWayFlag2 = true;
                startFor.IsEnabled = true;
                startBack.IsEnabled = true;
                cblist.IsEnabled = true;
            }

            if (notifyOptModeChange)
            {
                notifyOptModeChange = false;
            }

            // Logged in and connected: every mode and run control is enabled on each tick. This
            // overrides any earlier disabling, for example by DisconnectedEvent, as soon as the
            // link and login are back.
            if (GlobalPara.HasLogin && App.CommLayer.IsConnect)
            {
                PosCheckBtn.IsEnabled = true;
                PointCheckBtn.IsEnabled = true;
                SelfTuningBtn.IsEnabled = true;
                VelCheckBtn.IsEnabled = true;
                TorqCheckBtn.IsEnabled = true;
                AdvBtn.IsEnabled = true;
                PointPosRunBtn.IsEnabled = true;
                PointNegRunBtn.IsEnabled = true;
                VelRunBtn.IsEnabled = true;
                VelStopBtn.IsEnabled = true;
                TorqueRunBtn.IsEnabled = true;
                TorqueStopBtn.IsEnabled = true;
                SelfLearningPanel.IsEnabled = true;
                ResetErrBtn.IsEnabled = true;
                Jog_Vel.IsEnabled = true;
                Jog_Acc.IsEnabled = true;
                // nowlimitSet shows the drive's actual position, which the limit buttons, the
                // limit colouring and the positioning distance use as the current position.
                nowlimitSet.Text = shStat.ActPos.ToString();
                // These cached values feed the start guards in startFor_Click and startBack_Click,
                // and the mode-3 finish test below.
                ModeOperation = shStat.ModeOfOperation;
                SetSpeed = shStat.ShowSetRPM;
                PointPosRunBtn0.IsEnabled = true;
                PointNegRunBtn0.IsEnabled = true;
                _limitSet.IsEnabled = true;
                nowlimitSet.IsEnabled = true;
                pluslimitSet.IsEnabled = true;
                setfu.IsEnabled = true;
                setplus.IsEnabled = true;
               

            }
            else if (App.CommLayer.IsConnect)
            {
                // Connected but not logged in: only fault clearing becomes available, and the
                // other controls keep their state.
                ResetErrBtn.IsEnabled = true;
            }
            else
            {
                // No connection: the run buttons are disabled so no command can be started, and
                // mainWindow is touched only when it is set.
                PointPosRunBtn.IsEnabled = false;
                PointNegRunBtn.IsEnabled = false;
                VelRunBtn.IsEnabled = false;
                VelStopBtn.IsEnabled = false;
                TorqueRunBtn.IsEnabled = false;
                TorqueStopBtn.IsEnabled = false;
                PointPosRunBtn0.IsEnabled = false;
                PointNegRunBtn0.IsEnabled = false;
                if (mainWindow != null)
                {
                    mainWindow.EmergencyStopFlag.IsEnabled = false;
                }
            }

            // Red text and a tooltip mark a position outside the range from the lower to the upper
            // limit. With limits -1000 and 5000, a position of 6000 turns red, while 5000 itself
            // stays black, and so does a box that holds no integer, as the empty boxes do offline.
            if (int.TryParse(this.nowlimitSet.Text, out int nowPos) && int.TryParse(this.pluslimitSet.Text, out int plusLimit)
                && int.TryParse(this._limitSet.Text, out int minusLimit)
                && (nowPos > plusLimit || nowPos < minusLimit))
            {
                this.nowlimitSet.Foreground = new SolidColorBrush(Colors.Red);
                this.nowlimitSet.ToolTip = ResourceString.OutOfLimitRange;

            }else{
                this.nowlimitSet.Foreground = new SolidColorBrush(Colors.Black);
                this.nowlimitSet.ToolTip = string.Empty;
            }


            // Index 0 of cblist is Single, one move of circle revolutions, and index 1 is Repeat.
            // In Single mode the stop button is disabled and the cycle count can be edited.
            if (cblist.SelectedIndex == 0)
            {
                stopPosition.IsEnabled = false;
                circle.IsEnabled = true;
                if (OneWayFlag)
                {
                    // Finish test for a forward single move: the position must lie strictly within
                    // 0.002 revolution of TargetPosValue, or the drive must report mode 3. With
                    // encAbility 17 (131072 counts) and a gear ratio of 1 the window is ±262.144
                    // counts. If reading the gear ratio throws, the ratio stays 0 and only mode 3
                    // ends the wait.
                    int encAbility = paraCtrl.paraSingleCtrl.GetEncNum();
                    double encNum = (int)1 << encAbility;
                    double reductionRatio = 0;
                    try
                    {
                        reductionRatio = Convert.ToDouble(paraCtrl.paraSingleCtrl.GetElectroicGearsDenominator()) / paraCtrl.paraSingleCtrl.GetElectroicGearsMolecule(); ;
                    }
                    catch
                    {

                    }
                    if ((int.TryParse(nowlimitSet.Text, out int curPos) && curPos < TargetPosValue + 0.002 * encNum * reductionRatio &&
                        curPos > TargetPosValue - 0.002 * encNum * reductionRatio) || ModeOperation == 3)
                    {
                        startFor.IsEnabled = true;
                        startBack.IsEnabled = true;
                        cblist.IsEnabled = true;
                        OneWayFlag = false;
                    }
                }

                // The same test for a reverse move from startBack_Click. The two flags are kept
                // apart so each direction is cleared on its own.
                if (OneWayFlag2)
                {
                    int encAbility = paraCtrl.paraSingleCtrl.GetEncNum();
                    double encNum = (int)1 << encAbility;
                    double reductionRatio = 0;
                    try
                    {
                        reductionRatio = Convert.ToDouble(paraCtrl.paraSingleCtrl.GetElectroicGearsDenominator()) / paraCtrl.paraSingleCtrl.GetElectroicGearsMolecule(); ;
                    }
                    catch
                    {

                    }
                        if ((int.TryParse(nowlimitSet.Text, out int curPos) && curPos < TargetPosValue + 0.002 * encNum * reductionRatio &&
                        curPos > TargetPosValue - 0.002 * encNum * reductionRatio) || ModeOperation == 3)
                    {
                        startFor.IsEnabled = true;
                        startBack.IsEnabled = true;
                        cblist.IsEnabled = true;
                        OneWayFlag2 = false;
                    }
                }


            }
            else
            {
                // Repeat mode: stop is enabled and the cycle count is locked. The direction flags
                // lock the start controls and FlagStopNow unlocks them; because FlagStopNow is
                // checked last, a stop wins even while a direction flag is still set.
                stopPosition.IsEnabled = true;
                circle.IsEnabled = false;

                if (FlagForStart)
                {
                    startFor.IsEnabled = false;
                    startBack.IsEnabled = false;
                    cblist.IsEnabled = false;
                }

                if (FlagBackStart)
                {
                    startFor.IsEnabled = false;
                    startBack.IsEnabled = false;
                    cblist.IsEnabled = false;
                }

                if (FlagStopNow)
                {
                    startFor.IsEnabled = true;
                    startBack.IsEnabled = true;
                    cblist.IsEnabled = true;
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached on each load and removed in Unloaded, so a page that is
            // unloaded and loaded again does not get duplicate events.
            App.CommLayer.ComLayerStartEventHdl += new System.EventHandler(ConnectedEvent);
            App.CommLayer.ComLayerCloseEventHdl += new System.EventHandler(DisconnectedEvent);
            mainWindow = App.HMILayer.mainWindow;
            App.HMILayer.mainWindow.LoginEvent += new System.EventHandler<SimpleEventArgs<byte>>(LoginEvent);
            paraCtrl.OptModeChangEvent += new System.EventHandler(NotifyOptModChange);

            // The page always opens with no mode chosen, the mode buttons disabled and every panel
            // hidden. TimerTick enables the buttons once the page is connected and logged in.
            PosCheckBtn.IsChecked = false;
            PointCheckBtn.IsChecked = false;
            SelfTuningBtn.IsChecked = false;
            VelCheckBtn.IsChecked = false;
            TorqCheckBtn.IsChecked = false;
            AdvBtn.IsChecked = false;
            PosCheckBtn.IsEnabled = false;
            PointCheckBtn.IsEnabled = false;
            SelfTuningBtn.IsEnabled = false;
            VelCheckBtn.IsEnabled = false;
            TorqCheckBtn.IsEnabled = false;
            AdvBtn.IsEnabled = false;
            SelfLearningPanel.Visibility = Visibility.Collapsed;
            VelStackPanel.Visibility = Visibility.Collapsed;
            TorqStackPanel.Visibility = Visibility.Collapsed;
            PointStackPanel.Visibility = Visibility.Collapsed;
            PosStackPanel.Visibility = Visibility.Collapsed;

            // The auto-tuning list is rebuilt only when the controller marks it as changed. The
            // mark is then cleared so the next load skips the rebuild.
            if (selfLearningCtrl.Changed)
            {
                UpdateSelfLearningComboBox();
                selfLearningCtrl.Changed = false;
            }
        }


        /// <summary>
        /// Called once from the constructor. The torque speed-limit box starts from the drive's
        /// value rather than the XAML default of 1000.
        /// </summary>
        private void addControlData()
        {
            // For Self-learning
            UpdateSelfLearningComboBox();

            // Limit
            tb_SpeedLimit.Text = paraCtrl.paraSingleCtrl.GetTorqSpeedLimit().ToString();

            // For VelocityType
            paraVelPType.ParaLink(paraCtrl.ParaVelType);
            
            // Picking a velocity type in the linked combo box writes it to the drive at once
            // through cbValue_SelectionChanged.
            paraVelPType.cbValue.SelectionChanged += new SelectionChangedEventHandler(cbValue_SelectionChanged);
            paraVelPType.lbName.Padding = new Thickness(0, 0, 0, 0);


            // For Parameter
            paraAccInVel.ParaLink(paraCtrl.ParaAccInVel);
            paraAccInVel.SetLabelText(resourceManager["QuickSetting_PosAccel"].ToString());
            paraDecInVel.ParaLink(paraCtrl.ParaDecInVel);
            paraDecInVel.SetLabelText(resourceManager["QuickSetting_PosDecel"].ToString());

            // The point-jog ramp fields link to the same ParaAccInVel and ParaDecInVel parameters
            // as the velocity-mode ramps, so both pairs show the same drive values.
            paraPointAccInVel.ParaLink(paraCtrl.ParaAccInVel);
            paraPointAccInVel.SetLabelText(resourceManager["QuickSetting_PosAccel"].ToString());
            paraPointDecInVel.ParaLink(paraCtrl.ParaDecInVel);
            paraPointDecInVel.SetLabelText(resourceManager["QuickSetting_PosDecel"].ToString());

            // These position-mode fields are the values that CheckPositionValue checks before a
            // positioning start.
            paraVel.ParaLink(paraCtrl.ParaVelInPos);
            paraVel.SetLabelText(resourceManager["QuickSetting_PosSpeed"].ToString());
            paraAcc.ParaLink(paraCtrl.ParaAccInPos);
            paraAcc.SetLabelText(resourceManager["QuickSetting_PosAccel"].ToString());
            paraDec.ParaLink(paraCtrl.ParaDecInPos);
            paraDec.SetLabelText(resourceManager["QuickSetting_PosDecel"].ToString());
           
        }

        /// <summary>
        /// Link the paralist to the controls
        /// </summary>
        /// <param name="paraList"></param>
        public void ParaLink(List<ParaCtrl.ParaDef> paraList)
        {
            // Only two entries are used: index 0x6407 fills the lower-limit box and 0x6406 fills
            // the upper-limit box, and all other entries are skipped. If an index appears twice,
            // the later entry wins. The values are copied as text and later read with int.Parse.
            foreach (var item in paraList)
            {
                if(item.ParaIndex.paraInd == 0x6407)
                { 
                    this._limitSet.Text = item.ParaValue;
                }else if (item.ParaIndex.paraInd == 0x6406)
                {
                    this.pluslimitSet.Text = item.ParaValue;
                }
            }
            
        }

        /// <summary>
        /// Does nothing while the list is null or empty. It runs after a switch to positioning and
        /// when PosStackPanel_MouseMove finds the boxes differ from the drive's limits.
        /// </summary>
        public void RefreashParaList()
        {
            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null && App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
            {
                ParaLink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
            }
        }
        /// <summary>
        /// Copies the drive's current positioning speed, acceleration and deceleration into the
        /// position-mode boxes, replacing anything typed there.
        /// </summary>
        public void RefreshVelAfterTune()
        {
            this.paraVel.tb_Para.Text = this.paraCtrl.paraSingleCtrl.GetPosVel().ToString();
            this.paraAcc.tb_Para.Text = this.paraCtrl.paraSingleCtrl.GetPosAcc().ToString();
            this.paraDec.tb_Para.Text = this.paraCtrl.paraSingleCtrl.GetPosDec().ToString();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing with new delegate instances works because delegates compare equal by target
            // and method.
            App.CommLayer.ComLayerStartEventHdl -= new System.EventHandler(ConnectedEvent);
            App.CommLayer.ComLayerCloseEventHdl -= new System.EventHandler(DisconnectedEvent);
            App.HMILayer.mainWindow.LoginEvent -= new System.EventHandler<SimpleEventArgs<byte>>(LoginEvent);
            paraCtrl.OptModeChangEvent -= NotifyOptModChange;
        }

        /// <summary>
        /// Only raises a flag and does not touch any control. TimerTick clears the flag on its next
        /// run.
        /// </summary>
        public void NotifyOptModChange(System.Object sender, System.EventArgs e)
        {
            notifyOptModeChange = true;
        }
        /// <summary>
        /// Maps the drive's current mode to the matching mode button and raises that button's Click
        /// event, which runs ControlChoiced as if the user had clicked. ControlChoiced checks the
        /// button itself. Any other mode leaves the page unchanged.
        /// </summary>
        void OptModeChanged(System.Object sender, System.EventArgs e)
        {
            OperationMode modChange = paraCtrl.paraSingleCtrl.GetServoOperationMode();
            switch (modChange)
            {
                case OperationMode.PositionMode:
                    PosCheckBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case OperationMode.VelocityMode:
                    VelCheckBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case OperationMode.TorqueMode:
                    TorqCheckBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                default:break;
            }
        }

        #region Position Mode

        /// <summary>
        /// 限幅设置
        /// </summary>
        private void tb_posSetLimit_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    if (Convert.ToDouble(this.circle.Text) > 100)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum+"100", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                    else if (Convert.ToDouble(this.circle.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum+"0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidIntegerNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                this.circle.Focus();
                this.circle.SelectionStart = 0;
            }
        }
        //检查位置值是否设置有问题（在正限位和负限位之间）
        public bool CheckPositionValue()
        {
            // Checks the position-mode inputs in order: cycle count 0..100 with decimals, speed
            // 0..5000, acceleration and deceleration 0..1000 as integers, then both limit boxes as
            // integers. The first failing field shows its message and the method returns false, so
            // the caller does not start the move.
            double tryParseCircleStateDoublePoint;
            int tryParseParaVelInt, tryParseParaAccInt, tryParseParaDecInt, tryParseParaPositiveInt, tryParseParaNegativeInt;

            // The limit boxes are parsed here only when they hold integers; otherwise the limit
            // step below shows its message.
            if (int.TryParse(_limitSet.Text, out _) && int.TryParse(pluslimitSet.Text, out _) && int.TryParse(nowlimitSet.Text, out _))
            {
                bool
                checkPositiveIsBigerNegativeInt = int.Parse(_limitSet.Text) < int.Parse(pluslimitSet.Text);

                bool checkRangeOver500 = false;
                int encAbility = paraCtrl.paraSingleCtrl.GetEncNum();
                int rangeOver = int.Parse(pluslimitSet.Text) - int.Parse(_limitSet.Text);
                int nowState = int.Parse(nowlimitSet.Text);
                // 2^encAbility counts per revolution; for example, encAbility 17 gives 131072.
                double encNum = (int)1 << encAbility;
                checkRangeOver500 = rangeOver > 0.05 * encNum;

                double distanceToPlus = Math.Abs(nowState - int.Parse(pluslimitSet.Text));
                double distanceToNeg = Math.Abs(nowState - int.Parse(_limitSet.Text));
            }


            // TryParse runs before each Convert call, so a non-number reaches the message branch
            // instead of throwing. For example, "2.5" passes, "-1" shows the minimum message and
            // "abc" shows the general position error.
            bool checkCycleInput = double.TryParse(circle.Text, out tryParseCircleStateDoublePoint);
            if (checkCycleInput)
            {
                if (Convert.ToDouble(circle.Text) > 100)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxJOGPosSetError+"100", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return false;
                }
                if (Convert.ToDouble(circle.Text) < 0)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinJOGPosSetError+"0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return false;
                }
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.PosModePosSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                return false;
            }
            // Speed must be a whole number: "100.5" fails int.TryParse and shows the format
            // message.
            bool checkParaVelInput = int.TryParse(paraVel.tb_Para.Text, out tryParseParaVelInt);
            if (checkParaVelInput)
            {
                if (Convert.ToInt32(paraVel.tb_Para.Text) > 5000)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxVelSetError + "5000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return false;
                }
                if (Convert.ToInt32(paraVel.tb_Para.Text) < 0)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinVelSetError+"0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return false;
                }
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.VelSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                return false;
            }
            // Position-mode acceleration and deceleration are capped at 1000, lower than the 3000
            // allowed for the velocity and jog ramps.
            bool checkParaAccInput = int.TryParse(paraAcc.tb_Para.Text, out tryParseParaAccInt);
            if (checkParaAccInput)
            {
                if (Convert.ToInt32(paraAcc.tb_Para.Text) > 1000)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxAccSetError+"1000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return false;
                }
                if (Convert.ToInt32(paraAcc.tb_Para.Text) < 0)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinAccSetError + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return false;
                }
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.AccSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                return false;
            }
            bool checkParaDecInput = int.TryParse(paraDec.tb_Para.Text, out tryParseParaDecInt);
            if (checkParaDecInput)
            {
                if (Convert.ToInt32(paraDec.tb_Para.Text) > 1000)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxDecSetError+"1000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return false;
                }
                if (Convert.ToInt32(paraDec.tb_Para.Text) < 0)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinDecSetError + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return false;
                }
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.DecSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                return false;
            }
            // The last step shows RangeSetError2 when either limit box does not parse as an
            // integer.
            bool checkParaPositiveInput = int.TryParse(_limitSet.Text, out tryParseParaPositiveInt);
            bool checkParaNegativeInput = int.TryParse(pluslimitSet.Text, out tryParseParaNegativeInt);

            if (checkParaPositiveInput && checkParaNegativeInput)
            {
                if (Convert.ToInt32(_limitSet.Text) > Int32.MaxValue)
                {

                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "2147483647", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return false;
                }
                else if (Convert.ToInt32(_limitSet.Text) < -Int32.MaxValue)
                {

                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "-2147483647", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return false;
                }
                else if (Convert.ToInt32(pluslimitSet.Text) > Int32.MaxValue)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "2147483647", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return false;
                }
                else if (Convert.ToInt32(pluslimitSet.Text) < -Int32.MaxValue)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "-2147483647", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return false;
                }
                else
                {

                }
            }
            else
            {

                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.RangeSetError2, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Position Mode Forward
        /// </summary>
        private void startFor_Click(object sender, RoutedEventArgs e)
        {

            // Guards come first: the lower limit must be strictly below the upper one, and
            // positioning may not start while the drive reports mode 3 with a non-zero set speed.
            // After that, Single (index 0) runs one move of circle revolutions, and Repeat runs
            // until it is stopped.
            if (int.TryParse(_limitSet.Text, out int lowerLimit) && int.TryParse(pluslimitSet.Text, out int upperLimit) && !(lowerLimit < upperLimit))
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.PosNotOverNegative, EDialogTheme.INFO, ResourceString.OKButtonText, "");
            }
            else if (ModeOperation == 3 && SetSpeed != 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.NowVelocityModePleaseWaitSpeedZero, EDialogTheme.INFO, ResourceString.OKButtonText, "");
            }
            else if (cblist.SelectedIndex == 0)
            {
                if (!CheckPositionValue()) return;//Check the forward and negative limit.
                // A cycle count of 0 would be a move of no length, so it is refused with a
                // message.
                if (Convert.ToDouble(circle.Text) == 0)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.NowCycleIsZero , EDialogTheme.INFO, ResourceString.OKButtonText, "");
                }
                else
                {
                    // The order is the operation mode, then repeatflag 0, then the repeat mode,
                    // then the move length in revolutions through WritePosition, and only then the
                    // command bits.
                    paraCtrl.paraSingleCtrl.SetServoOperationMode(ParaCtrl.OperationMode.PositionMode);
                    //repeatflag is a global variable in MainWindow,means the cycle times is infinity
                    //but when you set the cyclenumber it will be stop once it arrive the cycles
                    MainWindow.GlobalVariables.repeatflag = 0;
                    paraCtrl.paraSingleCtrl.SetServoRepeatMode();
                    cmdSendCtrl.WritePosition((float)Convert.ToDouble(circle.Text));

                    // Target = current position + revolutions × 2^encAbility × gear denominator /
                    // Molecule. For example, position 10000, circle 2, encAbility 17 and gear 1/1
                    // give 10000 + 2 × 131072 = 272144 counts, which is compared with the upper
                    // limit.
                    int encAbility = paraCtrl.paraSingleCtrl.GetEncNum();
                    double encNum = (int)1 << encAbility;
                    double reductionRatio = Convert.ToDouble(paraCtrl.paraSingleCtrl.GetElectroicGearsDenominator()) / paraCtrl.paraSingleCtrl.GetElectroicGearsMolecule();
                    double temp = Convert.ToInt32(nowlimitSet.Text) + Convert.ToDouble(circle.Text) * encNum * reductionRatio;
                    double biger = Convert.ToInt32(pluslimitSet.Text);
                    if (temp > biger)
                    {
                        // A target past the upper limit needs explicit confirmation. Answering No
                        // sends nothing and leaves the controls as they were.
                        bool checkResult = ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Warning, ResourceString.OutOfPositiveLimitRange , EDialogTheme.WARNING, ResourceString.Yes, ResourceString.No);
                        if (checkResult == true)
                        {
                            TargetPosValue = temp;

                            // The reverse bit is cleared before the forward bit is set, and repeat
                            // is turned off for a single move. Then the start and stop bits are
                            // written and the start controls are locked. OneWayFlag lets TimerTick
                            // unlock them when the target is reached.
                            cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                            cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, true);
                            cmdSendCtrl.WriteCommand(ControlCommand.REPEAT_RUN, false);
                            cmdSendCtrl.WriteCommand(ControlCommand.JOG_START, true);
                            cmdSendCtrl.WriteCommand(ControlCommand.STOPPING_I, true);
                            startFor.IsEnabled = false;
                            startBack.IsEnabled = false;
                            cblist.IsEnabled = false;
                            OneWayFlag = true;
                        }
                        else
                        {

                        }
                    }
                    else
                    {
                        // Within the limits, the same sequence runs without a prompt and ends by
                        // clearing IMMEDIATE_PAT.
                        TargetPosValue = temp;
                        cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                        cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, true);
                        cmdSendCtrl.WriteCommand(ControlCommand.REPEAT_RUN, false);
                        cmdSendCtrl.WriteCommand(ControlCommand.JOG_START, true);
                        cmdSendCtrl.WriteCommand(ControlCommand.STOPPING_I, true);
                        cmdSendCtrl.WriteCommand(ControlCommand.IMMEDIATE_PAT, false);
                        startFor.IsEnabled = false;
                        startBack.IsEnabled = false;
                        cblist.IsEnabled = false;
                        OneWayFlag = true;
                    }
                }
            }
            else
            {
                // Repeat branch: repeatflag 1 and REPEAT_RUN true, and no target position is
                // computed. FlagForStart locks the start controls through TimerTick until
                // stopPosition_Click sets FlagStopNow.
                if (!CheckPositionValue()) return;
                paraCtrl.paraSingleCtrl.SetServoOperationMode(ParaCtrl.OperationMode.PositionMode);
                //repeatflag is a global variable in MainWindow,means the cycle times is infinity
                //but when you set the cyclenumber it will be stop once it arrive the cycles
                MainWindow.GlobalVariables.repeatflag = 1;
                paraCtrl.paraSingleCtrl.SetServoRepeatMode();

                cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, true);
                cmdSendCtrl.WriteCommand(ControlCommand.REPEAT_RUN, true);
                cmdSendCtrl.WriteCommand(ControlCommand.JOG_START, true);
                cmdSendCtrl.WriteCommand(ControlCommand.STOPPING_I, true);
                cmdSendCtrl.WriteCommand(ControlCommand.IMMEDIATE_PAT, false);

                FlagForStart = true;
                FlagStopNow = false;
            }

        }
       
        /// <summary>
        /// Position Mode negative
        /// </summary>
        private void startBack_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of startFor_Click for reverse: N_ACTION_START is set and P_ACTION_START
            // cleared. The target is the current position minus the distance, and it is checked
            // against the lower limit.
            if (int.TryParse(_limitSet.Text, out int lowerLimit) && int.TryParse(pluslimitSet.Text, out int upperLimit) && !(lowerLimit < upperLimit))
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.PosNotOverNegative, EDialogTheme.INFO, ResourceString.OKButtonText, "");
            }
            else if (ModeOperation == 3 && SetSpeed != 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.NowVelocityModePleaseWaitSpeedZero, EDialogTheme.INFO, ResourceString.OKButtonText, "");
            }
            else if (cblist.SelectedIndex == 0)
            {
                if (!CheckPositionValue()) return;//Check the forward and negative limit.
                if (Convert.ToDouble(circle.Text) == 0)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,ResourceString.NowCycleIsZero, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                }
                else
                {
                    paraCtrl.paraSingleCtrl.SetServoOperationMode(ParaCtrl.OperationMode.PositionMode);
                    //repeatflag is a global variable in MainWindow,means the cycle times is infinity
                    //but when you set the cyclenumber it will be stop once it arrive the cycles
                    MainWindow.GlobalVariables.repeatflag = 0;
                    paraCtrl.paraSingleCtrl.SetServoRepeatMode();
                    cmdSendCtrl.WritePosition((float)Convert.ToDouble(circle.Text));

                    int encAbility = paraCtrl.paraSingleCtrl.GetEncNum();
                    double encNum = (int)1 << encAbility;
                    double reductionRatio = Convert.ToDouble(paraCtrl.paraSingleCtrl.GetElectroicGearsDenominator()) / paraCtrl.paraSingleCtrl.GetElectroicGearsMolecule();
                    // For example, position 10000, circle 1, encAbility 17 and gear 1/1 give 10000
                    // − 131072 = −121072, so a lower limit of −100000 triggers the warning.
                    double temp = Convert.ToInt32(nowlimitSet.Text) - Convert.ToDouble(circle.Text) * encNum * reductionRatio;
                    double biger = Convert.ToInt32(_limitSet.Text);
                    if (temp < biger)
                    {
                        bool checkResult = ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Warning, ResourceString.OutOfNegativeLimitRange, EDialogTheme.WARNING, ResourceString.Yes, ResourceString.No);
                        if (checkResult == true)
                        {
                            TargetPosValue = temp;
                            cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, true);
                            cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                            cmdSendCtrl.WriteCommand(ControlCommand.REPEAT_RUN, false);
                            cmdSendCtrl.WriteCommand(ControlCommand.JOG_START, true);
                            cmdSendCtrl.WriteCommand(ControlCommand.STOPPING_I, true);
                            cmdSendCtrl.WriteCommand(ControlCommand.IMMEDIATE_PAT, false);
                            startFor.IsEnabled = false;
                            startBack.IsEnabled = false;
                            cblist.IsEnabled = false;
                            // OneWayFlag2 hands the finish test to the reverse branch of
                            // TimerTick.
                            OneWayFlag2 = true;


                        }
                        else
                        {

                        }
                    }
                    else
                    {
                        TargetPosValue = temp;
                        cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, true);
                        cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                        cmdSendCtrl.WriteCommand(ControlCommand.REPEAT_RUN, false);
                        cmdSendCtrl.WriteCommand(ControlCommand.JOG_START, true);
                        cmdSendCtrl.WriteCommand(ControlCommand.STOPPING_I, true);
                        cmdSendCtrl.WriteCommand(ControlCommand.IMMEDIATE_PAT, false);
                        startFor.IsEnabled = false;
                        startBack.IsEnabled = false;
                        cblist.IsEnabled = false;
                        OneWayFlag2 = true;
                    }
                }

            }
            else
            {
                if (!CheckPositionValue()) return;//Check the forward and negative limit.

                paraCtrl.paraSingleCtrl.SetServoOperationMode(ParaCtrl.OperationMode.PositionMode);
                //repeatflag is a global variable in MainWindow,means the cycle times is infinity
                //but when you set the cyclenumber it will be stop once it arrive the cycles
                MainWindow.GlobalVariables.repeatflag = 1;
                paraCtrl.paraSingleCtrl.SetServoRepeatMode();

                cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, true);
                cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                cmdSendCtrl.WriteCommand(ControlCommand.REPEAT_RUN, true);
                cmdSendCtrl.WriteCommand(ControlCommand.JOG_START, true);
                cmdSendCtrl.WriteCommand(ControlCommand.STOPPING_I, true);
                cmdSendCtrl.WriteCommand(ControlCommand.IMMEDIATE_PAT, false);

                // FlagBackStart keeps the start controls locked until a repeat-mode stop clears it
                // and sets FlagStopNow.
                FlagBackStart = true;
                FlagStopNow = false;
            }
        }
        /// <summary>
        /// Position Mode stop
        /// </summary>
        private void stopPosition_Click(object sender, RoutedEventArgs e)
        {
            // Both branches drop the direction bit of the move that was started and set
            // STOPPING_I.
            if (cblist.SelectedIndex == 0)
            {
                if (FlagForStart)
                {
                    cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                }
                if (FlagBackStart)
                {
                    cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                }
                cmdSendCtrl.WriteCommand(ControlCommand.STOPPING_I, true);
            }
            else
            {
                // The repeat stop also clears the direction flags, sets IMMEDIATE_PAT and raises
                // FlagStopNow, so the next tick unlocks the start controls.
                if (FlagForStart)
                {
                    cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                    FlagForStart = false;
                }
                if (FlagBackStart)
                {
                    cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                    FlagBackStart = false;
                }
                cmdSendCtrl.WriteCommand(ControlCommand.STOPPING_I, true);
                cmdSendCtrl.WriteCommand(ControlCommand.IMMEDIATE_PAT, true);
                FlagStopNow = true;
            }


        }

        /// <summary>
        /// When Enter is pressed, checks the jog speed against 0..5000 r/min and only warns. A
        /// non-number resets the box to 0 and moves the caret to its start.
        /// </summary>
        private void Jog_Vel_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (Convert.ToDouble(Jog_Vel.Text) > 5000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "5000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                    else if (Convert.ToDouble(Jog_Vel.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidIntegerNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                Jog_Vel.Text = "0";
                Jog_Vel.Focus();
                Jog_Vel.SelectionStart = 0;
            }
        }

        /// <summary>
        /// The same check for the jog ramp, using integers 0..3000 ms. A decimal such as "10.5"
        /// makes Convert.ToInt32 throw and resets the box to 0.
        /// </summary>
        private void Jog_Acc_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (Convert.ToInt32(Jog_Acc.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "3000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                    else if (Convert.ToInt32(Jog_Acc.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidIntegerNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                Jog_Acc.Text = "0";
                Jog_Acc.Focus();
                Jog_Acc.SelectionStart = 0;
            }

        }

        /// <summary>
        /// Hold-to-run forward jog. The press checks the speed (0..5000, decimals allowed) and the
        /// ramp (an integer 0..3000), then switches the drive to velocity mode. It uses the single
        /// ramp value for both acceleration and deceleration. Releasing the button stops the motor
        /// in PointPosRunBtn0_MouseUp.
        /// </summary>
        private void PointPosRunBtn0_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                double tryParseJog_Vel;
                int tryParseJog_AccInt;
                bool checkJog_Vel = Double.TryParse(Jog_Vel.Text, out tryParseJog_Vel);
                if (checkJog_Vel)
                {
                    if (Convert.ToDouble(Jog_Vel.Text) > 5000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.JOGVelSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToDouble(Jog_Vel.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.JOGVelSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.JOGVelSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }
                bool checkJog_Acc = int.TryParse(Jog_Acc.Text, out tryParseJog_AccInt);
                if (checkJog_Acc)
                {
                    if (Convert.ToInt32(Jog_Acc.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.JOGVelAccSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToInt32(Jog_Acc.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.JOGVelAccSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.JOGVelAccSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }

                paraCtrl.paraSingleCtrl.SetServoOperationMode(ParaCtrl.OperationMode.VelocityMode);
                // Speed is sent as a percentage of the MotorRSpeed parameter. For example, 800
                // r/min with MotorRSpeed 3000 gives 800 / 3000 × 100 ≈ 26.67.
                cmdSendCtrl.WriteVelocity((float)(Convert.ToDouble(Jog_Vel.Text) / Convert.ToDouble(paraCtrl.MotorRSpeed.ParaValue) * 100));
                paraCtrl.paraSingleCtrl.SetVelocityAcc(Convert.ToInt32(Jog_Acc.Text));
                paraCtrl.paraSingleCtrl.SetVelocityDec(Convert.ToInt32(Jog_Acc.Text));

                // When the button is not yet checked, the reverse bit is cleared before the
                // forward bit is set. When it is already checked, the reverse button is unchecked
                // and the forward bit is dropped instead.
                if (!PointPosRunBtn0.IsChecked)
                {      
                        cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                        cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, true);
                }
                else
                {
                    PointNegRunBtn0.IsChecked = false;
                    cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                }
            }
            catch
            {
                // Any exception here, such as a MotorRSpeed value that is not a number, shows a
                // message and sets the speed box to 0.
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                Jog_Vel.Text = "0";
                Jog_Vel.SelectionStart = 0;
            }
        }

        /// <summary>
        /// Releasing the button clears the forward bit and sends speed 0. Exceptions are swallowed,
        /// so a failed write shows no dialog.
        /// </summary>
        private void PointPosRunBtn0_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                PointPosRunBtn0.IsChecked = false;
                cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                cmdSendCtrl.WriteVelocity(0);
            }
            catch { }
        }

        /// <summary>
        /// Reverse counterpart of PointPosRunBtn0_MouseDown. Here the ramps are written before the
        /// speed, and the button is checked explicitly before the forward bit is cleared and the
        /// reverse bit set.
        /// </summary>
        private void PointNegRunBtn0_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                double tryParseJog_Vel;
                int tryParseJog_AccInt;
                bool checkJog_Vel = Double.TryParse(Jog_Vel.Text, out tryParseJog_Vel);
                if (checkJog_Vel)
                {
                    if (Convert.ToDouble(Jog_Vel.Text) > 5000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.JOGVelSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToDouble(Jog_Vel.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.JOGVelSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.JOGVelSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }
                bool checkJog_Acc = int.TryParse(Jog_Acc.Text, out tryParseJog_AccInt);
                if (checkJog_Acc)
                {
                    if (Convert.ToInt32(Jog_Acc.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.JOGVelAccSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToInt32(Jog_Acc.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.JOGVelAccSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.JOGVelAccSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }
                paraCtrl.paraSingleCtrl.SetServoOperationMode(ParaCtrl.OperationMode.VelocityMode);
                paraCtrl.paraSingleCtrl.SetVelocityAcc(Convert.ToInt32(Jog_Acc.Text));
                paraCtrl.paraSingleCtrl.SetVelocityDec(Convert.ToInt32(Jog_Acc.Text));
                cmdSendCtrl.WriteVelocity((float)(Convert.ToDouble(Jog_Vel.Text) / Convert.ToDouble(paraCtrl.MotorRSpeed.ParaValue) * 100));
                if (!PointNegRunBtn0.IsChecked)
                {
                    PointNegRunBtn0.IsChecked = true;
                    PointPosRunBtn0.IsChecked = false;
                    cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                    cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, true);
                }
                else
                {
                    PointNegRunBtn0.IsChecked = false;
                    cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                Jog_Vel.Text = "0";
                Jog_Vel.SelectionStart = 0;
            }
        }

        /// <summary>
        /// Releasing the button clears the reverse bit and sends speed 0, so this jog runs only
        /// while the button is held.
        /// </summary>
        private void PointNegRunBtn0_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                PointNegRunBtn0.IsChecked = false;
                cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                cmdSendCtrl.WriteVelocity(0);
            }
            catch { }
        }

        /// <summary>
        /// Takes the current position as the lower software limit and writes it with SetMinRange.
        /// If the upper limit was set from this page, the position must be strictly below it, so a
        /// position of 5000 against an upper limit of 5000 is refused. After a write the refresh
        /// event is raised.
        /// </summary>
        private void setfu_Click(object sender, RoutedEventArgs e)
        {
            temp = int.Parse(this.nowlimitSet.Text);
            if (_isSetPlusLimit)
            {
                
                if (temp < int.Parse(this.pluslimitSet.Text))
                {
                    this._limitSet.Text = this.nowlimitSet.Text;
                    this.paraCtrl.paraSingleCtrl.SetMinRange(int.Parse(this._limitSet.Text));

                    _isSetFuLimit = true;
                    WriteToRunRefreshActionEventArgs args = new WriteToRunRefreshActionEventArgs();
                    this.SatrtRefreshEvent(this, args);
                }
                else
                {
                    // A refusal clears _isSetFuLimit, so the next setplus click skips its order
                    // check.
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.RangeSetError2, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    _isSetFuLimit = false;
                }
            }
            else
            {
                this._limitSet.Text = this.nowlimitSet.Text;
                this.paraCtrl.paraSingleCtrl.SetMinRange(int.Parse(this._limitSet.Text));

                _isSetFuLimit = true;
                WriteToRunRefreshActionEventArgs args = new WriteToRunRefreshActionEventArgs();
                this.SatrtRefreshEvent(this, args);
            }
        }

        /// <summary>
        /// Mirror of setfu_Click for the upper limit. If the lower limit was set from this page,
        /// the current position must be strictly above it before SetMaxRange is called.
        /// </summary>
        private void setplus_Click(object sender, RoutedEventArgs e)
        {
            temp = int.Parse(this.nowlimitSet.Text);
            if (_isSetFuLimit)
            {
                if (int.Parse(this._limitSet.Text) < temp)
                {
                    this.pluslimitSet.Text = this.nowlimitSet.Text;
                    this.paraCtrl.paraSingleCtrl.SetMaxRange(int.Parse(this.pluslimitSet.Text));
                    _isSetPlusLimit = true;
                    WriteToRunRefreshActionEventArgs args = new WriteToRunRefreshActionEventArgs();
                    this.SatrtRefreshEvent(this, args);
                }
                else
                {
                    // A refusal clears _isSetPlusLimit, so the next lower-limit click is not
                    // checked against the old upper limit.
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.RangeSetError2, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    _isSetPlusLimit = false;
                }
            }
            else
            {
                this.pluslimitSet.Text = this.nowlimitSet.Text;
                this.paraCtrl.paraSingleCtrl.SetMaxRange(int.Parse(this.pluslimitSet.Text));
                _isSetPlusLimit = true;
                WriteToRunRefreshActionEventArgs args = new WriteToRunRefreshActionEventArgs();
                this.SatrtRefreshEvent(this, args);

            }
        }

        #endregion

        #region Jog Drive

        /// <summary>
        /// When Enter is pressed, warns for values outside 0..5000 r/min. A non-number resets the
        /// box to 0 and puts the caret after the text.
        /// </summary>
        private void tb_PointVelocity_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    if (Convert.ToDouble(tb_PointVelocity.Text) > 5000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "5000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                    else if (Convert.ToDouble(tb_PointVelocity.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                }
                catch
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    tb_PointVelocity.Text = "0";
                    tb_PointVelocity.Focus();
                    tb_PointVelocity.SelectionStart = tb_PointVelocity.Text.Length;
                }
            }
        }

        /// <summary>
        /// Point jog forward. Checks the speed (0..5000) and the point-jog ramps (0..3000), then
        /// writes only the speed percentage; the operation mode and ramps are not written here.
        /// ControlChoiced already set velocity mode when this panel was opened.
        /// </summary>
        private void PointPosRunBtn_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                double tryParseVelocityDouble;
                int tryParseParaPointAccInt, tryParseParaPointDecInt;
                bool checkVelocity = Double.TryParse(tb_PointVelocity.Text, out tryParseVelocityDouble);
                if (checkVelocity)
                {
                    if (Convert.ToDouble(tb_PointVelocity.Text) > 5000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxVelSetError+"5000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToDouble(tb_PointVelocity.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinVelSetError+"0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.VelSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }
                bool checkParaPointAccInt = int.TryParse(paraPointAccInVel.tb_Para.Text, out tryParseParaPointAccInt);
                if (checkParaPointAccInt)
                {
                    if (Convert.ToInt32(paraPointAccInVel.tb_Para.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxAccSetError+"3000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToInt32(paraPointAccInVel.tb_Para.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinAccSetError+"0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.AccSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }

                bool checkParaPointDecInt = int.TryParse(paraPointDecInVel.tb_Para.Text, out tryParseParaPointDecInt);
                if (checkParaPointDecInt)
                {
                    if (Convert.ToInt32(paraPointDecInVel.tb_Para.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxDecSetError+"3000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToInt32(paraPointDecInVel.tb_Para.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinDecSetError + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.DecSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }

                // For example, 500 r/min with MotorRSpeed 3000 gives 16.67 percent.
                cmdSendCtrl.WriteVelocity((float)(Convert.ToDouble(tb_PointVelocity.Text) / Convert.ToDouble(paraCtrl.MotorRSpeed.ParaValue) * 100));
                // A first press checks this button, unchecks the reverse one, clears the reverse
                // bit and then sets forward. A press on a button that is already checked releases
                // it and clears the forward bit.
                if (!PointPosRunBtn.IsChecked)
                {
                    PointPosRunBtn.IsChecked = true;
                    PointNegRunBtn.IsChecked = false;
                    cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                    cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, true);
                }
                else
                {
                    PointPosRunBtn.IsChecked = false;
                    cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                tb_PointVelocity.Text = "0";
            }
        }

        /// <summary>
        /// Releasing the button clears the forward bit and sends speed 0, so the point jog runs
        /// only while the button is held.
        /// </summary>
        private void PointPosRunBtn_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                PointPosRunBtn.IsChecked = false;
                cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                cmdSendCtrl.WriteVelocity(0);
            }
            catch { }
        }

        /// <summary>
        /// If the pointer is released somewhere else, MouseUp may go to another element, so leaving
        /// this button while it is checked stops the jog the same way.
        /// </summary>
        private void PointPosRunBtn_Mouseleave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (PointPosRunBtn.IsChecked)
                {
                    PointPosRunBtn.IsChecked = false;
                    cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                    cmdSendCtrl.WriteVelocity(0);
                }
            }
            catch { }
        }

        /// <summary>
        /// Reverse point jog with the same checks and toggle as the forward handler. An
        /// acceleration that cannot be parsed shows JOGVelAccSetError here rather than AccSetError.
        /// </summary>
        private void PointNegRunBtn_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                double tryParseVelocityDouble;
                int tryParseParaPointAccInt, tryParseParaPointDecInt;
                bool checkVelocity = Double.TryParse(tb_PointVelocity.Text, out tryParseVelocityDouble);
                if (checkVelocity)
                {
                    if (Convert.ToDouble(tb_PointVelocity.Text) > 5000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxVelSetError+"5000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToDouble(tb_PointVelocity.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinVelSetError+"0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.VelSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }
                bool checkParaPointAccInt = int.TryParse(paraPointAccInVel.tb_Para.Text, out tryParseParaPointAccInt);
                if (checkParaPointAccInt)
                {
                    if (Convert.ToInt32(paraPointAccInVel.tb_Para.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxAccSetError+"3000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToInt32(paraPointAccInVel.tb_Para.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinAccSetError+"0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.JOGVelAccSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }

                bool checkParaPointDecInt = int.TryParse(paraPointDecInVel.tb_Para.Text, out tryParseParaPointDecInt);
                if (checkParaPointDecInt)
                {
                    if (Convert.ToInt32(paraPointDecInVel.tb_Para.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxDecSetError+"3000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToInt32(paraPointDecInVel.tb_Para.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinDecSetError+"0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.DecSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }
                cmdSendCtrl.WriteVelocity((float)(Convert.ToDouble(tb_PointVelocity.Text) / Convert.ToDouble(paraCtrl.MotorRSpeed.ParaValue) * 100));
                if (!PointNegRunBtn.IsChecked)
                {
                    PointNegRunBtn.IsChecked = true;
                    PointPosRunBtn.IsChecked = false;
                    cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                    cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, true);
                }
                else
                {
                    PointNegRunBtn.IsChecked = false;
                    cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                tb_PointVelocity.Text = "0";
            }
        }

        private void PointNegRunBtn_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                PointNegRunBtn.IsChecked = false;
                cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                cmdSendCtrl.WriteVelocity(0);
            }
            catch { }
        }

        /// <summary>
        /// Leaving the reverse button while it is checked clears the reverse bit and sends speed 0.
        /// </summary>
        private void PointNegRunBtn_Mouseleave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (PointNegRunBtn.IsChecked)
                {
                    PointNegRunBtn.IsChecked = false;
                    cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                    cmdSendCtrl.WriteVelocity(0);
                }
            }
            catch { }
        }

        #endregion

        #region Velocity Mode

        /// <summary>
        /// When Enter is pressed, warns for values outside 0..200 and then rewrites the box with
        /// one decimal, so "50" becomes "50.0". An invalid entry is set to "0" in the catch and
        /// then shown as "0.0".
        /// </summary>
        private void tb_Velocity_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    if (Convert.ToDouble(tb_Velocity.Text) > 200)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "200", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                    else if (Convert.ToDouble(tb_Velocity.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                }
                catch
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    tb_Velocity.Text = "0";
                    tb_Velocity.Focus();
                    tb_Velocity.SelectionStart = tb_Velocity.Text.Length;
                }
                tb_Velocity.Text = Convert.ToDouble(tb_Velocity.Text).ToString("F1");
            }
        }

        /// <summary>
        /// Velocity mode runs at the tb_Velocity value, limited to 0..200 and passed to
        /// WriteVelocity unchanged, unlike the jog handlers that convert r/min to a percentage. The
        /// ramps are checked as integers 0..3000 but are not written here.
        /// </summary>
        private void VelRunBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double tryParseVelocity;
                int tryParseParaVelAccInt, tryParseParaVelDecInt;
                bool checkVelocity = Double.TryParse(tb_Velocity.Text, out tryParseVelocity);
                if (checkVelocity)
                {
                    if (Convert.ToDouble(tb_Velocity.Text) > 200)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxVelSetError + "200", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToDouble(tb_Velocity.Text) < 0 )
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinVelSetError+"0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.VelSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }
                bool checkParaAccInVelInt = int.TryParse(paraAccInVel.tb_Para.Text, out tryParseParaVelAccInt);
                if (checkParaAccInVelInt)
                {
                    if (Convert.ToInt32(paraAccInVel.tb_Para.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxAccSetError+"3000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToInt32(paraAccInVel.tb_Para.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinAccSetError+"0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.AccSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }

                bool checkParaDecInVelInt = int.TryParse(paraDecInVel.tb_Para.Text, out tryParseParaVelDecInt);
                if (checkParaDecInVelInt)
                {
                    if (Convert.ToInt32(paraDecInVel.tb_Para.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxDecSetError+"3000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToInt32(paraDecInVel.tb_Para.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinDecSetError+"0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.DecSetError , EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }

                // The two radio buttons give the direction. With neither checked, no direction bit
                // changes and only the speed is written.
                if (PosVelBtn.IsChecked == true)
                {
                    cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                    cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, true);
                }
                else
                {
                    if (NegVelBtn.IsChecked == true)
                    {
                        cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                        cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, true);
                    }
                    else
                    {
                    }
                }
                // The box is rounded to one decimal before sending, so 12.34 is shown as 12.3 and
                // 12.3 is sent after the direction bits.
                tb_Velocity.Text = Convert.ToDouble(tb_Velocity.Text).ToString("F1");
                cmdSendCtrl.WriteVelocity((float)Convert.ToDouble(tb_Velocity.Text));
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                tb_Velocity.Focus();
                tb_Velocity.SelectionStart = tb_Velocity.Text.Length;
            }
        }

        private void slider_Velocity_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Stopping only sets the speed to 0. The direction bits set by VelRunBtn_Click stay as
        /// they were.
        /// </summary>
        private void VelStopBtn_Click(object sender, RoutedEventArgs e)
        {
            cmdSendCtrl.WriteVelocity(0);
        }

        #endregion

        #region Torque Mode

        /// <summary>
        /// When Enter is pressed, warns for values outside 0..100 percent. A non-number resets the
        /// box to 0.
        /// </summary>
        private void tb_Torque_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    if (Convert.ToDouble(tb_Torque.Text) > 100)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "100", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                    else if (Convert.ToDouble(tb_Torque.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                }
                catch
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    tb_Torque.Text = "0";
                    tb_Torque.Focus();
                    tb_Torque.SelectionStart = tb_Torque.Text.Length;
                }
            }
        }

        /// <summary>
        /// Integer check from 0 to 3000. A non-integer resets the box to 1200, not to 0 as the
        /// other boxes do.
        /// </summary>
        private void tb_TorqueSpdLimit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    if (Convert.ToInt32(tb_SpeedLimit.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "3000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                    else if (Convert.ToInt32(tb_SpeedLimit.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    }
                }
                catch
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidIntegerNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    tb_SpeedLimit.Text = "1200";
                    tb_SpeedLimit.Focus();
                    tb_SpeedLimit.SelectionStart = tb_SpeedLimit.Text.Length;
                }
            }
        }

        /// <summary>
        /// Works in two stages. The first checks torque 0..100 and the speed limit 0..3000 and
        /// writes the speed limit, returning on any failure. The second writes the torque and sets
        /// the direction, so no torque is sent unless the first stage succeeds.
        /// </summary>
        private void TorqueRunBtn_Click(object sender, RoutedEventArgs e)
        {
            //check the inputing is valid or not
            try
            {
                double tryParseTorque;
                int tryParseParaSpeed;
                bool checkTorque = Double.TryParse(tb_Torque.Text, out tryParseTorque);
                if (checkTorque)
                {
                    if (Convert.ToDouble(tb_Torque.Text) > 100)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxTorqueSetError + "100", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToDouble(tb_Torque.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinTorqueSetError+"0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.TorqueSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }
                bool checkParaLmt = int.TryParse(tb_SpeedLimit.Text, out tryParseParaSpeed);
                if (checkParaLmt)
                {
                    if (Convert.ToInt32(tb_SpeedLimit.Text) > 3000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxVelSetError+"3000", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                    if (Convert.ToInt32(tb_SpeedLimit.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinVelSetError+"0", EDialogTheme.INFO, ResourceString.OKButtonText, "");
                        return;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.TorqueVelSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                    return;
                }
                paraCtrl.paraSingleCtrl.SetTorqSpeedLimit(Convert.ToInt32(tb_SpeedLimit.Text));
            }
            catch
            {
                // A failure in the first stage resets the speed-limit box to 0 and returns before
                // any torque is written.
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidIntegerNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                tb_SpeedLimit.Text = "0";
                tb_SpeedLimit.Focus();
                tb_SpeedLimit.SelectionStart = 0;
                return;
            }

            //control the torquemode
            try
            {
                cmdSendCtrl.WriteTorque((float)Convert.ToDouble(tb_Torque.Text));
                // With neither direction button checked, the torque value is written but no
                // direction bit changes.
                if (PosTorqueBtn.IsChecked == true)
                {
                    cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
                    cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, true);
                }
                else if (NegTorqueBtn.IsChecked == true)
                {
                    cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
                    cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, true);
                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "");
                tb_Torque.Text = "0";
                tb_Torque.Focus();
                tb_Torque.SelectionStart = 0;
            }
        }

        /// <summary>
        /// Clears the direction bit of whichever torque direction button is checked, then sends
        /// torque 0 and velocity 0.
        /// </summary>
        private void StopTorqueBtn_Click(object sender, RoutedEventArgs e)
        {
            if (PosTorqueBtn.IsChecked == true)
                cmdSendCtrl.WriteCommand(ControlCommand.P_ACTION_START, false);
            if (NegTorqueBtn.IsChecked == true)
                cmdSendCtrl.WriteCommand(ControlCommand.N_ACTION_START, false);
            cmdSendCtrl.WriteTorque(0);
            cmdSendCtrl.WriteVelocity(0);
        }

        private void slider_Torque_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        #endregion

        
        #region Advanced

        private void ResetErrBtn_Click(object sender, RoutedEventArgs e)
        {
            // Fault clearing is sent only while the drive's command channel is the PC monitor
            // channel. Otherwise an error dialog says that control lies with the host and nothing
            // is written.
            ParaCtrl.CMDChannel checkCMDChannel = App.ProtocolUpLayerMan1.paraCtrl.paraSingleCtrl.GetServoCMDChannel();
            if (checkCMDChannel != ParaCtrl.CMDChannel.PCMonitorCH)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, ResourceString.ControlAtHost, EDialogTheme.ERROR, ResourceString.OKButtonText, "");
            }
            else
                cmdSendCtrl.WriteCommand(ControlCommand.ALARM_CLEAR, true);
        }

        private void SelfLearningRunBtn_Click(object sender, RoutedEventArgs e)
        {
            // The order is: user confirmation, then a selected option and a command controller
            // must exist, then the request is refused while the servo is enabled.
            bool valRet = ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.IfNotSelfLearning, EDialogTheme.INFO, ResourceString.OKButtonText, ResourceString.Cancel);
            if (valRet == false) return;
            if (cb_SelfLearning.SelectedIndex==-1 || cmdSendCtrl==null)
            {
                return;
            }
            try
            {
                if (App.ProtocolUpLayerMan1.statReadCtrl.Enable)  // Disable Servo Enable
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.DisableServo, EDialogTheme.INFO, ResourceString.OKButtonText);
                }
                else
                {
                    // The selected item's Index (its SelectedValuePath) is written as the option
                    // before SELF_LEARNING is set.
                    cmdSendCtrl.WriteSelflearningOption(Convert.ToInt32(cb_SelfLearning.SelectedValue));
                    cmdSendCtrl.WriteCommand(ControlCommand.SELF_LEARNING, true);
                }
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Stopping auto-tuning writes option 0 with the same SELF_LEARNING command. It also resets
        /// the tick count so TimerTick shows no completion prompt.
        /// </summary>
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            if (cb_SelfLearning.SelectedIndex == -1 || cmdSendCtrl == null)
            {
                return;
            }
            cmdSendCtrl.WriteSelflearningOption(0);
            cmdSendCtrl.WriteCommand(ControlCommand.SELF_LEARNING, true);
            checkSelflearningCheck = 0;
        }


        /// <summary>
        /// Connected to MouseDown in the XAML, so it acts on press. The brake command goes first,
        /// then the UI thread sleeps 300 ms before servo-off, and the page does not respond during
        /// that pause.
        /// </summary>
        private void EStopBtn_Click(object sender,RoutedEventArgs e)
        {
            App.ProtocolUpLayerMan1.cmdSendCtrl.WriteCommand(ControlCommand.BRAKE_ON, true);
            System.Threading.Thread.Sleep(300);
            App.ProtocolUpLayerMan1.cmdSendCtrl.WriteCommand(ControlCommand.SERVO_ON, false);
            EStopflag = true;
        }

        private void UpdateSelfLearningComboBox()
        {
            // ItemsSource is cleared first because assigning the same list instance again would
            // not regenerate the items. Index becomes the value and Comment the displayed text.
            cb_SelfLearning.ItemsSource = null;
            cb_SelfLearning.ItemsSource = selfLearningCtrl.slInfoList;
            cb_SelfLearning.SelectedValuePath = "Index";
            cb_SelfLearning.DisplayMemberPath = "Comment";
            // Selecting the first item when the list is not empty gives SelfLearningRunBtn_Click a
            // selection to use.
            if (cb_SelfLearning.Items.Count > 0)
            {
                cb_SelfLearning.SelectedIndex = 0;
            }
        }

        #endregion

        private void cbValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events that only remove items are ignored. A new selection writes its index to the
            // drive as the velocity type.
            if (e.AddedItems.Count > 0)
            {
                paraCtrl.paraSingleCtrl.SetVelocityType(paraVelPType.cbValue.SelectedIndex);
            }
        }

        #region 控制模式选择

        /// <summary>
        /// Shared Click handler for all six mode buttons. It forces the clicked button checked,
        /// writes speed 0, re-links the velocity-type item and reloads the auto-tuning list. Then
        /// the Tag (1..6) chooses the mode switch and which single panel is shown.
        /// </summary>
        private void ControlChoiced(object sender, RoutedEventArgs e)
        {
            RadioButton currentRadioBtn = (RadioButton)sender;
            currentRadioBtn.IsChecked = true;

            // 获取当前被切换的按钮属性值
            Panel panel = VisualTreeHelper.GetParent(currentRadioBtn) as Panel;
            int indexOfPanel = panel.Children.IndexOf(currentRadioBtn);



            indexOfPanel = this.flagnowmodel;
            cmdSendCtrl.WriteVelocity(0);


            int intcheck;
            // A Tag that is not numeric leaves intcheck at 0, which falls to the default case and
            // hides every panel.
            Int32.TryParse(currentRadioBtn.Tag.ToString(), out intcheck);
            paraVelPType.ParaLink(paraCtrl.ParaVelType);
            paraVelPType.lbName.Padding = new Thickness(0, 0, 0, 0);
            UpdateSelfLearningComboBox();
            switch (intcheck)
            {
                case 1:// Position
                    // Switching to positioning from velocity mode is allowed only when the drive's
                    // set speed is 0. Otherwise a message appears and the button of the last shown
                    // mode is checked again, which unchecks this one because the mode buttons
                    // share one panel.
                    ParaCtrl.OperationMode ParaCtrlContrl = this.paraCtrl.paraSingleCtrl.GetServoOperationMode();
                    if (ParaCtrlContrl == ParaCtrl.OperationMode.VelocityMode)
                    {
                        if (App.ProtocolUpLayerMan1.statReadCtrl.ShowSetRPM == 0)
                        {
                            this.paraCtrl.paraSingleCtrl.SetServoOperationMode(ParaCtrl.OperationMode.PositionMode);

                            // Reloads the limit boxes so the positioning panel opens with the
                            // drive's current limits.
                            RefreashParaList();

                            PosStackPanel.Visibility = Visibility.Visible;
                            PointStackPanel.Visibility = Visibility.Collapsed;
                            VelStackPanel.Visibility = Visibility.Collapsed;
                            TorqStackPanel.Visibility = Visibility.Collapsed;
                            SelfLearningPanel.Visibility = Visibility.Collapsed;
                            flagnowmodel = 0;
                        }
                        else
                        {
                            ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.NowVelModeAndVelNotZero, EDialogTheme.WARNING, ResourceString.OK, ResourceString.No);
                            if (flagnowmodel == 1)
                            {
                                this.PointCheckBtn.IsChecked = true;
                            }
                            if (flagnowmodel == 2)
                            {
                                this.VelCheckBtn.IsChecked = true;
                            }
                            if (flagnowmodel == 4)
                            {
                                this.SelfTuningBtn.IsChecked = true;
                            }
                            if (flagnowmodel == 3)
                            {
                                this.TorqCheckBtn.IsChecked = true;
                            }
                        }
                    }
                    else
                    {
                        this.paraCtrl.paraSingleCtrl.SetServoOperationMode(ParaCtrl.OperationMode.PositionMode);

                        RefreashParaList();

                        PosStackPanel.Visibility = Visibility.Visible;
                        PointStackPanel.Visibility = Visibility.Collapsed;
                        VelStackPanel.Visibility = Visibility.Collapsed;
                        TorqStackPanel.Visibility = Visibility.Collapsed;
                        SelfLearningPanel.Visibility = Visibility.Collapsed;
                        flagnowmodel = 0;

                    }
                    break;

                case 2:// JOG
                    // The warning prompt appears only while connected. Its answer decides whether
                    // velocity mode is set and the point-jog panel shown, and answering No
                    // unchecks the button.
                    if (App.CommLayer.IsConnect)
                    {
                        //控制前的安全提示
                        this.controlresult = ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.PointRunWarning, EDialogTheme.WARNING, ResourceString.OK, ResourceString.No);
                    }
                    if (controlresult == true)
                    {
                        this.paraCtrl.paraSingleCtrl.SetServoOperationMode(ParaCtrl.OperationMode.VelocityMode);
                        PointStackPanel.Visibility = Visibility.Visible;
                        VelStackPanel.Visibility = Visibility.Collapsed;
                        TorqStackPanel.Visibility = Visibility.Collapsed;
                        PosStackPanel.Visibility = Visibility.Collapsed;
                        SelfLearningPanel.Visibility = Visibility.Collapsed;
                    
                        flagnowmodel = 1;

                   }
                    else
                    {
                        currentRadioBtn.IsChecked = false;
                    }

                    break;

                // Same confirm-then-switch pattern as point jog. Both set velocity mode; they
                // differ only in the visible panel and in flagnowmodel, 2 here instead of 1.
                case 3://Velocity
                    if (App.CommLayer.IsConnect)
                    {
                        //控制前的安全提示
                        this.controlresult = ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.VelocityRunWarning, EDialogTheme.WARNING, ResourceString.OK, ResourceString.No);
                    }
                    if (controlresult == true)
                    {
                        this.paraCtrl.paraSingleCtrl.SetServoOperationMode(ParaCtrl.OperationMode.VelocityMode);
                        PointStackPanel.Visibility = Visibility.Collapsed;
                        VelStackPanel.Visibility = Visibility.Visible;
                        TorqStackPanel.Visibility = Visibility.Collapsed;
                        PosStackPanel.Visibility = Visibility.Collapsed ;
                        SelfLearningPanel.Visibility = Visibility.Collapsed;
                        flagnowmodel = 2;
                    }
                    else
                    {
                        currentRadioBtn.IsChecked = false;
                    }
                    break;

                // Confirm, then set torque mode, show the torque panel and record 3 in
                // flagnowmodel.
                case 4://Torque
                    if (App.CommLayer.IsConnect)
                    {
                        //控制前的安全提示
                        this.controlresult = ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.TorqueRunWarning, EDialogTheme.WARNING, ResourceString.OK, ResourceString.No);
                    }

                    if (controlresult == true)
                    {
                        this.paraCtrl.paraSingleCtrl.SetServoOperationMode(ParaCtrl.OperationMode.TorqueMode);
                        PointStackPanel.Visibility = Visibility.Collapsed;
                        VelStackPanel.Visibility = Visibility.Collapsed;
                        TorqStackPanel.Visibility = Visibility.Visible;
                        PosStackPanel.Visibility = Visibility.Collapsed;
                        SelfLearningPanel.Visibility = Visibility.Collapsed;
                        flagnowmodel = 3;
                    }
                    else
                    {
                        currentRadioBtn.IsChecked = false;
                    }
                    break;

                // Auto-tuning only shows its panel and does not change the drive mode.
                // SelfLearningRunBtn_Click later requires the servo to be disabled.
                case 5:// Self Leaning
                    SelfLearningPanel.Visibility = Visibility.Visible;
                    PointStackPanel.Visibility = Visibility.Collapsed;
                    VelStackPanel.Visibility = Visibility.Collapsed;
                    TorqStackPanel.Visibility = Visibility.Collapsed;
                    PosStackPanel.Visibility = Visibility.Collapsed;
                    flagnowmodel = 4;
                    break;

                // Advanced changes no panel, so whatever was visible stays visible, although speed
                // 0 was still written above.
                case 6://Advanced
                    break;
                default:
                    SelfLearningPanel.Visibility = Visibility.Collapsed;
                    VelStackPanel.Visibility = Visibility.Collapsed;
                    TorqStackPanel.Visibility = Visibility.Collapsed;
                    PointStackPanel.Visibility = Visibility.Collapsed;
                    PosStackPanel.Visibility = Visibility.Collapsed;
                    break;
            }



        }


        #endregion

        /// <summary>
        /// Ends a repeat run by clearing REPEAT_RUN and then setting STOPPING_I.
        /// </summary>
        private void RepeatRunBtn_Unchecked(object sender, RoutedEventArgs e)
        {

            cmdSendCtrl.WriteCommand(ControlCommand.REPEAT_RUN, false);
            cmdSendCtrl.WriteCommand(ControlCommand.STOPPING_I, true);
        }

        private void PosRunBtn_Checked(object sender, RoutedEventArgs e)
        {
            repeatPos = true;
        }

        private void NegRunBtn_Checked(object sender, RoutedEventArgs e)
        {
            repeatPos = false;
        }

        /// <summary>
        /// Moving the mouse over the positioning panel re-reads the lower (0x6407) and upper
        /// (0x6406) limit entries from the shared parameter list. The boxes are reloaded only when
        /// either value differs from their text.
        /// </summary>
        private void PosStackPanel_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            nowList = App.ProtocolUpLayerMan1.paraCtrl.ParaList;
            if (nowList != null && nowList.Count > 0)
            {
                foreach (var item in nowList)
                {
                    if (item.ParaIndex.paraInd == 0x6407)
                    {
                        this.minLimitValue = Convert.ToInt32(item.ParaValue);
                    }
                    else if(item.ParaIndex.paraInd == 0x6406)
                    {
                        this.maxLimitValue = Convert.ToInt32(item.ParaValue);
                    }
                }
                // Both boxes are compared as integers, and one mismatch is enough to reload both
                // through RefreashParaList.
                if (this.minLimitValue != Convert.ToInt32(_limitSet.Text) ||
                    this.maxLimitValue != Convert.ToInt32(pluslimitSet.Text))
                {
                    RefreashParaList();
                }
            }
            
        }
    }
}
