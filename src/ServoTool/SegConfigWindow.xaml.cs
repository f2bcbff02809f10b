/*
 * A WPF window that reads and writes 16 speed values and 16 position values on a Modbus slave.
 * Each value is a signed 32-bit number stored in two consecutive holding registers, high word
 * first. The constructor pairs the XAML row 0 with fifteen rows built in code, then both blocks
 * are read once the window has loaded. Every read or write first checks the port, calls the pause
 * callback before any bus traffic, and calls the resume callback in finally, so a poller owned by
 * the caller stays quiet during the exchange. Outcomes are reported in TxtStatus.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Modbus.Device;

namespace ServoTool
{
    public partial class SegConfigWindow : Window
    {
        /// <summary>
        /// The speed block spans registers 414 to 445 (16 segments times 2), ending right before
        /// REG_POS_BASE at 446, so the two blocks are adjacent.
        /// </summary>
        private const ushort REG_SPEED_BASE = 0x019E; // 414
        private const ushort REG_POS_BASE = 0x01BE;   // 446
        /// <summary>
        /// Sets the loop bounds and the 32-register read length. It must not exceed the literal 16
        /// used to size the TextBox arrays.
        /// </summary>
        private const ushort SEG_COUNT = 16;

        private IModbusSerialMaster _modbus;
        private byte _slaveID;
        private SerialPort _serialPort;
        /// <summary>
        /// Both callbacks are optional, and when they are null the null-conditional calls skip
        /// them.
        /// </summary>
        private Action _onPauseBackgroundRefresh;
        private Action _onResumeBackgroundRefresh;

        /// <summary>
        /// Index i holds the TextBox for segment i, so the loops in the read and write methods can
        /// go straight from register pair to box.
        /// </summary>
        private TextBox[] _txtSpeeds = new TextBox[16];
        private TextBox[] _txtPositions = new TextBox[16];

        public SegConfigWindow(SerialPort serialPort, IModbusSerialMaster modbus, byte slaveID, Action onPauseBackgroundRefresh = null, Action onResumeBackgroundRefresh = null)
        {
            InitializeComponent();
            _serialPort = serialPort;
            _modbus = modbus;
            _slaveID = slaveID;
            _onPauseBackgroundRefresh = onPauseBackgroundRefresh;
            _onResumeBackgroundRefresh = onResumeBackgroundRefresh;

            CreateDynamicRows();

            // The reads run on the UI thread once the window has loaded, so the window waits on
            // the serial exchange. The Dispatcher.Invoke calls inside them then run directly.
            this.Loaded += (s, e) => { ReadAll(); };
        }

        private void CreateDynamicRows()
        {
            // Row 0 already exists in XAML
            _txtSpeeds[0] = TxtSpeed0;
            _txtPositions[0] = TxtPos0;

            for (int i = 1; i < SEG_COUNT; i++)
            {
                // For segment 3 this gives speed 414+6=420 and position 446+6=452.
                ushort speedAddr = (ushort)(REG_SPEED_BASE + i * 2);
                ushort posAddr = (ushort)(REG_POS_BASE + i * 2);

                var txtSpeed = new TextBox
                {
                    Name = $"TxtSpeed{i}",
                    Height = 24,
                    TextAlignment = TextAlignment.Right,
                    FontSize = 12
                };
                _txtSpeeds[i] = txtSpeed;

                var row1 = CreateSegRow(i, speedAddr, txtSpeed);
                // Segments 1 to 7 go in the left panels and 8 to 15 in the right. The XAML row 0
                // sits beside them, so each side shows eight segments.
                if (i < 8)
                    SpeedLeftPanel.Children.Add(row1);
                else
                    SpeedRightPanel.Children.Add(row1);

                var txtPos = new TextBox
                {
                    Name = $"TxtPos{i}",
                    Height = 24,
                    TextAlignment = TextAlignment.Right,
                    FontSize = 12
                };
                _txtPositions[i] = txtPos;

                var row2 = CreateSegRow(i, posAddr, txtPos);
                if (i < 8)
                    PosLeftPanel.Children.Add(row2);
                else
                    PosRightPanel.Children.Add(row2);
            }
        }

        /// <summary>
        /// Builds one row from three columns: a fixed 80-wide segment label, a 90-wide
        /// register-pair label such as "420-421" for speed segment 3, and the TextBox filling the
        /// remaining width.
        /// </summary>
        private static Grid CreateSegRow(int seg, ushort regAddr, TextBox tb)
        {
            var grid = new Grid { Margin = new Thickness(0, 2, 0, 2) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var lblSeg = new TextBlock
            {
                Text = $"段 {seg}",
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12
            };

            var lblAddr = new TextBlock
            {
                Text = $"{regAddr}-{regAddr + 1}",
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 10,
                Foreground = new SolidColorBrush(Colors.Gray)
            };

            Grid.SetColumn(lblSeg, 0);
            Grid.SetColumn(lblAddr, 1);
            Grid.SetColumn(tb, 2);

            grid.Children.Add(lblSeg);
            grid.Children.Add(lblAddr);
            grid.Children.Add(tb);

            return grid;
        }

        private void ReadAll()
        {
            ReadSpeedSegments();
            ReadPosSegments();
        }

        private void ReadSpeedSegments()
        {
            if (!CheckConnection()) return;
            try
            {
                _onPauseBackgroundRefresh?.Invoke();
                // One request fetches all 32 registers. Within it, regs[i*2] is the high word of
                // segment i and regs[i*2+1] is its low word.
                var regs = _modbus.ReadHoldingRegisters(_slaveID, REG_SPEED_BASE, (ushort)(SEG_COUNT * 2));

                Dispatcher.Invoke(() =>
                {
                    for (int i = 0; i < SEG_COUNT; i++)
                    {
                        int val = CombineS32(regs[i * 2], regs[i * 2 + 1]);
                        _txtSpeeds[i].Text = val.ToString();
                    }
                    TxtStatus.Text = "速度段读取成功";
                });
            }
            catch (Exception ex)
            {
                // On any exception the boxes keep their previous text, and only the status line
                // shows the message.
                Dispatcher.Invoke(() => TxtStatus.Text = "速度段读取失败: " + ex.Message);
            }
            finally
            {
                // Resume runs after both success and failure. When CheckConnection fails, neither
                // pause nor resume is called, because the early return comes before the try.
                _onResumeBackgroundRefresh?.Invoke();
            }
        }

        private void ReadPosSegments()
        {
            if (!CheckConnection()) return;
            try
            {
                _onPauseBackgroundRefresh?.Invoke();
                // Same layout as the speed read, starting at 446.
                var regs = _modbus.ReadHoldingRegisters(_slaveID, REG_POS_BASE, (ushort)(SEG_COUNT * 2));

                Dispatcher.Invoke(() =>
                {
                    for (int i = 0; i < SEG_COUNT; i++)
                    {
                        int val = CombineS32(regs[i * 2], regs[i * 2 + 1]);
                        _txtPositions[i].Text = val.ToString();
                    }
                    TxtStatus.Text = "位置段读取成功";
                });
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() => TxtStatus.Text = "位置段读取失败: " + ex.Message);
            }
            finally
            {
                _onResumeBackgroundRefresh?.Invoke();
            }
        }

        private void WriteSpeedSegments()
        {
            if (!CheckConnection()) return;
            try
            {
                _onPauseBackgroundRefresh?.Invoke();
                int success = 0, fail = 0;
                for (int seg = 0; seg < SEG_COUNT; seg++)
                {
                    // Text that is empty or won't parse as an int is written as 0. The text is
                    // fetched through Dispatcher.Invoke so the UI control is read on its own
                    // thread.
                    if (!int.TryParse(Dispatcher.Invoke(() => _txtSpeeds[seg].Text), out int val))
                        val = 0;

                    // For -1000 (0xFFFFFC18), high is 0xFFFF and low is 0xFC18, which CombineS32
                    // turns back into -1000.
                    ushort high = (ushort)((val >> 16) & 0xFFFF);
                    ushort low = (ushort)(val & 0xFFFF);

                    try
                    {
                        // Each segment is two separate single-register writes. If the high write
                        // succeeds and the low write throws, the device keeps the new high word
                        // with the old low word, and the segment counts as a failure.
                        _modbus.WriteSingleRegister(_slaveID, (ushort)(REG_SPEED_BASE + seg * 2), high);
                        _modbus.WriteSingleRegister(_slaveID, (ushort)(REG_SPEED_BASE + seg * 2 + 1), low);
                        // A segment counts as a success only when both writes return without an
                        // exception. A failed segment does not stop the remaining segments from
                        // being written.
                        success++;
                    }
                    catch { fail++; }
                }

                // The counts always sum to 16, since every segment is either a success or a
                // failure.
                Dispatcher.Invoke(() =>
                    TxtStatus.Text = $"速度段写入完成: {success} 成功, {fail} 失败");
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() => TxtStatus.Text = "速度段写入失败: " + ex.Message);
            }
            finally
            {
                _onResumeBackgroundRefresh?.Invoke();
            }
        }

        private void WritePosSegments()
        {
            if (!CheckConnection()) return;
            try
            {
                _onPauseBackgroundRefresh?.Invoke();
                int success = 0, fail = 0;
                for (int seg = 0; seg < SEG_COUNT; seg++)
                {
                    // Same parse, split and paired-write scheme as the speed block, but at 446
                    // plus seg*2.
                    if (!int.TryParse(Dispatcher.Invoke(() => _txtPositions[seg].Text), out int val))
                        val = 0;

                    ushort high = (ushort)((val >> 16) & 0xFFFF);
                    ushort low = (ushort)(val & 0xFFFF);

                    try
                    {
                        _modbus.WriteSingleRegister(_slaveID, (ushort)(REG_POS_BASE + seg * 2), high);
                        _modbus.WriteSingleRegister(_slaveID, (ushort)(REG_POS_BASE + seg * 2 + 1), low);
                        success++;
                    }
                    catch { fail++; }
                }

                Dispatcher.Invoke(() =>
                    TxtStatus.Text = $"位置段写入完成: {success} 成功, {fail} 失败");
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() => TxtStatus.Text = "位置段写入失败: " + ex.Message);
            }
            finally
            {
                _onResumeBackgroundRefresh?.Invoke();
            }
        }

        private static int CombineS32(ushort high, ushort low)
        {
            // The shift promotes high to int, so the high word lands in the sign bit: 0xFFFF<<16
            // is -65536, and OR with 0xFC18 gives -1000.
            return (int)((high << 16) | low);
        }

        private bool CheckConnection()
        {
            // Reports "not connected" and refuses if the master is missing, the port is missing,
            // or the port is closed.
            if (_modbus == null || _serialPort == null || !_serialPort.IsOpen)
            {
                Dispatcher.Invoke(() => TxtStatus.Text = "串口未连接");
                return false;
            }
            return true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Resumes background refresh on close even when nothing is paused, so the caller's
            // poller is not left stopped after the window goes away.
            _onResumeBackgroundRefresh?.Invoke();
        }
    }
}
