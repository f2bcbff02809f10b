/*
 * Hosts a four-step gain-tuning wizard in one frame: limit setting, parameter setting, tuning and
 * result confirmation, shown one at a time by selectedIndex 0 to 3. Previous and Next move the
 * index, and PageChanges swaps the frame content, sets the title from resources and refreshes the
 * shown page. Reaching the result page can start an automatic upload when the tune page has set
 * its finish flag. TimerTick is called from outside; it forwards the drive status to every page
 * and then recomputes the three navigation buttons from login, connection, the shared write flags
 * and the reported tune step, which overrides what PageChanges set. Connection start and close
 * events from App.CommLayer enable or disable the input controls of every page on the UI thread.
 */
using GaldeVik.GeneralService;
using GaldeVik.PageEvent;
using GaldeVik.Properties;
using GaldeVik.ServoControls;
using System;
using System.Windows;
using System.Windows.Controls;
using log4net;
using GaldeVik.Protocol;
using GaldeVik.MenuTabFrame;
using GaldeVik.MenuTabControl;

namespace GaldeVik.GainAdjust
{
    /// <summary>
    /// ParasSettingTabCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class ParasSettingTabCtrl : Page
    {
        private const int Limit_PG = 1;
        private const int Para_PG = 2;
        private const int Tune_PG = 3;
        private const int Result_PG = 4;
        private Page m_CurFramePage;  // 当前调谐窗口
        /// <summary>
        /// Static flags shared by all wizard pages. TimerTick reads Write1 to gate Next on the
        /// limit page and Write2 to gate Next on the parameter page. FinishBTN_Click clears both
        /// and sets FinishFlag, and PageChanges consumes FinishFlag the next time the parameter
        /// page is shown.
        /// </summary>
        public static class GlobalVarWriteFlag
        {
            public static bool Write1;
            public static bool Write2;
            public static bool FinishAutoFlag;

            public static bool FinishFlag;
        }
        private GaldeVik.MenuTabFrame.ParameterPage m_ParaPage = new GaldeVik.MenuTabFrame.ParameterPage();
        private GaldeVik.MenuTabFrame.ParameterPage parameterPage;
        /// <summary>
        /// The four pages are created once and reused. Switching steps only changes
        /// prjFrame.Content, so each page keeps its control state between visits.
        /// </summary>
        public LimitSetting limitPage = new LimitSetting();
        private ParameterSetting parameterSettingPage = new ParameterSetting();
        public Tune tunePage = new Tune();
        public ResultConfirm resultconfirmPage = new ResultConfirm();

        /// <summary>
        /// Index of the shown step. Previous and Next clamp it to the range 0 to MAX_PG, and
        /// PageExternChange resets it to 0.
        /// </summary>
        private int selectedIndex = 0;  // 现有选择项

        /// <summary>
        /// Equals the index of the result page (3). When selectedIndex reaches it, Finish is
        /// enabled and Next is disabled.
        /// </summary>
        private const int MAX_PG = 3;   // 最大页数(不包括调谐结果页)
        private GaldeVik.MenuTabControl.ParaListTabCtrl m_ParaListTabCtrl;
        /// <summary>
        /// Last tune step reported by StatusRead, kept as text. It is only updated while the tune
        /// page (index 2) is shown and starts as "-1".
        /// </summary>
        private string tunestepvalue = "-1";

        /// <summary>
        /// 禁止其他页面动作事件
        /// </summary>
        public event BanOtherPageActionEventHandler SatrtBanEvent;
        /// <summary>
        /// 完成键
        /// </summary>
        public event Action FinishClick;
        /// <summary>
        /// Always starts on the limit page with selectedIndex 0. Next is enabled here, but the
        /// first TimerTick recomputes it from login, connection and Write1.
        /// </summary>
        public ParasSettingTabCtrl()
        {
            InitializeComponent();
            prjFrame.Content = limitPage;
            tbTitle.Text = FindResource("GainAdjust_LimitSet").ToString();
            NextBTN.IsEnabled = true;
            limitPage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            limitPage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            parameterSettingPage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            parameterSettingPage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            tunePage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            tunePage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            resultconfirmPage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            resultconfirmPage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        }

// 绑定参数
        public void ParaLink(GaldeVik.Protocol.ParaControl paraCtrl_)
        {
            // Only the result page takes the parameter control. The other pages refresh their
            // lists through RefreashParaList.
            resultconfirmPage.ParaLink(paraCtrl_);
        }

        // 刷新(该方法供外部在适宜的时机调用)
        public void Refresh()
        {
            {
                // Refresh runs the Refresh method of the limit and result pages first, then
                // reloads the parameter list of all four pages.
                limitPage.Refresh();
                resultconfirmPage.Refresh();

            }

            limitPage.RefreashParaList();
            parameterSettingPage.RefreashParaList();
            tunePage.RefreashParaList();
            resultconfirmPage.RefreashParaList();
        }

        /// <summary>
        /// 禁止按钮操作
        /// </summary>
        public void Ban2Work()
        {
            // Disables every Button in this page, and every Button and RadioButton in the limit
            // page. Controls on the other three pages are left as they are.
            foreach (Button btn in this.FindLogicalChildren<Button>())
            {
                btn.IsEnabled = false;
            }

            foreach (Button btn in limitPage.FindLogicalChildren<Button>())
            {
                btn.IsEnabled = false;
            }

            foreach (RadioButton radio in limitPage.FindLogicalChildren<RadioButton>())
            {
                radio.IsEnabled = false;
            }
        }

        /// <summary>
        /// 恢复按钮操作
        /// </summary>
        public void Release2Work()
        {
            // Re-enables Buttons in this page and in any Page that FindLogicalChildren returns,
            // and the RadioButtons in the limit page.
            foreach (Button btn in this.FindLogicalChildren<Button>())
            {
                btn.IsEnabled = true;
            }

            foreach (Page page in this.FindLogicalChildren<Page>())
            {
                foreach (Button btn in page.FindLogicalChildren<Button>())
                {
                    btn.IsEnabled = true;
                }
            }

            foreach (RadioButton radio in limitPage.FindLogicalChildren<RadioButton>())
            {
                radio.IsEnabled = true;
            }
        }

        private void PreviousBTN_Click(object sender, RoutedEventArgs e)
        {
            // Clamped at 0, so pressing Previous on the first step leaves the index at 0.
            // PageChanges still runs again and refreshes the limit page.
            selectedIndex--;
            if (selectedIndex < 0)
            {
                selectedIndex = 0;
            }

            PageChanges();
        }

        private void NextBTN_Click(object sender, RoutedEventArgs e)
        {
            // Clamped at MAX_PG. For example, from index 3 the index stays 3 and the result page
            // is shown and refreshed again.
            selectedIndex++;
            if (selectedIndex > MAX_PG)
                selectedIndex = MAX_PG;

            PageChanges();
        }

        /// <summary>
        /// 切换时重置调谐step
        /// </summary>
        public void PageExternChange()
        {
            // Used from outside to return the wizard to the limit page. This also reapplies the
            // button states for index 0.
            selectedIndex = 0;
            PageChanges();
        }
        /// <summary>
        /// Shows the page for selectedIndex, sets its title and refreshes it, then sets the
        /// navigation buttons. An index outside 0 to 3 changes no content, but the button logic
        /// below still runs.
        /// </summary>
        private void PageChanges()
        {
            switch (selectedIndex)
            {
                case 0:
                    prjFrame.Content = limitPage;
                    tbTitle.Text = FindResource("GainAdjust_LimitSet").ToString();
                    limitPage.RefreashParaList();
                    limitPage.Refresh();
                    break;

                case 1:
                    prjFrame.Content = parameterSettingPage;
                    tbTitle.Text =  FindResource("GainAdjust_ParameterSet").ToString();
                    parameterSettingPage.RefreashParaList();
                    // FinishFlag comes from the Finish button. It is consumed once: the parameter
                    // page's mode is reset and the flag cleared, so later visits keep the user's
                    // choice.
                    if (GlobalVarWriteFlag.FinishFlag == true)
                    {
                        parameterSettingPage.resetMode();
                        GlobalVarWriteFlag.FinishFlag = false;
                    }
                    break;

                case 2:
                    prjFrame.Content = tunePage;
                    tbTitle.Text =  FindResource("GainAdjust_TuneSet").ToString();
                    tunePage.RefreashParaList();
                    break;

                case 3:
                    prjFrame.Content = resultconfirmPage;
                    tbTitle.Text =  FindResource("GainAdjust_ResultSet").ToString();
                    resultconfirmPage.RefreashParaList();
                    resultconfirmPage.Refresh();
                    // The tune page's auto-finish flag triggers one automatic read-back on
                    // arrival. While channel sampling is running, only a message is shown. The
                    // flag is cleared in both branches, so each set produces at most one attempt.
                    if (Tune.GlobalVarAutoFinishFlag.FinishFlag == true)
                    {
                        if (App.ProtocolUpLayerMan1.channelCtrl.IsSampling == true)
                        {
                            ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Information,
                               GaldeVik.Properties.ResourceString.FirstStopAndThenUpload,
                               EDialogTheme.INFO, GaldeVik.Properties.ResourceString.OKButtonText, "", false, false);
                            Tune.GlobalVarAutoFinishFlag.FinishFlag = false;
                        }
                        else
                        {
                            // Calls the result page's upload handler directly with null event
                            // args. That handler checks sampling again, reads the parameters,
                            // refreshes the list and raises startRefreshEvent.
                            resultconfirmPage.upload_Click(this, null);
                            Tune.GlobalVarAutoFinishFlag.FinishFlag = false;
                        }
                    }
                    break;
          
                default: 
                    break;
            }

            // These states only last until the next TimerTick, which sets all three buttons again
            // for the current index.
            if (selectedIndex == MAX_PG)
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
        public void BindPage(GaldeVik.MenuTabFrame.ParameterPage page)
        {
            parameterPage = page;
            resultconfirmPage.listpage.paraPage = page;
        }

        /// <summary>
        /// Asks for confirmation, and Cancel changes nothing. On OK it raises SatrtBanEvent and
        /// clears Write1 and Write2, so Next on the first two steps stays disabled until those
        /// flags are set again. It also sets FinishFlag so the next visit to the parameter page
        /// resets its mode.
        /// </summary>
        private void FinishBTN_Click(object sender, RoutedEventArgs e)
        {
            bool rtn = ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Information,
                GaldeVik.Properties.ResourceString.SuccessFinish,
                EDialogTheme.INFO, GaldeVik.Properties.ResourceString.OKButtonText, GaldeVik.Properties.ResourceString.Cancel, false, false);

            if (rtn)
            {
                BanOtherPageActionEventArgs arg = new BanOtherPageActionEventArgs();
                SatrtBanEvent(this, arg);
                GlobalVarWriteFlag.Write1 = false;
                GlobalVarWriteFlag.Write2 = false;
                GlobalVarWriteFlag.FinishFlag = true;
            }
        }

        /// <summary>
        /// Each tick first passes the status to all four pages whether or not they are shown. It
        /// then sets Previous, Next and Finish for the current step only while the user is logged
        /// in and the link is connected.
        /// </summary>
        public void TimerTick(StatusRead statusreader)
        {
            {
                limitPage.TimerTick(statusreader);
                tunePage.TimerTick(statusreader);
                parameterSettingPage.TimerTick(statusreader);
                resultconfirmPage.TimerTick(statusreader);
                if ((GlobalPara.HasLogin == true) && (App.CommLayer.IsConnect))
                {
                    if (selectedIndex == 2)
                    {
                        // The step is compared as text. For example, a ShowTuneStep of 5 becomes
                        // "5" and matches the list below.
                        tunestepvalue = statusreader.ShowTuneStep.ToString();
                        // A step from "1" to "10" locks all three buttons so the user cannot leave
                        // the page mid-step. Any other value, such as "0", allows Previous and
                        // Next again. Finish is never enabled on this page.
                        if((tunestepvalue == "1")|| (tunestepvalue == "2")|| (tunestepvalue == "3")|| (tunestepvalue == "4")|| (tunestepvalue == "5")|| (tunestepvalue == "6")|| (tunestepvalue == "7")|| (tunestepvalue == "8")|| (tunestepvalue == "9")|| (tunestepvalue == "10"))
                        {
                            PreviousBTN.IsEnabled = false;
                            NextBTN.IsEnabled = false;
                            FinishBTN.IsEnabled = false;

                        }
                        else
                        {
                            PreviousBTN.IsEnabled = true;
                            NextBTN.IsEnabled = true;
                            FinishBTN.IsEnabled = false;
                        }
                    }
                    else if (selectedIndex == 0)
                    {
                        // On the first step Previous is always off, and Next opens only after
                        // Write1 is set.
                        if (GlobalVarWriteFlag.Write1 == true)
                        {
                            NextBTN.IsEnabled = true;
                            PreviousBTN.IsEnabled = false;
                            FinishBTN.IsEnabled = false;
                        }
                        else
                        {
                            NextBTN.IsEnabled = false;
                            PreviousBTN.IsEnabled = false;
                            FinishBTN.IsEnabled = false;
                        }
                    }

                    else if (selectedIndex == 1)
                    {
                        // On the parameter step Previous stays available, and Next opens only
                        // after Write2 is set.
                        if (GlobalVarWriteFlag.Write2 == true)
                        {
                            NextBTN.IsEnabled = true;
                            PreviousBTN.IsEnabled = true;
                            FinishBTN.IsEnabled = false;
                        }
                        else
                        {
                            PreviousBTN.IsEnabled = true;
                            NextBTN.IsEnabled = false;
                            FinishBTN.IsEnabled = false;
                        }
                    }
                    else if (selectedIndex == 3)
                    {
                        // On the result step only Previous and Finish are offered.
                        PreviousBTN.IsEnabled = true;
                        NextBTN.IsEnabled = false;
                        FinishBTN.IsEnabled = true;
                    }
                }
                else
                {
                    // Without login or connection all navigation is blocked, whatever step is
                    // shown.
                    PreviousBTN.IsEnabled = false;
                    NextBTN.IsEnabled = false;
                    FinishBTN.IsEnabled = false;
                }
            }
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed on Loaded and removed on Unloaded, so the handlers only run while the
            // page is in the visual tree and repeated loads do not stack handlers.
            App.CommLayer.ComLayerStartEventHdl += new EventHandler(ConnectedEvent);
            App.CommLayer.ComLayerCloseEventHdl += new EventHandler(DisconnectedEvent);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new EventHandler built on the same instance method compares equal to the one added
            // in Page_Loaded, so this removes that subscription.
            App.CommLayer.ComLayerStartEventHdl -= new EventHandler(ConnectedEvent);
            App.CommLayer.ComLayerCloseEventHdl -= new EventHandler(DisconnectedEvent);
        }

        private void DisconnectedEvent(object sender, EventArgs e)
        {
            // The work is queued to this page's dispatcher, so the controls are only changed on
            // the UI thread, whichever thread raises the event. It runs after the handler has
            // returned.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                FinishBTN.IsEnabled = false;
                NextBTN.IsEnabled = false;
                PreviousBTN.IsEnabled = false;

                //LimitSetting
                limitPage.JogVel_Value.IsEnabled = false;
                limitPage.JogAcc_Value.IsEnabled = false;
                limitPage._limitSet.IsEnabled = false;
                limitPage.nowlimitSet.IsEnabled = false;
                limitPage.pluslimitSet.IsEnabled = false;
                limitPage.write.IsEnabled = false;
                limitPage.PointPosRunBtn.IsEnabled = false;
                limitPage.PointNegRunBtn.IsEnabled = false;
                limitPage.speed_1.IsEnabled = false;
                limitPage.setfu.IsEnabled = false;
                limitPage.setplus.IsEnabled = false;
                limitPage.rundirection_1.IsEnabled = false;
                limitPage.rundirection_2.IsEnabled = false;
                limitPage.rundirection_3.IsEnabled = false;

                //ParameterSetting
                parameterSettingPage.mode_0.IsEnabled = false;
                parameterSettingPage.mode_1.IsEnabled = false;
                parameterSettingPage.mode_2.IsEnabled = false;
                parameterSettingPage.level_1.IsEnabled = false;
                parameterSettingPage.level_2.IsEnabled = false;
                parameterSettingPage.level_3.IsEnabled = false;
                parameterSettingPage.start_1.IsEnabled = false;
                parameterSettingPage.start_2.IsEnabled = false;
                parameterSettingPage.learnmode_0.IsEnabled = false;
                parameterSettingPage.learnmode_1.IsEnabled = false;
                parameterSettingPage.learnmode_2.IsEnabled = false;
                parameterSettingPage.range_1.IsEnabled = false;
                parameterSettingPage.write.IsEnabled = false;
                parameterSettingPage.stiff_value.IsEnabled = false;
                parameterSettingPage.interio_value.IsEnabled = false;
                parameterSettingPage.gravity_value.IsEnabled = false;
                parameterSettingPage.vbtest_1.IsEnabled = false;

                //Tune
               
                tunePage.speedcommandvalue.IsEnabled = false;
                tunePage.speedfeedbackvalue.IsEnabled = false;
                tunePage.interratiovalue.IsEnabled = false;
                tunePage.stiffnessvalue.IsEnabled = false;
                tunePage.start.IsEnabled = false;
                tunePage.stopEM.IsEnabled = false;
                tunePage.s1.IsEnabled = false;
                tunePage.s2.IsEnabled = false;
                tunePage.s3.IsEnabled = false;
                tunePage.s4.IsEnabled = false;
                tunePage.s5.IsEnabled = false;
                tunePage.s6.IsEnabled = false;
                tunePage.s7.IsEnabled = false;

                //ResultConfirm
                resultconfirmPage.downloadSave.IsEnabled = false;
                resultconfirmPage.upload.IsEnabled = false;

            }));
        }

        private void ConnectedEvent(object sender, EventArgs e)
        {
            // Only page input controls are re-enabled. Previous, Next and Finish are not changed
            // here, and they come back through the next TimerTick once login and connection hold.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                //LimitSetting
                limitPage.JogVel_Value.IsEnabled = true;
                limitPage.JogAcc_Value.IsEnabled = true;
                limitPage._limitSet.IsEnabled = true;
                limitPage.nowlimitSet.IsEnabled = true;
                limitPage.pluslimitSet.IsEnabled = true;
                limitPage.write.IsEnabled = true;
                limitPage.PointPosRunBtn.IsEnabled = true;
                limitPage.PointNegRunBtn.IsEnabled = true;
                limitPage.speed_1.IsEnabled = true;
                limitPage.setfu.IsEnabled = true;
                limitPage.setplus.IsEnabled = true;
                limitPage.rundirection_1.IsEnabled = true;
                limitPage.rundirection_2.IsEnabled = true;
                limitPage.rundirection_3.IsEnabled = true;

                //ParameterSetting
                parameterSettingPage.mode_0.IsEnabled = true;
                parameterSettingPage.mode_1.IsEnabled = true;
                parameterSettingPage.mode_2.IsEnabled = true;
                parameterSettingPage.level_1.IsEnabled = true;
                parameterSettingPage.level_2.IsEnabled = true;
                parameterSettingPage.level_3.IsEnabled = true;
                parameterSettingPage.start_1.IsEnabled = true;
                parameterSettingPage.start_2.IsEnabled = true;
                parameterSettingPage.learnmode_0.IsEnabled = true;
                parameterSettingPage.learnmode_1.IsEnabled = true;
                parameterSettingPage.learnmode_2.IsEnabled = true;
                parameterSettingPage.range_1.IsEnabled = true;
                parameterSettingPage.write.IsEnabled = true;
                parameterSettingPage.stiff_value.IsEnabled = true;
                parameterSettingPage.interio_value.IsEnabled = true;
                parameterSettingPage.gravity_value.IsEnabled = true;
                parameterSettingPage.vbtest_1.IsEnabled = true;

                //Tune

                tunePage.speedcommandvalue.IsEnabled = true;
                tunePage.speedfeedbackvalue.IsEnabled = true;
                tunePage.interratiovalue.IsEnabled = true;
                tunePage.stiffnessvalue.IsEnabled = true;
                tunePage.start.IsEnabled = true;
                tunePage.stopEM.IsEnabled = true;
                tunePage.s1.IsEnabled = true;
                tunePage.s2.IsEnabled = true;
                tunePage.s3.IsEnabled = true;
                tunePage.s4.IsEnabled = true;
                tunePage.s5.IsEnabled = true;
                tunePage.s6.IsEnabled = true;
                tunePage.s7.IsEnabled = true;

                //ResultConfirm
                resultconfirmPage.downloadSave.IsEnabled = true;
                resultconfirmPage.upload.IsEnabled = true;
            }));
        }
    }
}
