/*
 * Runs the drive's one-click auto-tuning and mirrors its progress. The constructor fills the value
 * boxes from the parameter list and disables everything. The owner then calls TimerTick with the
 * status reader: it enables start and stopEM only when the drive is enabled and both shared write
 * flags are set, shows live speed, inertia ratio and stiffness, and maps the reported tune step
 * onto one of seven step buttons. start_Click sets position mode and the adjust mode, arms a
 * one-shot result dialog, and clears the write flags. When the step reaches 10 or 11, one dialog
 * is shown, and the page either flags completion for a running sample or re-reads parameters and
 * raises startRefreshEvent. StopE_Click sends the EMStop command.
 */
using GaldeVik.GeneralService;
using GaldeVik.MenuTabControl;
using GaldeVik.MenuTabFrame;
using GaldeVik.PageEvent;
using GaldeVik.Properties;
using GaldeVik.Protocol;
using GaldeVik.Protocol.ParaCtrl;
using GaldeVik.ServoControls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GaldeVik.GainAdjust
{
    /// <summary>
    /// Tune.xaml 的交互逻辑
    /// </summary>
    public partial class Tune : Page
    {
        /// <summary>
        /// Taken from App.ProtocolUpLayerMan1 in the constructor.
        /// </summary>
        private ParaControl myparaControl;
        private CommandSend mycmdSendCtrl;
        private StatusRead mystatReadCtrl;
        private RunningTabCtrl m_RunningTabCtrl;
        private ParameterSetting myparameterSetting;
        private ParasSettingTabCtrl m_parasettingtabctrl;
        private SampleTabCtrl m_SampleTabCtrl;
        /// <summary>
        /// Static and shared across pages; set true here only when tuning ends while the channel is
        /// sampling, in place of the immediate parameter re-read.
        /// </summary>
        public static class GlobalVarAutoFinishFlag
        {
            public static bool FinishFlag;
        }


        public event Mode1CheckedEventHandler SatrtCheckedEvent;
  
        public event TuneRefreshRunEventHaneler startRefreshEvent;

        private bool startFlag = false;

        /// <summary>
        /// Set to 9 when step 10 is seen and to 10 when step 11 is seen.
        /// </summary>
        private int resFlag = 0;

        /// <summary>
        /// Kept as a string and compared as text; "-1" matches no step branch, so it falls through
        /// to s1.
        /// </summary>
        private string tunestepvalue = "-1";

        /// <summary>
        /// A value of 1 arms the one-shot result dialog, and showing the dialog moves it to 2 so
        /// later ticks skip it. It starts at 0, so a drive already at step 10 or 11 when the page
        /// opens shows no dialog until start is pressed.
        /// </summary>
        private int showtimes = 0;

        public Tune()
        {
            InitializeComponent();
            myparaControl = App.ProtocolUpLayerMan1.paraCtrl as ParaControl;
            mycmdSendCtrl = App.ProtocolUpLayerMan1.cmdSendCtrl;
            mystatReadCtrl = App.ProtocolUpLayerMan1.statReadCtrl;

            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null &&
                App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
            {
                ParaLink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);//初始化参数
            }
            // The value boxes are disabled here, and TimerTick never re-enables them; only their
            // text changes.
            speedcommandvalue.IsEnabled = false;
            speedfeedbackvalue.IsEnabled = false;
            interratiovalue.IsEnabled = false;
            stiffnessvalue.IsEnabled = false;
            start.IsEnabled = false;
            stopEM.IsEnabled = false;
            s1.IsEnabled = false;
            s2.IsEnabled = false;
            s3.IsEnabled = false;
            s4.IsEnabled = false;
            s5.IsEnabled = false;
            s6.IsEnabled = false;
            s7.IsEnabled = false;

        }


        private int counter = 0;
        public void TimerTick(StatusRead shStat)
        {
            if (mystatReadCtrl.Enable)
            {
                // Start and stop both need Write1 and Write2 to be true; start_Click clears both,
                // so start stays disabled after a run until both are set again.
                if (ParasSettingTabCtrl.GlobalVarWriteFlag.Write2 && ParasSettingTabCtrl.GlobalVarWriteFlag.Write1)
                {
                    start.IsEnabled = true;
                    stopEM.IsEnabled = true;
                }
                else
                {
                    start.IsEnabled = false;
                    stopEM.IsEnabled = false;
                }
            }
            else
            {
                start.IsEnabled = false;
                stopEM.IsEnabled = false;
            }


            // Without login or connection, the else branch disables the step buttons and start,
            // and leaves stopEM as the gate above set it.
            if (GlobalPara.HasLogin && App.CommLayer.IsConnect)
            {
                speedcommandvalue.Text = shStat.ShowSetRPM.ToString();
                speedfeedbackvalue.Text = shStat.ShowMotorRPM.ToString();
                interratiovalue.Text = shStat.ShowInteriaRatio.ToString();
                stiffnessvalue.Text = shStat.ShowStiff.ToString();
                tunestepvalue = shStat.ShowTuneStep.ToString();

                // Step 0 and unknown steps leave start and stopEM as the gate set them; every step
                // from 1 to 11 forces start off and stopEM on, even when the drive is not enabled.
                if (tunestepvalue == "0")
                {
                    s1.IsEnabled = true;
                    s2.IsEnabled = false;
                    s3.IsEnabled = false;
                    s4.IsEnabled = false;
                    s5.IsEnabled = false;
                    s6.IsEnabled = false;
                    s7.IsEnabled = false;
                }
                else if (tunestepvalue == "1")
                {
                    s1.IsEnabled = false;
                    s2.IsEnabled = true;
                    s3.IsEnabled = false;
                    s4.IsEnabled = false;
                    s5.IsEnabled = false;
                    s6.IsEnabled = false;
                    s7.IsEnabled = false;
                    start.IsEnabled = false;
                    stopEM.IsEnabled = true;
                }
                else if (tunestepvalue == "2" || tunestepvalue == "3")
                {
                    s1.IsEnabled = false;
                    s2.IsEnabled = false;
                    s3.IsEnabled = true;
                    s4.IsEnabled = false;
                    s5.IsEnabled = false;
                    s6.IsEnabled = false;
                    s7.IsEnabled = false;
                    start.IsEnabled = false;
                    stopEM.IsEnabled = true;
                }
                else if (tunestepvalue == "4")
                {
                    s1.IsEnabled = false;
                    s2.IsEnabled = false;
                    s3.IsEnabled = false;
                    s4.IsEnabled = true;
                    s5.IsEnabled = false;
                    s6.IsEnabled = false;
                    s7.IsEnabled = false;
                    start.IsEnabled = false;
                    stopEM.IsEnabled = true;
                }
                else if (tunestepvalue == "5")
                {
                    s1.IsEnabled = false;
                    s2.IsEnabled = false;
                    s3.IsEnabled = false;
                    s4.IsEnabled = false;
                    s5.IsEnabled = true;
                    s6.IsEnabled = false;
                    s7.IsEnabled = false;
                    start.IsEnabled = false;
                    stopEM.IsEnabled = true;
                }
                else if (tunestepvalue == "6" || tunestepvalue == "7" || tunestepvalue == "8" || tunestepvalue == "9")
                {
                    s1.IsEnabled = false;
                    s2.IsEnabled = false;
                    s3.IsEnabled = false;
                    s4.IsEnabled = false;
                    s5.IsEnabled = false;
                    s6.IsEnabled = true;
                    s7.IsEnabled = false;
                    start.IsEnabled = false;
                    stopEM.IsEnabled = true;
                }
                else if (tunestepvalue == "10")
                {
                    s1.IsEnabled = false;
                    s2.IsEnabled = false;
                    s3.IsEnabled = false;
                    s4.IsEnabled = false;
                    s5.IsEnabled = false;
                    s6.IsEnabled = false;
                    s7.IsEnabled = true;
                    start.IsEnabled = false;
                    stopEM.IsEnabled = true;
                    resFlag = 9;

                    // Shown once per start press. For example, after start sets showtimes to 1,
                    // the first tick at step 10 shows the dialog and makes it 2, and later ticks
                    // take the return branch.
                    if (showtimes == 1)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                                                                ResourceString.SuccessAutoAdjust,
                                                                EDialogTheme.INFO,
                                                                ResourceString.OKButtonText, "", false, false);
                        showtimes++;
                        // While sampling, the re-read is skipped and only FinishFlag is raised;
                        // otherwise parameters are re-read before subscribers are told to refresh.
                        if (App.ProtocolUpLayerMan1.channelCtrl.IsSampling)
                        {
                            GlobalVarAutoFinishFlag.FinishFlag = true;
                        }
                        else
                        {
                            myparaControl.ReadMultiParameters(true, null);
                            startRefreshEvent?.Invoke(this, new TuneToRunActionEventArgs());
                        }
                    }
                    else
                    {
                        // Ends the tick early; the UI changes above have already been applied.
                        return;
                    }
                    
                }
                else if (tunestepvalue == "11")
                {
                    s1.IsEnabled = false;
                    s2.IsEnabled = false;
                    s3.IsEnabled = false;
                    s4.IsEnabled = false;
                    s5.IsEnabled = false;
                    s6.IsEnabled = false;
                    s7.IsEnabled = true;
                    start.IsEnabled = false;
                    stopEM.IsEnabled = true;
                    // Mirrors the step 10 branch but reports failure and records 10.
                    resFlag = 10;

                    if (showtimes == 1)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                                                                ResourceString.FailAutoAdjust,
                                                                EDialogTheme.INFO,
                                                                ResourceString.OKButtonText, "", false, false);
                        showtimes++;
                        if (App.ProtocolUpLayerMan1.channelCtrl.IsSampling)
                        {
                            GlobalVarAutoFinishFlag.FinishFlag = true;
                        }
                        else
                        {

                            myparaControl.ReadMultiParameters(true, null);
                            startRefreshEvent?.Invoke(this, new TuneToRunActionEventArgs());
                        }
                        
                    }
                    else
                    {
                        return;
                    }

                }
                else
                {
                    // Any value outside 0–11, including the initial "-1", lights s1.
                    s1.IsEnabled = true;
                    s2.IsEnabled = false;
                    s3.IsEnabled = false;
                    s4.IsEnabled = false;
                    s5.IsEnabled = false;
                    s6.IsEnabled = false;
                    s7.IsEnabled = false;
                }
            }
            else
            {
                speedcommandvalue.IsEnabled = false;
                speedfeedbackvalue.IsEnabled = false;
                interratiovalue.IsEnabled = false;
                stiffnessvalue.IsEnabled = false;
                start.IsEnabled = false;

                s1.IsEnabled = false;
                s2.IsEnabled = false;
                s3.IsEnabled = false;
                s4.IsEnabled = false;
                s5.IsEnabled = false;
                s6.IsEnabled = false;
                s7.IsEnabled = false;
            }
           
        }

        public void RefreashParaList()
        {
            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null &&
                App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
            {
                ParaLink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
            }
        }

        /// <summary>
        /// Fills the boxes from fixed indices: 0x8101 into the speed command, 0x6301 into the
        /// inertia ratio, and 0x6302 into stiffness. Other entries are ignored, and a later
        /// duplicate overwrites the text.
        /// </summary>
        public void ParaLink(List<ParaCtrl.ParaDef> paraList)
        {
            foreach (ParaCtrl.ParaDef tempItem in paraList)
            {
                if (tempItem.ParaIndex.paraInd == 0x8101)
                    speedcommandvalue.Text = tempItem.ParaValue;
                else if (tempItem.ParaIndex.paraInd == 0x6301)
                    interratiovalue.Text = tempItem.ParaValue;
                else if (tempItem.ParaIndex.paraInd == 0x6302)
                    stiffnessvalue.Text = tempItem.ParaValue;
            }
        }


        /// <summary>
        /// Refused with a warning when the drive is not enabled; the Yes/No choice in that dialog
        /// is not used.
        /// </summary>
        private void start_Click(object sender, RoutedEventArgs e)
        {
            if (!mystatReadCtrl.Enable)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Warning,
                                                           ResourceString.PleaseEnableFirst,
                                                           EDialogTheme.WARNING,
                                                           ResourceString.Yes, ResourceString.No, false, false);
                return;
            }

            else
            {
                // Operation mode is set to position mode before the adjust mode is written; the
                // adjust mode comes from ParameterSetting.GlobalVar.ModeSet cast to int.
                myparaControl.paraSingleCtrl.SetServoOperationMode(ParaCtrl.OperationMode.PositionMode);
                int tempModeSet = (int)ParameterSetting.GlobalVar.ModeSet;
                myparaControl.paraSingleCtrl.SetAdjustMode(tempModeSet);
                startFlag = true;

                // Re-arms the one-shot result dialog and resets the step to "-1", so a finished
                // step from the previous run does not count until the drive reports it again.
                showtimes = 1;
                tunestepvalue = "-1";
                // 标志写入参数1、参数2均未完成
                ParasSettingTabCtrl.GlobalVarWriteFlag.Write1 = false;
                // With both flags false, the next TimerTick disables start.
                ParasSettingTabCtrl.GlobalVarWriteFlag.Write2 = false;

                //标志一键调谐流程启动完成
                ParasSettingTabCtrl.GlobalVarWriteFlag.FinishAutoFlag = true;
            }
        }

        /// <summary>
        /// Sends EMStop without checking whether the drive is enabled; any exception from the write
        /// is shown as a warning with its message.
        /// </summary>
        private void StopE_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                App.ProtocolUpLayerMan1.cmdSendCtrl.WriteCommand(ControlCommand.EMStop, false);
            }
            catch (Exception ex)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Warning,
                                                            ex.Message,
                                                            EDialogTheme.WARNING,
                                                            ResourceString.Yes, ResourceString.No, false, false);
            }
        }
    }
}
