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
            runTab.TimerTick(st);
            paraPage.ParaListControl.TimerTick();
        }

        /// <summary>
        /// Refreshes the pages that show the stiffness level and the gains it sets.
        /// </summary>
        public void UpdateStiffness()
        {
            paraPage.UpdateDatagrid();
        }

        /// <summary>
        /// Refreshes the pages that show parameter values after they were read again.
        /// </summary>
        public void UploadParameters()
        {
            paraPage.UpdateDatagrid();
            runTab.RefreashParaList();
        }

        /// <summary>
        /// A software limit written on the running page is a parameter; the parameter list shows
        /// it again.
        /// </summary>
        private void RunTab_SatrtRefreshEvent(object sender, WriteToRunRefreshActionEventArgs e)
        {
            paraPage.UpdateDatagrid();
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
