/*
 * The main window: it hosts the pages and the status panel, ticks them from one UI timer, and
 * starts connect, disconnect, login and the emergency stop. Pages subscribe to its login and
 * preview-mouse events in their Loaded handlers.
 */
using GaldeVik.GeneralService;
using GaldeVik.MenuTabControl;
using GaldeVik.MenuTabFrame;
using GaldeVik.PageEvent;
using GaldeVik.Protocol;
using GaldeVik.ServoControls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GaldeVik.GainAdjust;
using GaldeVik.ProjectForms;
using GaldeVik.Properties;
using GaldeVik.QuickSettingGuide;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace GaldeVik
{
    public partial class MainWindow : Window
    {
        public static class GlobalVariables
        {
            public static int repeatflag;
            public static string firstFileName;
            public static int lanflag;
        }

        public event EventHandler<SimpleEventArgs<byte>> LoginEvent;
        public event MouseButtonEventHandler MainWin_PreviewMouseLeftButtonDown;
        public event MouseButtonEventHandler MainWin_PreviewMouseRightButtonDown;
        public event EventHandler MainWin_PreviewMouseWheel;

        private DispatcherTimer statusTimer;

        // Parameter, running, sampling/curve-analysis and alarm pages.
        private ParameterPage paraPage;
        private RunningTabCtrl runTab;
        private SignalGraphPage sigPage;
        private SampleTabCtrl sampleTab;
        private CurveAnalyTabCtrl analyTab;
        private ErrorInfoTabCtrl errTab;
        private ErrorInfoPage errPage;
        // Gain adjust, tuning wizard and loop settings (with the quick setting guide)
        private GainAdjustMainPage gainPage;
        private ParasSettingTabCtrl tuneWizard;
        private QuickGuid quickGuide;
        private LoopCtrPage loopPage;

        public MainWindow()
        {
            InitializeComponent();

            App.ProtocolUpLayerMan1.protocolDataM.UpdateHMI += LoginDataReceived;

            // Parameter, running, sampling/curve-analysis and alarm pages. The sampling and
            // analysis strips are bound to the graph page before they load, because their handlers
            // reach the graph through it.
            paraPage = new ParameterPage();
            sigPage = new SignalGraphPage();
            sampleTab = new SampleTabCtrl();
            sampleTab.BindControlPage(sigPage);
            analyTab = new CurveAnalyTabCtrl();
            analyTab.BindControlPage(sigPage);
            sigPage.BindAnaylTab(analyTab);
            sigPage.BindSampleTab(sampleTab);
            runTab = new RunningTabCtrl();
            runTab.BindControlPage(sigPage);
            runTab.SatrtRefreshEvent += RunTab_SatrtRefreshEvent;
            errPage = new ErrorInfoPage();
            errTab = new ErrorInfoTabCtrl();
            errTab.BindControlPage(errPage);
            ParaFrame.Content = paraPage;
            RunHost.Content = runTab;
            SignalFrame.Content = sigPage;
            ErrTabHost.Content = errTab;
            ErrFrame.Content = errPage;
            // Connect, disconnect and login reach the strips whose own code does not subscribe.
            App.CommLayer.ComLayerStartEventHdl += analyTab.ConnectedEvent;
            App.CommLayer.ComLayerCloseEventHdl += analyTab.DisconnectedEvent;
            LoginEvent += analyTab.LoginEvent;
            App.CommLayer.ComLayerStartEventHdl += errTab.ConnectedEvent;
            LoginEvent += sampleTab.LoginEvent;

            gainPage = new GainAdjustMainPage();
            PageTabs.Items.Add(new TabItem { Header = "Gain adjust", Content = new Frame { Content = gainPage, NavigationUIVisibility = NavigationUIVisibility.Hidden } });

            tuneWizard = new ParasSettingTabCtrl();
            tuneWizard.ParaLink(App.ProtocolUpLayerMan1.paraCtrl);
            tuneWizard.BindPage(paraPage);
            tuneWizard.SatrtBanEvent += TuneWizard_SatrtBanEvent;
            tuneWizard.limitPage.SatrtRefreshEvent += TuneLimit_SatrtRefreshEvent;
            tuneWizard.resultconfirmPage.startRefreshEvent += TuneResult_startRefreshEvent;
            tuneWizard.tunePage.startRefreshEvent += TuneResult_startRefreshEvent;
            PageTabs.Items.Add(new TabItem { Header = "Tuning wizard", Content = new Frame { Content = tuneWizard, NavigationUIVisibility = NavigationUIVisibility.Hidden } });

            quickGuide = new QuickGuid();
            quickGuide.ParaLink(App.ProtocolUpLayerMan1.paraCtrl);
            quickGuide.BindPage(paraPage);
            loopPage = new LoopCtrPage();
            loopPage.BindQuickGuide(quickGuide);
            loopPage.BindStiffnessWindow(this);
            PageTabs.Items.Add(new TabItem { Header = "Loop settings", Content = new Frame { Content = loopPage, NavigationUIVisibility = NavigationUIVisibility.Hidden } });

            statusTimer = new DispatcherTimer();
            statusTimer.Interval = TimeSpan.FromMilliseconds(200);
            statusTimer.Tick += StatusTimer_Tick;
            statusTimer.Start();
        }

        private void StatusTimer_Tick(object sender, EventArgs e)
        {
            StatusRead st = App.ProtocolUpLayerMan1.statReadCtrl;
            SidePanel.disTimer_Tick(st);
            SidePanel.SetVersionInfo(App.CommLayer.IsConnect, App.ProtocolUpLayerMan1.paraCtrl.ServoVersion);
            // The running page disables the E-Stop while the link is down; it is back with the link.
            if (App.CommLayer.IsConnect)
                EmergencyStopFlag.IsEnabled = true;
            runTab.TimerTick(st);
            paraPage.ParaListControl.TimerTick();
            gainPage.TimerTick(st);
            tuneWizard.TimerTick(st);
        }

        /// <summary>
        /// Refreshes the pages that show the stiffness level and the gains it sets.
        /// </summary>
        public void UpdateStiffness()
        {
            paraPage.UpdateDatagrid();
            gainPage.RefreashParaList();
            tuneWizard.Refresh();
        }

        /// <summary>
        /// Refreshes the pages that show parameter values after they were read again.
        /// </summary>
        public void UploadParameters()
        {
            paraPage.UpdateDatagrid();
            runTab.RefreashParaList();
            gainPage.RefreashParaList();
            tuneWizard.Refresh();
            loopPage.refresh();
        }

        /// <summary>
        /// A software limit written on the running page is a parameter; the parameter list shows
        /// it again.
        /// </summary>
        private void RunTab_SatrtRefreshEvent(object sender, WriteToRunRefreshActionEventArgs e)
        {
            paraPage.UpdateDatagrid();
        }

        /// <summary>
        /// The tuning wizard's Finish: the wizard goes back to its first step, where the next
        /// tuning starts.
        /// </summary>
        private void TuneWizard_SatrtBanEvent(object sender, BanOtherPageActionEventArgs e)
        {
            tuneWizard.PageExternChange();
        }

        /// <summary>
        /// The wizard's limit step wrote limits, run direction and speed to the drive.
        /// </summary>
        private void TuneLimit_SatrtRefreshEvent(object sender, WriteToRunRefreshActionEventArgs e)
        {
            UploadParameters();
        }

        /// <summary>
        /// The wizard read the parameters back from the drive, after a tune or on the result
        /// step's upload: the pages show them, and the running page its positioning speeds.
        /// </summary>
        private void TuneResult_startRefreshEvent(object sender, TuneToRunActionEventArgs e)
        {
            UploadParameters();
            runTab.RefreshVelAfterTune();
        }

        /// <summary>
        /// A finished wizard has loaded the new project's parameters, so the pages show them.
        /// </summary>
        private void NewProjectBtn_Click(object sender, RoutedEventArgs e)
        {
            NewProject newProject = new NewProject();
            newProject.Owner = this;
            if (newProject.ShowDialog() == true)
                UploadParameters();
        }

        private void SoftwareInfoBtn_Click(object sender, RoutedEventArgs e)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            SoftwareInfo info = new SoftwareInfo();
            info.Owner = this;
            info.SetSoftwareName(ResourceString.GaldeVik);
            info.SetSoftwareVersion(assembly.GetName().Version.ToString(2), System.IO.File.GetLastWriteTime(assembly.Location).ToString("yyyyMMdd"));
            info.ShowDialog();
        }

        private void ConnectBtn_Click(object sender, RoutedEventArgs e)
        {
            PortSelectWindow portWin = new PortSelectWindow();
            portWin.Owner = this;
            if (portWin.ShowDialog() != true)
                return;

            App.CommLayer.Start();
            App.ProtocolUpLayerMan1.ReadConfigAndParaStart();
        }

        private void DisconnectBtn_Click(object sender, RoutedEventArgs e)
        {
            App.CommLayer.StopComm();
        }

        private void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            App.ProtocolUpLayerMan1.protocolDataM.LoginOption(PasswordTxt.Password);
        }

        /// <summary>
        /// Runs on the communication thread for every reply; only the login reply is handled, and
        /// the level is passed to the pages on the UI thread.
        /// </summary>
        private void LoginDataReceived(object sender, SimpleEventArgs<List<byte>> e)
        {
            if (!e.Arg.Contains(CommandManual.id_login))
                return;

            FbkLogin login = App.ProtocolUpLayerMan1.protocolDataM.feedbackData.fb_Login;
            App.ProtocolUpLayerMan1.userLevelManage.CurUserLevel = login.CurUserLevel;
            GlobalPara.HasLogin = login.IsSuccess;
            byte level = (byte)login.CurUserLevel;
            Dispatcher.BeginInvoke(new Action(() => LoginEvent?.Invoke(this, new SimpleEventArgs<byte>(level))));
        }

        /// <summary>
        /// Brake first, then servo off, as the running page's emergency stop does.
        /// </summary>
        private void EmergencyStopFlag_Click(object sender, RoutedEventArgs e)
        {
            App.ProtocolUpLayerMan1.cmdSendCtrl.WriteCommand(ControlCommand.BRAKE_ON, true);
            System.Threading.Thread.Sleep(300);
            App.ProtocolUpLayerMan1.cmdSendCtrl.WriteCommand(ControlCommand.SERVO_ON, false);
        }

        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWin_PreviewMouseLeftButtonDown?.Invoke(sender, e);
        }

        private void Window_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWin_PreviewMouseRightButtonDown?.Invoke(sender, e);
        }

        private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            MainWin_PreviewMouseWheel?.Invoke(sender, e);
        }
    }
}
