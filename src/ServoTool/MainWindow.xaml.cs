/*
 * Lets a WPF window control a servo drive over one serial port, with an RTU Modbus master built on
 * that port. Opening goes through ConfigurePort, which sets 8-N-1 framing and 200 ms timeouts and
 * then builds a new Modbus master on the port. Register writes from the key handlers and command
 * buttons therefore follow the settings chosen when the port was last opened. Status messages go
 * to a status bar whose colour shows error, open or closed. Command buttons write one code each to
 * holding register 10, and two text boxes write the operation mode to register 60 and the control
 * word to register 62 when Return is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO.Ports;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;
using OxyPlot;
using OxyPlot.Wpf;
using OxyPlot.Series;
using OxyPlot.Axes;
using Modbus.Device;

namespace ServoTool
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region -----以下是串口相关主框架代码(与业务有关，非通用代码)-----

        /// <summary>
        /// Starts true so the first chunk of bytes starts an empty buffer. SerialPort_DataReceived
        /// sets it to false once it has cleared the buffer, and ReceivedDataHandler sets it back to
        /// true after taking a non-empty frame.
        /// </summary>
        private bool shouldClear = true;                    //下一次接收数据时清空缓冲区
        /// <summary>
        /// The one port behind raw writes and Modbus traffic. Its PortName is taken from the combo
        /// box only while it is closed, because an open port cannot be renamed.
        /// </summary>
        public SerialPort serialPort = new SerialPort();
        /// <summary>
        /// ConfigurePort replaces this master on every open with one built on serialPort, so
        /// register access should come after OpenPort has run.
        /// </summary>
        public IModbusSerialMaster modbusSerialMaster = ModbusSerialMaster.CreateRtu(serialPort1);
        /// <summary>
        /// Collects raw bytes across DataReceived events, which arrive on a serial port worker
        /// thread, while clearing is handed to the UI thread through the Dispatcher.
        /// </summary>
        private List<byte> receiveBuffer = new List<byte>();

        DispatcherTimer checkTimer = new DispatcherTimer();

        private string appendContent = "\n";
        private string autoSendBuffer = " ";
        ushort[] readOD = new ushort[1000];
        ushort[] readtemp = new ushort[50];
        ushort[] writetemp = new ushort[10];
        ushort[] writetemp2 = new ushort[2];

        private const int THRESH_VALUE = 128;
        /// <summary>
        /// Drive values, grouped by function. Fields prefixed w_ hold values parsed from user input
        /// for writing, as w_operation_mode and w_control_word show below; the unprefixed field of
        /// the same name is its counterpart.
        /// </summary>
        private ushort device_temperature;
        private ushort vbus_voltage;
        private ushort motor_temperature;
        private int Iq_real;
        private int Speed_real;
        private int Pos_actual;
        private uint Error_State;
        private uint status_word;
        private short operation_mode;
        private short control_word;
        private int target_Iq;
        private int target_speed;
        private int target_position;
        private int Iq_demand;
        private int speed_demand;
        private int position_demand;
        private short w_operation_mode;
        private short w_control_word;
        private int w_target_Iq;
        private int w_target_speed;
        private int w_target_position;
        private ushort kcp;
        private ushort kci;
        private ushort current_in_lpf_a;
        private ushort current_out_lpf_a;
        private uint kci_sum_limit;
        private uint Ilim;
        private ushort w_kcp;
        private ushort w_kci;
        private ushort w_current_in_lpf_a;
        private ushort w_current_out_lpf_a;
        private uint w_kci_sum_limit;
        private uint w_Ilim;
        private ushort kvp;
        private ushort kvi;
        private ushort speed_in_lpf_a;
        private ushort speed_out_lpf_a;
        private uint kvi_sum_limit;
        private uint vel_limit;
        private ushort w_kvp;
        private ushort w_kvi;
        private ushort w_speed_in_lpf_a;
        private ushort w_speed_out_lpf_a;
        private uint w_kvi_sum_limit;
        private uint w_vel_limit;
        private ushort kpp;
        private ushort kpi;
        private ushort position_in_lpf_a;
        private ushort position_out_lpf_a;
        private ushort position_ff;
        private uint kpi_sum_limit;
        private ushort w_kpp;
        private ushort w_kpi;
        private ushort w_position_in_lpf_a;
        private ushort w_position_out_lpf_a;
        private ushort w_position_ff;
        private uint w_kpi_sum_limit;
        private short homing_method;
        private short w_homing_method;
        private short homing_dir;
        private short w_homing_dir;
        private short homing_signal_polarity;
        private short w_homing_signal_polarity;
        private int homing_speed;
        private int w_homing_speed;
        private int homing_current;
        private int w_homing_current;
        private int homing_acce;
        private int w_homing_acce;
        private int homing_offset;
        private int w_homing_offset;
        private ushort Din_state;
        private ushort Dout_state;
        private ushort AIN11_ADC_Value;
        private ushort AIN11_Voltage;
        private int AIN1_MAX_Speed;
        private uint profile_speed;
        private uint profile_acce;
        private uint profile_dece;
        private uint w_profile_speed;
        private uint w_profile_acce;
        private uint w_profile_dece;
        private uint auto_reverse_p_time;
        private uint auto_reverse_n_time;
        private int auto_p_pos;
        private int auto_n_pos;
        private ushort auto_switch_on;
        private uint w_auto_reverse_p_time;
        private uint w_auto_reverse_n_time;
        private int w_auto_p_pos;
        private int w_auto_n_pos;
        private ushort w_auto_switch_on;
        private ushort motor_code;
        private ushort feedback_type;
        private ushort poles_num;
        private ushort set_tamagawa_zero;
        private int feedback_resolution;
        private int pos_offset;
        private short tamagawa_offset;
        private short tamagawa_dir;
        private short phase_dir;
        private short hall_phase_dir;
        private short vel_dir;
        private int commutation_current;
        private int motor_rated_current;
        private int motor_peak_current;
        private int motor_overload_time;
        private short commutation_founded;
        private short commutation_mode;
        private short commutation_time;
        private ushort RS485_Addr;
        private uint RS485_Baudrate;
        private ushort Bus_Check_Time;
        private ushort analog_offset;
        private uint software_version;
        private uint serial_number;
        private int Driver_IIt_Real;
        private int Driver_IIt_Current;
        private int Driver_IIt_Real_DC;
        private int Driver_IIt_Current_DC;
        private short Driver_IIt_Filter;
        private short Driver_IIt_Filter_DC;
        private float Load_Rate;
        private int pluse_num_beforegear;
        private int gear_factor_a;
        private int gear_factor_b;
        private int tamagawa_angle_32;
        private short multi_turn;
        private short step_phase;
        private ushort ALMC;
        private ushort ENID;
        private ushort tamagawa_single_turn_bit;
        private ushort shift_bit;
        private ushort over_voltage;
        private ushort under_voltage;
        private ushort chop_voltage;
        private ushort over_temperature;
        private ushort DIR_State;
        private ushort DIN1_funtion;
        private ushort DIN2_funtion;
        private ushort DIN3_funtion;
        private ushort DIN4_funtion;
        private ushort DIN5_funtion;
        private ushort DIN6_funtion;
        private ushort DIN7_funtion;
        private ushort DIN8_funtion;
        private ushort DOUT1_funtion;
        private ushort DOUT2_funtion;
        private ushort DOUT3_funtion;
        private ushort DOUT4_funtion;
        private ushort DIN_polarity;
        private ushort DOUT_polarity;
        private int searching_speed;
        private int speed_reach_window;
        private int zero_speed_window;
        private int position_reach_window;
        private int following_error_window;
        private ushort speed_reach_time;
        private ushort zero_speed_time;
        private ushort position_reach_time;
        private ushort following_error_time;
        private ushort fw_enable;
        private int w_searching_speed;

        /// <summary>
        /// InitializeComponent must come first, because InitSerialPort fills PortsComboBox, which
        /// exists only after the XAML has loaded.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            InitSerialPort();
            InitAutoSendDataTimer();
            InitReadRealDataTimer();
            //绑定窗口显示事件
            this.IsVisibleChanged += MainWindow_IsVisibleChanged;
        }

        /// <summary>
        /// Port names are listed twice here, once inside InitSerialPort and once directly. The
        /// second pass lists the current ports again and reselects the first.
        /// </summary>
        private void InitCore()
        {
            // 串口相关初始化
            InitSerialPort();
            FindPorts();
        }

        /// <summary>
        /// Unit address passed to every register write in this class.
        /// </summary>
        private byte slaveID = 255;

        // 计数器，用于统计高频读取的次数
        private uint _staticReadCounter = 0;

        /// <summary>
        /// 更新软件时间和日期数据。
        /// 格式：YYYY年MM月DD日 HH:MM:SS
        /// </summary>
        private void UpdateTimeDate()
        {
            // Month, day, hour, minute and second are padded with ToString("00"), so 7 becomes
            // "07". The year is appended as is.
            DateTime currentTimeDate = System.DateTime.Now;

            string dateString;
            string timeString;

            dateString =
                currentTimeDate.Year + "年" +
                currentTimeDate.Month.ToString("00") + "月" +
                currentTimeDate.Day.ToString("00") + "日";

            timeString =
                currentTimeDate.Hour.ToString("00") + ":" +
                currentTimeDate.Minute.ToString("00") + ":" +
                currentTimeDate.Second.ToString("00");
        }

        /// <summary>
        /// 提示对话框
        /// </summary>
        /// <param name="message">提示信息</param>
        private void Alert(string message)
        {
            // Opaque red marks an error. The colour stays until Information sets a green or blue
            // bar, so the latest message decides what the bar shows.
            statusBar.Background = new SolidColorBrush(Color.FromArgb(255, 255, 33, 42));
            this.statusInfoTextBlock.Text = message;
        }

        /// <summary>
        /// 成功提示
        /// </summary>
        /// <param name="message">提示信息</param>
        private void Information(string message)
        {
            // Green when the port is open and blue when it is closed, so the same method shows
            // connection state after both OpenPort and ClosePort.
            if (this.serialPort.IsOpen)
            {
                statusBar.Background = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0));
            }
            else
            {
                statusBar.Background = new SolidColorBrush(Color.FromArgb(255, 0, 122, 204));
            }
            this.statusInfoTextBlock.Text = message;
        }


        #region 1.打开/关闭串口
        /// <summary>
        /// 打开/关闭串口
        /// </summary>
        private void openClosePortButton_Click(object sender, RoutedEventArgs e)
        {
            // A click toggles the port. If it is open, ClosePortExternal closes it. If not,
            // OpenPort configures and opens it, and the label turns green and polling is synced
            // with the screw driver window only when the open succeeds.
            if (this.serialPort.IsOpen)
            {
                ClosePortExternal();
            }
            else if (OpenPort())
            {
                ConnectionStatusText.Text = "● 已连接";
                ConnectionStatusText.Foreground = new SolidColorBrush(Color.FromRgb(76, 175, 80));
                commStatusText.Text = "通信: 就绪";
                SyncPollingWithScrewWindow();
            }
        }
        #endregion

        #region 2.关闭窗口
        /// <summary>
        /// 关闭窗口时关闭串口并退出程序
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The port is closed before Shutdown, which ends the whole application rather than
            // only this window.
            if (this.serialPort.IsOpen)
            {
                ClosePort();
            }
            Application.Current.Shutdown();
        }
        #endregion

        /// <summary>
        /// 收发模式
        /// </summary>
        private ReceiveMode receiveMode;
        /// <summary>
        /// Chooses how SerialPortWrite encodes its text. InitSerialPort sets both modes to Hex.
        /// </summary>
        private SendMode sendMode;

        #region 5.收到串口数据时，检查接收缓冲区数据是否完整
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on the port's event thread, not the UI thread. It reads exactly the BytesToRead
            // bytes present at that moment, and a frame can be split over several events, which is
            // why the bytes build up in receiveBuffer.
            SerialPort sp = sender as SerialPort;
            if (sp != null)
            {
                int n = sp.BytesToRead;             //读取串口数据
                byte[] buf = new byte[n];
                sp.Read(buf, 0, n);
                //（2）如果数据长度大于0，将缓冲数据添加到缓冲缓冲区末尾
                if (this.shouldClear)
                {
                    receiveBuffer.Clear();
                    this.shouldClear = false;
                }

                receiveBuffer.AddRange(buf);
                int count = receiveBuffer.Count;

                //（3）如果缓冲字节数不少于5个，清空缓冲区
                if (receiveBuffer.Count >= 5)
                {
                    Thread thread = new Thread(ReceivedDataHandler);

                    // 使用Dispatcher避免线程冲突
                    this.Dispatcher.Invoke(() =>
                    {
                        receiveBuffer.Clear(); // 使用 Clear() 清空缓冲区
                    });
                }

            }
        }

        /// <summary>
        /// 对接收缓冲区中的数据进行拆分处理
        /// </summary>
        /// <param name="obj"></param>
        private void ReceivedDataHandler(object obj)
        {
            // Takes a copy of the List<byte> passed in, so later changes to the caller's buffer do
            // not reach this copy. Any other object type makes the cast throw.
            List<byte> data = new List<byte>();
            data.AddRange((List<byte>)obj);
            // Empty input returns before shouldClear is set, so the next bytes are appended to
            // whatever the buffer still holds.
            if (data.Count == 0)
            {
                return;
            }

            shouldClear = true; //下一次接收数据时清空缓冲区


            // 使用Dispatcher避免线程冲突

            this.Dispatcher.Invoke(() =>
            {

            });
        }

        #endregion


        #region 6.以下是串口相关操作
        /// <summary>
        /// 初始化串口
        /// </summary>
        private void InitSerialPort()
        {
            // In Hex mode SerialPortWrite expects bytes written as space-separated hex tokens.
            this.sendMode = SendMode.Hex;
            this.receiveMode = ReceiveMode.Hex;

            // 初始化串口端口和波特率
            FindPorts();
        }


        /// <summary>
        /// 下拉列表框选中项改变事件
        /// </summary>
        private void PortsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An open port cannot be renamed, so a choice made while it is open is not taken.
            if (PortsComboBox.SelectedItem != null && !this.serialPort.IsOpen)
                this.serialPort.PortName = PortsComboBox.SelectedItem.ToString();
        }



        /// <summary>
        /// 查找可用串口
        /// </summary>
        private void FindPorts()
        {
            // Lists the port names the system reports. Selecting index 0 raises SelectionChanged,
            // which copies that name to serialPort while it is closed. With no ports nothing is
            // selected, and the port keeps its previous name.
            PortsComboBox.ItemsSource = SerialPort.GetPortNames();
            if (PortsComboBox.Items.Count > 0) PortsComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// 打开串口
        /// </summary>
        private bool OpenPort()
        {
            //设置串口号，波特率等参数
            bool isSuccess = false;
            // ConfigurePort runs outside the try, so only failures from Open and the two buffer
            // discards become an Alert and a false return.
            ConfigurePort();
            try
            {
                this.serialPort.Open();
                // Bytes received before opening are dropped so they do not mix into the first
                // Modbus reply.
                this.serialPort.DiscardInBuffer();
                this.serialPort.DiscardOutBuffer();

                Information(string.Format("成功打开端口{0}, 波特率{1}。", this.serialPort.PortName, this.serialPort.BaudRate.ToString()));

                isSuccess = true;
            }
            catch (Exception ex)
            {
                Alert(ex.Message);
            }
            return isSuccess;
        }


        /// <summary>
        /// 关闭串口
        /// </summary>
        private bool ClosePort()
        {
            bool isSuccess = false;
            try
            {
                // On success, Information runs after Close has finished, so the bar shows the blue
                // closed colour.
                this.serialPort.Close();

                Information(string.Format("成功关闭端口{0}。", this.serialPort.PortName));

                isSuccess = true;
            }
            catch (Exception ex)
            {
                Alert(ex.Message);
            }
            return isSuccess;
        }

        /// <summary>
        /// 配置串口
        /// </summary>
        private void ConfigurePort()
        {
            // 端口号
            ConfigurePort(GetSelectedPortName(), GetSelectedBaudRate());
        }

        /// <summary>
        /// 配置串口参数
        /// </summary>
        /// <param name="portName">端口名</param>
        /// <param name="baudRate">波特率</param>
        private void ConfigurePort(string portName, int baudRate)
        {
            // 端口名
            this.serialPort.PortName = portName;

            // 波特率
            this.serialPort.BaudRate = baudRate;

            // 奇偶检验
            this.serialPort.Parity = Parity.None;

            // 数据位
            this.serialPort.DataBits = 8;

            // 停止位
            this.serialPort.StopBits = StopBits.One;

            //默认为Default，Default表示ANSI代码页
            this.serialPort.Encoding = Encoding.Default;

            // 禁用请求发送信号
            this.serialPort.RtsEnable = false;

            // 禁用数据终端就绪信号
            this.serialPort.DtrEnable = false;

            // 设定读超时时间为200ms
            this.serialPort.ReadTimeout = 200;

            // 设定写超时时间为200ms
            this.serialPort.WriteTimeout = 200;

            // A new master is built on each configuration, so it always wraps serialPort with the
            // timeouts just set. Retries = 1 lets a failed transaction be sent once more before
            // the exception reaches the caller's Alert.
            modbusSerialMaster = ModbusSerialMaster.CreateRtu(serialPort);
            modbusSerialMaster.Transport.Retries = 1;
        }


        /// <summary>
        /// 获取选中的串口名
        /// </summary>
        /// <returns></returns>
        private string GetSelectedPortName()
        {
            // Returns the name the combo box selection already put on the port, so ConfigurePort
            // assigns PortName its own value.
            return this.serialPort.PortName;
        }

        /// <summary>
        /// 获取选中的波特率
        /// </summary>
        /// <returns></returns>
        private int GetSelectedBaudRate()
        {
            // A non-positive rate falls back to 9600. Otherwise the port's current rate is reused,
            // and a new SerialPort starts at 9600.
            if (serialPort.BaudRate <= 0)
            {
                return 9600;
            }
            else
            {
                return this.serialPort.BaudRate;
            }

        }

        /// <summary>
        /// 发送数据。
        /// </summary>
        /// <returns>
        /// 返回一个布尔值，为真时表示数据发送成功，为假时表示数据发送失败。
        /// </returns>
        private bool SerialPortWrite(string textData)
        {
            // Forwards with reporting off, so a successful send shows no status message, but a
            // failure still raises an Alert.
            return SerialPortWrite(textData, false);
        }

        /// <summary>
        /// 发送数据，带log报警
        /// </summary>
        /// <returns>
        /// 返回一个布尔值，为真时表示数据发送成功，为假时表示数据发送失败。
        /// </returns>
        private bool SerialPortWrite(string textData, bool reportEnable)
        {
            // A missing port object returns false with no message. A closed port returns false
            // with a red Alert.
            if (serialPort == null)
            {
                return false;
            }
            if (!this.serialPort.IsOpen)
            {
                Alert("串口未打开，无法发送数据。");
                return false;
            }
            try
            {
                if (this.sendMode == SendMode.String)
                {
                    // String mode appends appendContent, a newline, to every message.
                    this.serialPort.Write(textData + this.appendContent);
                }

                else if (this.sendMode == SendMode.Hex)
                {
                    // 字符串按空格分割成字符串数组
                    string[] splitData = textData.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // 创建字节数组
                    List<byte> sendBuffer = new List<byte>();
                    // Each token is parsed as base 16 into one byte, so "01 06 00 0A" gives the
                    // four bytes 0x01, 0x06, 0x00 and 0x0A. A token above FF or one that is not
                    // hex throws into the catch, and nothing is sent, because Write comes only
                    // after the whole loop.
                    for (int i = 0; i < splitData.Length; i++)
                    {
                        // 添加字节
                        sendBuffer.Add(Convert.ToByte(splitData[i], 16));
                    }

                    this.serialPort.Write(sendBuffer.ToArray(), 0, sendBuffer.Count);
                }

                // Only the two-argument call with reportEnable true echoes the sent text to the
                // status bar.
                if (reportEnable)
                {
                    //发送报警，带log输出
                    Information(string.Format("成功发送：{0}。", textData));
                }
            }
            catch (Exception ex)
            {
                Alert(ex.Message);

                // Any write or parse exception ends up as an Alert and a false return and is never
                // rethrown.
                return false;
            }
            return true;
        }
        #endregion
        #endregion

        #region -----以下是与项目功能相关代码-----
        DispatcherTimer autoSendDataTimer = new DispatcherTimer();

        DispatcherTimer ReadRealDataTimer = new DispatcherTimer();
        #endregion

        /// <summary>
        /// 发送控制数据。
        /// </summary>
        /// <param name="sender">事件来源</param>
        /// <param name="e">事件参数</param>
        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
                    WriteControlData(); 
        }

        private void RecvDataRichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }


        /// <summary>
        /// 拖动进度条的进度发生改变的时的事件
        /// </summary>
        /// <param name="sender">事件来源</param>
        /// <param name="e">事件参数</param>
        private void NowDownloadProgressEvent(object sender, EventArgs e)
        {
            int tmp = Convert.ToInt32(sender);
        }

        /// <param name="count">已传入的字节数</param>
        private void UploadFileProgress(int count)
        {
        }


        /// <summary>
        /// 下载完成之后的操作
        /// </summary>
        /// <param name="sender">事件来源，包括回复内容的字符串</param>
        /// <param name="e">事件参数</param>
        private void DownloadFinishEvent(object sender, EventArgs e)
        {
            // The outcome arrives as a boxed bool in sender. Any other sender type throws on the
            // unboxing cast.
            bool downloadsuccess = (bool)sender;
        }


        /// <summary>
        /// 下载文件结果
        /// </summary>
        /// <param name="result">下载结果</param>
        private void UploadFileResult(bool result)
        {
            // Shows a modal box, so the calling thread waits until the user dismisses it.
            if (result)
            {
                MessageBox.Show("下载成功");
            }
            else
            {
                MessageBox.Show("下载失败");
            }
        }


        #region 成员变量

        Ymodem.Ymodem ymodem;
        Thread downloadThread;

        PlotViewModel _viewModel;

        // 添加成员变量
        internal ScrewDriverWindow _screwDriverWindow;

        // 添加成员变量
        uint commCounter = 0;

        #endregion


        private void readwrite1TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Register 60 holds the operation mode. The write happens only on Return, and other
            // keys pass through untouched.
            ushort startAddress = 60;
            if (e.Key == Key.Return)
            {
                // Decimal parse into the w_ field. Text such as "abc" leaves 0, and 0 is still
                // written to the drive.
                short.TryParse(this.readwrite1TextBox.Text, out this.w_operation_mode);
                try
                {
                    // 通过 RTU 方式写入保持寄存器
                    startAddress = 60; // 60 s16 运行模式控制,参见“存储设备分布（显示用）” 
                    // The ushort cast keeps the raw 16 bits, so a mode of -1 is sent as 0xFFFF.
                    // The call runs on the UI thread and blocks it until the reply arrives or the
                    // 200 ms timeout and its retry run out.
                    modbusSerialMaster.WriteSingleRegister(slaveID, startAddress, (ushort)w_operation_mode);  //用于写入单个保持寄存器
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void readwrite2TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            ushort startAddress = 62;
            ushort[] result2 = new ushort[2];
            if (e.Key == Key.Return)
            {
                // Parsed as hex to match the X4 display, as Send does. If the text does not parse,
                // 0 is stored and written as the control word.
                short.TryParse(this.readwrite2TextBox.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out this.w_control_word);
                try
                {
                    // 通过 RTU 方式写入保持寄存器
                    startAddress = 62; // 62 s16 控制字,参见“存储设备分布（显示用）” 
                    // The cast gives back the bits parsed from hex. Text "8000" parses to -32768
                    // in the short and is sent as 0x8000; "FFFF" gives -1 and is sent as 0xFFFF.
                    modbusSerialMaster.WriteSingleRegister(slaveID, startAddress,(ushort)w_control_word);  //用于写入单个保持寄存器   
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }





        #region 事件处理方法

        /// <summary>
        /// 重启电机按钮点击事件
        /// </summary>
        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            // Register 10 takes a command code. This button writes 5, and the three buttons below
            // write 4, 2 and 3 to the same register.
            ushort startAddress = 10;

            try
            {
                // A timeout or Modbus exception response is shown in the red status bar and is not
                // thrown on.
                modbusSerialMaster.WriteSingleRegister(slaveID, startAddress, (ushort)5);  //用于写入单个保持寄存器   
            }
            catch (Exception ex)
            {
                Alert(ex.Message);
            }
        }

        /// <summary>
        /// 初始化电机按钮点击事件
        /// </summary>
        private void InitialButton_Click(object sender, RoutedEventArgs e)
        {
            // Same command register as Restart, here with code 4. A failed write leaves the drive
            // state unchanged from this tool's side and only raises an Alert.
            ushort startAddress = 10;

            try
            {
                modbusSerialMaster.WriteSingleRegister(slaveID, startAddress, (ushort)4);  //用于写入单个保持寄存器   
            }
            catch (Exception ex)
            {
                Alert(ex.Message);
            }
        }

        /// <summary>
        /// 初始化控制按钮点击事件
        /// </summary>
        private void InitialControlButton_Click(object sender, RoutedEventArgs e)
        {
            // Writes command code 2 to register 10. The call blocks the UI thread for the whole
            // Modbus transaction.
            ushort startAddress = 10;

            try
            {
                modbusSerialMaster.WriteSingleRegister(slaveID, startAddress, (ushort)2);  //用于写入单个保持寄存器   
            }
            catch (Exception ex)
            {
                Alert(ex.Message);
            }
        }

        /// <summary>
        /// 初始化电机参数按钮点击事件
        /// </summary>
        private void InitialMotorButton_Click(object sender, RoutedEventArgs e)
        {
            // Writes command code 3 to register 10, with the same error reporting as the other
            // command buttons.
            ushort startAddress = 10;

            try
            {
                modbusSerialMaster.WriteSingleRegister(slaveID, startAddress, (ushort)3);  //用于写入单个保持寄存器   
            }
            catch (Exception ex)
            {
                Alert(ex.Message);
            }
        }



        #endregion
    }
}
