/*
 * Monitors and configures a screw-tightening drive over a Modbus serial master that it shares with
 * the main window, and can hand polling back to that window. Three dispatcher timers poll on the
 * UI thread. A 100 ms refresh reads live status on every tick, and the settings and the current
 * task's parameter block on every fifth tick. A 50 ms sampler feeds a rolling 10-second torque,
 * speed and turns plot, and a 100 ms sync mirrors the software IO and cycle registers. Edits go
 * back to the drive on lost focus or Enter, and focus checks and skip flags stop polling from
 * overwriting typing or echoing values back. Torque travels in hundredths of Kgf.cm and turns in
 * tenths; showing, minimizing, connecting and closing stop or slow the timers and call the
 * supplied pause and resume callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Modbus.Device;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;

namespace ServoTool
{
    public partial class ScrewDriverWindow : Window
    {
        /// <summary>
        /// Only IsOpen is checked on this port before polling or writing; all register traffic goes
        /// through _modbus. RefreshData and BtnPortOpen_Click replace _modbus with the main
        /// window's master once a port is opened there.
        /// </summary>
        private readonly SerialPort _serialPort;
        private IModbusSerialMaster _modbus;
        /// <summary>
        /// Station address sent in every request; it changes only when this window opens the port
        /// itself.
        /// </summary>
        private byte _slaveID;
        private readonly MainWindow _mainWin;
        /// <summary>
        /// Optional callbacks. Pause is invoked when this window starts polling (constructor,
        /// ShowAsMain, after connecting); resume is invoked when it hides, opens the drive
        /// parameters or closes.
        /// </summary>
        private readonly Action _onPauseBackgroundRefresh;
        private readonly Action _onResumeBackgroundRefresh;
        private readonly DispatcherTimer _refreshTimer;
        /// <summary>
        /// Set at the start of Window_Closing; every tick handler and the StateChanged handler
        /// check it first, so nothing reads the bus or restarts a timer once closing has begun.
        /// </summary>
        private bool _isClosing;

        // 电批监控寄存器
        private const ushort REG_STATE = 500;
        /// <summary>
        /// Each _H register holds the high 16 bits of a 32-bit value and the next _L register the
        /// low 16 bits; reads combine them as (H &lt;&lt; 16) | L, so 0x0001 and 0x86A0 give
        /// 100000.
        /// </summary>
        private const ushort REG_TORQUE_H = 501;
        private const ushort REG_TORQUE_L = 502;
        private const ushort REG_TURNS_H = 503;
        private const ushort REG_TURNS_L = 504;
        private const ushort REG_PEAK_TORQUE_H = 505;
        private const ushort REG_PEAK_TORQUE_L = 506;
        private const ushort REG_SPEED_H = 507;
        private const ushort REG_SPEED_L = 508;
        private const ushort REG_ELAPSED_TIME = 509;
        private const ushort REG_OK_COUNT = 510;
        private const ushort REG_NG_COUNT = 511;
        private const ushort REG_FAULT = 512;
        private const ushort REG_RESULT = 513;
        private const ushort REG_TORQUE_HOLD = 515;
        private const ushort REG_TORQUE_RATIO = 518;
        private const ushort REG_RESET_CMD = 519;
        private const ushort REG_SCENE = 516;
        /// <summary>
        /// Lies outside the 500 block; CmbMode_Changed writes one of two fixed values here
        /// alongside REG_CTRL_MODE.
        /// </summary>
        private const ushort REG_OPMODE = 60;
        private const ushort REG_TASK_SEL = 520;
        private const ushort REG_CTRL_MODE = 521;
        private const ushort REG_TORQUE_UNIT = 522;
        private const ushort REG_TOTAL_TIMEOUT = 523;
        private const ushort REG_OK_HOLD = 524;
        private const ushort REG_NG_HOLD = 525;
        private const ushort REG_FLOATING_EN = 526;
        private const ushort REG_SLIPPING_EN = 527;
        private const ushort REG_SW_IO_ENABLE = 528;
        private const ushort REG_SW_IO_STATE = 529;
        /// <summary>
        /// Values written to REG_SW_IO_STATE and compared with its read-back in _swIoState; 0 is
        /// also what the window treats as idle.
        /// </summary>
        private const ushort SW_CMD_STOP = 0;
        private const ushort SW_CMD_LOCK = 17;    // 0x11
        private const ushort SW_CMD_UNSCREW = 51; // 0x33
        private const ushort SW_CMD_FREE = 85;    // 0x55
        private const ushort SW_CMD_BRAKE = 119;  // 0x77
        /// <summary>
        /// Cycle enable, wait and backoff occupy 478 to 480; the sync timer reads four registers
        /// from 478, so 481 supplies the cycle phase.
        /// </summary>
        private const ushort REG_CYCLE_ENABLE = 478;
        private const ushort REG_CYCLE_WAIT = 479;
        private const ushort REG_CYCLE_BACKOFF = 480;

        // 任务组内偏移
        private const ushort OFF_TRQ        = 0;
        /// <summary>
        /// Offsets inside one task block starting at TaskBase(n). 32-bit values take two registers,
        /// which is why most offsets step by 2.
        /// </summary>
        private const ushort OFF_FWD1_SPD  = 2;
        private const ushort OFF_FWD1_TRN  = 4;
        private const ushort OFF_FWD1_TRQ  = 6;
        private const ushort OFF_FWD2_SPD  = 8;
        private const ushort OFF_FWD2_TRN  = 10;
        private const ushort OFF_FWD2_TRQ  = 12;
        private const ushort OFF_FWD3_SPD  = 14;
        private const ushort OFF_FWD3_TRN  = 16;
        private const ushort OFF_FWD3_TRQ  = 18;
        private const ushort OFF_FWD4_SPD  = 20;
        private const ushort OFF_FWD4_TRN  = 22;
        private const ushort OFF_FWD4_TRQ  = 24;
        private const ushort OFF_FWD5_SPD  = 26;
        private const ushort OFF_FWD5_TRN  = 28;
        private const ushort OFF_FWD5_TRQ  = 30;
        private const ushort OFF_REV1_SPD  = 32;
        private const ushort OFF_REV1_TRN  = 34;
        /// <summary>
        /// Reverse steps come in groups of speed, turns and torque starting at 32, 38 and 44, so
        /// REV1's torque sits at 36 under the name OFF_REV_TRQ.
        /// </summary>
        private const ushort OFF_REV2_SPD  = 38;
        private const ushort OFF_REV2_TRN  = 40;
        private const ushort OFF_REV3_SPD  = 44;
        private const ushort OFF_REV3_TRN  = 46;
        private const ushort OFF_REV2_TRQ  = 42;
        private const ushort OFF_REV3_TRQ  = 48;
        private const ushort OFF_REV_TRQ   = 36;
        /// <summary>
        /// The switch percentage is a single 16-bit register at 50, while the switch speed is
        /// 32-bit and spans 51 and 52.
        /// </summary>
        private const ushort OFF_SWITCH_PCT = 50;
        private const ushort OFF_SWITCH_SPD = 51;

        /// <summary>
        /// Offsets from 55 up are 32-bit except 65 and 68 to 71, which are single registers.
        /// ReadTaskParams reads 72 registers so that index 71 is covered.
        /// </summary>
        private const ushort OFF_FLOATING_TRN = 55;
        private const ushort OFF_SLIPPING_TRN = 57;
        private const ushort OFF_FREE_SPEED   = 59;
        private const ushort OFF_FREE_TURNS   = 61;
        private const ushort OFF_FREE_DIR     = 63;
        private const ushort OFF_REV_ENTRY_PCT = 65;
        private const ushort OFF_ANTIJAM_EN   = 68;
        private const ushort OFF_ANTIJAM_ANG  = 69;
        private const ushort OFF_ANTIJAM_CNT  = 70;
        private const ushort OFF_ANTIJAM_SPD  = 71;

        /// <summary>
        /// Task number 1 to 5, mapped to a register block by TaskBase. It is set from the task
        /// combo box or from the drive's register 520 during ReadSettings.
        /// </summary>
        private int _currentTask = 1;
        private bool _cycleEnabled = false;
        private int _cycleWaitMs = 1000;
        /// <summary>
        /// Each skip flag is raised around a checkbox change made from drive data, so that
        /// checkbox's Changed handler returns before writing the same value back.
        /// </summary>
        private bool _skipCycleRegWrite = false;
        private bool _skipCycleRevRegWrite = false;
        private bool _skipAntiJamRegWrite = false;
        private bool _skipFloatingRegWrite = false;
        private bool _skipSlippingRegWrite = false;
        /// <summary>
        /// True when the state register at 514 reads 1; while set, the lock and unscrew buttons
        /// send the stop command instead of their own command.
        /// </summary>
        private bool _swRunning = false;
        private bool _recordEnabled = false;
        /// <summary>
        /// -1 means no baseline OK count yet; CheckRecordLock stores the first count it sees before
        /// recording anything.
        /// </summary>
        private int _prevOkForRecord = -1;
        /// <summary>
        /// Kept only in memory until cleared or the app exits; record numbers are derived from the
        /// list's count.
        /// </summary>
        private List<LockRecord> _records = new List<LockRecord>();
        private CalibrationWindow _calibWindow;

        /// <summary>
        /// Counts refresh ticks. At the fifth tick it resets and triggers the slower settings and
        /// task reads, about every 500 ms at the normal interval.
        /// </summary>
        private int _slowTick = 0;
        /// <summary>
        /// Last connection state drawn, so UpdateConnState and the master swap run only when the
        /// main window's port state changes.
        /// </summary>
        private bool _connShown = false;

        /// <summary>
        /// Consecutive failed monitoring reads; it drives the back-off and recovery of the refresh
        /// interval.
        /// </summary>
        private int _commFailCount = 0;

        private PlotModel _curveModel;
        private LineSeries _curTorque, _curSpeed, _curTurns;
        private LinearAxis _curveTimeAxis;
        /// <summary>
        /// Stays MinValue until the first sample, which fixes time zero for the plot's X axis.
        /// </summary>
        private DateTime _curveStart = DateTime.MinValue;
        private const double CURVE_WINDOW_SEC = 10.0;
        private DispatcherTimer _curveTimer;

        private DispatcherTimer _swSyncTimer;
        /// <summary>
        /// Local copy of register 529 (REG_SW_IO_STATE), updated by the sync timer and ReadSettings
        /// and cleared locally in a few handlers.
        /// </summary>
        private int _swIoState = 0;
        private bool _skipSwIoWrite = false;

        /// <summary>
        /// Opens the IO configuration window on the shared port, master and station. Its two
        /// callbacks stop and restart this window's refresh and sync timers; the curve timer is not
        /// part of them.
        /// </summary>
        private void BtnIoConfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new IoConfigWindow(_serialPort, _modbus, _slaveID,
                    () => { _refreshTimer.Stop(); _swSyncTimer.Stop(); },
                    () => { _refreshTimer.Start(); _swSyncTimer.Start(); });
                win.Owner = this;
                win.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show("IO配置窗口打开失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Each task owns an 80-register block starting at 530, so task 1 starts at 530, task 2 at
        /// 610 and task 5 at 850.
        /// </summary>
        private static ushort TaskBase(int n)
        {
            return (ushort)(530 + (n - 1) * 80);
        }

        /// <summary>
        /// InitializeComponent must come first because every later step uses named controls.
        /// InitCurve must run before the curve timer starts, since AddCurvePoint returns early
        /// without a model.
        /// </summary>
        public ScrewDriverWindow(SerialPort serialPort, IModbusSerialMaster modbus, byte slaveID,
                                 Action onPauseBackgroundRefresh = null, Action onResumeBackgroundRefresh = null,
                                 MainWindow mainWindow = null)
        {
            InitializeComponent();
            _serialPort = serialPort;
            _modbus = modbus;
            _slaveID = slaveID;
            _onPauseBackgroundRefresh = onPauseBackgroundRefresh;
            _onResumeBackgroundRefresh = onResumeBackgroundRefresh;
            _mainWin = mainWindow;

            _isClosing = false;
            // These selections happen before the window is loaded, so the IsLoaded guards in their
            // Changed handlers return without writing to the drive.
            cmbTask.SelectedIndex = 0;
            cmbMode.SelectedIndex = 0;
            cmbUnit.SelectedIndex = 0;
            InitCurve();
            cmbPortSel.ItemsSource = SerialPort.GetPortNames();
            if (cmbPortSel.Items.Count > 0) cmbPortSel.SelectedIndex = 0;

            // Background polling is paused before this window's refresh timer starts, so the two
            // do not start reading together.
            _onPauseBackgroundRefresh?.Invoke();
            _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _refreshTimer.Tick += RefreshData;
            _refreshTimer.Start();

            _curveTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            _curveTimer.Tick += CurveTimer_Tick;
            _curveTimer.Start();

            _swSyncTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _swSyncTimer.Tick += SwSyncTimer_Tick;
            _swSyncTimer.Start();

            // Minimizing stops all three timers and restoring restarts them; during closing the
            // handler does nothing, so a state change then cannot restart polling.
            StateChanged += (s, ev) =>
            {
                if (_isClosing) return;
                if (WindowState == WindowState.Minimized)
                {
                    _refreshTimer.Stop();
                    _curveTimer?.Stop();
                    _swSyncTimer?.Stop();
                }
                else
                {
                    _refreshTimer.Start();
                    _curveTimer?.Start();
                    _swSyncTimer?.Start();
                }
            };
        }

        /// <summary>
        /// Shows and activates the window and takes over polling. Only the refresh timer is
        /// restarted; the curve and sync timers keep whatever state they were in.
        /// </summary>
        public void ShowAsMain()
        {
            Show();
            _onPauseBackgroundRefresh?.Invoke();
            _refreshTimer?.Start();
            Activate();
        }

        /// <summary>
        /// Only the refresh timer is stopped before background polling resumes. The curve and sync
        /// timers keep reading while the window is hidden.
        /// </summary>
        public void HideToDriverPanel()
        {
            _refreshTimer?.Stop();
            _onResumeBackgroundRefresh?.Invoke();
            Hide();
        }

        /// <summary>
        /// Needs a main window and the admin password. It restores the main window if minimized,
        /// resumes its background polling and brings it to the front.
        /// </summary>
        private void BtnDriverParams_Click(object sender, RoutedEventArgs e)
        {
            if (_mainWin == null) return;
            if (!AdminPasswordDialog("驱动器参数")) return;
            try
            {
                if (_mainWin.WindowState == WindowState.Minimized)
                    _mainWin.WindowState = WindowState.Normal;
                _onResumeBackgroundRefresh?.Invoke();
                // This window's polling is slowed to 300 ms rather than stopped, so both windows
                // read the bus while the parameters are open; ResumeScrewPolling later restores
                // 100 ms.
                _refreshTimer.Interval = TimeSpan.FromMilliseconds(300);
                _mainWin.Show();
                _mainWin.Activate();
            }
            catch (Exception ex)
            {
                // Failures are appended with a timestamp to crash_log.txt in the application
                // folder before the message box is shown.
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crash_log.txt"),
                    $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}][BtnDriverParams] {ex}\r\n---\r\n");
                MessageBox.Show("打开驱动器参数失败：" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Builds a modal dialog in code on each attempt and returns true only on a matching
        /// password. Cancel returns false, and a wrong entry rebuilds the dialog with a growing
        /// error count.
        /// </summary>
        private bool AdminPasswordDialog(string featureName = "驱动器参数")
        {
            int wrongCount = 0;
            while (true)
            {
                var dlg = new Window
                {
                    Title = "管理员验证", Width = 420, SizeToContent = SizeToContent.Height,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this,
                    ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, WindowStyle = WindowStyle.SingleBorderWindow
                };

                var titleBar = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Background = new LinearGradientBrush(
                        Color.FromRgb(0xC6, 0x28, 0x28), Color.FromRgb(0xE5, 0x3E, 0x1F), 90)
                };
                titleBar.Children.Add(new TextBlock { Text = "🔒  管理员验证", FontSize = 22, FontWeight = System.Windows.FontWeights.Bold, Foreground = Brushes.White, Margin = new Thickness(18, 12, 0, 12) });

                var body = new StackPanel { Margin = new Thickness(18, 14, 18, 16) };
                body.Children.Add(new TextBlock
                {
                    Text = featureName + "为管理员专用功能\n输入管理员密码后继续：",
                    TextWrapping = TextWrapping.Wrap, FontSize = 14, FontWeight = System.Windows.FontWeights.SemiBold,
                    Margin = new Thickness(0, 0, 0, 10)
                });

                // Only attempts after the first show the red error line, so a first wrong try
                // gives "1", a second "2", and so on.
                if (wrongCount > 0)
                {
                    body.Children.Add(new TextBlock
                    {
                        Text = $"✖ 密码错误，请重新输入！（已错 {wrongCount} 次）",
                        Foreground = Brushes.Red, FontWeight = System.Windows.FontWeights.Bold,
                        FontSize = 13, Margin = new Thickness(0, 0, 0, 8)
                    });
                }

                var pb = new PasswordBox { Height = 34, FontSize = 16 };
                body.Children.Add(pb);

                var btns = new StackPanel
                {
                    Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    Margin = new Thickness(0, 12, 0, 0)
                };
                // IsDefault lets Enter click OK, and IsCancel lets Esc close the dialog with a
                // false result.
                var ok = new Button { Content = "确 定", Width = 88, Height = 32, FontSize = 14, IsDefault = true };
                var cancel = new Button { Content = "取 消", Width = 88, Height = 32, FontSize = 14, Margin = new Thickness(10, 0, 0, 0), IsCancel = true };
                btns.Children.Add(ok);
                btns.Children.Add(cancel);
                body.Children.Add(btns);

                var dp = new DockPanel();
                DockPanel.SetDock(titleBar, Dock.Top);
                dp.Children.Add(titleBar);
                dp.Children.Add(body);
                dlg.Content = dp;

                // Setting DialogResult closes the modal window and ends ShowDialog with true.
                ok.Click += (s, e2) => { dlg.DialogResult = true; };
                pb.Focus();
                var res = dlg.ShowDialog();
                // Cancel, Esc and the close box all give false or null here, and each ends
                // verification.
                if (res != true) return false;
                // The password is compared with a fixed literal, and there is no limit on the
                // number of attempts.
                if (pb.Password == "123456") return true;
                wrongCount++;
            }
        }

        /// <summary>
        /// Returns early while closing or minimized, so a restored window's own StateChanged
        /// handler decides then. Otherwise it clears the failure count and restarts at the normal
        /// 100 ms.
        /// </summary>
        public void ResumeScrewPolling()
        {
            if (_isClosing) return;
            if (WindowState == WindowState.Minimized) return;
            _commFailCount = 0;
            _refreshTimer.Interval = TimeSpan.FromMilliseconds(100);
            _refreshTimer.Start();
        }

        /// <summary>
        /// Only lengthens the interval to 300 ms; the timer keeps running.
        /// </summary>
        public void PauseScrewPolling()
        {
            _refreshTimer.Interval = TimeSpan.FromMilliseconds(300);
        }

        private void BtnPortRefresh_Click(object sender, RoutedEventArgs e)
        {
            cmbPortSel.ItemsSource = SerialPort.GetPortNames();
            if (cmbPortSel.Items.Count > 0) cmbPortSel.SelectedIndex = 0;
        }

        /// <summary>
        /// Opens or closes the port through the main window, which owns it. On success the new
        /// station and master are adopted, and the software IO state is reset before polling
        /// resumes.
        /// </summary>
        private void BtnPortOpen_Click(object sender, RoutedEventArgs e)
        {
            if (_mainWin == null) return;
            bool connected;
            if (!_mainWin.IsPortOpen)
            {
                // TryParse sets sid to 0 on text that is not a byte (for example "300"), and 0 is
                // then replaced by 1, as is a typed 0.
                byte sid = 1;
                byte.TryParse(txtStation.Text, out sid);
                if (sid == 0) sid = 1;
                int baud = 38400;
                if (cmbBaudSel.SelectedItem is ComboBoxItem bi)
                    int.TryParse(bi.Content.ToString(), out baud);
                connected = _mainWin.OpenPortExternal(cmbPortSel.Text, baud, sid);
                if (connected)
                {
                    _slaveID = sid;
                    _modbus = _mainWin.modbusSerialMaster;
                    // The three command buttons are disabled and the local state cleared until
                    // RefreshData re-evaluates them from fresh reads.
                    btnSwLock.IsEnabled = btnSwFree.IsEnabled = btnSwUnscrew.IsEnabled = false;
                    _swIoState = 0;
                    UpdateSwIoText();
                    // All timers stop before the background write of 0 to the software IO state,
                    // so no timer read uses the master while that write is in progress.
                    _refreshTimer?.Stop();
                    _curveTimer?.Stop();
                    _swSyncTimer?.Stop();
                    _onPauseBackgroundRefresh?.Invoke();
                    Task.Run(() => {
                        try { _modbus.WriteSingleRegister(_slaveID, REG_SW_IO_STATE, 0); } catch { }
                    }).ContinueWith(t => {
                        var settleTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
                        settleTimer.Tick += (s, ev) => {
                            ((DispatcherTimer)s).Stop();
                            _refreshTimer?.Start();
                            _curveTimer?.Start();
                            _swSyncTimer?.Start();
                        };
                        settleTimer.Start();
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
            else
            {
                // Closing does not touch the timers; their ticks return early while the port is
                // closed.
                _mainWin.ClosePortExternal();
                connected = false;
            }
            UpdateConnState(connected);
        }

        /// <summary>
        /// Sets the button caption and colours: red "disconnect" while connected, green "connect"
        /// otherwise.
        /// </summary>
        private void UpdateConnState(bool connected)
        {
            btnPortOpen.Content = connected ? "断开连接" : "打开连接";
            btnPortOpen.Background = new SolidColorBrush(
                connected ? Color.FromRgb(192, 57, 43) : Color.FromRgb(39, 174, 96));
            txtConnState.Text = connected ? "● 已连接" : "● 未连接";
            txtConnState.Foreground = new SolidColorBrush(
                connected ? Color.FromRgb(46, 204, 113) : Color.FromRgb(231, 76, 60));
        }

        /// <summary>
        /// Requires an open port and the admin password. An already loaded calibration window is
        /// re-activated instead of opening a second one.
        /// </summary>
        private void BtnCalibration_Click(object sender, RoutedEventArgs e)
        {
            if (_serialPort == null || !_serialPort.IsOpen)
            {
                MessageBox.Show("请先连接驱动器");
                return;
            }
            if (!AdminPasswordDialog("电批配置")) return;
            if (_calibWindow != null && _calibWindow.IsLoaded)
            {
                _calibWindow.Activate();
                return;
            }
            _calibWindow = new CalibrationWindow(_serialPort, _modbus, _slaveID) { Owner = this };
            _calibWindow.Show();
        }

        /// <summary>
        /// Writes 1 to register 10 and shows the in-progress caption for one second through a
        /// one-shot timer. The caption reverts after the second even though the write itself is
        /// synchronous.
        /// </summary>
        private void BtnStoreParams_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _modbus.WriteSingleRegister(_slaveID, 10, 0x0001);
                btnStoreParams.Content = "存储中";
                var revert = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                revert.Tick += (s, ev) => { 
                    ((DispatcherTimer)s).Stop(); 
                    btnStoreParams.Content = "存储参数"; 
                };
                revert.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("存储参数失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Writes 5 to register 10 with no confirmation step; only a failure to send is reported.
        /// </summary>
        private void BtnRebootDrv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _modbus.WriteSingleRegister(_slaveID, 10, 0x0005);
            }
            catch (Exception ex)
            {
                MessageBox.Show("重启命令发送失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Main poll. It tracks the connection state, reads monitoring, adjusts the interval on
        /// failures, sets the software IO buttons and records new OK results; every fifth tick it
        /// also reads settings and the task block.
        /// </summary>
        private void RefreshData(object sender, EventArgs e)
        {
            if (_isClosing) return;
            bool portOpen = _mainWin != null && _mainWin.IsPortOpen;
            // The connection label follows the main window's port even when that port was opened
            // elsewhere.
            if (_connShown != portOpen)
            {
                _connShown = portOpen;
                UpdateConnState(portOpen);
                // A port opened from the drive window comes with that window's new master.
                if (portOpen) _modbus = _mainWin.modbusSerialMaster;
            }
            if (_serialPort == null || !_serialPort.IsOpen)
                return;

            ReadMonitoring(out int st, out int ok);
            // After the fifth failure in a row the interval drops to 1000 ms; later failures leave
            // it there and keep counting.
            if (st < 0)
            {
                _commFailCount++;
                if (_commFailCount == 5)
                    _refreshTimer.Interval = TimeSpan.FromMilliseconds(1000);
            }
            else if (_commFailCount > 0)
            {
                // The first good read after failures restores 300 ms when the main window is
                // visible and not minimized (both windows polling), otherwise 100 ms.
                _commFailCount = 0;
                int restoreMs = (_mainWin != null && _mainWin.IsVisible && _mainWin.WindowState != WindowState.Minimized) ? 300 : 100;
                _refreshTimer.Interval = TimeSpan.FromMilliseconds(restoreMs);
            }
            // _swIoState here is whatever the sync timer or ReadSettings stored last.
            bool swMode = chkSwIoEnable.IsChecked == true;
            bool hL = _swIoState == SW_CMD_LOCK;
            bool hF = _swIoState == SW_CMD_FREE;
            bool hU = _swIoState == SW_CMD_UNSCREW;
            bool busy = st != 0;
            // Each button stays enabled while its own command is held, so it can be pressed again to
            // stop. Otherwise it is enabled only when the drive reports 0 and no other command is
            // held. A failed read (st = -1) counts as busy.
            btnSwLock.IsEnabled   = swMode && (hL || (!busy && !hF && !hU));
            btnSwUnscrew.IsEnabled = swMode && (hU || (!busy && !hF && !hL));
            btnSwFree.IsEnabled   = swMode && (hF || (!busy && !hL && !hU));

            // A failed read passes -1, which CheckRecordLock ignores.
            CheckRecordLock(ok);

            // Settings and task parameters change rarely, so they are read on every fifth tick
            // only.
            if (++_slowTick >= 5)
            {
                _slowTick = 0;
                ReadSettings();
                ReadTaskParams();
            }
        }

        /// <summary>
        /// Shown when the monitoring read fails; the fault label is reset to a dash.
        /// </summary>
        private void ShowCommError()
        {
            txtState.Text = "通讯异常";
            txtState.Foreground = new SolidColorBrush(Color.FromRgb(231, 76, 60));
            txtFault.Text = "-";
        }

        /// <summary>
        /// Multiplier from the drive's Kgf.cm to the selected unit; index 0 and any other index use
        /// 1.0.
        /// </summary>
        private double UnitFactor()
        {
            switch (cmbUnit.SelectedIndex)
            {
                case 1: return 0.0981;     // N.m
                case 2: return 0.8679;     // Lbf.in
                default: return 1.0;       // Kgf.cm
            }
        }

        private string UnitName()
        {
            switch (cmbUnit.SelectedIndex)
            {
                case 1: return "N.m";
                case 2: return "Lbf.in";
                default: return "Kgf.cm";
            }
        }

        /// <summary>
        /// The register holds hundredths of Kgf.cm. For example 1250 shows as 12.50 Kgf.cm, or 1250
        /// / 100 × 0.0981 = 1.23 N.m.
        /// </summary>
        private double RegToUnit(double reg)
        {
            return reg / 100.0 * UnitFactor();
        }

        /// <summary>
        /// Inverse of RegToUnit, rounded to the nearest count. For example 1.23 N.m gives 1.23 /
        /// 0.0981 × 100 ≈ 1253.8, stored as 1254.
        /// </summary>
        private int UnitToReg(double uiVal)
        {
            return (int)Math.Round(uiVal / UnitFactor() * 100.0);
        }

        /// <summary>
        /// Builds the plot. Torque uses the left axis keyed "trq", while speed and turns share the
        /// right axis keyed "spd", so they are drawn on one scale.
        /// </summary>
        private void InitCurve()
        {
            // The torque axis title uses the unit selected at this moment and is not rebuilt when
            // the unit changes later.
            _curveModel = new PlotModel { PlotAreaBorderThickness = new OxyThickness(1) };

            _curveTimeAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Title = "时间(s)",
                MajorGridlineStyle = LineStyle.Dot,
                MinorGridlineStyle = LineStyle.Dot
            };
            _curveModel.Axes.Add(_curveTimeAxis);

            _curveModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                Title = "扭矩(" + UnitName() + ")",
                Key = "trq",
                MajorGridlineStyle = LineStyle.Dot
            });
            _curveModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Right,
                Title = "转速(RPM)/圈数",
                Key = "spd",
                MajorGridlineStyle = LineStyle.Dot
            });

            _curTorque = new LineSeries { Title = "扭矩", YAxisKey = "trq", Color = OxyColors.Red, StrokeThickness = 2 };
            _curSpeed = new LineSeries { Title = "转速", YAxisKey = "spd", Color = OxyColors.Blue };
            _curTurns = new LineSeries { Title = "圈数", YAxisKey = "spd", Color = OxyColors.Green };
            _curveModel.Series.Add(_curTorque);
            _curveModel.Series.Add(_curSpeed);
            _curveModel.Series.Add(_curTurns);

            curvePlot.Model = _curveModel;
        }

        /// <summary>
        /// Mirrors two register groups into the UI. Each read has its own try, so a failed software
        /// IO read does not block the cycle read.
        /// </summary>
        private void SwSyncTimer_Tick(object sender, EventArgs e)
        {
            if (_isClosing || _serialPort == null || !_serialPort.IsOpen) return;
            try
            {
                // Address 529 is REG_SW_IO_STATE. The button colours are redrawn only when the
                // value differs from the local copy.
                var state = _modbus.ReadHoldingRegisters(_slaveID, 529, 1);
                if (state == null || state.Length < 1) return;
                int newState = state[0];
                if (_swIoState != newState)
                {
                    _swIoState = newState;
                    UpdateSwIo();
                }
            }
            catch { }

            try
            {
                // Reads enable, wait, backoff and phase (478 to 481). Only the enable flag and
                // phase are used here; wait and backoff are read back in ReadSettings.
                var r = _modbus.ReadHoldingRegisters(_slaveID, 478, 4);
                if (r != null && r.Length >= 4)
                {
                    bool reg = r[0] == 1;
                    if ((chkCycle.IsChecked == true) != reg)
                    {
                        // The skip flag keeps ChkCycle_Changed from writing the just-read enable
                        // value back.
                        _skipCycleRegWrite = true;
                        chkCycle.IsChecked = reg;
                        _skipCycleRegWrite = false;
                    }
                    _cycleEnabled = reg;
                    UpdateCyclePhaseText(r[3]);
                }
            }
            catch { }
        }

        /// <summary>
        /// Phases 1 to 5 get fixed texts. Any other value shows waiting or stopped, depending on
        /// _cycleEnabled, which the sync sets just before this call.
        /// </summary>
        private void UpdateCyclePhaseText(int phase)
        {
            string text;
            switch (phase)
            {
                case 1:  text = "触发锁付..."; break;
                case 2:  text = "锁付运行中..."; break;
                case 3:  text = "锁付完成，等待..."; break;
                case 4:  text = "拧松中..."; break;
                case 5:  text = "拧松完成，等待..."; break;
                default: text = _cycleEnabled ? "待触发..." : "已停止"; break;
            }
            txtCycleStatus.Text = text;
            txtCycleStatus.Foreground = new SolidColorBrush(
                _cycleEnabled ? Color.FromRgb(230, 126, 34) : Colors.Gray);
        }

        /// <summary>
        /// Samples torque, turns and speed at 50 ms for the plot; read failures are dropped
        /// silently and the plot simply has no point for that tick.
        /// </summary>
        private void CurveTimer_Tick(object sender, EventArgs e)
        {
            if (_isClosing || _serialPort == null || !_serialPort.IsOpen)
                return;
            try
            {
                // Eight registers from 501: indices 0-1 torque, 2-3 turns, 4-5 peak torque (not
                // plotted), 6-7 speed.
                var data = _modbus.ReadHoldingRegisters(_slaveID, REG_TORQUE_H, 8);
                if (data == null || data.Length < 8) return;

                int torque = (data[0] << 16) | data[1];
                int turns = (data[2] << 16) | data[3];
                int speed = (data[6] << 16) | data[7];

                AddCurvePoint(torque, speed, turns);
            }
            catch { }
        }

        /// <summary>
        /// Appends one point to each series at seconds since the first sample, trims anything older
        /// than the 10 s window and moves the X axis. Torque is converted to the current unit,
        /// while speed and turns are plotted raw.
        /// </summary>
        private void AddCurvePoint(int torqueReg, int spdReg, int turnsReg)
        {
            if (_curveModel == null) return;
            if (_curveStart == DateTime.MinValue)
                _curveStart = DateTime.Now;

            double timeSec = (DateTime.Now - _curveStart).TotalSeconds;
            _curTorque.Points.Add(new DataPoint(timeSec, RegToUnit(torqueReg)));
            _curSpeed.Points.Add(new DataPoint(timeSec, spdReg));
            _curTurns.Points.Add(new DataPoint(timeSec, turnsReg));

            // The three series are always added to and trimmed together, so their point counts
            // stay equal and index 0 of the torque series stands for all three.
            double cutoff = timeSec - CURVE_WINDOW_SEC;
            while (_curTorque.Points.Count > 0 && _curTorque.Points[0].X < cutoff)
            {
                _curTorque.Points.RemoveAt(0);
                _curSpeed.Points.RemoveAt(0);
                _curTurns.Points.RemoveAt(0);
            }

            // At t = 3.2 s the axis spans 0 to 10; at t = 14 s it spans 4 to 14, so it fills up
            // first and then scrolls.
            _curveTimeAxis.Minimum = Math.Max(0, timeSec - CURVE_WINDOW_SEC);
            _curveTimeAxis.Maximum = Math.Max(CURVE_WINDOW_SEC, timeSec);

            curvePlot.InvalidatePlot(true);
        }

        /// <summary>
        /// Reads fifteen registers from 500 and fills the live labels. st is the register at 500
        /// and ok the OK count at 510; both are -1 when the read fails or is short.
        /// </summary>
        private void ReadMonitoring(out int st, out int ok)
        {
            try
            {
                var data = _modbus.ReadHoldingRegisters(_slaveID, REG_STATE, 15);
                if (data.Length < 15)
                {
                    st = -1; ok = -1;
                    ShowCommError();
                    return;
                }

                // st, the register at 500, is what RefreshData treats as busy whenever it is not
                // 0.
                st = data[0];
                ok = data[10];
                // Index 14 is the register at 514. It selects the state label and sets _swRunning;
                // the fault text comes from a separate read of 512.
                int fault = data[14];
                _swRunning = (fault == 1);

                string[] stNames = { "准备就绪", "运行中", "拧紧NG", "拧紧OK", "滑牙故障", "浮高故障", "拧松NG", "拧松OK", "驱动器故障", "人工停止" };
                // Values above 9 show a dash. States 3 and 7 are drawn green and 2, 4, 5, 6 and 8
                // red.
                txtState.Text = (fault >= 0 && fault <= 9) ? stNames[fault] : "-";
                bool isOk = (fault == 3 || fault == 7);
                bool isErr = (fault == 2 || fault == 4 || fault == 5 || fault == 6 || fault == 8);
                txtState.Foreground = new SolidColorBrush(
                    isOk ? Color.FromRgb(39, 174, 96) :
                    isErr ? Color.FromRgb(231, 76, 60) :
                    Color.FromRgb(51, 51, 51));

                // 32-bit values are combined high word first. Turns are in tenths and formatted by
                // TurnsFmt, for example 25 becomes "2.5".
                int torque = (data[1] << 16) | data[2];
                txtTorque.Text = RegToUnit(torque).ToString("F2") + " " + UnitName();
                int turns = (data[3] << 16) | data[4];
                txtTurns.Text = TurnsFmt(turns) + " 圈";
                int peakTq = (data[5] << 16) | data[6];
                txtPeakTorque.Text = RegToUnit(peakTq).ToString("F2") + " " + UnitName();
                int speed = (data[7] << 16) | data[8];
                txtSpeed.Text = speed + " RPM";
                int time = data[9];
                txtTime.Text = time + " s";
                txtOkCount.Text = data[10].ToString();
                txtNgCount.Text = data[11].ToString();

                // The fault register has its own try, so a failure there leaves the labels already
                // set above in place.
                try
                {
                    var fault2 = _modbus.ReadHoldingRegisters(_slaveID, REG_FAULT, 1)[0];
                    string fsText;
                    switch (fault2)
                    {
                        case 0: fsText = "无"; break;
                        case 1: fsText = "驱动芯片故障(1)"; break;
                        case 2: fsText = "电流采集错误(2)"; break;
                        case 3: fsText = "编码器错误(3)"; break;
                        case 4: fsText = "霍尔信号错误(4)"; break;
                        case 5: fsText = "换相检测错误(5)"; break;
                        case 6: fsText = "位置超差(6)"; break;
                        case 7: fsText = "低压(7)"; break;
                        case 8: fsText = "高压(8)"; break;
                        case 9: fsText = "过温(9)"; break;
                        case 10: fsText = "过流(10)"; break;
                        case 11: fsText = "过载(11)"; break;
                        case 12: fsText = "总线通信超时(12)"; break;
                        default: fsText = "未知故障(" + fault2 + ")"; break;
                    }
                    txtFault.Text = fsText;
                    txtFault.Foreground = (fault2 != 0)
                        ? new SolidColorBrush(Color.FromRgb(231, 76, 60))
                        : new SolidColorBrush(Color.FromRgb(51, 51, 51));
                }
                catch { }

                // Codes 1 to 5, 7 and 8 have named texts. Any other code of 5 or more shows as NG
                // with its number (6 becomes "NG(6)"), and 0 shows a dash.
                int result = data[13];
                string resText;
                if (result == 1) resText = "OK";
                else if (result == 2) resText = "NG(浮高)";
                else if (result == 3) resText = "NG(滑牙)";
                else if (result == 4) resText = "NG(超时)";
                else if (result == 5) resText = "NG(参数)";
                else if (result == 7) resText = "拧松NG";
                else if (result == 8) resText = "拧紧NG";
                else if (result >= 5) resText = $"NG({result})";
                else resText = "-";
                txtResult.Text = resText;
                // Result 1 is green, any code of 2 or more is red, and 0 is grey.
                if (result == 1) txtResult.Foreground = new SolidColorBrush(Color.FromRgb(39, 174, 96));
                else if (result >= 2) txtResult.Foreground = new SolidColorBrush(Color.FromRgb(231, 76, 60));
                else txtResult.Foreground = new SolidColorBrush(Color.FromRgb(51, 51, 51));
            }
            catch
            {
                // Any exception, including a null result, ends up here and reports failure through
                // st and ok.
                st = -1; ok = -1;
                ShowCommError();
            }
        }

        /// <summary>
        /// Reads fifteen registers from 515 (through 529) into the settings controls, then the
        /// cycle wait and backoff. Each group has its own try, so one failure does not stop the
        /// other.
        /// </summary>
        private void ReadSettings()
        {
            try
            {
                var data = _modbus.ReadHoldingRegisters(_slaveID, REG_TORQUE_HOLD, 15);
                if (data.Length < 15) return;
                // Fields with keyboard focus are skipped so polling does not overwrite a value
                // being typed; the same rule holds in ReadTaskParams.
                if (!txtTorqueHold.IsFocused)
                    txtTorqueHold.Text = data[0].ToString();

                // Index 5 is register 520. Only 1 to 5 are accepted, and changing the combo raises
                // CmbTask_Changed, which writes the task back and reloads its block.
                int task = data[5];
                if (task >= 1 && task <= 5)
                {
                    cmbTask.SelectedIndex = task - 1;
                    _currentTask = task;
                }

                // Mode maps 0 to the first entry and any non-zero value to the second.
                cmbMode.SelectedIndex = data[6] == 0 ? 0 : 1;
                // Changing the index raises CmbUnit_Changed, which writes the unit back and
                // relabels the torque fields.
                cmbUnit.SelectedIndex = data[7];

                if (!txtTimeout.IsFocused)
                    txtTimeout.Text = data[8].ToString();
                if (!txtOkHold.IsFocused)
                    txtOkHold.Text = data[9].ToString();
                if (!txtNgHold.IsFocused)
                    txtNgHold.Text = data[10].ToString();

                // Index 11 is register 526 and index 12 register 527; the skip flags keep these
                // updates from being written back.
                bool floatingEn = data[11] != 0;
                if ((chkFloating.IsChecked == true) != floatingEn) { _skipFloatingRegWrite = true; chkFloating.IsChecked = floatingEn; _skipFloatingRegWrite = false; }

                bool slippingEn = data[12] != 0;
                if ((chkSlipping.IsChecked == true) != slippingEn) { _skipSlippingRegWrite = true; chkSlipping.IsChecked = slippingEn; _skipSlippingRegWrite = false; }

                // Index 13 is register 528 and index 14 register 529. The software IO enable
                // checkbox is set without a skip flag, so a change here runs
                // ChkSwIoEnable_Changed.
                chkSwIoEnable.IsChecked = data[13] != 0;
                _swIoState = data[14];
                UpdateSwIo();
            }
            catch { }
            try
            {
                var cr = _modbus.ReadHoldingRegisters(_slaveID, REG_CYCLE_ENABLE, 3);
                if (cr != null && cr.Length >= 3)
                {
                    if (!txtCycleWait.IsFocused)
                    {
                        // Only waits from 1 to 60000 ms are shown and stored; other values leave
                        // the field and _cycleWaitMs unchanged.
                        if (cr[1] > 0 && cr[1] <= 60000)
                        {
                            _cycleWaitMs = cr[1];
                            txtCycleWait.Text = cr[1].ToString();
                        }
                    }
                    // Backoff checkbox updates are wrapped in the skip flag so ChkCycleRev_Changed
                    // does not echo the value.
                    _skipCycleRevRegWrite = true;
                    chkCycleRev.IsChecked = cr[2] > 0;
                    _skipCycleRevRegWrite = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads 72 registers of the current task's block and fills each unfocused field. Torques
        /// go through RegToUnit, turns through TurnsFmt, and speeds are shown as integers.
        /// </summary>
        private void ReadTaskParams()
        {
            try
            {
                ushort b = TaskBase(_currentTask);
                var d = _modbus.ReadHoldingRegisters(_slaveID, b, 72);
                if (d.Length < 72) return;

                // For example, high word 0 and low word 1250 give 1250, shown as "12.50" in
                // Kgf.cm.
                int trq = (d[0] << 16) | d[1];
                if (!txtTargetTorque.IsFocused)
                    txtTargetTorque.Text = RegToUnit(trq).ToString("F2");

                int f1spd = (d[2] << 16) | d[3];
                if (!txtFwdSpd1.IsFocused)
                    txtFwdSpd1.Text = f1spd.ToString();
                int f1trn = (d[4] << 16) | d[5];
                if (!txtFwdTrn1.IsFocused)
                    txtFwdTrn1.Text = TurnsFmt(f1trn);

                int f2spd = (d[8] << 16) | d[9];
                if (!txtFwdSpd2.IsFocused)
                    txtFwdSpd2.Text = f2spd.ToString();
                int f2trn = (d[10] << 16) | d[11];
                if (!txtFwdTrn2.IsFocused)
                    txtFwdTrn2.Text = TurnsFmt(f2trn);

                int f3spd = (d[14] << 16) | d[15];
                if (!txtFwdSpd3.IsFocused)
                    txtFwdSpd3.Text = f3spd.ToString();
                int f3trn = (d[16] << 16) | d[17];
                if (!txtFwdTrn3.IsFocused)
                    txtFwdTrn3.Text = TurnsFmt(f3trn);

                int f4spd = (d[20] << 16) | d[21];
                if (!txtFwdSpd4.IsFocused)
                    txtFwdSpd4.Text = f4spd.ToString();
                int f4trn = (d[22] << 16) | d[23];
                if (!txtFwdTrn4.IsFocused)
                    txtFwdTrn4.Text = TurnsFmt(f4trn);

                int f5spd = (d[26] << 16) | d[27];
                if (!txtFwdSpd5.IsFocused)
                    txtFwdSpd5.Text = f5spd.ToString();
                int f5trn = (d[28] << 16) | d[29];
                if (!txtFwdTrn5.IsFocused)
                    txtFwdTrn5.Text = TurnsFmt(f5trn);

                int r1spd = (d[32] << 16) | d[33];
                if (!txtRevSpd1.IsFocused)
                    txtRevSpd1.Text = r1spd.ToString();
                int r1trn = (d[34] << 16) | d[35];
                if (!txtRevTrn1.IsFocused)
                    txtRevTrn1.Text = TurnsFmt(r1trn);
                int rtrq = (d[36] << 16) | d[37];
                if (!txtRevTorque.IsFocused)
                    txtRevTorque.Text = RegToUnit(rtrq).ToString("F2");
                int r2spd = (d[38] << 16) | d[39];
                if (!txtRevSpd2.IsFocused)
                    txtRevSpd2.Text = r2spd.ToString();
                int r2trn = (d[40] << 16) | d[41];
                if (!txtRevTrn2.IsFocused)
                    txtRevTrn2.Text = TurnsFmt(r2trn);
                int r2trq = (d[42] << 16) | d[43];
                if (!txtRevTrq2.IsFocused)
                    txtRevTrq2.Text = RegToUnit(r2trq).ToString("F2");
                int r3spd = (d[44] << 16) | d[45];
                if (!txtRevSpd3.IsFocused)
                    txtRevSpd3.Text = r3spd.ToString();
                int r3trn = (d[46] << 16) | d[47];
                if (!txtRevTrn3.IsFocused)
                    txtRevTrn3.Text = TurnsFmt(r3trn);
                int r3trq = (d[48] << 16) | d[49];
                if (!txtRevTrq3.IsFocused)
                    txtRevTrq3.Text = RegToUnit(r3trq).ToString("F2");

                // The switch percentage is one 16-bit register; the switch speed after it is
                // 32-bit.
                if (!txtSwitchPct.IsFocused)
                    txtSwitchPct.Text = d[50].ToString();
                int swSpd = (d[51] << 16) | d[52];
                if (!txtSwitchSpeed.IsFocused)
                    txtSwitchSpeed.Text = swSpd.ToString();
                int flTrn = (d[55] << 16) | d[56];
                if (!txtFloatingTurns.IsFocused)
                    txtFloatingTurns.Text = TurnsFmt(flTrn);
                int slTrn = (d[57] << 16) | d[58];
                if (!txtSlippingTurns.IsFocused)
                    txtSlippingTurns.Text = TurnsFmt(slTrn);
                int fSpd = (d[59] << 16) | d[60];
                if (!txtFreeSpeed.IsFocused)
                    txtFreeSpeed.Text = fSpd.ToString();
                int fTrn = (d[61] << 16) | d[62];
                if (!txtFreeTurns.IsFocused)
                    txtFreeTurns.Text = TurnsFmt(fTrn);
                // A high word of 0x8000 or more makes the combined int negative. Direction -1
                // (0xFFFF, 0xFFFF) therefore selects index 1, and anything non-negative selects
                // index 0.
                int fDir = (d[63] << 16) | d[64];
                if (!txtFreeDir.IsFocused)
                    txtFreeDir.SelectedIndex = fDir < 0 ? 1 : 0;

                // The anti-jam enable is per task, so switching tasks can flip the checkbox; the
                // skip flag stops that from being written back.
                bool ajEn = d[68] != 0;
                if ((chkAntiJam.IsChecked == true) != ajEn) { _skipAntiJamRegWrite = true; chkAntiJam.IsChecked = ajEn; _skipAntiJamRegWrite = false; }
                if (!txtAntiJamAngle.IsFocused)
                    txtAntiJamAngle.Text = d[69].ToString();
                if (!txtAntiJamCount.IsFocused)
                    txtAntiJamCount.Text = d[70].ToString();
                if (!txtAntiJamSpeed.IsFocused)
                    txtAntiJamSpeed.Text = d[71].ToString();
            }
            catch { }
        }

        /// <summary>
        /// Splits a signed int into high and low words and writes both in one request, so -1
        /// becomes 0xFFFF, 0xFFFF and 100000 becomes 0x0001, 0x86A0. Exceptions propagate, which is
        /// why callers wrap it in try.
        /// </summary>
        private void WriteU32(ushort addrH, int value)
        {
            ushort[] data = new ushort[2];
            data[0] = (ushort)((value >> 16) & 0xFFFF);
            data[1] = (ushort)(value & 0xFFFF);
            _modbus.WriteMultipleRegisters(_slaveID, addrH, data);
        }

        /// <summary>
        /// Keeps only the low 16 bits (70000 becomes 4464) and swallows any exception, so callers
        /// get no signal that a write failed.
        /// </summary>
        private void WriteU16(ushort addr, int value)
        {
            try { _modbus.WriteSingleRegister(_slaveID, addr, (ushort)(value & 0xFFFF)); }
            catch { }
        }

        /// <summary>
        /// Block start of the task selected at the moment of the call, used by every per-task
        /// write.
        /// </summary>
        private ushort Base()
        {
            return TaskBase(_currentTask);
        }

        /// <summary>
        /// Writes the new task number to the drive and reloads that task's block immediately
        /// instead of waiting for the slow tick.
        /// </summary>
        private void CmbTask_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;
            int n = cmbTask.SelectedIndex + 1;
            _currentTask = n;
            WriteU16(REG_TASK_SEL, n);
            ReadTaskParams();
        }

        /// <summary>
        /// Writes the mode index to REG_CTRL_MODE and one of two fixed values to REG_OPMODE, chosen
        /// by whether the second entry is selected.
        /// </summary>
        private void CmbMode_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;
            if (_serialPort == null || !_serialPort.IsOpen) return;
            try
            {
                WriteU16(REG_CTRL_MODE, cmbMode.SelectedIndex);
                WriteU16(REG_OPMODE, cmbMode.SelectedIndex == 1 ? 0x0029 : 0x0028);
            }
            catch { }
        }

        /// <summary>
        /// Sends the unit index to the drive and relabels the torque captions. Displayed values
        /// switch units on the next reads, for unfocused fields only.
        /// </summary>
        private void CmbUnit_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;
            WriteU16(REG_TORQUE_UNIT, cmbUnit.SelectedIndex);
            lblTargetTrq.Text = "目标扭矩 (" + UnitName() + "):";
            lblRevTrq.Text = "扭力(" + UnitName() + ")";
        }

        /// <summary>
        /// Text that does not parse writes nothing, and values outside 0 to 65535 are reduced to
        /// their low 16 bits by WriteU16.
        /// </summary>
        private void TxtTimeout_LostFocus(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(txtTimeout.Text, out int v)) WriteU16(REG_TOTAL_TIMEOUT, v);
        }

        private void TxtOkHold_LostFocus(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(txtOkHold.Text, out int v)) WriteU16(REG_OK_HOLD, v);
        }

        private void TxtNgHold_LostFocus(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(txtNgHold.Text, out int v)) WriteU16(REG_NG_HOLD, v);
        }

        /// <summary>
        /// Unlike the neighbouring hold fields, this one returns early when the port is closed.
        /// </summary>
        private void TxtTorqueHold_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_serialPort == null || !_serialPort.IsOpen) return;
            try
            {
                if (int.TryParse(txtTorqueHold.Text, out int v)) WriteU16(REG_TORQUE_HOLD, v);
            }
            catch { }
        }

        /// <summary>
        /// The skip flag is set only while ReadSettings changes the checkbox, so only user clicks
        /// reach the drive.
        /// </summary>
        private void ChkFloating_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded || _skipFloatingRegWrite) return;
            WriteU16(REG_FLOATING_EN, chkFloating.IsChecked == true ? 1 : 0);
        }

        private void ChkSlipping_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded || _skipSlippingRegWrite) return;
            WriteU16(REG_SLIPPING_EN, chkSlipping.IsChecked == true ? 1 : 0);
        }

        /// <summary>
        /// The command buttons are enabled to match the checkbox before any write. Disabling writes
        /// state 0 first and then the enable flag, so no command is left held.
        /// </summary>
        private void ChkSwIoEnable_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            int val = chkSwIoEnable.IsChecked == true ? 1 : 0;
            btnSwLock.IsEnabled = (val == 1);
            btnSwFree.IsEnabled = (val == 1);
            btnSwUnscrew.IsEnabled = (val == 1);
            if (_skipSwIoWrite) return;
            if (val == 0)
            {
                _swIoState = 0;
                WriteU16(REG_SW_IO_STATE, 0);
            }
            WriteU16(REG_SW_IO_ENABLE, val);
        }

        /// <summary>
        /// Single entry point for redrawing software IO state; it only forwards to UpdateSwIoText.
        /// </summary>
        private void UpdateSwIo()
        {
            UpdateSwIoText();
        }

        /// <summary>
        /// Sets the status text and darkens the background of the button whose command is held;
        /// brake gets its own darker red.
        /// </summary>
        private void UpdateSwIoText()
        {
            string text;
            bool hL, hF, hU;
            // Brake is tested first and marks none of the three held.
            if (_swIoState == SW_CMD_BRAKE)
            {
                text = "软件IO：刹车中";
                hL = false; hF = false; hU = false;
            }
            else
            {
                hL = _swIoState == SW_CMD_LOCK;
                hF = _swIoState == SW_CMD_FREE;
                hU = _swIoState == SW_CMD_UNSCREW;
                text = hU ? "软件IO：拧松" :
                       hF ? "软件IO：自由转" :
                       hL ? "软件IO：拧紧" : "软件IO：待机";
            }
            txtSwIoStatus.Text = text;
            btnSwLock.Background = new SolidColorBrush(hL ? Color.FromRgb(192, 57, 43) : Color.FromRgb(39, 174, 96));
            btnSwFree.Background = new SolidColorBrush(hF ? Color.FromRgb(31, 97, 140) : Color.FromRgb(41, 128, 185));
            btnSwUnscrew.Background = new SolidColorBrush(hU ? Color.FromRgb(108, 52, 131) : Color.FromRgb(142, 68, 173));
            btnSwBrake.Background = new SolidColorBrush(_swIoState == SW_CMD_BRAKE ? Color.FromRgb(146, 43, 33) : Color.FromRgb(231, 76, 60));
        }

        /// <summary>
        /// Toggles on _swRunning. While the drive reports running this sends stop, otherwise it
        /// sends lock; it does not stop the cycle first.
        /// </summary>
        private void BtnSwLock_Click(object sender, RoutedEventArgs e)
        {
            if (_swRunning) WriteU16(REG_SW_IO_STATE, SW_CMD_STOP);
            else WriteU16(REG_SW_IO_STATE, SW_CMD_LOCK);
        }

        private void BtnSwFree_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking the cycle box raises ChkCycle_Changed, which writes cycle disable before
            // the command below is sent.
            if (_cycleEnabled) chkCycle.IsChecked = false;
            // Free toggles on the last state read being the free command, not on _swRunning.
            if (_swIoState == SW_CMD_FREE) WriteU16(REG_SW_IO_STATE, SW_CMD_STOP);
            else WriteU16(REG_SW_IO_STATE, SW_CMD_FREE);
        }

        /// <summary>
        /// Stops the cycle like free does, then toggles on _swRunning like lock.
        /// </summary>
        private void BtnSwUnscrew_Click(object sender, RoutedEventArgs e)
        {
            if (_cycleEnabled) chkCycle.IsChecked = false;
            if (_swRunning) WriteU16(REG_SW_IO_STATE, SW_CMD_STOP);
            else WriteU16(REG_SW_IO_STATE, SW_CMD_UNSCREW);
        }

        /// <summary>
        /// Brake is sent unconditionally, with no toggle back to stop.
        /// </summary>
        private void BtnSwBrake_Click(object sender, RoutedEventArgs e)
        {
            if (_cycleEnabled) chkCycle.IsChecked = false;
            WriteU16(REG_SW_IO_STATE, SW_CMD_BRAKE);
        }

        /// <summary>
        /// Updates the local flag and status text, then writes the enable register unless the
        /// change came from the sync timer.
        /// </summary>
        private void ChkCycle_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            _cycleEnabled = chkCycle.IsChecked == true;
            if (_cycleEnabled)
            {
                txtCycleStatus.Text = "等待触发...";
                txtCycleStatus.Foreground = new SolidColorBrush(Color.FromRgb(39, 174, 96));
            }
            else
            {
                // When the cycle stops, a held lock is cleared only in the local copy, so the
                // colours update before the next sync read.
                if (_swIoState == SW_CMD_LOCK) { _swIoState = SW_CMD_STOP; UpdateSwIo(); }
                txtCycleStatus.Text = "已停止";
                txtCycleStatus.Foreground = new SolidColorBrush(Colors.Gray);
            }
            // _skipCycleRegWrite is true only while SwSyncTimer_Tick mirrors the drive's value
            // into the checkbox.
            if (_serialPort != null && _serialPort.IsOpen && !_skipCycleRegWrite)
            {
                try { WriteU16(REG_CYCLE_ENABLE, _cycleEnabled ? 1 : 0); }
                catch { }
            }
        }

        private void CycleTimer_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clamps to 100 through 65535 ms. Unparsable text leaves 0 and becomes 100, "50" becomes
        /// 100 and "70000" becomes 65535; the clamped value is shown and written.
        /// </summary>
        private void TxtCycleWait_LostFocus(object sender, RoutedEventArgs e)
        {
            int.TryParse(txtCycleWait.Text, out _cycleWaitMs);
            if (_cycleWaitMs < 100) _cycleWaitMs = 100;
            if (_cycleWaitMs > ushort.MaxValue) _cycleWaitMs = ushort.MaxValue;
            txtCycleWait.Text = _cycleWaitMs.ToString();
            if (_serialPort != null && _serialPort.IsOpen)
            {
                try { WriteU16(REG_CYCLE_WAIT, _cycleWaitMs); }
                catch { }
            }
        }

        /// <summary>
        /// Writes 1 or 0 for the backoff option, unless ReadSettings is mirroring the drive's
        /// value.
        /// </summary>
        private void ChkCycleRev_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            if (_skipCycleRevRegWrite) return;
            if (_serialPort == null || !_serialPort.IsOpen) return;
            try { WriteU16(REG_CYCLE_BACKOFF, chkCycleRev.IsChecked == true ? 1 : 0); }
            catch { }
        }

        /// <summary>
        /// Formats tenths of a turn: 30 gives "3", 25 gives "2.5" and -15 gives "-1.5". The
        /// absolute value makes the whole-number test work for negatives.
        /// </summary>
        private static string TurnsFmt(int t)
        {
            int abs = t < 0 ? -t : t;
            return (abs % 10 == 0) ? (t / 10).ToString() : ((double)t / 10).ToString("F1");
        }

        /// <summary>
        /// Shared lost-focus handler that writes one task parameter chosen by the text box's Tag.
        /// Unparsable text or an unknown tag writes nothing, and write errors are swallowed.
        /// </summary>
        private void Param_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_serialPort == null || !_serialPort.IsOpen) return;
            var tag = sender as TextBox;
            if (tag == null) return;
            try
            {
                if (double.TryParse(tag.Text, out double v))
                {
                    // iv is the rounded value for speeds, percentages and counts, and tv is tenths
                    // for turns. Typing 2.5 gives iv 3 and tv 25.
                    int iv = (int)Math.Round(v);
                    int tv = (int)Math.Round(v * 10.0);
                    switch (tag.Tag as string)
                    {
                        // Torques are converted from the selected unit to register counts by
                        // UnitToReg, then written as 32-bit at the block start or their offsets.
                        case "trq":         WriteU32(Base(), UnitToReg(v)); break;
                        case "fwd1_spd":    WriteU32((ushort)(Base() + OFF_FWD1_SPD), iv); break;
                        case "fwd1_trn":    WriteU32((ushort)(Base() + OFF_FWD1_TRN), tv); break;
                        case "fwd2_spd":    WriteU32((ushort)(Base() + OFF_FWD2_SPD), iv); break;
                        case "fwd2_trn":    WriteU32((ushort)(Base() + OFF_FWD2_TRN), tv); break;
                        case "fwd3_spd":    WriteU32((ushort)(Base() + OFF_FWD3_SPD), iv); break;
                        case "fwd3_trn":    WriteU32((ushort)(Base() + OFF_FWD3_TRN), tv); break;
                        case "fwd4_spd":    WriteU32((ushort)(Base() + OFF_FWD4_SPD), iv); break;
                        case "fwd4_trn":    WriteU32((ushort)(Base() + OFF_FWD4_TRN), tv); break;
                        case "fwd5_spd":    WriteU32((ushort)(Base() + OFF_FWD5_SPD), iv); break;
                        case "fwd5_trn":    WriteU32((ushort)(Base() + OFF_FWD5_TRN), tv); break;
                        case "rev1_spd":    WriteU32((ushort)(Base() + OFF_REV1_SPD), iv); break;
                        case "rev1_trn":    WriteU32((ushort)(Base() + OFF_REV1_TRN), tv); break;
                        case "rev_trq":     WriteU32((ushort)(Base() + OFF_REV_TRQ), UnitToReg(v)); break;
                        case "rev2_spd":    WriteU32((ushort)(Base() + OFF_REV2_SPD), iv); break;
                        case "rev2_trn":    WriteU32((ushort)(Base() + OFF_REV2_TRN), tv); break;
                        case "rev2_trq":    WriteU32((ushort)(Base() + OFF_REV2_TRQ), UnitToReg(v)); break;
                        case "rev3_spd":    WriteU32((ushort)(Base() + OFF_REV3_SPD), iv); break;
                        case "rev3_trn":    WriteU32((ushort)(Base() + OFF_REV3_TRN), tv); break;
                        case "rev3_trq":    WriteU32((ushort)(Base() + OFF_REV3_TRQ), UnitToReg(v)); break;
                        // Single-register fields go through WriteU16; everything else is a 32-bit
                        // pair through WriteU32.
                        case "switch_pct":  WriteU16((ushort)(Base() + OFF_SWITCH_PCT), iv); break;
                        case "switch_speed": WriteU32((ushort)(Base() + OFF_SWITCH_SPD), iv); break;
                        case "free_speed":   WriteU32((ushort)(Base() + OFF_FREE_SPEED), iv); break;
                        case "free_turns":   WriteU32((ushort)(Base() + OFF_FREE_TURNS), tv); break;
                        case "anti_jam_angle": WriteU16((ushort)(Base() + OFF_ANTIJAM_ANG), iv); break;
                        case "anti_jam_count": WriteU16((ushort)(Base() + OFF_ANTIJAM_CNT), iv); break;
                        case "anti_jam_speed": WriteU16((ushort)(Base() + OFF_ANTIJAM_SPD), iv); break;
                        case "rev_entry_pct": WriteU16((ushort)(Base() + OFF_REV_ENTRY_PCT), iv); break;
                        case "floating":    WriteU32((ushort)(Base() + OFF_FLOATING_TRN), tv); break;
                        case "slipping":    WriteU32((ushort)(Base() + OFF_SLIPPING_TRN), tv); break;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Same write as the "trq" tag in Param_LostFocus: the converted target torque at the start
        /// of the current task block.
        /// </summary>
        private void TxtTargetTorque_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_serialPort == null || !_serialPort.IsOpen) return;
            try
            {
                if (double.TryParse(txtTargetTorque.Text, out double v))
                    WriteU32(Base(), UnitToReg(v));
            }
            catch { }
        }

        /// <summary>
        /// Enter commits without leaving the field; the null event args are not used by the
        /// handler.
        /// </summary>
        private void TxtTargetTorque_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                TxtTargetTorque_LostFocus(sender, null);
        }

        /// <summary>
        /// Writes the anti-jam enable into the current task's block, not a global register.
        /// </summary>
        private void ChkAntiJam_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            if (_skipAntiJamRegWrite) return;
            if (_serialPort == null || !_serialPort.IsOpen) return;
            try
            {
                WriteU16((ushort)(Base() + OFF_ANTIJAM_EN), chkAntiJam.IsChecked == true ? 1 : 0);
            }
            catch { }
        }

        /// <summary>
        /// Turning recording on clears the baseline, so OK results counted while it was off are not
        /// recorded.
        /// </summary>
        private void ChkRecordData_Changed(object sender, RoutedEventArgs e)
        {
            _recordEnabled = chkRecordData.IsChecked == true;
            if (_recordEnabled) _prevOkForRecord = -1;
        }

        /// <summary>
        /// Records one entry when the OK count rises between polls. It compares against a stored
        /// baseline, so a jump from 4 to 7 adds one record, not three.
        /// </summary>
        private void CheckRecordLock(int okCount)
        {
            if (!_recordEnabled || okCount < 0) return;
            if (_prevOkForRecord < 0)
            {
                _prevOkForRecord = okCount;
                return;
            }
            // A drop in the count, as after a counter reset, does not move the baseline, so
            // recording resumes only once the count passes the old value.
            if (okCount > _prevOkForRecord)
            {
                _prevOkForRecord = okCount;
                var rec = new LockRecord();
                // Numbering follows the list size, so after a clear it starts again at 1.
                rec.No = _records.Count + 1;
                rec.TaskNo = _currentTask;
                rec.Mode = cmbMode.SelectedIndex == 0 ? "扭力" : "圈数";
                // Result, target, peak, turns and fault are taken from the labels as last shown,
                // not read fresh from the drive.
                rec.Result = txtResult.Text;
                // Values are parsed from the on-screen text, and torques are converted back to
                // Kgf.cm from the unit selected at capture time. A parse failure leaves 0.
                double.TryParse(txtTargetTorque.Text, out rec.TargetTorque);
                double.TryParse(txtPeakTorque.Text.Replace(" Kgf.cm", "").Replace(" N.m", "").Replace(" Lbf.in", ""), out rec.PeakTorque);
                rec.TargetTorque /= UnitFactor();
                rec.PeakTorque /= UnitFactor();
                // Turns come from the label with the suffix removed, for example "2.5 圈" gives
                // 2.5.
                double.TryParse(txtTurns.Text.Replace(" 圈", ""), out rec.Turns);
                rec.Fault = txtFault.Text;
                _records.Add(rec);
                txtRecordCount.Text = _records.Count + "条";
            }
        }

        /// <summary>
        /// Writes all records to a chosen CSV file with a header row; an empty list shows a notice
        /// and no dialog.
        /// </summary>
        private void BtnExportData_Click(object sender, RoutedEventArgs e)
        {
            if (_records.Count == 0)
            {
                MessageBox.Show("没有数据可导出", "提示");
                return;
            }
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "CSV 文件 (*.csv)|*.csv";
            dlg.FileName = "锁付记录_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv";
            if (dlg.ShowDialog() != true) return;
            try
            {
                // Encoding.UTF8 makes StreamWriter start a new file with a UTF-8 byte order mark;
                // false overwrites any existing file.
                using (var sw = new StreamWriter(dlg.FileName, false, Encoding.UTF8))
                {
                    sw.WriteLine("序号,任务号,模式,结果,目标扭矩(kgf.cm),峰值扭矩(kgf.cm),圈数,故障码");
                    foreach (var r in _records)
                    {
                        // Fields are joined with plain commas and not quoted; torques are written
                        // with two decimals in Kgf.cm.
                        sw.WriteLine($"{r.No},{r.TaskNo},{r.Mode},{r.Result},{r.TargetTorque:F2},{r.PeakTorque:F2},{r.Turns},{r.Fault}");
                    }
                }
                MessageBox.Show("导出成功：" + dlg.FileName, "提示");
            }
            catch (Exception ex)
            {
                MessageBox.Show("导出失败：" + ex.Message, "错误");
            }
        }

        /// <summary>
        /// Clears the in-memory list only; the baseline OK count is kept, so recording continues
        /// from the current count.
        /// </summary>
        private void BtnClearData_Click(object sender, RoutedEventArgs e)
        {
            _records.Clear();
            txtRecordCount.Text = "0条";
        }

        /// <summary>
        /// Writes the selected free-run direction as a 32-bit signed value: index 1 gives -1 and
        /// anything else gives 1.
        /// </summary>
        private void CmbFreeDir_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_serialPort == null || !_serialPort.IsOpen) return;
            try
            {
                int val = txtFreeDir.SelectedIndex == 1 ? -1 : 1;
                WriteU32((ushort)(Base() + OFF_FREE_DIR), val);
            }
            catch { }
        }

        /// <summary>
        /// Enter commits the parameter field through the same path as losing focus.
        /// </summary>
        private void TxtParam_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                Param_LostFocus(sender, null);
        }

        /// <summary>
        /// Writes 1 to the reset command register; failures are ignored.
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            if (_serialPort == null || !_serialPort.IsOpen) return;
            try
            {
                _modbus.WriteSingleRegister(_slaveID, REG_RESET_CMD, 1);
            }
            catch { }
        }

        /// <summary>
        /// One-off read of monitoring, settings and task block outside the timer; each reader
        /// catches its own errors.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            ReadMonitoring(out _, out _);
            ReadSettings();
            ReadTaskParams();
        }

        /// <summary>
        /// The null check covers a Changed event raised before the constructor has created the
        /// timer.
        /// </summary>
        private void ChkAutoRefresh_Changed(object sender, RoutedEventArgs e)
        {
            if (_refreshTimer == null) return;
            if (chkAutoRefresh.IsChecked == true)
                _refreshTimer.Start();
            else
                _refreshTimer.Stop();
        }

        /// <summary>
        /// The closing flag is set first so pending ticks and the state handler return early. The
        /// timers are then stopped and background polling handed back.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _isClosing = true;
            _refreshTimer.Stop();
            _curveTimer?.Stop();
            _swSyncTimer?.Stop();
            _onResumeBackgroundRefresh?.Invoke();
            // Shuts down the whole application, not only this window.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// One captured OK result. Torques are stored in Kgf.cm whatever unit was shown, and turns
        /// in whole turns with a tenths fraction.
        /// </summary>
        private class LockRecord
        {
            public int No;
            public int TaskNo;
            public string Mode;
            public string Result;
            public double TargetTorque;
            public double PeakTorque;
            public double Turns;
            public string Fault;
        }
    }
}
