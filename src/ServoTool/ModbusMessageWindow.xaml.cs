/*
 * Builds Modbus RTU request frames from the user's inputs, sends the last built frame over a
 * serial port that must already be open, and shows the raw reply as hex. Generating and sending
 * are separate steps that share _lastGeneratedFrame: GenerateButton_Click parses the slave ID, the
 * start address and the parameters for the chosen function, then builds the frame with its CRC
 * appended, and SendButton_Click writes those exact bytes and reads back a reply of the expected
 * length. Three text boxes can switch between decimal and hex entry, and the matching flags steer
 * key filtering, mode toggling and parsing alike. Background polling owned by the caller is paused
 * while a send runs and resumed afterwards or when the window closes.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Modbus.Device;

namespace ServoTool
{
    public partial class ModbusMessageWindow : Window
    {
        private SerialPort _serialPort;
        private IModbusSerialMaster _modbus;
        private byte _slaveID;
        private Action _onPauseBackgroundRefresh;
        private Action _onResumeBackgroundRefresh;
        /// <summary>
        /// The complete frame, CRC included, that SendButton_Click writes; null means nothing has
        /// been generated since the last clear or failed generation.
        /// </summary>
        private byte[] _lastGeneratedFrame;
        /// <summary>
        /// Each of these three flags records whether its text box is in hex mode; the key filters,
        /// the DEC/HEX toggle buttons and the parsers all read them, so they must stay in step with
        /// the box's text.
        /// </summary>
        private bool _isAddrHex = false;
        private bool _isSlaveIdHex = false;
        private bool _isValue32Hex = false;

        /// <summary>
        /// Both callbacks are optional and are invoked with ?.Invoke, so passing null simply skips
        /// pausing and resuming the caller's background refresh.
        /// </summary>
        public ModbusMessageWindow(SerialPort serialPort, IModbusSerialMaster modbus, byte slaveID, Action onPauseBackgroundRefresh = null, Action onResumeBackgroundRefresh = null)
        {
            InitializeComponent();
            _serialPort = serialPort;
            _modbus = modbus;
            _slaveID = slaveID;
            _onPauseBackgroundRefresh = onPauseBackgroundRefresh;
            _onResumeBackgroundRefresh = onResumeBackgroundRefresh;
            _lastGeneratedFrame = null;
        }

        /// <summary>
        /// Relabels the shared ParamTextBox for the chosen function: in 0x03 it holds the register
        /// count, in 0x06 it holds the value to write, and in 0x10 it is forced to 2 because the
        /// default write splits one 32-bit value into two registers.
        /// </summary>
        private void FunctionCodeComboBox_DropDownClosed(object sender, EventArgs e)
        {
            switch (FunctionCodeComboBox.SelectedIndex)
            {
                case 0: // 0x03 读寄存器
                    ParamLabel.Text = "寄存器数量";
                    ParamTextBox.Visibility = Visibility.Visible;
                    WriteDataPanel.Visibility = Visibility.Collapsed;
                    break;
                case 1: // 0x06 写单寄存器
                    ParamLabel.Text = "寄存器值";
                    ParamTextBox.Visibility = Visibility.Visible;
                    WriteDataPanel.Visibility = Visibility.Collapsed;
                    break;
                case 2: // 0x10 写多寄存器
                    ParamLabel.Text = "寄存器数量";
                    ParamTextBox.Text = "2";
                    ParamTextBox.Visibility = Visibility.Visible;
                    WriteDataPanel.Visibility = Visibility.Visible;
                    UpdateRegPreview();
                    break;
            }
        }

        /// <summary>
        /// A failed parse writes its own message to StatusText and returns a sentinel, so this
        /// handler only has to stop on 0, null or an empty result.
        /// </summary>
        private void GenerateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                byte slaveId = ParseSlaveId();
                if (slaveId == 0) return;
                // Null is the failure value of ParseStartAddr, because 0 is a valid address.
                if (!(ParseStartAddr() is ushort startAddr)) return;

                // Clearing happens only after slave ID and address have parsed, so a failure there
                // leaves the previous frame and text in place, while a failure further down leaves
                // nothing to send.
                _lastGeneratedFrame = null;
                SendHexTextBox.Text = "";
                RecvHexTextBox.Text = "";

                byte[] frame = null;
                switch (FunctionCodeComboBox.SelectedIndex)
                {
                    case 0: // 0x03 读寄存器
                    {
                        // ParseQuantity returns 0 on failure, which cannot be confused with a
                        // valid count because the allowed range starts at 1.
                        ushort quantity = ParseQuantity();
                        if (quantity == 0) return;
                        frame = BuildReadHoldingRegistersFrame(slaveId, startAddr, quantity);
                        break;
                    }
                    case 1: // 0x06 写单寄存器
                    {
                        if (!(ParseRegisterValue() is ushort value)) return;
                        frame = BuildWriteSingleRegisterFrame(slaveId, startAddr, value);
                        break;
                    }
                    case 2: // 0x10 写多寄存器
                    {
                        ushort[] data = ParseWriteData();
                        if (data == null) return;
                        frame = BuildWriteMultipleRegistersFrame(slaveId, startAddr, data);
                        break;
                    }
                }

                if (frame != null)
                {
                    _lastGeneratedFrame = frame;
                    // Shows the frame as space-separated hex pairs; for example slave 1, address
                    // 0, count 2 shows as "01 03 00 00 00 02" followed by the two CRC bytes.
                    SendHexTextBox.Text = BitConverter.ToString(frame).Replace("-", " ");
                    StatusText.Text = "报文生成成功，共 " + frame.Length + " 字节";
                }
            }
            catch (Exception ex)
            {
                StatusText.Text = "生成失败：" + ex.Message;
            }
        }

        /// <summary>
        /// Async so that the polling loop can yield with Task.Delay and keep the window responsive
        /// while waiting for the reply.
        /// </summary>
        private async void SendButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!CheckConnection()) return;
                if (_lastGeneratedFrame == null)
                {
                    StatusText.Text = "请先生成报文";
                    return;
                }

                // 暂停后台刷新，避免与主窗口争用串口
                _onPauseBackgroundRefresh?.Invoke();
                try
                {
                    // 从生成报文中读取功能码
                    ParseSlaveId();
                    // The function code is taken from byte 1 of the stored frame rather than from
                    // the combo box, so the expected reply length matches what is actually sent
                    // even if the selection changed afterwards.
                    byte funcCode = _lastGeneratedFrame[1];

                    // Dropping any bytes already waiting keeps leftovers from earlier traffic from
                    // being read as part of this reply.
                    _serialPort.DiscardInBuffer();
                    _serialPort.Write(_lastGeneratedFrame, 0, _lastGeneratedFrame.Length);

                    // 读取响应
                    int expectedLen = GetExpectedResponseLength(funcCode);
                    // 256 bytes covers the largest expected length: a 0x03 reply for 125 registers
                    // is 3 + 250 + 2 = 255 bytes, and the fallback length is 256.
                    byte[] response = new byte[256];
                    int readPos = 0;
                    DateTime start = DateTime.Now;
                    // Reads until the expected number of bytes has arrived or one second has
                    // passed, polling every 5 ms when nothing is buffered; toRead never exceeds
                    // what is still expected, so extra trailing bytes are not read.
                    while (readPos < expectedLen && (DateTime.Now - start).TotalSeconds < 1)
                    {
                        if (_serialPort.BytesToRead > 0)
                        {
                            int toRead = Math.Min(expectedLen - readPos, _serialPort.BytesToRead);
                            readPos += _serialPort.Read(response, readPos, toRead);
                        }
                        else
                        {
                            await Task.Delay(5);
                        }
                    }

                    // Three bytes are enough to hold slave address, function code and an exception
                    // code, which is all the exception check below needs.
                    if (readPos >= 3)
                    {
                        byte[] actual = new byte[readPos];
                        Array.Copy(response, actual, readPos);
                        RecvHexTextBox.Text = BitConverter.ToString(actual).Replace("-", " ");

                        // 检查是否异常响应（从站地址+功能码+异常码）
                        if (actual.Length >= 2 && (actual[1] & 0x80) != 0)
                        {
                            StatusText.Text = "收到异常响应 (功能码 0x" + (actual[1] & 0x7F).ToString("X2") + "，异常码 0x" + actual[2].ToString("X2") + ")";
                        }
                        else
                        {
                            StatusText.Text = "发送成功，收到 " + readPos + " 字节响应";
                        }
                    }
                    else if (readPos > 0)
                    {
                        byte[] actual = new byte[readPos];
                        Array.Copy(response, actual, readPos);
                        RecvHexTextBox.Text = BitConverter.ToString(actual).Replace("-", " ");
                        StatusText.Text = "收到不完整响应，共 " + readPos + " 字节";
                    }
                    else
                    {
                        RecvHexTextBox.Text = "";
                        StatusText.Text = "无响应";
                    }
                }
                finally
                {
                    _onResumeBackgroundRefresh?.Invoke();
                }
            }
            catch (Exception ex)
            {
                StatusText.Text = "发送失败：" + ex.Message;
                // The inner finally has already resumed refresh if the failure came after pausing;
                // this call also covers failures raised before the pause.
                _onResumeBackgroundRefresh?.Invoke();
            }
        }

        /// <summary>
        /// Resetting _lastGeneratedFrame means Send refuses to transmit until a new frame is
        /// generated.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            SendHexTextBox.Text = "";
            RecvHexTextBox.Text = "";
            _lastGeneratedFrame = null;
            StatusText.Text = "已清空";
        }

        /// <summary>
        /// 文本框数值校验：仅允许数字和控制键
        /// </summary>
        private void NumberOnly_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the key press is examined, so the main-row digit keys and the numeric keypad
            // digits are both accepted while letters and punctuation are swallowed by setting
            // Handled.
            bool isDigit = (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
            bool isControl = e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Delete
                          || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Home || e.Key == Key.End;

            if (!isDigit && !isControl)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 起始地址文本框键盘校验：允许数字和控制键，HEX 模式额外允许 A~F 及 ;: - 字符
        /// </summary>
        private void StartAddr_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool isDigit = (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
            bool isControl = e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Delete
                          || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Home || e.Key == Key.End;
            // HEX 模式额外允许 A~F 及 ;: - 字符
            bool isHexExtra = _isAddrHex &&
                              ((e.Key >= Key.A && e.Key <= Key.F) || e.Key == Key.Oem1 || e.Key == Key.OemMinus);

            if (!isDigit && !isControl && !isHexExtra)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 从站地址文本框键盘校验
        /// </summary>
        private void SlaveId_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool isDigit = (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
            bool isControl = e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Delete
                          || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Home || e.Key == Key.End;
            // HEX 模式额外允许 A~F
            bool isHexExtra = _isSlaveIdHex && (e.Key >= Key.A && e.Key <= Key.F);

            if (!isDigit && !isControl && !isHexExtra)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Parses the current text in the old mode, flips the mode, then rewrites the same number
        /// in the new base, so "10" in decimal becomes "A" in hex; text that does not parse as a
        /// byte becomes 1, and empty text becomes 0.
        /// </summary>
        private void SlaveIdHexDecBtn_Click(object sender, RoutedEventArgs e)
        {
            // 获取当前值并按当前模式解析
            string text = SlaveIdTextBox.Text.Trim();
            byte val = 0;
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    if (_isSlaveIdHex)
                        val = Convert.ToByte(text, 16);
                    else
                        val = Convert.ToByte(text, 10);
                }
                catch { val = 1; }
            }

            _isSlaveIdHex = !_isSlaveIdHex;

            if (_isSlaveIdHex)
            {
                SlaveIdHexDecBtn.Content = "HEX";
                SlaveIdHexDecBtn.Background = new SolidColorBrush(Color.FromRgb(232, 240, 254));
                // The "X" format writes the value without leading zeros, so slave 5 is shown as
                // "5" in both modes.
                SlaveIdTextBox.Text = val.ToString("X");
            }
            else
            {
                SlaveIdHexDecBtn.Content = "DEC";
                SlaveIdHexDecBtn.Background = Brushes.Transparent;
                SlaveIdTextBox.Text = val.ToString();
            }
        }

        /// <summary>
        /// Same convert-then-flip sequence as the slave ID toggle, except that a value that fails
        /// to parse as an unsigned 16-bit number is reset to 0.
        /// </summary>
        private void AddrHexDecBtn_Click(object sender, RoutedEventArgs e)
        {
            // 获取当前值并按当前模式解析
            string text = StartAddrTextBox.Text.Trim();
            ushort val = 0;
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    if (_isAddrHex)
                        val = Convert.ToUInt16(text, 16);
                    else
                        val = Convert.ToUInt16(text, 10);
                }
                catch { val = 0; }
            }

            _isAddrHex = !_isAddrHex;

            if (_isAddrHex)
            {
                AddrHexDecBtn.Content = "HEX";
                AddrHexDecBtn.Background = new SolidColorBrush(Color.FromRgb(232, 240, 254));
                StartAddrTextBox.Text = val.ToString("X");
            }
            else
            {
                AddrHexDecBtn.Content = "DEC";
                AddrHexDecBtn.Background = Brushes.Transparent;
                StartAddrTextBox.Text = val.ToString();
            }
        }

        /// <summary>
        /// 32位数值文本框键盘校验，根据 DEC/HEX 模式允许不同字符
        /// </summary>
        private void Value32_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool isDigit = (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
            bool isControl = e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Delete
                          || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Home || e.Key == Key.End;
            // HEX 模式额外允许 A~F
            bool isHexExtra = _isValue32Hex && (e.Key >= Key.A && e.Key <= Key.F);
            // DEC 模式：负号只允许在文本起始位置输入
            bool isDecMinus = !_isValue32Hex &&
                              (e.Key == Key.OemMinus || e.Key == Key.Subtract) &&
                              Value32TextBox.SelectionStart == 0;

            if (!isDigit && !isControl && !isHexExtra && !isDecMinus)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Decimal text is parsed as a signed 32-bit value and reinterpreted as unsigned, and the
        /// reverse happens when switching back, so -1 becomes "FFFFFFFF" in hex and "FFFFFFFF"
        /// becomes -1 again.
        /// </summary>
        private void Value32HexDecBtn_Click(object sender, RoutedEventArgs e)
        {
            // 获取当前值并按当前模式解析
            string text = Value32TextBox.Text.Trim();
            uint val = 0;
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    if (_isValue32Hex)
                        val = Convert.ToUInt32(text, 16);
                    else
                        val = (uint)Convert.ToInt32(text, 10); // 支持负数 DEC
                }
                catch { val = 0; }
            }

            _isValue32Hex = !_isValue32Hex;

            if (_isValue32Hex)
            {
                Value32HexDecBtn.Content = "HEX";
                Value32HexDecBtn.Background = new SolidColorBrush(Color.FromRgb(232, 240, 254));
                Value32TextBox.Text = val.ToString("X");
            }
            else
            {
                Value32HexDecBtn.Content = "DEC";
                Value32HexDecBtn.Background = Brushes.Transparent;
                Value32TextBox.Text = ((int)val).ToString();
            }
        }

        private void Value32TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The IsLoaded check skips TextChanged events raised while the XAML is still being
            // applied, before the preview and parameter boxes are ready to be written.
            if (IsLoaded)
                UpdateRegPreview();
        }

        /// <summary>
        /// Mirrors the split done by ParseWriteData so the user sees exactly which words will be
        /// sent; for example 0x12345678 previews as high word 0x1234 in register N and low word
        /// 0x5678 in register N+1.
        /// </summary>
        private void UpdateRegPreview()
        {
            try
            {
                string txt = Value32TextBox?.Text?.Trim() ?? "";
                if (txt == "") { RegPreviewText.Text = "低字=0(0x0000), 高字=0(0x0000)"; return; }

                uint val;
                int signedVal;
                if (_isValue32Hex)
                {
                    val = Convert.ToUInt32(txt, 16);
                    // unchecked keeps the reinterpretation from throwing when the hex value is
                    // above int.MaxValue, so "FFFFFFFF" previews as -1.
                    signedVal = unchecked((int)val);
                }
                else
                {
                    signedVal = Convert.ToInt32(txt, 10);
                    val = (uint)signedVal;
                }
                var lowW = (ushort)(val & 0xFFFF);
                var highW = (ushort)((val >> 16) & 0xFFFF);

                RegPreviewText.Text = $"寄存器[N]高字={highW}(0x{highW:X4}), 寄存器[N+1]低字={lowW}(0x{lowW:X4})  → 值={signedVal}";
                // Resetting the count to 2 keeps ParamTextBox consistent with the two-register
                // write that the 32-bit value produces.
                ParamTextBox.Text = "2";
            }
            catch
            {
                // Any parse failure, including overflow, lands here and only changes the preview
                // text; it does not clear the value or touch ParamTextBox.
                RegPreviewText.Text = "格式错误";
            }
        }

        private void AdvancedExpander_Expanded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clearing the raw lines makes ParseWriteData fall back to the 32-bit value, and
        /// refreshing the preview puts the count back to 2 when that value parses.
        /// </summary>
        private void AdvancedExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            WriteDataTextBox.Text = "";
            UpdateRegPreview();
        }

        /// <summary>
        /// Resumes refresh on close so that closing mid-way cannot leave the caller's polling
        /// paused; if no send is in progress the resume callback is simply invoked again.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _onResumeBackgroundRefresh?.Invoke();
        }

        // ===== CRC计算 =====
        private ushort CalculateCrc(byte[] data, int offset, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x0001) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc >>= 1;
                }
            }
            return crc;
        }

        /// <summary>
        /// Takes the array by ref because Array.Resize replaces it with a new array two bytes
        /// longer; the CRC is appended low byte first, as Modbus RTU requires.
        /// </summary>
        private void AppendCrc(ref byte[] frame)
        {
            ushort crc = CalculateCrc(frame, 0, frame.Length);
            Array.Resize(ref frame, frame.Length + 2);
            frame[frame.Length - 2] = (byte)(crc & 0xFF);
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }

        // ===== 构建报文 =====
        private byte[] BuildReadHoldingRegistersFrame(byte slaveId, ushort startAddr, ushort quantity)
        {
            byte[] frame = new byte[6];
            frame[0] = slaveId;
            frame[1] = 0x03;
            frame[2] = (byte)(startAddr >> 8);
            frame[3] = (byte)(startAddr & 0xFF);
            frame[4] = (byte)(quantity >> 8);
            frame[5] = (byte)(quantity & 0xFF);
            AppendCrc(ref frame);
            return frame;
        }

        /// <summary>
        /// Same layout as the read request but with function 0x06 and the register value in place
        /// of the count; a normal reply echoes these eight bytes.
        /// </summary>
        private byte[] BuildWriteSingleRegisterFrame(byte slaveId, ushort addr, ushort value)
        {
            byte[] frame = new byte[6];
            frame[0] = slaveId;
            frame[1] = 0x06;
            frame[2] = (byte)(addr >> 8);
            frame[3] = (byte)(addr & 0xFF);
            frame[4] = (byte)(value >> 8);
            frame[5] = (byte)(value & 0xFF);
            AppendCrc(ref frame);
            return frame;
        }

        /// <summary>
        /// Layout is slave, 0x10, start address, register count, byte count, the data words
        /// big-endian, then CRC; two registers give 7 + 4 + 2 = 13 bytes. The byte count fits in
        /// one byte because callers pass at most 123 registers.
        /// </summary>
        private byte[] BuildWriteMultipleRegistersFrame(byte slaveId, ushort startAddr, ushort[] data)
        {
            int byteCount = data.Length * 2;
            byte[] frame = new byte[7 + byteCount];
            frame[0] = slaveId;
            frame[1] = 0x10;
            frame[2] = (byte)(startAddr >> 8);
            frame[3] = (byte)(startAddr & 0xFF);
            frame[4] = (byte)((data.Length >> 8) & 0xFF);
            frame[5] = (byte)(data.Length & 0xFF);
            frame[6] = (byte)byteCount;
            for (int i = 0; i < data.Length; i++)
            {
                frame[7 + i * 2] = (byte)(data[i] >> 8);
                frame[7 + i * 2 + 1] = (byte)(data[i] & 0xFF);
            }
            AppendCrc(ref frame);
            return frame;
        }

        // ===== 参数解析 =====
        private byte ParseSlaveId()
        {
            try
            {
                byte id;
                if (_isSlaveIdHex)
                {
                    // Hex text goes through Convert.ToByte, which throws on bad input, so hex
                    // errors reach the catch below while decimal errors are reported by TryParse.
                    id = Convert.ToByte(SlaveIdTextBox.Text.Trim(), 16);
                }
                else if (!byte.TryParse(SlaveIdTextBox.Text, out id))
                {
                    StatusText.Text = "从站地址无效";
                    return 0;
                }
                if (id < 1 || id > 247)
                {
                    StatusText.Text = "从站地址必须在 1~247 之间";
                    return 0;
                }
                return id;
            }
            catch
            {
                StatusText.Text = "从站地址格式无效";
                return 0;
            }
        }

        /// <summary>
        /// Returns a nullable because address 0 is valid and cannot double as the failure marker.
        /// </summary>
        private ushort? ParseStartAddr()
        {
            try
            {
                if (_isAddrHex)
                    return Convert.ToUInt16(StartAddrTextBox.Text.Trim(), 16);
                if (!ushort.TryParse(StartAddrTextBox.Text, out ushort addr))
                {
                    StatusText.Text = "起始地址无效";
                    return null;
                }
                return addr;
            }
            catch
            {
                StatusText.Text = "起始地址格式无效";
                return null;
            }
        }

        private ushort ParseQuantity()
        {
            // Keeping the count within 125 keeps the reply's byte count at most 250, within the
            // single byte that carries it.
            if (!ushort.TryParse(ParamTextBox.Text, out ushort qty) || qty < 1 || qty > 125)
            {
                StatusText.Text = "寄存器数量必须在 1~125 之间";
                return 0;
            }
            return qty;
        }

        private ushort? ParseRegisterValue()
        {
            // Null marks failure, because 0 is a value that can be written.
            if (!ushort.TryParse(ParamTextBox.Text, out ushort val))
            {
                StatusText.Text = "寄存器值无效";
                return null;
            }
            return val;
        }

        /// <summary>
        /// Raw lines take priority only when the advanced panel is expanded and actually contains
        /// text; otherwise the single 32-bit value is used.
        /// </summary>
        private ushort[] ParseWriteData()
        {
            // 如果高级模式展开且有原始输入，优先使用原始输入
            if (AdvancedExpander.IsExpanded)
            {
                string rawText = WriteDataTextBox.Text.Trim();
                if (!string.IsNullOrEmpty(rawText))
                {
                    return ParseRawWriteData(rawText);
                }
            }

            // 普通模式：32位数值拆分为高低字
            try
            {
                string text = Value32TextBox.Text.Trim();
                if (string.IsNullOrEmpty(text))
                {
                    StatusText.Text = "请输入32位目标值";
                    return null;
                }
                // Hex text is read as unsigned and decimal text as signed then reinterpreted, so
                // both "FFFFFFFF" and -1 yield the words 0xFFFF, 0xFFFF.
                uint val32 = _isValue32Hex ? Convert.ToUInt32(text, 16) : (uint)Convert.ToInt32(text, 10);
                var lowWord = (ushort)(val32 & 0xFFFF);
                var highWord = (ushort)((val32 >> 16) & 0xFFFF);
                ParamTextBox.Text = "2";
                // High word first: 0x12345678 is sent as registers 0x1234 then 0x5678.
                return new ushort[] { highWord, lowWord }; // 高字在前
            }
            catch (OverflowException)
            {
                StatusText.Text = "32位目标值超出范围 (-2147483648~2147483647)";
                return null;
            }
            catch
            {
                StatusText.Text = "32位目标值格式无效";
                return null;
            }
        }

        /// <summary>
        /// Expects one decimal 16-bit value per line; blank lines are skipped, the first bad line
        /// stops parsing and is named in the status, and the resulting count is written to
        /// ParamTextBox.
        /// </summary>
        private ushort[] ParseRawWriteData(string text)
        {
            var parts = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var values = new System.Collections.Generic.List<ushort>();
            foreach (var part in parts)
            {
                string p = part.Trim();
                if (!string.IsNullOrEmpty(p))
                {
                    if (!ushort.TryParse(p, out ushort v))
                    {
                        StatusText.Text = "无效数据: " + p;
                        return null;
                    }
                    values.Add(v);
                }
            }
            if (values.Count == 0) { StatusText.Text = "请输入至少一个寄存器数据"; return null; }
            // 123 registers make 246 data bytes, which keeps the write request's byte-count field
            // within a single byte.
            if (values.Count > 123) { StatusText.Text = "最多支持 123 个寄存器"; return null; }
            ParamTextBox.Text = values.Count.ToString();
            return values.ToArray();
        }

        // ===== 辅助方法 =====
        private bool CheckConnection()
        {
            if (_serialPort == null || !_serialPort.IsOpen)
            {
                StatusText.Text = "串口未打开，请先连接";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gives the full reply length including CRC; for 0x03 it reads the count from ParamTextBox
        /// at send time, falling back to 1 if it does not parse, so a count of 2 expects 3 + 4 + 2
        /// = 9 bytes.
        /// </summary>
        private int GetExpectedResponseLength(byte funcCode)
        {
            switch (funcCode)
            {
                case 0x03:
                    ushort qty;
                    if (!ushort.TryParse(ParamTextBox.Text, out qty)) qty = 1;
                    return 3 + (qty * 2) + 2;
                case 0x06:
                    // Write replies echo slave, function, address and the value or count, plus
                    // CRC, for 8 bytes.
                    return 8;
                case 0x10:
                    return 8;
                default:
                    // Any other code waits for a full 256-byte buffer, so the read ends only on
                    // the one-second timeout.
                    return 256;
            }
        }
    }
}
