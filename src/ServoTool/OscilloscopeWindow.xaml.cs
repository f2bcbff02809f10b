/*
 * Runs a four-channel oscilloscope over a Modbus serial link in two modes and plots the samples
 * with OxyPlot. In continuous mode a 33 ms DispatcherTimer reads registers on the UI thread and
 * appends time-stamped points that scroll through a 20 s window. In trigger mode it writes capture
 * settings to the drive, polls a ready register on a worker task, then reads the stored buffer one
 * point at a time. Both modes pause the owner's background refresh while they use the bus and
 * resume it afterwards. Series index equals channel minus one throughout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Modbus.Device;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using PlotView = OxyPlot.Wpf.PlotView;

namespace ServoTool
{
    public partial class OscilloscopeWindow : Window
    {
        /// <summary>
        /// _modbus, _slaveID and _serialPort come from the caller. Every read and write here goes
        /// through this master to the one slave ID, and _serialPort is only checked for IsOpen.
        /// </summary>
        private IModbusSerialMaster _modbus;
        private byte _slaveID;
        private SerialPort _serialPort;
        /// <summary>
        /// _sampleTimer drives continuous sampling. _fpsTimer fires once a second to show how many
        /// sample ticks completed. Both run on the UI dispatcher. Window_Closing nulls them, so the
        /// focus handlers do nothing afterwards.
        /// </summary>
        private DispatcherTimer _sampleTimer;
        private DispatcherTimer _fpsTimer;
        private PlotModel _plotModel;
        private int _pointCount;
        private int _fpsCounter;
        /// <summary>
        /// Width in seconds of the scrolling X range in continuous mode. UpdateXAxis drops points
        /// older than this.
        /// </summary>
        private double _timeWindow;
        /// <summary>
        /// Set when continuous sampling starts. Each point's X is the seconds elapsed since this
        /// moment.
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// Optional owner callbacks. Pause is invoked on each path that starts using the bus, and
        /// resume on each stop, error or finish path.
        /// </summary>
        private Action _onPauseBackgroundRefresh;
        private Action _onResumeBackgroundRefresh;

        /// <summary>
        /// Line colour per channel, indexed by channel minus one. The axis colours in InitPlot use
        /// the same RGB values.
        /// </summary>
        private static readonly Color[] ChannelColors = new[]
        {
            Color.FromRgb(255, 48, 48),
            Color.FromRgb(0, 204, 0),
            Color.FromRgb(0, 102, 204),
            Color.FromRgb(255, 0, 255)
        };
        /// <summary>
        /// Maps the selected index of a channel's name combo to the register address read for it.
        /// It has 26 entries, so valid indices are 0 to 25. Index 25 is also the entry
        /// ChName_DropDownClosed turns into a custom register, and GetChRegAddr then returns
        /// _chCustomReg instead of the table value.
        /// </summary>
        private static readonly int[] _comboIdxToRegAddr = new[]
        {
             44, 42, 40, 74, 76, 78, 66, 68, 31, 30,
            600, 602, 64, 82, 604, 605, 606, 607, 609, 611,
             50, 63, 48, 49, 62, 60
        };

        /// <summary>
        /// Ties each channel's LineSeries to its own Y axis through YAxisKey. UpdateYAxisAuto looks
        /// the axes up by these keys.
        /// </summary>
        private static readonly string[] _yAxisKeys = new[] { "Y_CH1", "Y_CH2", "Y_CH3", "Y_CH4" };

        public PlotModel PlotModel => _plotModel;

        /// <summary>
        /// _chScale and _chOffset hold the per-channel transform value = raw × scale + offset.
        /// ApplyChannelScaleOffset applies it at the moment a point is added.
        /// </summary>
        private double[] _chScale = { 1.0, 1.0, 1.0, 1.0 };
        private double[] _chOffset = new double[4];
        /// <summary>
        /// Starts with the same four addresses as _chCustomReg. The constructor overwrites both
        /// with presetChannels.
        /// </summary>
        private ushort[] _chAddr = new ushort[] { 44, 42, 40, 66 };
        /// <summary>
        /// Returned by GetChRegAddr for a channel whose combo is at index 25. ChName_DropDownClosed
        /// sets it.
        /// </summary>
        private int[] _chCustomReg = new[] { 44, 42, 40, 66 };
        private bool[] _chCustomWidth = new[] { true, true, true, true };
        /// <summary>
        /// Track a right-button drag. _panStart moves to the latest position on every move, so each
        /// step pans by the increment only.
        /// </summary>
        private bool _isPanning;
        private Point _panStart;
        /// <summary>
        /// Once the user pans or wheels, this stops automatic X scrolling, old-point trimming and Y
        /// autoscaling. ClearData and RestoreButton_Click reset it.
        /// </summary>
        private bool _userZoomed;
        /// <summary>
        /// Prefill the custom register dialog and are updated after each accepted entry.
        /// </summary>
        private bool _lastCustomWidth;
        private int _lastCustomReg = 60;
        /// <summary>
        /// _lastSamplePeriod through _lastPreDelay record the settings of the most recent trigger
        /// capture request, written in TriggerCaptureButton_Click.
        /// </summary>
        private int _lastSamplePeriod = 20;
        private int _lastTotalPoints = 128;
        private int _lastTriggerSource;
        private int _lastTriggerLevel;
        private int _lastTriggerEdge;
        private int _lastPreDelay = 32;
        /// <summary>
        /// Set when losing focus stops a running acquisition, so that Window_Activated restarts it.
        /// StopAcquisition clears it, so regaining focus does not undo an explicit stop.
        /// </summary>
        private bool _wasRunningBeforeDeactivated;

        /// <summary>
        /// presetChannels and presetScales are used only when they have exactly four entries;
        /// otherwise the field defaults stay. InitializeComponent runs first because every later
        /// step touches XAML controls.
        /// </summary>
        public OscilloscopeWindow(SerialPort serialPort, IModbusSerialMaster modbus,
            byte slaveID, Action onPauseBackgroundRefresh = null, Action onResumeBackgroundRefresh = null,
            ushort[] presetChannels = null, double[] presetScales = null)
        {
            InitializeComponent();

            _serialPort = serialPort;
            _modbus = modbus;
            _slaveID = slaveID;
            _onPauseBackgroundRefresh = onPauseBackgroundRefresh;
            _onResumeBackgroundRefresh = onResumeBackgroundRefresh;

            if (presetChannels != null && presetChannels.Length == 4)
            {
                // Cloned, so later changes the caller makes to its arrays do not reach this
                // window's state.
                _chAddr = (ushort[])presetChannels.Clone();
                for (int ch = 0; ch < 4; ch++)
                    _chCustomReg[ch] = presetChannels[ch];
            }
            if (presetScales != null && presetScales.Length == 4)
            {
                _chScale = (double[])presetScales.Clone();
            }

            _timeWindow = 20.0;
            _pointCount = 0;

            InitPlot();
            InitTimers();

            // UpdateSamplePeriodTimeDisplay null-checks its controls, so it also works if the
            // text-changed handler calls it before they exist.
            UpdateSamplePeriodTimeDisplay();

            // The window is its own DataContext, so XAML bindings can reach the PlotModel
            // property.
            this.DataContext = this;
        }

        // ==================== 图表初始化 ====================
        private void InitPlot()
        {
            // Axis order matters: the X axis must be added first, because many methods fetch it as
            // Axes[0]. Side margins of 100 leave room for two Y axes stacked on each side.
            _plotModel = new PlotModel
            {
                Title = "",
                PlotAreaBorderColor = OxyColor.FromRgb(64, 64, 64),
                LegendPosition = LegendPosition.RightTop,
                LegendFontSize = 11,
                IsLegendVisible = true,
                PlotMargins = new OxyThickness(100, 5, 100, 15)
            };

            // Starts as a sample-index axis from 0 to 1024. StartAcquisition switches the title
            // and range to seconds, and ClearData and DisplayTriggerResults switch them back.
            var xAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Title = "采样点",
                TitlePosition = 0.0,
                Minimum = 0,
                Maximum = 1024,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(221, 221, 221),
                MinorGridlineColor = OxyColor.FromRgb(238, 238, 238)
            };
            _plotModel.Axes.Add(xAxis);

            // ★ CH1 主Y轴（左上）
            var yAxisCh1 = new LinearAxis
            {
                Position = AxisPosition.Left,
                Key = _yAxisKeys[0],
                Title = "CH1",
                TitlePosition = 25,
                TitleColor = OxyColor.FromRgb(255, 48, 48),
                TitleFontSize = 12,
                TitleFontWeight = 700,
                TextColor = OxyColor.FromRgb(255, 48, 48),
                AxislineColor = OxyColor.FromRgb(255, 48, 48),
                AxislineStyle = LineStyle.Solid,
                Minimum = -1000,
                Maximum = 1000,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(221, 221, 221),
                MinorGridlineColor = OxyColor.FromRgb(238, 238, 238),
                AxisDistance = 0
            };

            // ★ CH2 副Y轴（左下）
            var yAxisCh2 = new LinearAxis
            {
                Position = AxisPosition.Left,
                Key = _yAxisKeys[1],
                Title = "CH2",
                TitlePosition = 90,
                TitleColor = OxyColor.FromRgb(0, 204, 0),
                TitleFontSize = 12,
                TitleFontWeight = 700,
                TextColor = OxyColor.FromRgb(0, 204, 0),
                AxislineColor = OxyColor.FromRgb(0, 204, 0),
                AxislineStyle = LineStyle.Solid,
                Minimum = -1000,
                Maximum = 1000,
                MajorGridlineStyle = LineStyle.None,
                MinorGridlineStyle = LineStyle.None,
                AxisDistance = 60
            };

            // ★ CH3 主Y轴（右上）
            var yAxisCh3 = new LinearAxis
            {
                Position = AxisPosition.Right,
                Key = _yAxisKeys[2],
                Title = "CH3",
                TitlePosition = 25,
                TitleColor = OxyColor.FromRgb(0, 102, 204),
                TitleFontSize = 12,
                TitleFontWeight = 700,
                TextColor = OxyColor.FromRgb(0, 102, 204),
                AxislineColor = OxyColor.FromRgb(0, 102, 204),
                AxislineStyle = LineStyle.Solid,
                Minimum = -1000,
                Maximum = 1000,
                MajorGridlineStyle = LineStyle.None,
                MinorGridlineStyle = LineStyle.None,
                AxisDistance = 0
            };

            // ★ CH4 副Y轴（右下）
            var yAxisCh4 = new LinearAxis
            {
                Position = AxisPosition.Right,
                Key = _yAxisKeys[3],
                Title = "CH4",
                TitlePosition = 90,
                TitleColor = OxyColor.FromRgb(255, 0, 255),
                TitleFontSize = 12,
                TitleFontWeight = 700,
                TextColor = OxyColor.FromRgb(255, 0, 255),
                AxislineColor = OxyColor.FromRgb(255, 0, 255),
                AxislineStyle = LineStyle.Solid,
                Minimum = -1000,
                Maximum = 1000,
                MajorGridlineStyle = LineStyle.None,
                MinorGridlineStyle = LineStyle.None,
                AxisDistance = 60
            };

            // All four Y axes span -1000 to 1000 until UpdateYAxisAuto replaces the range. Only
            // CH1 draws gridlines, and AxisDistance 60 sets CH2 and CH4 beside CH1 and CH3 on
            // their sides.
            _plotModel.Axes.Add(yAxisCh1);
            _plotModel.Axes.Add(yAxisCh2);
            _plotModel.Axes.Add(yAxisCh3);
            _plotModel.Axes.Add(yAxisCh4);
        }

        // ==================== 定时器 ====================
        private void InitTimers()
        {
            // The interval is set in StartAcquisition, and the timer does not start until then.
            _sampleTimer = new DispatcherTimer();
            _sampleTimer.Tick += SampleTimer_Tick;

            _fpsTimer = new DispatcherTimer();
            _fpsTimer.Interval = TimeSpan.FromSeconds(1);
            _fpsTimer.Tick += FpsTimer_Tick;
        }

        // ==================== 采样周期变更 ====================
        private void SamplePeriodText_Changed(object sender, TextChangedEventArgs e)
        {
            UpdateSamplePeriodTimeDisplay();
        }

        /// <summary>
        /// Shows the period as time, counting each unit as 50 µs. Unparsable text or a value below
        /// 1 falls back to 20. Example: 20 → 1000 µs → "=1.00ms"; 7 → 350 µs → "=350us".
        /// </summary>
        private void UpdateSamplePeriodTimeDisplay()
        {
            int val;
            if (!int.TryParse(SamplePeriodText?.Text, out val) || val < 1)
                val = 20;
            double us = val * 50.0;
            string timeStr;
            if (us >= 1000)
                timeStr = $"={us / 1000.0:F2}ms";
            else
                timeStr = $"={us:F0}us";
            if (SamplePeriodUnitText != null)
                SamplePeriodUnitText.Text = timeStr;
        }

        // ==================== FPS ====================
        private void FpsTimer_Tick(object sender, EventArgs e)
        {
            // _fpsCounter counts completed sample ticks, so showing and zeroing it each second
            // gives ticks per second. UpdateStatus writes to the same text block, so while this
            // timer runs it overwrites any status message.
            FpsText.Text = _fpsCounter.ToString();
            _fpsCounter = 0;
        }

        // ==================== 通道校准 ====================
        private int GetChannelRegAddr(int ch)
        {
            // Reads only the lookup table. With index 25 selected it yields the table value 60,
            // and with no selection (-1) or an out-of-range index it also yields 60.
            var combo = GetChNameCombo(ch);
            int idx = combo?.SelectedIndex ?? -1;
            if (idx >= 0 && idx < _comboIdxToRegAddr.Length)
                return _comboIdxToRegAddr[idx];
            return 60;
        }

        /// <summary>
        /// Reads the current value of each enabled channel by fetching whole register blocks
        /// instead of one channel at a time. Only three address groups are served: 0x28–0x2C, 0x3C
        /// and 0x4A–0x4E. A channel mapped anywhere else, or disabled, returns 0. Each value joins
        /// two 16-bit registers, high word first. It runs synchronously on the UI thread from
        /// SampleTimer_Tick.
        /// </summary>
        private int[] BulkReadChannelValues()
        {
            int[] result = new int[4];
            bool[] enabled = new bool[4];
            int[] regAddrs = new int[4];
            for (int ch = 0; ch < 4; ch++)
            {
                enabled[ch] = IsChannelEnabled(ch + 1);
                // Disabled channels get address 0, which lies in none of the groups below, so they
                // cause no read.
                regAddrs[ch] = enabled[ch] ? GetChannelRegAddr(ch + 1) : 0;
            }

            // Each flag is set if any channel's address falls in that block. Each block is
            // therefore read at most once per call, however many channels share it.
            bool needPower = (regAddrs[0] >= 0x0028 && regAddrs[0] <= 0x002C)
                          || (regAddrs[1] >= 0x0028 && regAddrs[1] <= 0x002C)
                          || (regAddrs[2] >= 0x0028 && regAddrs[2] <= 0x002C)
                          || (regAddrs[3] >= 0x0028 && regAddrs[3] <= 0x002C);
            bool needAdc = regAddrs[0] == 0x003C || regAddrs[1] == 0x003C
                        || regAddrs[2] == 0x003C || regAddrs[3] == 0x003C;
            bool needPs = (regAddrs[0] >= 0x004A && regAddrs[0] <= 0x004E)
                       || (regAddrs[1] >= 0x004A && regAddrs[1] <= 0x004E)
                       || (regAddrs[2] >= 0x004A && regAddrs[2] <= 0x004E)
                       || (regAddrs[3] >= 0x004A && regAddrs[3] <= 0x004E);

            ushort[] pBuf = null, aBuf = null, pSBuf = null;

            if (needPower)
            {
                // Reads the six-register block twice and accepts it when both reads match, so a
                // value that changed between reads is not used. It tries up to four times; if no
                // pair ever matches, the first read of the last try is kept.
                for (int i = 0; i < 4; i++)
                {
                    var b1 = _modbus.ReadHoldingRegisters(_slaveID, 0x0028, 6);
                    var b2 = _modbus.ReadHoldingRegisters(_slaveID, 0x0028, 6);
                    if (b1[0] == b2[0] && b1[1] == b2[1] && b1[2] == b2[2] && b1[3] == b2[3] && b1[4] == b2[4] && b1[5] == b2[5])
                    { pBuf = b1; break; }
                    pBuf = b1;
                }
            }
            if (needAdc)
            {
                // Same double-read check for the two-register block at 0x3C.
                for (int i = 0; i < 4; i++)
                {
                    var ms1 = _modbus.ReadHoldingRegisters(_slaveID, 0x003C, 2);
                    var ms2 = _modbus.ReadHoldingRegisters(_slaveID, 0x003C, 2);
                    if (ms1[0] == ms2[0] && ms1[1] == ms2[1])
                    { aBuf = ms1; break; }
                    aBuf = ms1;
                }
            }
            if (needPs)
            {
                // Same double-read check for the six-register block starting at 0x4A.
                for (int i = 0; i < 4; i++)
                {
                    var pz1 = _modbus.ReadHoldingRegisters(_slaveID, 0x004A, 6);
                    var pz2 = _modbus.ReadHoldingRegisters(_slaveID, 0x004A, 6);
                    if (pz1[0] == pz2[0] && pz1[1] == pz2[1] && pz1[2] == pz2[2] && pz1[3] == pz2[3] && pz1[4] == pz2[4] && pz1[5] == pz2[5])
                    { pSBuf = pz1; break; }
                    pSBuf = pz1;
                }
            }

            for (int ch = 0; ch < 4; ch++)
            {
                if (!enabled[ch]) continue;
                int addr = regAddrs[ch];
                ushort[] src = null;
                int si = 0;
                // si is the offset inside the fetched block. Example: address 44 (0x2C) gives si =
                // 4, so the value comes from pBuf[4] and pBuf[5], the last two of the six
                // registers read from 0x28.
                if (addr >= 0x0028 && addr <= 0x002C)
                { src = pBuf; si = addr - 0x0028; }
                else if (addr == 0x003C)
                { src = aBuf; si = 0; }
                else if (addr >= 0x004A && addr <= 0x004E)
                { src = pSBuf; si = addr - 0x004A; }
                // src stays null when the address is outside all groups, which leaves 0. Example:
                // high 0x0001 and low 0x0005 give 65541. In the default unchecked context, high
                // 0xFFFF and low 0xFFFF wrap to -1.
                if (src != null)
                    result[ch] = (int)src[si] * 65536 + (int)src[si + 1];
            }
            return result;
        }

        // ==================== 连续采集 ====================
        private void SampleTimer_Tick(object sender, EventArgs e)
        {
            // A closed port stops acquisition before the message box shows, so the timer cannot
            // fire again while the box is open.
            if (!_serialPort.IsOpen)
            {
                StopAcquisition();
                MessageBox.Show("串口已断开，采集已停止。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Any exception, such as a Modbus timeout, abandons this tick silently, and the next
            // tick tries again.
            try
            {
                // Time is taken before the reads, so each point's X marks the start of its tick.
                double elapsed = (DateTime.Now - _startTime).TotalSeconds;

                int[] values = BulkReadChannelValues();
                for (int ch = 1; ch <= 4; ch++)
                {
                    if (IsChannelEnabled(ch))
                    {
                        double val = ApplyChannelScaleOffset(ch, values[ch - 1]);
                        UpdateChValueDisplay(ch, val);

                        int seriesIdx = GetSeriesIndex(ch);
                        // Series exist only after RebuildSeries. When the list is empty this guard
                        // skips plotting, while the value display still updates.
                        if (seriesIdx >= 0 && seriesIdx < _plotModel.Series.Count)
                        {
                            if (_plotModel.Series[seriesIdx] is LineSeries series)
                            {
                                series.Points.Add(new DataPoint(elapsed, val));
                            }
                        }
                    }
                }

                // _pointCount counts ticks, not points per series.
                _pointCount++;
                _fpsCounter++;
                PointCountText.Text = _pointCount.ToString();

                // The X range is updated first, because UpdateYAxisAuto uses it to choose which
                // points set each Y range.
                UpdateXAxis(elapsed);
                if (AutoYRangeEnabled())
                    UpdateYAxisAuto();

                _plotModel.InvalidatePlot(true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Example: raw 1000, scale 0.5 and offset 2 give 502.
        /// </summary>
        private double ApplyChannelScaleOffset(int channel, int rawVal)
        {
            int idx = channel - 1;
            return rawVal * _chScale[idx] + _chOffset[idx];
        }

        private void UpdateChValueDisplay(int ch, double val)
        {
            var tb = GetChValueDisplay(ch);
            if (tb != null)
                tb.Text = val.ToString("F4");
        }

        private TextBox GetChValueDisplay(int ch)
        {
            // Channel numbers outside 1 to 4 yield null, which UpdateChValueDisplay checks for.
            switch (ch)
            {
                case 1: return Ch1ValueDisplay;
                case 2: return Ch2ValueDisplay;
                case 3: return Ch3ValueDisplay;
                case 4: return Ch4ValueDisplay;
                default: return null;
            }
        }

        private TextBox GetChScaleBox(int ch)
        {
            switch (ch)
            {
                case 1: return Ch1Scale;
                case 2: return Ch2Scale;
                case 3: return Ch3Scale;
                case 4: return Ch4Scale;
                default: return null;
            }
        }

        private TextBox GetChYOffsetBox(int ch)
        {
            switch (ch)
            {
                case 1: return Ch1YOffset;
                case 2: return Ch2YOffset;
                case 3: return Ch3YOffset;
                case 4: return Ch4YOffset;
                default: return null;
            }
        }

        /// <summary>
        /// 读取通道值
        /// </summary>
        private int ReadChannelValue(string addrText, int format, ushort[] buffer)
        {
            // Parses the address text and returns 0, without touching the bus, if it is not a
            // valid ushort. Format 0 reads one register. Any other format reads two and joins them
            // high word first, e.g. 0x0002 and 0x0003 give 131075.
            ushort addr;
            if (!ushort.TryParse(addrText, out addr)) return 0;

            switch (format)
            {
                case 0: // Uint16
                    var s16 = _modbus.ReadHoldingRegisters(_slaveID, addr, 1);
                    return s16[0];
                case 1: // 高16位在addr, 低16位在addr+1
                    var hl = _modbus.ReadHoldingRegisters(_slaveID, addr, 2);
                    return hl[0] * 65536 + hl[1];
                default:
                    var d = _modbus.ReadHoldingRegisters(_slaveID, addr, 2);
                    return d[0] * 65536 + d[1];
            }
        }

        /// <summary>
        /// 读取通道值(ushort地址重载)
        /// </summary>
        private int ReadChannelValue(ushort addr, int format, ushort[] buffer)
        {
            // Converts the address to text and lets the string overload parse it back, so both
            // overloads share one read path.
            return ReadChannelValue(addr.ToString(), format, buffer);
        }

        /// <summary>
        /// Returns true, so SampleTimer_Tick autoscales the Y axes on every tick.
        /// </summary>
        private bool AutoYRangeEnabled()
        {
            return true;
        }

        private bool IsChannelEnabled(int channel)
        {
            switch (channel)
            {
                case 1: return Ch1Enable.IsChecked == true;
                case 2: return Ch2Enable.IsChecked == true;
                case 3: return Ch3Enable.IsChecked == true;
                case 4: return Ch4Enable.IsChecked == true;
                default: return false;
            }
        }

        /// <summary>
        /// Never returns less than 1, so trigger code allocates at least one channel list even with
        /// every channel unchecked. In that case the list stays empty, because no channel is packed
        /// into it.
        /// </summary>
        private int GetEnabledChannelCount()
        {
            int count = 0;
            if (Ch1Enable.IsChecked == true) count++;
            if (Ch2Enable.IsChecked == true) count++;
            if (Ch3Enable.IsChecked == true) count++;
            if (Ch4Enable.IsChecked == true) count++;
            return Math.Max(count, 1);
        }

        // ==================== X轴滚动 ====================
        private void UpdateXAxis(double elapsed)
        {
            // While the user has zoomed or panned, the range does not move and old points are not
            // trimmed. Points then build up until ClearData or Restore clears the flag.
            if (_userZoomed) return;

            var xAxis = _plotModel.Axes[0] as LinearAxis;
            if (xAxis == null) return;

            // Example with a 20 s window: at 12 s the axis shows 0 to 20; at 25 s it shows 5 to
            // 25.
            if (elapsed > _timeWindow)
            {
                xAxis.Minimum = elapsed - _timeWindow;
                xAxis.Maximum = elapsed;
            }
            else
            {
                xAxis.Minimum = 0;
                xAxis.Maximum = _timeWindow;
            }

            // Points left of the window are removed from the front. This relies on points being
            // added in rising X order, so the loop stops at the first point inside. Before 20 s,
            // minX is negative and nothing is removed.
            double minX = elapsed - _timeWindow;
            foreach (var s in _plotModel.Series)
            {
                if (s is LineSeries ls && ls.Points.Count > 0)
                {
                    while (ls.Points.Count > 0 && ls.Points[0].X < minX)
                        ls.Points.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Rounds a positive value to 1, 2, 5 or 10 times a power of ten. With round = true the
        /// cut-offs are 1.5, 3 and 7; with false the value is rounded up. Example: 120 gives
        /// exponent 2 and fraction 1.2, so 100 with round and 200 without. The input must be
        /// positive, since Log10 of zero or a negative gives no finite exponent.
        /// </summary>
        private static double NiceNumber(double range, bool round)
        {
            double exp = Math.Floor(Math.Log10(range));
            double frac = range / Math.Pow(10, exp);
            double nice;
            if (round)
            {
                if (frac < 1.5) nice = 1;
                else if (frac < 3) nice = 2;
                else if (frac < 7) nice = 5;
                else nice = 10;
            }
            else
            {
                if (frac <= 1) nice = 1;
                else if (frac <= 2) nice = 2;
                else if (frac <= 5) nice = 5;
                else nice = 10;
            }
            return nice * Math.Pow(10, exp);
        }

        private void UpdateYAxisAuto()
        {
            // Skipped while the user controls the view, so the user's Y ranges are kept.
            if (_userZoomed) return;

            var xAxis = _plotModel.Axes[0] as LinearAxis;
            double minX = double.MinValue, maxX = double.MaxValue;
            if (xAxis != null)
            {
                // The visible X range is widened by 0.1 so that points exactly on its edges count.
                // Without an X axis, every point counts.
                minX = xAxis.ActualMinimum - 0.1;
                maxX = xAxis.ActualMaximum + 0.1;
            }

            for (int ch = 1; ch <= 4; ch++)
            {
                string key = _yAxisKeys[ch - 1];
                var yAxis = _plotModel.Axes.FirstOrDefault(a => (a as LinearAxis)?.Key == key) as LinearAxis;
                if (yAxis == null) continue;

                int seriesIdx = GetSeriesIndex(ch);
                if (seriesIdx < 0 || seriesIdx >= _plotModel.Series.Count) continue;

                var series = _plotModel.Series[seriesIdx] as LineSeries;
                if (series == null) continue;

                double min = double.MaxValue, max = double.MinValue;
                bool hasData = false;

                foreach (var pt in series.Points)
                {
                    if (pt.X < minX || pt.X > maxX) continue;
                    if (pt.Y < min) min = pt.Y;
                    if (pt.Y > max) max = pt.Y;
                    hasData = true;
                }

                // If no point lies in the visible X range, the Y range is taken from all points
                // instead.
                if (!hasData)
                {
                    foreach (var pt in series.Points)
                    {
                        if (pt.Y < min) min = pt.Y;
                        if (pt.Y > max) max = pt.Y;
                        hasData = true;
                    }
                }

                // An empty series resets the axis to the initial ±1000 with automatic steps.
                if (!hasData)
                {
                    yAxis.Minimum = -1000;
                    yAxis.Maximum = 1000;
                    yAxis.MajorStep = double.NaN;
                    continue;
                }

                double range = max - min;
                // A nearly flat signal gets a span of ±10% of its level, but at least ±10.
                // Example: all values 5 give -5 to 15; all values 1000 give 900 to 1100.
                if (range < 0.001)
                {
                    double center = (min + max) * 0.5;
                    yAxis.Minimum = center - Math.Max(Math.Abs(center) * 0.1, 10);
                    yAxis.Maximum = center + Math.Max(Math.Abs(center) * 0.1, 10);
                    yAxis.MajorStep = double.NaN;
                    continue;
                }

                // Pads by 10% of the range, at least 1, and aims for about five major steps. Both
                // ends are then snapped outward to whole steps. Example: min 100 and max 600 give
                // pad 50, total 600, raw step 120, step 100, so the axis runs 0 to 700.
                double pad = Math.Max(range * 0.1, 1.0);
                double totalRange = range + 2 * pad;
                double rawStep = totalRange / 5.0;
                double majorStep = NiceNumber(rawStep, true);
                double niceMin = Math.Floor((min - pad) / majorStep) * majorStep;
                double niceMax = Math.Ceiling((max + pad) / majorStep) * majorStep;

                yAxis.Minimum = niceMin;
                yAxis.Maximum = niceMax;
                yAxis.MajorStep = majorStep;
            }
        }

        // ==================== 采集控制 ====================
        private void StartAcquisition()
        {
            // ClearData runs first because it removes the series and resets the X axis.
            // RebuildSeries then adds four fresh series using the current channel names.
            ClearData();
            _startTime = DateTime.Now;
            _pointCount = 0;
            _fpsCounter = 0;

            // ★ 暂停后台刷新，避免与连续采集竞争Modbus总线
            _onPauseBackgroundRefresh?.Invoke();

            // Continuous mode uses this fixed interval. The sample period box only reaches the
            // drive through trigger capture.
            int sampleMs = 33;                          // ★ 30fps 目标轮询频率

            _timeWindow = 20.0;
            // The time title matters beyond display: TryShowChannelPopup checks it to decide
            // whether to label X in seconds or as a sample index.
            var xAxis = _plotModel.Axes[0] as LinearAxis;
            if (xAxis != null)
            {
                xAxis.Minimum = 0;
                xAxis.Maximum = _timeWindow;
                xAxis.Title = "时间(s)";
            }

            RebuildSeries();

            _sampleTimer.Interval = TimeSpan.FromMilliseconds(sampleMs);

            _sampleTimer.Start();
            _fpsTimer.Start();

            // Locks the controls listed in SetControlsEnabled until StopAcquisition unlocks them.
            StartButton.IsEnabled = false;
            StopButton.IsEnabled = true;
            ClearButton.IsEnabled = false;
            SetControlsEnabled(false);
        }

        /// <summary>
        /// Works when nothing is running. Window_Closing always calls it, so the resume callback
        /// fires on close even if no acquisition ran. TriggerCaptureButton_Click also calls it to
        /// end continuous mode before a capture.
        /// </summary>
        private void StopAcquisition()
        {
            // Cleared first, so Window_Activated will not restart an acquisition that was stopped
            // on purpose.
            _wasRunningBeforeDeactivated = false;
            _sampleTimer.Stop();
            _fpsTimer.Stop();

            // ★ 停止采集后恢复后台刷新
            _onResumeBackgroundRefresh?.Invoke();

            StartButton.IsEnabled = true;
            StopButton.IsEnabled = false;
            ClearButton.IsEnabled = true;
            SetControlsEnabled(true);
            _plotModel.InvalidatePlot(true);
        }

        private void ClearData()
        {
            // Resetting _userZoomed lets X scrolling and Y autoscaling resume. Series are removed,
            // not emptied, so any caller that plots again must call RebuildSeries afterwards.
            _userZoomed = false;
            _plotModel.Series.Clear();
            _pointCount = 0;
            _fpsCounter = 0;
            PointCountText.Text = "0";
            FpsText.Text = "0";
            for (int ch = 1; ch <= 4; ch++)
                UpdateChValueDisplay(ch, 0);

            var xAxis = _plotModel.Axes[0] as LinearAxis;
            if (xAxis != null)
            {
                xAxis.Minimum = 0;
                xAxis.Maximum = 1024;
                xAxis.Title = "采样点";
            }
            _plotModel.InvalidatePlot(true);
        }

        private void RebuildSeries()
        {
            // Creates exactly four series in channel order, which is what GetSeriesIndex assumes.
            // Disabled channels also get a series, which stays empty. Titles come from the
            // selected combo item, or "CHn" when the selection is not a ComboBoxItem.
            _plotModel.Series.Clear();
            for (int ch = 1; ch <= 4; ch++)
            {
                var comboBox = GetChNameCombo(ch);
                var label = comboBox?.SelectedItem as ComboBoxItem;
                string title = label != null ? label.Content.ToString() : $"CH{ch}";
                var series = CreateLineSeries(title, ChannelColors[ch - 1], _yAxisKeys[ch - 1]);
                _plotModel.Series.Add(series);
            }
        }

        private ComboBox GetChNameCombo(int ch)
        {
            switch (ch)
            {
                case 1: return Ch1Name;
                case 2: return Ch2Name;
                case 3: return Ch3Name;
                case 4: return Ch4Name;
                default: return null;
            }
        }

        private int GetChRegAddr(int ch)
        {
            // Supplies the addresses written to the drive during trigger capture. Index 25 returns
            // the channel's custom register; a missing combo, no selection or an index past the
            // table gives 0.
            var combo = GetChNameCombo(ch);
            if (combo == null) return 0;
            int idx = combo.SelectedIndex;
            if (idx == 25) return _chCustomReg[ch - 1];
            if (idx < 0 || idx >= _comboIdxToRegAddr.Length) return 0;
            return _comboIdxToRegAddr[idx];
        }

        private LineSeries CreateLineSeries(string title, Color color, string yAxisKey)
        {
            // YAxisKey binds the series to its channel's own Y axis.
            var series = new LineSeries
            {
                Title = title,
                StrokeThickness = 1.2,
                Color = OxyColor.FromRgb(color.R, color.G, color.B),
                YAxisKey = yAxisKey,
                MarkerType = MarkerType.None,
                LineStyle = LineStyle.Solid,
                CanTrackerInterpolatePoints = false
            };
            return series;
        }

        private void SetControlsEnabled(bool enabled)
        {
            // Covers the capture settings and all four channels' name, scale and offset controls.
            // Channel numbers 1 to 4 always resolve, so the getters below never return null here.
            SamplePeriodText.IsEnabled = enabled;
            TotalPointsText.IsEnabled = enabled;
            TriggerSourceCombo.IsEnabled = enabled;
            TriggerLevelTextBox.IsEnabled = enabled;
            TriggerPreDelayText.IsEnabled = enabled;
            for (int ch = 1; ch <= 4; ch++)
            {
                GetChNameCombo(ch).IsEnabled = enabled;
                GetChScaleBox(ch).IsEnabled = enabled;
                GetChYOffsetBox(ch).IsEnabled = enabled;
            }
        }

        // ==================== 触发采集 ====================
        private async void TriggerCaptureButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler is async void because it handles a click. StartButton_Click also calls
            // it directly and gets control back at the first await. The port check runs before any
            // bus traffic.
            if (!_serialPort.IsOpen)
            {
                MessageBox.Show("串口未连接，请先在主界面打开串口。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            int sampleMs;
            // TryParse leaves 0 on bad text, which the < 1 check turns into 20. Point counts
            // outside 1 to 1024 fall back to 128.
            int.TryParse(SamplePeriodText.Text, out sampleMs);
            if (sampleMs < 1) sampleMs = 20;

            int totalPointsCfg;
            int.TryParse(TotalPointsText.Text, out totalPointsCfg);
            if (totalPointsCfg < 1 || totalPointsCfg > 1024) totalPointsCfg = 128;

            // Combo indices 6 to 8 become source codes 1 to 3; every other index is sent
            // unchanged.
            int srcIndex = TriggerSourceCombo.SelectedIndex;
            int trigSrc = srcIndex;
            if (srcIndex >= 6 && srcIndex <= 8) trigSrc = srcIndex - 5;

            int triggerLevel = 0;
            int.TryParse(TriggerLevelTextBox.Text, out triggerLevel);
            int edgeType = TriggerEdgeCombo.SelectedIndex;
            int preDelay = 32;
            int.TryParse(TriggerPreDelayText.Text, out preDelay);

            _lastSamplePeriod = sampleMs;
            _lastTotalPoints = totalPointsCfg;
            _lastTriggerSource = srcIndex;
            _lastTriggerLevel = triggerLevel;
            _lastTriggerEdge = edgeType;
            _lastPreDelay = preDelay;

            try
            {
                // A running continuous acquisition is stopped first. That resumes background
                // refresh, which the next step pauses again before any register is written.
                if (_sampleTimer.IsEnabled) StopAcquisition();
                SetUIBusy(true);

                // ★ 触发前暂停后台刷新，确保写寄存器命令不被干扰
                _onPauseBackgroundRefresh?.Invoke();

                // 1. 写入4通道地址(holding 269-272)
                for (int ch = 0; ch < 4; ch++)
                {
                    // Disabled channels are written as address 0.
                    ushort wVal = IsChannelEnabled(ch + 1) ? (ushort)GetChRegAddr(ch + 1) : (ushort)0;
                    _modbus.WriteSingleRegister(_slaveID, (ushort)(0x010D + ch), wVal);
                }
                // The period is written as entered, the same count that
                // UpdateSamplePeriodTimeDisplay shows at 50 µs per unit.
                _modbus.WriteSingleRegister(_slaveID, 0x010C, (ushort)sampleMs);
                _modbus.WriteSingleRegister(_slaveID, 0x0106, (ushort)totalPointsCfg);

                // Packs the edge into bits 0–1 and the source into bits 2–4. Example: edge index 1
                // and source combo index 7 give source 2, so 1 | (2 << 2) = 9.
                int trigByte = (edgeType & 0x03) | ((trigSrc & 0x07) << 2);
                _modbus.WriteSingleRegister(_slaveID, 0x0107, (ushort)trigByte);
                // Masking to 16 bits writes negative levels in two's complement, e.g. -1 becomes
                // 0xFFFF.
                _modbus.WriteSingleRegister(_slaveID, 0x0108, (ushort)(triggerLevel & 0xFFFF));

                // The plot is cleared and rebuilt before the capture starts, so the old waveform
                // is gone while waiting.
                ClearData();
                RebuildSeries();
                UpdateStatus($"正在采集... 周期={sampleMs} 点数={totalPointsCfg}");

                // 2. 触发采集
                _modbus.WriteSingleRegister(_slaveID, 0x0109, 1);

                // 3. 轮询触发就绪
                bool captured = await System.Threading.Tasks.Task.Run(() => PollCaptureReady());
                // PollCaptureReady ran on a worker thread so the window stays responsive during
                // the wait. False means about 15 s passed without the ready register turning
                // nonzero.
                if (!captured)
                {
                    MessageBox.Show("触发采集超时！驱动器未能在规定时间内完成采集。\n可能原因：PWM中断未运行或采样周期/点数设置过大。", "超时", MessageBoxButton.OK, MessageBoxImage.Warning);
                    _onResumeBackgroundRefresh?.Invoke();
                    SetUIBusy(false);
                    return;
                }

                // The ready register also holds the stored point count. It is capped at the
                // requested count, so points beyond it are not read.
                var rcBuf = _modbus.ReadHoldingRegisters(_slaveID, 0x010A, 1);
                int actualPoints = Math.Min(rcBuf[0], totalPointsCfg);
                int enabledCh = GetEnabledChannelCount();

                UpdateStatus($"数据就绪 {actualPoints}点，读取中...");

                // Enable states are copied on the UI thread, because the worker thread cannot read
                // WPF checkboxes.
                bool[] chEnabled = new bool[4];
                for (int ch = 0; ch < 4; ch++)
                    chEnabled[ch] = IsChannelEnabled(ch + 1);

                // Point-by-point reading also runs off the UI thread, and progress is posted back
                // through Dispatcher.Invoke.
                var result = await System.Threading.Tasks.Task.Run(() =>
                {
                    return ReadAllTriggerData(actualPoints, enabledCh, chEnabled);
                });

                if (result == null)
                {
                    MessageBox.Show("读取数据失败！", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    _onResumeBackgroundRefresh?.Invoke();
                    SetUIBusy(false);
                    return;
                }

                DisplayTriggerResults(result);
                UpdateStatus($"完成! {actualPoints}点×{enabledCh}路");
                _onResumeBackgroundRefresh?.Invoke();
            }
            catch (Exception ex)
            {
                MessageBox.Show("触发采集失败：" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                _onResumeBackgroundRefresh?.Invoke();
            }
            finally
            {
                // Re-enables the UI on every path, including the early returns above.
                SetUIBusy(false);
            }
        }

        private bool PollCaptureReady()
        {
            // Polls up to 300 times, 50 ms apart, so it gives up after at least 15 s. Read errors
            // are swallowed and count as a failed poll. It blocks its thread, so it is only called
            // inside Task.Run.
            for (int retry = 0; retry < 300; retry++)
            {
                try
                {
                    var cb = _modbus.ReadHoldingRegisters(_slaveID, 0x010A, 1);
                    if (cb[0] != 0)
                        return true;
                }
                catch { }
                System.Threading.Thread.Sleep(50);
            }
            return false;
        }

        private TriggerResult ReadAllTriggerData(int totalPoints, int enabledCh, bool[] chEnabled)
        {
            // ChannelData holds one list per enabled channel, packed in channel order without
            // gaps. DisplayTriggerResults must walk the enabled channels in the same order to
            // match them.
            var result = new TriggerResult
            {
                ChannelData = new List<int>[enabledCh],
                TotalPoints = totalPoints,
                Channels = enabledCh
            };
            for (int ch = 0; ch < enabledCh; ch++)
                result.ChannelData[ch] = new List<int>(totalPoints);

            // ptBuf persists across points and starts at zero, so if the first read fails, every
            // channel records zero for the first point.
            int[] ptBuf = new int[4];
            for (int idx = 0; idx < totalPoints; idx++)
            {
                try
                {
                    // Each point takes two transactions: write the index to 0x010B, then read
                    // eight registers from 0x000B, which hold four values of two registers each,
                    // high word first. Example: 100 points take 200 transactions.
                    _modbus.WriteSingleRegister(_slaveID, 0x010B, (ushort)idx);
                    var buf = _modbus.ReadHoldingRegisters(_slaveID, 0x000B, 8);
                    for (int ch = 0; ch < 4; ch++)
                        ptBuf[ch] = (int)buf[ch * 2] * 65536 + (int)buf[ch * 2 + 1];
                }
                // A failed read leaves the previous point in ptBuf, so later points keep their
                // index.
                catch (Exception) { }

                int ci = 0;
                for (int ch = 0; ch < 4; ch++)
                {
                    if (chEnabled[ch])
                        result.ChannelData[ci++].Add(ptBuf[ch]);
                }

                // Progress is posted every 50 points (0, 50, 100, …), and Dispatcher.Invoke blocks
                // until the UI thread has applied it.
                if (idx % 50 == 0)
                {
                    Dispatcher.Invoke(() =>
                    {
                        PointCountText.Text = $"{idx}/{totalPoints}";
                    });
                }
            }
            return result;
        }

        private void DisplayTriggerResults(TriggerResult result)
        {
            // dataIdx advances only for enabled channels, matching the packed layout of
            // ChannelData. X values are the sample indices 0 to n-1. Every series is cleared, so
            // disabled channels end up empty.
            int dataIdx = 0;
            for (int ch = 1; ch <= 4; ch++)
            {
                int seriesIdx = GetSeriesIndex(ch);
                if (seriesIdx >= 0 && seriesIdx < _plotModel.Series.Count)
                {
                    if (_plotModel.Series[seriesIdx] is LineSeries series)
                    {
                        series.Points.Clear();

                        if (IsChannelEnabled(ch) && dataIdx < result.Channels)
                        {
                            var rawList = result.ChannelData[dataIdx];
                            for (int i = 0; i < rawList.Count; i++)
                            {
                                double val = ApplyChannelScaleOffset(ch, rawList[i]);
                                series.Points.Add(new DataPoint(i, val));
                            }

                            if (rawList.Count > 0)
                            {
                                double lastVal = ApplyChannelScaleOffset(ch, rawList[rawList.Count - 1]);
                                UpdateChValueDisplay(ch, lastVal);
                            }
                            dataIdx++;
                        }
                    }
                }
            }

            // The X axis switches back to sample indices and spans the requested point count.
            var xAxis = _plotModel.Axes[0] as LinearAxis;
            if (xAxis != null)
            {
                xAxis.Title = "采样点";
                xAxis.Minimum = 0;
                xAxis.Maximum = result.TotalPoints;
            }

            UpdateYAxisAuto();
            _pointCount = result.TotalPoints;
            PointCountText.Text = _pointCount.ToString();
            _plotModel.InvalidatePlot(true);
        }

        private async void ReReadButton_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads the buffer the drive already holds, without writing new settings or
            // starting a capture.
            if (!_serialPort.IsOpen)
            {
                MessageBox.Show("串口未连接。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                SetUIBusy(true);
                _onPauseBackgroundRefresh?.Invoke();
                UpdateStatus("重读数据中...");

                // 快速检查: 查DSP是否已保存采样数据
                bool hasData = await System.Threading.Tasks.Task.Run(() =>
                {
                    // Only 20 polls, 50 ms apart (about 1 s), against 300 in PollCaptureReady. A
                    // nonzero ready register means stored data exists.
                    for (int retry = 0; retry < 20; retry++)
                    {
                        try
                        {
                            var cb = _modbus.ReadHoldingRegisters(_slaveID, 0x010A, 1);
                            if (cb[0] != 0)
                                return true;
                        }
                        catch { }
                        System.Threading.Thread.Sleep(50);
                    }
                    return false;
                });

                if (!hasData)
                {
                    MessageBox.Show("无缓存数据可读，请先执行触发采集。", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    _onResumeBackgroundRefresh?.Invoke();
                    SetUIBusy(false);
                    return;
                }

                var rcBuf = _modbus.ReadHoldingRegisters(_slaveID, 0x010A, 1);
                // Unlike the trigger path, this count is not capped, so the whole stored buffer is
                // read.
                int actualPoints = rcBuf[0];

                bool[] chEnabled = new bool[4];
                for (int i = 0; i < 4; i++)
                    chEnabled[i] = IsChannelEnabled(i + 1);

                int enabledCh = GetEnabledChannelCount();

                var result = await System.Threading.Tasks.Task.Run(() =>
                {
                    return ReadAllTriggerData(actualPoints, enabledCh, chEnabled);
                });

                if (result != null)
                {
                    DisplayTriggerResults(result);
                }
                UpdateStatus($"重读完成 {actualPoints}点");
                _onResumeBackgroundRefresh?.Invoke();
            }
            catch (Exception ex)
            {
                MessageBox.Show("重读失败：" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                _onResumeBackgroundRefresh?.Invoke();
            }
            finally
            {
                SetUIBusy(false);
            }
        }

        private void TriggerSource_Changed(object sender, SelectionChangedEventArgs e)
        {
        }

        // ==================== 鼠标交互 ====================
        private void OscilloPlot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps move events coming while the left button is held, even
            // outside the plot.
            if (sender is PlotView p) p.CaptureMouse();
        }

        private void OscilloPlot_MouseMove(object sender, MouseEventArgs e)
        {
            if (!(sender is PlotView plotView)) return;
            // The built-in tracker is hidden, and the channel popup takes its place.
            plotView.HideTracker();
            TryShowChannelPopup(plotView, e.GetPosition(plotView));
            e.Handled = true;
        }

        private void OscilloPlot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is PlotView p && p.IsMouseCaptured) p.ReleaseMouseCapture();
            e.Handled = true;
        }

        private void OscilloPlot_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the plot hides the popup and ends any pan.
            ChannelDataPopup.IsOpen = false;
            if (_isPanning) _isPanning = false;
        }

        private void Window_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Panning continues only while a pan started inside the plot and the right button is
            // still down.
            if (!_isPanning || e.RightButton != MouseButtonState.Pressed) return;
            var pos = e.GetPosition(OscilloPlot);
            // dx and dy are measured from the previous move, not from the press point, because
            // _panStart is updated on every move.
            double dx = pos.X - _panStart.X, dy = pos.Y - _panStart.Y;
            _panStart = pos;
            double w = OscilloPlot.ActualWidth > 0 ? OscilloPlot.ActualWidth : 1;
            double h = OscilloPlot.ActualHeight > 0 ? OscilloPlot.ActualHeight : 1;
            foreach (var axis in _plotModel.Axes)
            {
                if (axis is LinearAxis linearAxis)
                {
                    // Horizontal axes pan by the pixel change scaled by their range over the plot
                    // width. Vertical axes use the plot height and a factor of 0.35. Example:
                    // range 20, width 800 and dx 40 give an argument of 1.0.
                    if (axis.Position == AxisPosition.Bottom || axis.Position == AxisPosition.Top)
                        linearAxis.Pan(dx * (linearAxis.ActualMaximum - linearAxis.ActualMinimum) / w);
                    else
                        linearAxis.Pan(dy * (linearAxis.ActualMaximum - linearAxis.ActualMinimum) / h * 0.35);
                }
            }
            _plotModel.InvalidatePlot(true);
            e.Handled = true;
        }

        private void Window_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var pos = e.GetPosition(OscilloPlot);
            // Right clicks outside the plot bounds are left to the rest of the window.
            if (pos.X < 0 || pos.Y < 0 || pos.X > OscilloPlot.ActualWidth || pos.Y > OscilloPlot.ActualHeight) return;
            // Starting a pan also sets _userZoomed, which stops automatic X scroll and Y
            // autoscale.
            _isPanning = true; _panStart = pos; _userZoomed = true;
            // Capturing to the plot keeps move and release events arriving after the pointer
            // leaves it.
            Mouse.Capture(OscilloPlot, CaptureMode.Element);
            OscilloPlot.Cursor = Cursors.ScrollAll;
            e.Handled = true;
        }

        private void Window_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isPanning) return;
            _isPanning = false;
            // Releases the capture taken on press and restores the cross cursor.
            Mouse.Capture(null);
            OscilloPlot.Cursor = Cursors.Cross;
            e.Handled = true;
        }

        private void OscilloPlot_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            _userZoomed = true;
            // Each notch scales every axis around its centre: 0.85 when scrolling up, 1.15 when
            // scrolling down. Example: 0 to 20 has centre 10 and half range 8.5 after scaling,
            // giving 1.5 to 18.5.
            double scale = e.Delta > 0 ? 0.85 : 1.15;
            foreach (var axis in _plotModel.Axes)
            {
                if (axis is LinearAxis linearAxis)
                {
                    double center = (linearAxis.ActualMinimum + linearAxis.ActualMaximum) / 2;
                    double halfRange = (linearAxis.ActualMaximum - linearAxis.ActualMinimum) / 2 * scale;
                    linearAxis.Zoom(center - halfRange, center + halfRange);
                }
            }
            _plotModel.InvalidatePlot(true);
            e.Handled = true;
        }

        private bool TryShowChannelPopup(PlotView plotView, Point screenPos)
        {
            // Needs at least one series and a rendered model, since PlotArea comes from the last
            // render.
            if (_plotModel.Series.Count == 0 || plotView.ActualModel == null) return false;
            var plotArea = plotView.ActualModel.PlotArea;
            if (screenPos.X < plotArea.Left || screenPos.X > plotArea.Right || screenPos.Y < plotArea.Top || screenPos.Y > plotArea.Bottom)
            { ChannelDataPopup.IsOpen = false; return false; }
            var xAxis = _plotModel.Axes[0] as LinearAxis;
            if (xAxis == null) return false;
            // Maps the cursor linearly into data X across the plot area. Example: plot area 100 to
            // 900 px, X range 0 to 20 and cursor at 300 give relX 0.25, so X is 5.
            double relX = (screenPos.X - plotArea.Left) / plotArea.Width;
            double dataX = xAxis.ActualMinimum + relX * (xAxis.ActualMaximum - xAxis.ActualMinimum);
            var sb = new StringBuilder();
            // The X label follows the axis title: the time title set by StartAcquisition gives
            // seconds, and anything else gives a sample number.
            if (xAxis.Title != null && xAxis.Title.Contains("时间")) sb.AppendLine($"⏱ X={dataX:F4}s");
            else sb.AppendLine($"▸ 采样点: {dataX:F0}");
            for (int ch = 1; ch <= 4; ch++)
            {
                if (!IsChannelEnabled(ch)) continue;
                int seriesIdx = GetSeriesIndex(ch);
                if (seriesIdx < 0 || seriesIdx >= _plotModel.Series.Count) continue;
                var series = _plotModel.Series[seriesIdx] as LineSeries;
                if (series == null || series.Points.Count == 0) continue;
                DataPoint nearest = series.Points[0];
                double minDist = double.MaxValue;
                // The nearest point by X comes from a linear scan over the whole series, so the
                // cost on each mouse move grows with series length.
                foreach (var pt in series.Points) { double dist = Math.Abs(pt.X - dataX); if (dist < minDist) { minDist = dist; nearest = pt; } }
                var combo = GetChNameCombo(ch);
                string chName = (combo?.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? $"CH{ch}";
                sb.AppendLine($"  ■ CH{ch} {chName}: {nearest.Y:F4}");
            }
            ChannelDataPopupText.Text = sb.ToString().TrimEnd();
            var tooltipPos = plotView.PointToScreen(screenPos);
            // Offsets are screen coordinates; shifting 12 px right keeps the popup clear of the
            // cursor.
            ChannelDataPopup.HorizontalOffset = tooltipPos.X + 12;
            ChannelDataPopup.VerticalOffset = tooltipPos.Y;
            ChannelDataPopup.IsOpen = true;
            return true;
        }

        // ==================== 按钮事件 ====================
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_serialPort.IsOpen)
            {
                MessageBox.Show("串口未连接，请先在主界面打开串口。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Mode index 0 means trigger capture; any other mode starts continuous sampling.
            if (ModeCombo.SelectedIndex == 0) { TriggerCaptureButton_Click(sender, e); return; }
            StartAcquisition();
        }

        private void StopButton_Click(object sender, RoutedEventArgs e) => StopAcquisition();
        private void ClearButton_Click(object sender, RoutedEventArgs e) => ClearData();

        // ==================== 通道通道 ====================
        private void ChName_DropDownClosed(object sender, EventArgs e)
        {
            // Only a selection at index 25 opens the dialog. The combo's Tag must hold its channel
            // number, 1 to 4, as text.
            if (!(sender is ComboBox combo)) return;
            if (combo.SelectedIndex != 25) return;
            string tag = combo.Tag as string;
            int chNum;
            if (!int.TryParse(tag, out chNum) || chNum < 1 || chNum > 4) return;

            // A modal dialog is built in code. ok records whether the confirm button closed it;
            // closing any other way leaves it false.
            var dialog = new Window
            {
                Title = $"通道{chNum} 自定义寄存器",
                Width = 320, Height = 200,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this, ResizeMode = ResizeMode.NoResize
            };
            var panel = new StackPanel { Margin = new Thickness(15) };
            panel.Children.Add(new Label
            {
                Content = "输入Modbus寄存器地址(0-800):",
                FontSize = 12
            });
            var addrBox = new TextBox
            {
                Text = _lastCustomReg.ToString(),
                Height = 28, FontSize = 14,
                Margin = new Thickness(0, 6, 0, 2)
            };
            panel.Children.Add(addrBox);
            var widthBox = new CheckBox
            {
                Content = "32位(双寄存器), off=16位",
                IsChecked = _lastCustomWidth,
                FontSize = 12,
                Margin = new Thickness(0, 4, 0, 6)
            };
            panel.Children.Add(widthBox);
            var btnPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };
            var okBtn = new Button { Content = "确定", Width = 65, Height = 28, Margin = new Thickness(0, 0, 6, 0) };
            var cancelBtn = new Button { Content = "取消", Width = 65, Height = 28 };
            btnPanel.Children.Add(okBtn);
            btnPanel.Children.Add(cancelBtn);
            panel.Children.Add(btnPanel);
            dialog.Content = panel;
            bool ok = false;
            okBtn.Click += (_, __) => { ok = true; dialog.Close(); };
            cancelBtn.Click += (_, __) => { dialog.Close(); };
            addrBox.Focus();
            addrBox.SelectAll();
            dialog.ShowDialog();
            // Cancelling or closing the dialog resets the combo to index 0.
            if (!ok)
            {
                combo.SelectedIndex = 0;
                return;
            }
            int addr;
            // Accepted addresses are 1 to 799. Anything else, including non-numeric text, also
            // resets the combo to index 0.
            if (int.TryParse(addrBox.Text, out addr) && addr > 0 && addr < 800)
            {
                _chCustomReg[chNum - 1] = addr;
                // A null checkbox state counts as 32-bit.
                _chCustomWidth[chNum - 1] = widthBox.IsChecked ?? true;
                _lastCustomReg = addr;
                _lastCustomWidth = widthBox.IsChecked ?? true;
                string width = _chCustomWidth[chNum - 1] ? "32" : "16";
                // The custom item's text is rewritten to show the chosen address and width.
                var item = combo.Items[25] as ComboBoxItem;
                if (item != null) item.Content = $"自定义[{addr}/{width}bit]";
            }
            else
            {
                combo.SelectedIndex = 0;
            }
        }

        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing _userZoomed and calling Reset on each axis discards wheel zoom and pan.
            // Every channel then returns to scale 1 and offset 0 before Y is autoscaled.
            _userZoomed = false;
            foreach (var axis in _plotModel.Axes) axis.Reset();
            for (int ch = 1; ch <= 4; ch++) RestoreChannelDefaults(ch);
            UpdateYAxisAuto();
            _plotModel.InvalidatePlot(true);
        }

        /// <summary>重置通道为默认值(缩放1.0，偏移0.0)</summary>
        private void RestoreChannelDefaults(int ch)
        {
            // Resets both the stored transform and its text boxes so they agree, and zeroes the
            // value display.
            int idx = ch - 1;
            _chScale[idx] = 1.0;
            _chOffset[idx] = 0.0;
            var scaleBox = GetChScaleBox(ch);
            var offsetBox = GetChYOffsetBox(ch);
            if (scaleBox != null) scaleBox.Text = "1.0000";
            if (offsetBox != null) offsetBox.Text = "0.0000";
            UpdateChValueDisplay(ch, 0);
        }

        private void ChRestore_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the channel number as text.
            var b = sender as Button;
            int ch;
            if (b != null && b.Tag != null && int.TryParse(b.Tag.ToString(), out ch) && ch >= 1 && ch <= 4)
            {
                RestoreChannelDefaults(ch);
                UpdateYAxisAuto();
                _plotModel.InvalidatePlot(true);
            }
        }

        private void ChZoomIn_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>偏移量输入框失焦: 解析并更新偏移量</summary>
        private void ChYOffset_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            int ch;
            if (tb != null && tb.Tag != null && int.TryParse(tb.Tag.ToString(), out ch) && ch >= 1 && ch <= 4)
            {
                double v;
                // Unparsable text keeps the previous offset.
                if (double.TryParse(tb.Text, out v))
                    _chOffset[ch - 1] = v;
                ReApplyChannelTransform(ch);
            }
        }

        /// <summary>缩放输入框失焦: 解析并更新缩放量</summary>
        private void ChScale_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            int ch;
            if (tb != null && tb.Tag != null && int.TryParse(tb.Tag.ToString(), out ch) && ch >= 1 && ch <= 4)
            {
                double v;
                // Zero and unparsable values are rejected, keeping the previous scale.
                if (double.TryParse(tb.Text, out v) && v != 0)
                    _chScale[ch - 1] = v;
                ReApplyChannelTransform(ch);
            }
        }

        /// <summary>通道缩放/偏移变更后刷新Y轴</summary>
        private void ReApplyChannelTransform(int ch)
        {
            // Points already plotted keep the values computed with the old transform. Only the Y
            // ranges are recomputed here, and the new scale or offset applies to points added
            // later.
            int seriesIdx = GetSeriesIndex(ch);
            if (seriesIdx < 0 || seriesIdx >= _plotModel.Series.Count) return;
            var series = _plotModel.Series[seriesIdx] as LineSeries;
            if (series == null) return;
            UpdateYAxisAuto();
            _plotModel.InvalidatePlot(true);
        }

        /// <summary>▲按钮: 偏移量增加0.0001</summary>
        private void ChYOffsetUp_Click(object sender, RoutedEventArgs e)
        {
            AdjustNumericBox(sender, 0.0001);
        }

        /// <summary>▼按钮: 偏移量减少0.0001</summary>
        private void ChYOffsetDown_Click(object sender, RoutedEventArgs e)
        {
            AdjustNumericBox(sender, -0.0001);
        }

        /// <summary>▲按钮: 缩放量乘1.1</summary>
        private void ChScaleUp_Click(object sender, RoutedEventArgs e)
        {
            AdjustNumericBox(sender, 1.1);
        }

        /// <summary>▼按钮: 缩放量乘0.9</summary>
        private void ChScaleDown_Click(object sender, RoutedEventArgs e)
        {
            AdjustNumericBox(sender, 0.9);
        }

        /// <summary>根据按钮Tag调整对应的通道缩放/偏移TextBox值</summary>
        private void AdjustNumericBox(object sender, double step)
        {
            var b = sender as Button;
            if (b == null || b.Tag == null) return;
            int ch;
            if (!int.TryParse(b.Tag.ToString(), out ch) || ch < 1 || ch > 4) return;
            TextBox tb = null;
            // The step's size decides which box it edits. Steps up to 0.01 in magnitude are
            // offsets added to the value; larger ones are scale factors multiplied in. Example:
            // offset 0.5000 + 0.0001 gives 0.5001; scale 1.0000 × 1.1 gives 1.1000.
            bool isOffset = Math.Abs(step) <= 0.01;
            if (isOffset)
                tb = GetChYOffsetBox(ch);
            else
                tb = GetChScaleBox(ch);
            if (tb == null) return;
            double cur;
            // Unparsable text counts as 0. For scale that yields 0, which is shown in the box but
            // not stored, since a zero scale is never kept.
            if (!double.TryParse(tb.Text, out cur))
                cur = 0;
            if (isOffset)
            {
                cur += step;
            }
            else
            {
                // A non-positive factor is refused.
                if (step <= 0) return;
                cur *= step;
            }
            tb.Text = cur.ToString("F4");
            if (isOffset)
                _chOffset[ch - 1] = cur;
            else
            {
                if (cur != 0) _chScale[ch - 1] = cur;
            }
        }

        /// <summary>
        /// Relies on RebuildSeries adding one series per channel, in order 1 to 4.
        /// </summary>
        private int GetSeriesIndex(int channel) => channel - 1;

        private void SetUIBusy(bool busy)
        {
            // Busy locks the capture, run and file buttons plus the settings. Unlocking enables
            // all of them again, Stop included.
            TriggerCaptureButton.IsEnabled = !busy;
            StartButton.IsEnabled = !busy;
            StopButton.IsEnabled = !busy;
            ExportCsvButton.IsEnabled = !busy;
            ImportCsvButton.IsEnabled = !busy;
            SetControlsEnabled(!busy);
        }

        /// <summary>
        /// Status messages share the FPS text block.
        /// </summary>
        private void UpdateStatus(string msg) => FpsText.Text = msg;

        // ==================== ★ CSV 导出/导入 ====================
        private void ExportCsvButton_Click(object sender, RoutedEventArgs e)
        {
            // Stamps the default file name with the current local time, to the second.
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "CSV文件 (*.csv)|*.csv|所有文件 (*.*)|*.*",
                DefaultExt = "csv",
                FileName = $"OscilloData_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
            };
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    ExportToCsv(dlg.FileName);
                    MessageBox.Show($"数据导出成功！\n{dlg.FileName}", "导出完成", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"导出失败：{ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void ExportToCsv(string path)
        {
            var sb = new StringBuilder();
            // The header holds an X column, then one column per series title.
            var header = new List<string> { "采样点" };
            foreach (var s in _plotModel.Series)
            {
                if (s is LineSeries ls) header.Add(ls.Title);
            }
            sb.AppendLine(string.Join(",", header));

            int maxPts = 0;
            var allSeries = new List<List<DataPoint>>();
            foreach (var s in _plotModel.Series)
            {
                if (s is LineSeries ls)
                {
                    allSeries.Add(new List<DataPoint>(ls.Points));
                    if (ls.Points.Count > maxPts) maxPts = ls.Points.Count;
                }
            }
            // Rows run to the longest series, and shorter series leave empty cells.
            for (int i = 0; i < maxPts; i++)
            {
                var row = new List<string>();
                // The first column takes the first series' X values. Rows beyond that series fall
                // back to the row index.
                if (allSeries.Count > 0 && i < allSeries[0].Count)
                    row.Add(allSeries[0][i].X.ToString());
                else
                    row.Add(i.ToString());
                for (int c = 0; c < allSeries.Count; c++)
                {
                    row.Add(i < allSeries[c].Count ? allSeries[c][i].Y.ToString("F6") : "");
                }
                sb.AppendLine(string.Join(",", row));
            }
            File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        }

        private void ImportCsvButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "CSV文件 (*.csv)|*.csv|所有文件 (*.*)|*.*"
            };
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    ImportFromCsv(dlg.FileName);
                    MessageBox.Show("CSV导入成功！", "导入完成", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"导入失败：{ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void ImportFromCsv(string path)
        {
            // Expects the export layout: a header line, then X in the first column and up to four
            // value columns, mapped to channels 1 to 4 in order. A file with fewer than two lines
            // leaves the current plot untouched.
            var lines = File.ReadAllLines(path, Encoding.UTF8);
            if (lines.Length < 2) return;
            ClearData();
            // Series titles come from the channel combos, not from the CSV header.
            RebuildSeries();
            var headers = lines[0].Split(',');
            int chCount = headers.Length - 1;
            for (int row = 1; row < lines.Length; row++)
            {
                string line = lines[row].Trim();
                if (string.IsNullOrEmpty(line)) continue;
                var parts = line.Split(',');
                // Columns past the header's count, past 4, or missing from a short row are
                // ignored. A cell is skipped if its X or its value does not parse.
                for (int col = 1; col <= Math.Min(chCount, parts.Length - 1) && col <= 4; col++)
                {
                    double xVal, yVal;
                    if (double.TryParse(parts[0], out xVal) && double.TryParse(parts[col], out yVal))
                    {
                        int seriesIdx = col - 1;
                        if (seriesIdx < _plotModel.Series.Count)
                        {
                            var series = _plotModel.Series[seriesIdx] as LineSeries;
                            series?.Points.Add(new DataPoint(xVal, yVal));
                        }
                    }
                }
            }
            var xAxis = _plotModel.Axes[0] as LinearAxis;
            if (xAxis != null && _plotModel.Series.Count > 0)
            {
                var firstSeries = _plotModel.Series[0] as LineSeries;
                if (firstSeries != null && firstSeries.Points.Count > 0)
                {
                    xAxis.Minimum = 0;
                    // The X axis spans 0 to the last X of the first series. Its title stays the
                    // sample title ClearData set, so the popup labels X as a sample number.
                    xAxis.Maximum = firstSeries.Points[firstSeries.Points.Count - 1].X;
                }
            }
            UpdateYAxisAuto();
            // Counts every line after the header, blank lines included.
            _pointCount = lines.Length - 1;
            PointCountText.Text = _pointCount.ToString();
            _plotModel.InvalidatePlot(true);
        }

        // ==================== 窗口事件 ====================
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Always runs StopAcquisition, which also invokes the resume callback. The timers are
            // then nulled, so the focus handlers, which null-check them, do nothing.
            StopAcquisition();
            _sampleTimer = null;
            _fpsTimer = null;
        }

        /// <summary>失去焦点时暂停采集并恢复后台刷新</summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Losing focus pauses a running acquisition and hands the bus back to background
            // refresh. The flag lets Window_Activated resume it.
            if (_sampleTimer != null && _sampleTimer.IsEnabled)
            {
                _wasRunningBeforeDeactivated = true;
                _sampleTimer.Stop();
                _fpsTimer?.Stop();
                _onResumeBackgroundRefresh?.Invoke();
            }
        }

        /// <summary>重新获得焦点时，若失焦前正在采集则恢复</summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            // Restores only an acquisition that Deactivated paused, pausing background refresh
            // before restarting the timers. Data and _startTime are kept, so the plot resumes with
            // a time gap.
            if (_wasRunningBeforeDeactivated)
            {
                _wasRunningBeforeDeactivated = false;
                _onPauseBackgroundRefresh?.Invoke();
                _sampleTimer?.Start();
                _fpsTimer?.Start();
            }
        }

        /// <summary>
        /// Holds trigger capture data in packed form: Channels lists in ChannelData, one per
        /// enabled channel, each with up to TotalPoints raw values.
        /// </summary>
        private class TriggerResult
        {
            public List<int>[] ChannelData;
            public int Channels;
            public int TotalPoints;
        }
    }
}
