/*
 * Provides a WPF window that reads, shows and edits the digital input and output settings of a
 * Modbus slave over a serial port it is handed. When the window loads, and then on a 200 ms timer,
 * it reads the IO state and polarity registers and lights two indicators per channel: the raw
 * level and an effective level derived from the polarity bit. Configuration reads fill the
 * function and polarity combo boxes from holding registers. Closing a function drop-down writes
 * the chosen index back, and a polarity edit reads, changes and rewrites one bitmask register.
 * ReadAllConfig and ReadIoState wrap their reads in the caller's pause and resume callbacks, so
 * the owner can halt its own polling while this window uses the shared master.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Threading;
using Modbus.Device;

namespace ServoTool
{
    public partial class IoConfigWindow : Window
    {
        // ==================== 参数寄存器 16 位 ====================
        private const ushort REG_DIN1_FUNC = 0x0122;      // 290
        private const ushort REG_DIN2_FUNC = 0x0123;      // 291
        private const ushort REG_DIN3_FUNC = 0x0124;      // 292
        private const ushort REG_DIN4_FUNC = 0x0125;      // 293
        private const ushort REG_DIN5_FUNC = 0x0126;      // 294
        /// <summary>
        /// The polarity registers hold one bit per channel, bit 0 for channel 1. Registers 0x0122
        /// to 0x012B are ten consecutive addresses (290 to 299), so one ten-register read from
        /// DIN1_FUNC ends exactly at DOUT polarity.
        /// </summary>
        private const ushort REG_DIN_POLARITY = 0x012A;   // 298
        private const ushort REG_DOUT_POLARITY = 0x012B;  // 299
        /// <summary>
        /// The DOUT function registers are not contiguous with the DIN block, so ReadAllConfig
        /// fetches them with a second three-register read.
        /// </summary>
        private const ushort REG_DOUT1_FUNC = 0x0131;      // 305
        private const ushort REG_DOUT2_FUNC = 0x0132;      // 306
        private const ushort REG_DOUT3_FUNC = 0x0133;      // 307

        /// <summary>
        /// The master and port come from the constructor; this window never opens or closes them,
        /// and CheckConnection relies on the port already being open.
        /// </summary>
        private IModbusSerialMaster _modbus;
        private byte _slaveID;
        private SerialPort _serialPort;
        /// <summary>
        /// Optional callbacks: null means there is nothing to pause, and every call site uses
        /// ?.Invoke.
        /// </summary>
        private Action _onPauseBackgroundRefresh;
        private Action _onResumeBackgroundRefresh;
        /// <summary>
        /// A DispatcherTimer runs on the UI dispatcher, so each tick's Modbus reads execute on the
        /// UI thread.
        /// </summary>
        private DispatcherTimer _ioRefreshTimer;

        public IoConfigWindow(SerialPort serialPort, IModbusSerialMaster modbus, byte slaveID,
            Action onPauseBackgroundRefresh = null, Action onResumeBackgroundRefresh = null)
        {
            InitializeComponent();
            _serialPort = serialPort;
            _modbus = modbus;
            _slaveID = slaveID;
            _onPauseBackgroundRefresh = onPauseBackgroundRefresh;
            _onResumeBackgroundRefresh = onResumeBackgroundRefresh;

            // 打开时自动读取
            this.Loaded += (s, e) =>
            {
                // Configuration is read before the first state poll. Loaded handlers fire in
                // subscription order, so this one finishes before the handler below starts the
                // timer.
                ReadAllConfig();
                ReadIoState();
            };

            // 实时刷新定时器（200ms）
            _ioRefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            // Each tick repeats only the state poll; the timer never refreshes the combo boxes,
            // which change only on load, on the read button or through the user.
            _ioRefreshTimer.Tick += (s, e) => ReadIoState();
            this.Loaded += (s, e) => { _ioRefreshTimer?.Start(); };
        }

        // ==================== 读取配置 ====================
        private void ReadAllConfig()
        {
            // When unconnected, this returns early after writing a status message, and neither the
            // pause nor the resume callback is called.
            if (!CheckConnection()) return;
            try
            {
                _onPauseBackgroundRefresh?.Invoke();
                // Ten registers from 0x0122 cover 290 to 299. Indexes 0 to 4 are the DIN
                // functions, index 8 is DIN polarity (290+8=298) and index 9 is DOUT polarity
                // (299); indexes 5 to 7 are read but not used.
                ushort[] dinRegs = _modbus.ReadHoldingRegisters(_slaveID, REG_DIN1_FUNC, 10); // 290~299
                ushort[] doutRegs = _modbus.ReadHoldingRegisters(_slaveID, REG_DOUT1_FUNC, 3); // 305~307

                // The callers run on the UI thread, where Dispatcher.Invoke executes the delegate
                // synchronously.
                Dispatcher.Invoke(() =>
                {
                    SetDinComboByFunc(DIN1_Funtion_ComboBox, dinRegs[0]);
                    SetDinComboByFunc(DIN2_Funtion_ComboBox, dinRegs[1]);
                    SetDinComboByFunc(DIN3_Funtion_ComboBox, dinRegs[2]);
                    SetDinComboByFunc(DIN4_Funtion_ComboBox, dinRegs[3]);
                    SetDinComboByFunc(DIN5_Funtion_ComboBox, dinRegs[4]);

                    // DIN 极性
                    ushort dinPol = dinRegs[8];
                    // A set bit selects index 1 and a clear bit selects index 0. For example,
                    // dinPol 0x0005 puts DIN1 and DIN3 at 1 and the rest at 0.
                    DIN1_Polarity_ComboBox.SelectedIndex = (dinPol & 0x01) != 0 ? 1 : 0;
                    DIN2_Polarity_ComboBox.SelectedIndex = (dinPol & 0x02) != 0 ? 1 : 0;
                    DIN3_Polarity_ComboBox.SelectedIndex = (dinPol & 0x04) != 0 ? 1 : 0;
                    DIN4_Polarity_ComboBox.SelectedIndex = (dinPol & 0x08) != 0 ? 1 : 0;
                    DIN5_Polarity_ComboBox.SelectedIndex = (dinPol & 0x10) != 0 ? 1 : 0;

                    // DOUT 极性
                    ushort doutPol = dinRegs[9];
                    DOUT1_Polarity_ComboBox.SelectedIndex = (doutPol & 0x01) != 0 ? 1 : 0;
                    DOUT2_Polarity_ComboBox.SelectedIndex = (doutPol & 0x02) != 0 ? 1 : 0;
                    DOUT3_Polarity_ComboBox.SelectedIndex = (doutPol & 0x04) != 0 ? 1 : 0;

                    // DOUT 功能
                    SetDoutComboByFunc(DOUT1_Funtion_ComboBox, doutRegs[0]);
                    SetDoutComboByFunc(DOUT2_Funtion_ComboBox, doutRegs[1]);
                    SetDoutComboByFunc(DOUT3_Funtion_ComboBox, doutRegs[2]);

                    TxtStatus.Text = "配置读取成功";
                });
            }
            catch (Exception ex)
            {
                // The combo boxes are set only after both reads succeed, so any exception from
                // either read leaves them unchanged.
                Dispatcher.Invoke(() => TxtStatus.Text = "读取失败: " + ex.Message);
            }
            finally
            {
                // This runs on success and on failure alike, so a pause issued above is always
                // followed by a resume.
                _onResumeBackgroundRefresh?.Invoke();
            }
            
        }

        // ==================== 读取实时 IO 状态（200ms 定时调用） ====================
        private void ReadIoState()
        {
            // Called from the 200 ms timer, from Loaded, from the read button and after each
            // successful write. While the port is closed, each tick only rewrites the status text.
            if (!CheckConnection()) return;
            try
            {
                _onPauseBackgroundRefresh?.Invoke();
                // IO 状态寄存器 048 起读 8 个
                ushort[] stateRegs = _modbus.ReadHoldingRegisters(_slaveID, 0x0030, 8); // 48~55
                // 极性寄存器 298~299（需获取 DIN/DOUT 极性来计算等效电平）
                ushort[] polRegs = _modbus.ReadHoldingRegisters(_slaveID, REG_DIN_POLARITY, 2); // 298~299

                Dispatcher.Invoke(() =>
                {
                    ushort dinStates = stateRegs[0];   // 048
                    ushort doutStates = stateRegs[1];  // 049
                    ushort dinPol = polRegs[0];
                    ushort doutPol = polRegs[1];

                    // 物理电平指示（DIN_State / DOUT_State）
                    SetStateIndicator(DIN1_State, (dinStates & 0x01) != 0);
                    SetStateIndicator(DIN2_State, (dinStates & 0x02) != 0);
                    SetStateIndicator(DIN3_State, (dinStates & 0x04) != 0);
                    SetStateIndicator(DIN4_State, (dinStates & 0x08) != 0);
                    SetStateIndicator(DIN5_State, (dinStates & 0x10) != 0);

                    SetStateIndicator(DOUT1_State, (doutStates & 0x01) != 0);
                    SetStateIndicator(DOUT2_State, (doutStates & 0x02) != 0);
                    SetStateIndicator(DOUT3_State, (doutStates & 0x04) != 0);

                    // 等效电平指示（DIN_EffState / DOUT_EffState）
                    SetEffStateIndicator(DIN1_EffState, ComputeEffState((dinStates & 0x01), (dinPol & 0x01)));
                    SetEffStateIndicator(DIN2_EffState, ComputeEffState((dinStates >> 1) & 0x01, (dinPol >> 1) & 0x01));
                    SetEffStateIndicator(DIN3_EffState, ComputeEffState((dinStates >> 2) & 0x01, (dinPol >> 2) & 0x01));
                    SetEffStateIndicator(DIN4_EffState, ComputeEffState((dinStates >> 3) & 0x01, (dinPol >> 3) & 0x01));
                    SetEffStateIndicator(DIN5_EffState, ComputeEffState((dinStates >> 4) & 0x01, (dinPol >> 4) & 0x01));

                    SetEffStateIndicator(DOUT1_EffState, ComputeEffState((doutStates & 0x01), (doutPol & 0x01)));
                    SetEffStateIndicator(DOUT2_EffState, ComputeEffState((doutStates >> 1) & 0x01, (doutPol >> 1) & 0x01));
                    SetEffStateIndicator(DOUT3_EffState, ComputeEffState((doutStates >> 2) & 0x01, (doutPol >> 2) & 0x01));

                    TxtStatus.Text = "IO状态刷新成功";
                });
            }
            catch (Exception ex)
            {
                // Timer ticks keep firing after a failure, so this message is rewritten every 200
                // ms until a read succeeds.
                Dispatcher.Invoke(() => TxtStatus.Text = "状态读取失败: " + ex.Message);
            }
            finally
            {
                _onResumeBackgroundRefresh?.Invoke();
            }
        }

        // ==================== 辅助：计算等效电平 ====================
        private static bool ComputeEffState(int physical, int polarity)
        {
            // physical: 0=低电平, 1=高电平
            // polarity: 0=正向, 1=反转
            if (polarity == 0)
                return physical == 0;
            else
                return physical != 0;
        }

        // ==================== 读取配置按钮 ====================
        private void BtnReadAll_Click(object sender, RoutedEventArgs e)
        {
            // Reads configuration first and then state, the same order as on load.
            ReadAllConfig();
            ReadIoState();
        }

        // ==================== DIN 功能下拉框变化时写入 ====================
        private void DIN1_Funtion_ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // DropDownClosed fires even when the selection did not change, so closing the list
            // rewrites the current value to the device.
            WriteDinFunc(REG_DIN1_FUNC, DIN1_Funtion_ComboBox);
        }

        private void DIN2_Funtion_ComboBox_DropDownClosed(object sender, EventArgs e) 
        {
            WriteDinFunc(REG_DIN2_FUNC, DIN2_Funtion_ComboBox);
        }

        private void DIN3_Funtion_ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            WriteDinFunc(REG_DIN3_FUNC, DIN3_Funtion_ComboBox);
        }

        private void DIN4_Funtion_ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            WriteDinFunc(REG_DIN4_FUNC, DIN4_Funtion_ComboBox);
        }

        private void DIN5_Funtion_ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            WriteDinFunc(REG_DIN5_FUNC, DIN5_Funtion_ComboBox);
        }

        /// <summary>
        /// Writes the combo's zero-based index as the function code, the reverse of
        /// SetDinComboByFunc, which maps a register value to an index. The combo's item order
        /// therefore has to match the device's function numbering.
        /// </summary>
        private void WriteDinFunc(ushort regAddr, System.Windows.Controls.ComboBox combo)
        {
            if (!CheckConnection()) return;
            // SelectedIndex is -1 when nothing is selected; in that case nothing is written.
            if (combo.SelectedIndex < 0) return;
            ushort val = (ushort)combo.SelectedIndex;
            try
            {
                _modbus.WriteSingleRegister(_slaveID, regAddr, val);
                Dispatcher.Invoke(() =>
                {
                    // X3 formats the address as three hex digits, for example 0x122 for DIN1.
                    TxtStatus.Text = $"写入 0x{regAddr:X3} 成功";
                    // A successful write is followed by a state poll so the indicators reflect the
                    // new function; the function combo itself is not re-read.
                    ReadIoState();
                });
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() => TxtStatus.Text = "写入失败: " + ex.Message);
            }
        }

        // ==================== DOUT 功能下拉框变化时写入 ====================
        private void DOUT1_Funtion_ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            WriteDoutFunc(REG_DOUT1_FUNC, DOUT1_Funtion_ComboBox);
        }

        private void DOUT2_Funtion_ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            WriteDoutFunc(REG_DOUT2_FUNC, DOUT2_Funtion_ComboBox);
        }

        private void DOUT3_Funtion_ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            WriteDoutFunc(REG_DOUT3_FUNC, DOUT3_Funtion_ComboBox);
        }

        /// <summary>
        /// Uses the same index-as-value write as WriteDinFunc, for the three output function
        /// registers, and also skips an empty selection.
        /// </summary>
        private void WriteDoutFunc(ushort regAddr, System.Windows.Controls.ComboBox combo)
        {
            if (!CheckConnection()) return;
            if (combo.SelectedIndex < 0) return;
            ushort val = (ushort)combo.SelectedIndex;
            try
            {
                _modbus.WriteSingleRegister(_slaveID, regAddr, val);
                Dispatcher.Invoke(() =>
                {
                    TxtStatus.Text = $"写入 0x{regAddr:X3} 成功";
                    ReadIoState();
                });
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() => TxtStatus.Text = "写入失败: " + ex.Message);
            }
        }

        // ==================== DIN/DOUT 极性变化时写入 ====================
        private void DIN_Polarity_DropDownClosed(object sender, EventArgs e)
        {
            if (!CheckConnection()) return;
            var combo = sender as System.Windows.Controls.ComboBox;
            if (combo == null) return;
            // The channel number comes from the combo's Tag; a missing or non-numeric Tag makes
            // the handler return without a status message.
            if (!int.TryParse(combo.Tag?.ToString(), out int diIndex)) return;
            if (diIndex < 1 || diIndex > 9) return;

            try
            {
                // 读取当前极性寄存器
                ushort[] reads = _modbus.ReadHoldingRegisters(_slaveID, REG_DIN_POLARITY, 1);
                ushort polVal = reads[0];
                if (diIndex <= 8)
                {
                    // Channel n maps to bit n−1. For example, Tag 3 with index 1 ORs in 0x04,
                    // which turns 0x0001 into 0x0005.
                    int bit = 1 << (diIndex - 1);
                    if (combo.SelectedIndex == 1)
                        polVal = (ushort)(polVal | bit);
                    else
                        polVal = (ushort)(polVal & ~bit);
                }
                else if (diIndex == 9)
                {
                    // Channel 9 uses bit 8, value 0x100: index 1 sets it and any other index
                    // clears it.
                    if (combo.SelectedIndex == 1)
                        polVal = (ushort)(polVal | 0x100);
                    else
                        polVal = (ushort)(polVal & ~0x100);
                }
                // Writes the full 16-bit mask back in a single register write.
                _modbus.WriteSingleRegister(_slaveID, REG_DIN_POLARITY, polVal);
                Dispatcher.Invoke(() =>
                {
                    TxtStatus.Text = $"DIN极性写入成功 (reg298=0x{polVal:X4})";
                    ReadIoState();
                });
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() => TxtStatus.Text = "极性写入失败: " + ex.Message);
            }
        }

        private void DOUT_Polarity_DropDownClosed(object sender, EventArgs e)
        {
            if (!CheckConnection()) return;
            var combo = sender as System.Windows.Controls.ComboBox;
            if (combo == null) return;
            if (!int.TryParse(combo.Tag?.ToString(), out int doIndex)) return;
            // Tags 1 to 4 are accepted, which maps to bits 0 to 3 of the DOUT polarity register.
            if (doIndex < 1 || doIndex > 4) return;
            try
            {
                ushort[] reads = _modbus.ReadHoldingRegisters(_slaveID, REG_DOUT_POLARITY, 1);
                ushort polVal = reads[0];
                // For example, Tag 2 gives bit 0x02; index 0 clears that bit, so 0x0007 becomes
                // 0x0005.
                int bit = 1 << (doIndex - 1);
                if (combo.SelectedIndex == 1)
                    polVal = (ushort)(polVal | bit);
                else
                    polVal = (ushort)(polVal & ~bit);
                _modbus.WriteSingleRegister(_slaveID, REG_DOUT_POLARITY, polVal);
                Dispatcher.Invoke(() =>
                {
                    TxtStatus.Text = $"DOUT极性写入成功 (reg299=0x{polVal:X4})";
                    ReadIoState();
                });
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() => TxtStatus.Text = "极性写入失败: " + ex.Message);
            }
        }
        
        // ==================== 功能下拉框值设置辅助 ====================
        private void SetDinComboByFunc(System.Windows.Controls.ComboBox combo, ushort funcVal)
        {
            // Values 0 to 15 select the item at that index; any larger value falls back to index 0
            // instead of keeping the previous selection.
            combo.SelectedIndex = (funcVal >= 0 && funcVal <= 15) ? funcVal : 0;
        }

        private void SetDoutComboByFunc(System.Windows.Controls.ComboBox combo, ushort funcVal)
        {
            // Output functions are limited to 0 to 6; any other value shows as index 0.
            combo.SelectedIndex = (funcVal >= 0 && funcVal <= 6) ? funcVal : 0;
        }

        // ==================== 状态指示灯设置 ====================
        private void SetStateIndicator(System.Windows.Controls.TextBlock tb, bool active)
        {
            // Grey (0xB6, 0xB6, 0xB6) marks a low level and lime green a high one. A new brush is
            // created on every call, which means once per indicator every 200 ms.
            if (active)
                tb.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LimeGreen);
            else
                tb.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xB6, 0xB6, 0xB6));
        }

        /// <summary>
        /// Uses the same two colors as SetStateIndicator, applied to the fill of the ellipse that
        /// shows the effective level.
        /// </summary>
        private void SetEffStateIndicator(System.Windows.Shapes.Ellipse el, bool active)
        {
            if (active)
                el.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LimeGreen);
            else
                el.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xB6, 0xB6, 0xB6));
        }

        // ==================== 连接检查 ====================
        private bool CheckConnection()
        {
            // All three conditions must hold: the master is not null, the port is not null, and
            // the port is open.
            if (_modbus == null || _serialPort == null || !_serialPort.IsOpen)
            {
                Dispatcher.Invoke(() => TxtStatus.Text = "串口未连接");
                return false;
            }
            return true;
        }

        // ==================== 窗口关闭时停止定时器 ====================
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stopping the timer prevents further ticks from polling the port after the window has
            // closed.
            _ioRefreshTimer?.Stop();
            // Resumes the owner's background refresh when the window closes.
            _onResumeBackgroundRefresh?.Invoke();
        }
    }
}
