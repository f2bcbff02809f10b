/*
 * Shows the drive's Modbus holding-register map as a filterable list, and reads and writes live
 * values through a serial Modbus master that is opened elsewhere. The constructor builds a fixed
 * list of RegisterEntry rows from address strings. ApplyFilter then picks the visible rows by
 * category and search text and sorts them by first address. Once the window has loaded,
 * ReadAllValues groups nearby addresses into block reads on a worker thread and decodes each
 * entry's slice into its Value, which notifies the bound list. Pressing Enter in a value box
 * parses the text and writes one or two registers, while Escape or losing focus restores the text
 * from Value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Modbus.Device;

namespace ServoTool
{
    /// <summary>
    /// Object Dictionary window (对象字典) - Comprehensive register reference with live values
    /// </summary>
    public partial class ObjectDictionaryWindow : Window
    {
        /// <summary>
        /// Full, unfiltered list, built once in the constructor. ApplyFilter derives the visible
        /// list from these same objects, and ReadAllValues fills their Value, so filtered views
        /// show the read results.
        /// </summary>
        private List<RegisterEntry> _allRegisters;
        /// <summary>
        /// Modbus master used for every read and write; this window does not create it.
        /// </summary>
        private IModbusSerialMaster _modbus;
        /// <summary>
        /// Unit address sent with every Modbus request.
        /// </summary>
        private byte _slaveID;
        /// <summary>
        /// Only checked for IsOpen before reading or writing; all traffic goes through _modbus.
        /// </summary>
        private SerialPort _serialPort;

        /// <summary>
        /// One row of the dictionary. Only Value raises PropertyChanged, so it is the only property
        /// whose later changes reach the bound UI; R sets the rest once. StartAddr and RegCount
        /// come from parsing AddressDec and drive the block reads and the writes.
        /// </summary>
        public class RegisterEntry : INotifyPropertyChanged
        {
            public string AddressDec { get; set; }
            public string Cia402Addr { get; set; }
            public string Name { get; set; }
            private string _value;
            public string Value
            {
                get => _value;
                set
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
            public string Type { get; set; }
            public string Access { get; set; }
            public string Description { get; set; }
            public string Category { get; set; }
            public ushort StartAddr { get; set; }
            /// <summary>
            /// A count of 1 means a 16-bit value; any other count is decoded and written as a
            /// 32-bit pair, high word first.
            /// </summary>
            public int RegCount { get; set; }
            /// <summary>
            /// When set, read values are shown in hex and edits are parsed as hex, whether or not
            /// they carry a 0x prefix.
            /// </summary>
            public bool DisplayHex { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string prop) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// The list is built before ApplyFilter so the first filter pass has data. Reading waits
        /// for Loaded so the window is on screen before bus requests start. If a filter event fires
        /// during InitializeComponent, ApplyFilter returns early because _allRegisters is still
        /// null.
        /// </summary>
        public ObjectDictionaryWindow(SerialPort serialPort, IModbusSerialMaster modbus, byte slaveID)
        {
            InitializeComponent();
            _serialPort = serialPort;
            _modbus = modbus;
            _slaveID = slaveID;
            _allRegisters = BuildRegisterList();
            ApplyFilter();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Returns entries in category order, not address order; ApplyFilter and ReadAllValues each
        /// sort them. Addresses are decimal register numbers, and a range such as 40-41 marks a
        /// value spanning two registers. Some addresses appear under more than one category (63 is
        /// listed twice), and each such entry is read and decoded on its own.
        /// </summary>
        private List<RegisterEntry> BuildRegisterList()
        {
            var list = new List<RegisterEntry>();

            // ===== 1. Basic / Special =====
            list.Add(R("10", "store_parameter", "u16", "R/W", "系统命令", "1=存储到Flash, 2=初始化控制参数, 3=初始化电机参数, 4=恢复出厂, 5=重启", "0x1010:01"));
            list.Add(R("30", "device_temperature", "u16", "R", "实时数据", "驱动器温度(℃)", "0x2301:00"));
            list.Add(R("31", "vbus_voltage", "u16", "R", "实时数据", "母线电压(V)", "0x6079:00"));
            list.Add(R("32", "motor_temperature", "u16", "R", "实时数据", "电机NTC温度(℃)", "-"));

            // ===== 2. Real-time Feedback =====
            list.Add(R("40-41", "Iq_real", "s32", "R", "实时数据", "实际q轴电流(力矩电流)", "0x6078:00"));
            list.Add(R("42-43", "Speed_real", "s32", "R", "实时数据", "实际速度(rps)", "0x606C:00"));
            list.Add(R("44-45", "Pos_actual", "s32", "R", "实时数据", "编码器位置(inc)", "0x6064:00"));
            list.Add(R("46", "homing_status", "u16", "R", "实时数据", "回零流程状态机", "-", displayHex: true));
            list.Add(R("47", "homing_signal", "u16", "R", "实时数据", "回零信号状态", "-", displayHex: true));
            list.Add(R("48", "Din_state", "u16", "R", "实时数据", "数字输入状态(位掩码: bit0-7=DIN1-8)", "-", displayHex: true));
            list.Add(R("49", "Dout_state", "u16", "R", "实时数据", "数字输出状态(位掩码: bit0-3=DOUT1-4)", "-", displayHex: true));
            list.Add(R("50-51", "Error_State", "u32", "R", "实时数据", "错误状态字", "0x2300:00", displayHex: true));
            list.Add(R("55", "DIR_State", "u16", "R", "实时数据", "方向信号状态", "-", displayHex: true));
            list.Add(R("56-57", "Driver_IIt_Real", "u32", "R", "实时数据", "I²t负荷率(%)", "-"));
            list.Add(R("58-59", "Driver_IIt_Real_DC", "u32", "R", "实时数据", "直流I²t负荷", "-"));
            list.Add(R("63", "status_word", "u16", "R", "实时数据", "CiA 402状态字", "0x6041:00", displayHex: true));
            list.Add(R("70-71", "pulse_num_beforegear", "s32", "R", "实时数据", "外部脉冲累计值(齿轮前)", "-"));
            list.Add(R("72", "AIN11_ADC_Value", "u16", "R", "实时数据", "模拟输入ADC值", "-"));
            list.Add(R("73", "AIN11_Voltage", "u16", "R", "实时数据", "模拟输入电压", "-"));
            list.Add(R("74-75", "Iq_demand", "s32", "R", "实时数据", "中间环节电流参考值", "-"));
            list.Add(R("76-77", "speed_demand", "s32", "R", "实时数据", "中间环节速度参考值", "-"));
            list.Add(R("78-79", "position_demand", "s32", "R", "实时数据", "中间环节位置参考值", "0x60FC:00"));
            list.Add(R("82-83", "tamagawa_angle_32", "s32", "R", "实时数据", "当前电气角度", "-"));
            list.Add(R("84", "multi_turn", "s16", "R", "实时数据", "多摩川多圈值", "-"));
            list.Add(R("86", "ALMC", "u16", "R", "实时数据", "编码器警告状态", "-", displayHex: true));
            list.Add(R("87", "ENID", "u16", "R", "实时数据", "编码器ID信息", "-", displayHex: true));
            list.Add(R("88", "step_phase", "s16", "R", "实时数据", "步进/相位", "-"));
            list.Add(R("100-101", "software_version", "u32", "R", "实时数据", "软件版本号", "0x1018:03", displayHex: true));
            list.Add(R("102-103", "serial_number", "u32", "R", "实时数据", "设备序列号", "0x1018:04", displayHex: true));

            // ===== 3. Control Parameters =====
            list.Add(R("60", "operation_mode", "s16", "R/W", "控制参数", "工作模式: 1=轨迹位置pp, 2=轨迹速度pv, 3=速度模式, 4=电流模式, 5=多段位置, 6=多段速度, 7=轨迹位置+霍尔反馈", "0x6060:00"));
            list.Add(R("62", "control_word", "s16", "R/W", "控制参数", "CiA 402控制字", "0x6040:00", displayHex: true));
            list.Add(R("63", "status_word", "u16", "R", "控制参数", "CiA 402状态字(复制)", "0x6041:00", displayHex: true));
            list.Add(R("64-65", "target_Iq", "s32", "R/W", "控制参数", "电流模式目标值", "0x6071:00"));
            list.Add(R("66-67", "target_speed", "s32", "R/W", "控制参数", "速度模式目标值(rps)", "0x60FF:00"));
            list.Add(R("68-69", "target_position", "s32", "R/W", "控制参数", "位置模式目标值(inc)", "0x607A:00"));
            list.Add(R("80", "hall_calibrate", "u16", "R/W", "控制参数", "启动霍尔相位校准", "-", displayHex: true));
            list.Add(R("81", "encoder_command", "u16", "R/W", "控制参数", "编码器命令: 1=置零, 2=自动对零, 6=复位多圈, 7=复位编码器错误", "-", displayHex: true));

            // ===== 4. Communication Parameters =====
            list.Add(R("120", "rs485_node_id", "u16", "R/W", "通讯参数", "RS485站号/节点ID", "-"));
            list.Add(R("122-123", "rs485_baudrate", "u32", "R/W", "通讯参数", "RS485波特率(bps)", "-"));
            list.Add(R("126", "can_baudrate", "u16", "R/W", "通讯参数", "CAN波特率", "-"));
            list.Add(R("254", "bus_check_time", "u16", "R/W", "通讯参数", "总线检测时间(ms)", "-"));

            // ===== 5. Current Loop PID =====
            list.Add(R("140", "kcp", "u16", "R/W", "电流环", "电流环比例增益Kp", "-"));
            list.Add(R("141", "kci", "u16", "R/W", "电流环", "电流环积分增益Ki", "-"));
            list.Add(R("142-143", "Ilim", "u32", "R/W", "电流环", "电流限制", "-"));
            list.Add(R("144-145", "kci_sum_limit", "u32", "R/W", "电流环", "电流环积分限幅", "-"));
            list.Add(R("147", "current_out_lpf_a", "u16", "R/W", "电流环", "电流环输出滤波系数", "-"));

            // ===== 6. Speed Loop PID =====
            list.Add(R("150", "kvp", "u16", "R/W", "速度环", "速度环比例增益Kp", "-"));
            list.Add(R("151", "kvi", "u16", "R/W", "速度环", "速度环积分增益Ki", "-"));
            list.Add(R("152-153", "kvi_sum_limit", "u32", "R/W", "速度环", "速度环积分限幅", "-"));
            list.Add(R("154", "speed_in_lpf_a", "u16", "R/W", "速度环", "速度环输入滤波系数", "-"));
            list.Add(R("157-158", "vel_limit", "u32", "R/W", "速度环", "速度限制", "-"));
            list.Add(R("159", "speed_out_lpf_a", "u16", "R/W", "速度环", "速度环输出滤波系数", "-"));

            // ===== 7. Position Loop PID =====
            list.Add(R("160", "kpp", "u16", "R/W", "位置环", "位置环比例增益Kp", "-"));
            list.Add(R("161", "kpi", "u16", "R/W", "位置环", "位置环积分增益Ki", "-"));
            list.Add(R("162-163", "kpi_sum_limit", "u32", "R/W", "位置环", "位置环积分限幅", "-"));
            list.Add(R("164", "position_ff", "u16", "R/W", "位置环", "位置前馈增益", "-"));
            list.Add(R("166", "position_in_lpf_a", "u16", "R/W", "位置环", "位置环输入滤波系数", "-"));
            list.Add(R("167", "position_out_lpf_a", "u16", "R/W", "位置环", "位置环输出滤波系数", "-"));

            // ===== 8. Window Comparator =====
            list.Add(R("168-169", "following_error_window", "s32", "R/W", "窗口比较", "跟随误差窗口", "-"));
            list.Add(R("273-274", "speed_reach_window", "s32", "R/W", "窗口比较", "速度到达窗口", "-"));
            list.Add(R("275", "speed_reach_time", "u16", "R/W", "窗口比较", "速度到达时间(ms)", "-"));
            list.Add(R("276-277", "zero_speed_window", "s32", "R/W", "窗口比较", "零速窗口", "-"));
            list.Add(R("278", "zero_speed_time", "u16", "R/W", "窗口比较", "零速时间(ms)", "-"));
            list.Add(R("280-281", "position_reach_window", "s32", "R/W", "窗口比较", "位置到达窗口", "-"));
            list.Add(R("282", "position_reach_time", "u16", "R/W", "窗口比较", "位置到达时间(ms)", "-"));

            // ===== 9. Auto Reverse =====
            list.Add(R("170-171", "auto_reverse_p_time", "u32", "R/W", "自动往复", "正向运行时间(ms)", "-"));
            list.Add(R("172-173", "auto_reverse_n_time", "u32", "R/W", "自动往复", "反向运行时间(ms)", "-"));
            list.Add(R("174-175", "auto_p_pos", "s32", "R/W", "自动往复", "正向目标位置", "-"));
            list.Add(R("176-177", "auto_n_pos", "s32", "R/W", "自动往复", "反向目标位置", "-"));
            list.Add(R("178", "auto_switch_on", "u16", "R/W", "自动往复", "自动往复使能: 0=关闭, 1=开启", "-"));

            // ===== 10. Motor Parameters =====
            list.Add(R("180", "motor_code", "u16", "R/W", "电机参数", "电机型号代码", "-"));
            list.Add(R("181", "poles_num", "u16", "R/W", "电机参数", "电机极对数", "-"));
            list.Add(R("182-183", "feedback_resolution", "s32", "R/W", "电机参数", "编码器分辨率", "-"));
            list.Add(R("184", "commutation_mode", "s16", "R/W", "电机参数", "换向模式", "-"));
            list.Add(R("185", "commutation_time", "s16", "R/W", "电机参数", "换向时间", "-"));
            list.Add(R("186-187", "commutation_current", "s32", "R/W", "电机参数", "换向电流", "-"));
            list.Add(R("188", "tamagawa_offset", "s16", "R/W", "电机参数", "编码器偏置", "-"));
            list.Add(R("189", "tamagawa_dir", "s16", "R/W", "电机参数", "编码器方向", "-"));
            list.Add(R("198", "phase_dir", "s16", "R/W", "电机参数", "相位方向", "-"));
            list.Add(R("199", "vel_dir", "s16", "R/W", "电机参数", "速度方向", "-"));
            list.Add(R("200-201", "motor_rated_current", "s32", "R/W", "电机参数", "电机额定电流", "-"));
            list.Add(R("202-203", "motor_peak_current", "s32", "R/W", "电机参数", "电机峰值电流", "-"));
            list.Add(R("204-205", "motor_overload_time", "s32", "R/W", "电机参数", "过载时间(ms)", "-"));
            list.Add(R("206", "tamagawa_single_turn_bit", "u16", "R/W", "电机参数", "编码器单圈位数", "-"));
            list.Add(R("207", "shift_bit", "u16", "R/W", "电机参数", "移位位数", "-"));

            // ===== 11. Trajectory Parameters =====
            list.Add(R("210-211", "gear_factor_a", "s32", "R/W", "轨迹参数", "电子齿轮分子", "-"));
            list.Add(R("212-213", "gear_factor_b", "s32", "R/W", "轨迹参数", "电子齿轮分母", "-"));
            list.Add(R("214-215", "AIN1_MAX_Speed", "s32", "R/W", "轨迹参数", "模拟量最大速度(rps)", "-"));
            list.Add(R("222-223", "profile_speed", "u32", "R/W", "轨迹参数", "轨迹速度(rps)", "0x6081:00"));
            list.Add(R("224-225", "profile_acce", "u32", "R/W", "轨迹参数", "轨迹加速度", "0x6083:00"));
            list.Add(R("226-227", "profile_dece", "u32", "R/W", "轨迹参数", "轨迹减速度", "0x6084:00"));

            // ===== 12. Homing Parameters =====
            list.Add(R("228-229", "searching_speed", "s32", "R/W", "回零参数", "寻零速度(快速)", "0x6099:01"));
            list.Add(R("231-232", "pos_offset", "s32", "R/W", "回零参数", "位置偏置", "-"));
            list.Add(R("238-239", "homing_current", "s32", "R/W", "回零参数", "回零电流", "-"));
            list.Add(R("240", "feedback_type", "u16", "R/W", "回零参数", "反馈类型选择", "-"));
            list.Add(R("252", "motor_dir", "s16", "R/W", "回零参数", "电机方向(1正/-1反)", "-"));
            list.Add(R("241", "homing_method", "s16", "R/W", "回零参数", "回零方式", "0x6098:00"));
            list.Add(R("242", "homing_dir", "s16", "R/W", "回零参数", "回零方向", "-"));
            list.Add(R("243", "homing_signal_polarity", "s16", "R/W", "回零参数", "回零信号极性", "-"));
            list.Add(R("244-245", "homing_speed", "s32", "R/W", "回零参数", "回零速度(慢速)", "0x6099:02"));
            list.Add(R("246-247", "homing_acce", "s32", "R/W", "回零参数", "回零加速度", "0x609A:00"));
            list.Add(R("248-249", "homing_offset", "s32", "R/W", "回零参数", "回零偏置", "0x607C:00"));

            // ===== 13. Protection Parameters =====
            list.Add(R("250", "over_voltage", "u16", "R/W", "保护参数", "过压保护阈值(V)", "-"));
            list.Add(R("251", "under_voltage", "u16", "R/W", "保护参数", "欠压保护阈值(V)", "-"));
            list.Add(R("252", "chop_voltage", "u16", "R/W", "保护参数", "刹车/斩波电压阈值(V)", "-"));
            list.Add(R("253", "over_temperature", "u16", "R/W", "保护参数", "过温保护阈值(℃)", "-"));
            list.Add(R("256", "Driver_IIt_Filter", "s16", "R/W", "I²t保护", "I²t滤波系数", "-"));
            list.Add(R("257-258", "Driver_IIt_Current", "u32", "R/W", "I²t保护", "I²t电流门限", "-"));
            list.Add(R("259", "Driver_IIt_Filter_DC", "s16", "R/W", "I²t保护", "直流I²t滤波系数", "-"));
            list.Add(R("260-261", "Driver_IIt_Current_DC", "u32", "R/W", "I²t保护", "直流I²t电流门限", "-"));

            // ===== 14. I/O Functions =====
            list.Add(R("289", "DIR_func", "u16", "R/W", "IO功能", "DIR功能码: 0=无定义, 1=使能, 2=清错, 3=正限位, 4=负限位, 5=原点, 6=急停, 7=方向控制", "-"));
            // Adds DIN1_func to DIN8_func at addresses 290 through 297 (289 + i).
            for (int i = 1; i <= 8; i++)
                list.Add(R((289 + i).ToString(), $"DIN{i}_func", "u16", "R/W", "IO功能", $"DIN{i}功能码: 0=无定义, 1=使能, 2=清错, 3=正限位, 4=负限位, 5=原点, 6=急停, 7=方向控制", "-"));
            list.Add(R("298", "DIN_polarity", "u16", "R/W", "IO功能", "DIN极性(bit0-7=DIN1-8, bit8=DIR)", "-", displayHex: true));
            list.Add(R("299", "DOUT_polarity", "u16", "R/W", "IO功能", "DOUT极性(bit0-3=DOUT1-4)", "-", displayHex: true));
            // Adds DOUT1_func to DOUT4_func at addresses 305 through 308 (304 + i).
            for (int i = 1; i <= 4; i++)
                list.Add(R((304 + i).ToString(), $"DOUT{i}_func", "u16", "R/W", "IO功能", $"DOUT{i}功能码: 0=无定义, 1=报错, 2=目标到达, 3=抱闸, 4=运行中, 5=回零完成, 6=上电状态", "-"));

            // ===== 15. CANopen Status =====
            list.Add(R("300", "GuardTime", "u16", "R/W", "CANopen", "CANopen节点守卫时间", "0x100C:00", displayHex: true));
            list.Add(R("301", "LifeTimeFactor", "u16", "R/W", "CANopen", "CANopen生命因子", "0x100D:00", displayHex: true));
            list.Add(R("302", "HeartbeatTime", "u16", "R/W", "CANopen", "CANopen心跳时间(ms)", "0x1017:00", displayHex: true));
            list.Add(R("303", "AutoStart", "u16", "R/W", "CANopen", "CANopen自动启动: 0=关闭, 1=开启", "0x2303:00", displayHex: true));
            list.Add(R("304", "NMTState", "u16", "R/W", "CANopen", "CANopen NMT状态", "-", displayHex: true));

            // ===== 16. RPDO1-4 =====
            for (int i = 1; i <= 4; i++)
            {
                // Each RPDO spans 8 registers: RPDO1 is 310-317 and RPDO4 is 334-341. Each is
                // labelled with objects 0x1400-0x1403 and 0x1600-0x1603, formatted as four
                // uppercase hex digits.
                int baseAddr = 310 + (i - 1) * 8;
                int rpdoAddr = 0x1400 + i - 1;
                int rpdoMapCdAddr = 0x1600 + i - 1;
                string cia402Base = $"0x{rpdoAddr:X4}:01-02,0x{rpdoMapCdAddr:X4}:00-02";
                list.Add(R($"{baseAddr}-{baseAddr + 7}", $"RPDO{i}", "u16", "R/W", "CANopen", $"RPDO{i}配置: COBID/Type/Inhibit/EventTime/Map0-2", cia402Base, displayHex: true));
            }

            // ===== 17. TPDO1-4 =====
            for (int i = 1; i <= 4; i++)
            {
                // Each TPDO spans 10 registers: TPDO1 is 342-351 and TPDO4 is 372-381, which ends
                // just before the extended mapping block at 382.
                int baseAddr = 342 + (i - 1) * 10;
                int tpdoAddr = 0x1800 + i - 1;
                int tpdoMapCdAddr = 0x1A00 + i - 1;
                string cia402Base = $"0x{tpdoAddr:X4}:01-05,0x{tpdoMapCdAddr:X4}:00-01";
                list.Add(R($"{baseAddr}-{baseAddr + 9}", $"TPDO{i}", "u16", "R/W", "CANopen", $"TPDO{i}配置: COBID/Type/Inhibit/EventTime/Timer/Map0-1", cia402Base, displayHex: true));
            }

            // ===== 18. RPDO/TPDO Extended Mapping =====
            list.Add(R("382-397", "RPDO_Map_Ext", "u16", "R/W", "CANopen", "RPDO1-4映射扩展(Map2-4在每个1600-1603中)", "0x1600:03-0x1603:04", displayHex: true));
            list.Add(R("398-413", "TPDO_Map_Ext", "u16", "R/W", "CANopen", "TPDO1-4映射扩展(Map1-4在每个1A00-1A03中)", "0x1A00:01-0x1A03:04", displayHex: true));

            // ===== 19. Preset Segments =====
            for (int i = 0; i < 16; i++)
            {
                // Builds two interleaved runs of sixteen 32-bit presets. speed_seg1 sits at
                // 414-415 up to speed_seg16 at 444-445, and pos_seg1 sits at 446-447 up to
                // pos_seg16 at 476-477.
                int base1 = 414 + i * 2;
                list.Add(R($"{base1}-{base1 + 1}", $"speed_seg{i + 1}", "s32", "R/W", "段预设", $"速度段{i + 1}预设值(rps)", "-"));
                int base2 = 446 + i * 2;
                list.Add(R($"{base2}-{base2 + 1}", $"pos_seg{i + 1}", "s32", "R/W", "段预设", $"位置段{i + 1}预设值(inc)", "-"));
            }

            return list;
        }

        /// <summary>
        /// Turns an address string into StartAddr and RegCount. "40-41" gives start 40 and count 2,
        /// "382-397" gives count 16, and a plain "30" gives count 1. Parse failures are not
        /// reported; a start that fails to parse stays 0.
        /// </summary>
        private static RegisterEntry R(string addr, string name, string type, string access, string category, string desc, string cia402 = "-", string value = "", bool displayHex = false)
        {
            ushort start = 0;
            int count = 1;
            if (addr.Contains("-"))
            {
                var parts = addr.Split('-');
                ushort.TryParse(parts[0], out start);
                int.TryParse(parts[1], out int end);
                count = (end - start) + 1;
            }
            else
            {
                ushort.TryParse(addr, out start);
            }
            return new RegisterEntry
            {
                AddressDec = addr,
                Cia402Addr = cia402,
                Name = name,
                Value = value,
                Type = type,
                Access = access,
                Category = category,
                Description = desc,
                StartAddr = start,
                RegCount = count,
                DisplayHex = displayHex
            };
        }

        /// <summary>
        /// Rebuilds the visible list from _allRegisters each time the category or the search text
        /// changes. It assigns a new list to ItemsSource rather than editing the old one.
        /// </summary>
        private void ApplyFilter()
        {
            // Returns quietly while the window is still being built, when the list or one of these
            // controls is not yet set.
            if (_allRegisters == null || SearchBox == null || RegisterListView == null || CountLabel == null) return;

            // The category is matched by the selected item's text, so the Category strings passed
            // to R must equal the combo box items exactly. With nothing selected, the value is
            // null and no entry matches.
            var selectedCategory = (CategoryFilter.SelectedItem as ComboBoxItem)?.Content?.ToString();
            // Lowercased so that matching on name, description and CiA 402 address ignores case.
            // The address column is compared as typed, since it holds only digits and dashes.
            string searchText = SearchBox.Text?.Trim().ToLower() ?? "";

            bool isAll = selectedCategory == "全部";

            IEnumerable<RegisterEntry> filtered = _allRegisters.AsEnumerable();

            if (!isAll)
                filtered = filtered.Where(r => r.Category == selectedCategory);

            // Example: typing 606c matches Speed_real through its CiA 402 text 0x606C:00 once both
            // are lowercased. Typing 4 matches every address that contains that digit.
            if (!string.IsNullOrEmpty(searchText))
                filtered = filtered.Where(r =>
                    r.Name.ToLower().Contains(searchText) ||
                    r.Description.ToLower().Contains(searchText) ||
                    r.AddressDec.Contains(searchText) ||
                    r.Cia402Addr.ToLower().Contains(searchText));

            var list = filtered.ToList();
            // Sorted by the first number of AddressDec, so 382-397 sorts as 382. List.Sort is not
            // stable, so entries that share a first address can appear in either order.
            list.Sort((a, b) =>
            {
                int aStart = GetFirstAddr(a.AddressDec);
                int bStart = GetFirstAddr(b.AddressDec);
                return aStart.CompareTo(bStart);
            });
            RegisterListView.ItemsSource = list;
            CountLabel.Text = list.Count.ToString();
        }

        /// <summary>
        /// Returns the number before any dash, or 0 when it does not parse, which would sort such
        /// an entry first.
        /// </summary>
        private static int GetFirstAddr(string addrStr)
        {
            string first = addrStr.Contains("-") ? addrStr.Split('-')[0] : addrStr;
            int.TryParse(first, out int val);
            return val;
        }

        /// <summary>
        /// Reads only when the port is open; otherwise the status line explains why the values stay
        /// blank.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_serialPort == null || !_serialPort.IsOpen)
            {
                StatusLabel.Text = "串口未打开，无法读取寄存器值";
                StatusLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                return;
            }
            ReadAllValues();
        }

        /// <summary>
        /// Pads to 4 hex digits for one register and 8 for two. FormatHexValue(0x2A, 1) gives
        /// 0x002A, and FormatHexValue(0x10000, 2) gives 0x00010000.
        /// </summary>
        private static string FormatHexValue(uint raw, int regCount)
        {
            int hexDigits = regCount == 1 ? 4 : 8;
            return "0x" + Convert.ToString(raw, 16).ToUpper().PadLeft(hexDigits, '0');
        }

        /// <summary>
        /// Reads every entry, not only the filtered ones, in ascending address order, grouped into
        /// blocks so one request covers several entries. The loop runs on a worker thread, and the
        /// status line is set before and after it on the calling UI thread, where the await
        /// resumes.
        /// </summary>
        private async void ReadAllValues()
        {
            try
            {
                StatusLabel.Text = "正在读取寄存器...";
                StatusLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);

                // OrderBy is stable, so entries sharing a StartAddr keep their list order. The
                // block loop relies on ascending starts so that every offset within a block is
                // non-negative.
                var sorted = _allRegisters.OrderBy(r => r.StartAddr).ToList();
                // Block cursor shared with the worker lambda; each pass advances it to the first
                // entry of the next block.
                int i = 0;
                await Task.Run(() =>
                {
                    while (i < sorted.Count)
                    {
                        ushort blockStart = sorted[i].StartAddr;

                        // blockEnd starts at the first entry's start, not at its end; the pass
                        // after the loop widens it to cover every grouped entry.
                        ushort blockEnd = blockStart;
                        int j = i + 1;
                        // Adds the next entry while its start is at most 5 past the current block
                        // end and the block holds fewer than 20 entries. Example: entries at 30,
                        // 31 and 32 join with gaps of 1, but 40 is 8 past 32, so the block is 30
                        // to 32. Unlisted registers inside gaps are read and ignored.
                        while (j < sorted.Count &&
                               sorted[j].StartAddr - blockEnd <= 5 &&
                               (j - i) < 20)
                        {
                            // Takes this entry's last register as the new end without comparing it
                            // to the old end, so the max pass below is still needed.
                            blockEnd = (ushort)(sorted[j].StartAddr + sorted[j].RegCount - 1);
                            j++;
                        }

                        // Covers the first entry's own width and any entry that ends after a later
                        // one. For a lone entry 40-41, the loop leaves blockEnd at 40, and this
                        // pass raises it to 41 so that two registers are read.
                        for (int k = i; k < j; k++)
                        {
                            ushort end = (ushort)(sorted[k].StartAddr + sorted[k].RegCount - 1);
                            if (end > blockEnd) blockEnd = end;
                        }

                        // Register count for one request, from blockStart through blockEnd
                        // inclusive; for the block 30 to 32 this is 3.
                        ushort countToRead = (ushort)((blockEnd - blockStart) + 1);

                        // A failed request leaves this block's entries with their previous Value
                        // and moves on, so one bad range does not stop the others. The final
                        // status still reports completion.
                        try
                        {
                            // Holding-register read (Modbus function 3) of the whole block;
                            // values[0] corresponds to blockStart.
                            var values = _modbus.ReadHoldingRegisters(_slaveID, blockStart, countToRead);

                            for (int k = i; k < j && k < sorted.Count; k++)
                            {
                                var reg = sorted[k];
                                // Position of this entry in the block buffer, for example 2 for
                                // address 32 in a block starting at 30.
                                int offset = reg.StartAddr - blockStart;
                                // Types beginning with s (s16, s32) are decoded as two's
                                // complement; u16 and u32 stay unsigned.
                                bool isSigned = reg.Type.StartsWith("s");

                                if (reg.RegCount == 1)
                                {
                                    // A raw 0xFFFE shows as 0xFFFE for hex entries, -2 for s16 and
                                    // 65534 for u16.
                                    ushort raw = values[offset];
                                    if (reg.DisplayHex)
                                        reg.Value = FormatHexValue(raw, 1);
                                    else if (isSigned)
                                        reg.Value = ((short)raw).ToString();
                                    else
                                        reg.Value = raw.ToString();
                                }
                                else
                                {
                                    // Any multi-register entry is decoded from its first two
                                    // registers, with the high word at the lower address. 0x0001
                                    // then 0x86A0 gives 100000, and 0xFFFF then 0xFFFE gives -2 as
                                    // s32. Wider entries such as the PDO blocks show only that
                                    // first pair.
                                    uint hi = values[offset];
                                    uint lo = values[offset + 1];
                                    uint raw32 = (hi << 16) | lo;
                                    if (reg.DisplayHex)
                                        reg.Value = FormatHexValue(raw32, 2);
                                    else if (isSigned)
                                        reg.Value = ((int)raw32).ToString();
                                    else
                                        reg.Value = raw32.ToString();
                                }
                            }
                        }
                        catch { /* skip errored block */ }

                        // The next block starts at the first entry not grouped into this one;
                        // since j is always greater than i, every entry is visited once and the
                        // loop ends.
                        i = j;
                    }
                });

                // The count is of all entries, not of the filtered view.
                StatusLabel.Text = $"共 {sorted.Count} 条寄存器 — 读取完成";
                StatusLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
            }
            catch (Exception ex)
            {
                // Reached for failures outside the per-block catch, such as starting the worker.
                StatusLabel.Text = $"读取失败: {ex.Message}";
                StatusLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
        }

        /// <summary>
        /// Enter writes the edited value to the drive, and Escape discards the edit. The row comes
        /// from the text box's DataContext, which is the bound RegisterEntry.
        /// </summary>
        private void ValueTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var textBox = sender as TextBox;
                if (textBox == null) return;
                var reg = textBox.DataContext as RegisterEntry;
                if (reg == null) return;

                if (_serialPort == null || !_serialPort.IsOpen)
                {
                    Alert("串口未打开，无法写入");
                    return;
                }

                // Only the exact access string R is refused; R/W entries pass.
                if (reg.Access == "R")
                {
                    Alert($"寄存器 {reg.Name} 为只读，不可写入");
                    return;
                }

                string inputText = textBox.Text.Trim();
                // An empty box does nothing and keeps its text until focus leaves.
                if (string.IsNullOrEmpty(inputText)) return;

                // Hex entries are always parsed as hex, with or without a prefix, so typing 10
                // into a hex register writes 0x10, which is 16. Other entries use hex only when
                // the text starts with 0x. The Replace calls remove every 0x, not just a leading
                // one.
                bool isHex = reg.DisplayHex || inputText.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
                string parseText = isHex ? inputText.Replace("0x", "").Replace("0X", "") : inputText;

                try
                {
                    // Signed types parse into short or int and are then reinterpreted as unsigned
                    // bits, so -2 becomes 0xFFFE for s16. Out-of-range text, such as 70000 for
                    // u16, throws and ends in the catch below.
                    bool isSigned = reg.Type.StartsWith("s");
                    if (reg.RegCount == 1)
                    {
                        ushort val = isSigned
                            ? (ushort)(isHex ? Convert.ToInt16(parseText, 16) : short.Parse(parseText))
                            : (isHex ? Convert.ToUInt16(parseText, 16) : ushort.Parse(parseText));
                        // Single-register write (Modbus function 6).
                        _modbus.WriteSingleRegister(_slaveID, reg.StartAddr, val);

                        // Value is set from the parsed number, not read back from the drive, and a
                        // binding on Value then shows the normalized form.
                        if (reg.DisplayHex)
                            reg.Value = FormatHexValue(val, 1);
                        else if (isSigned)
                            reg.Value = ((short)val).ToString();
                        else
                            reg.Value = val.ToString();
                    }
                    else
                    {
                        uint val32 = isSigned
                            ? (uint)(isHex ? Convert.ToInt32(parseText, 16) : int.Parse(parseText))
                            : (isHex ? Convert.ToUInt32(parseText, 16) : uint.Parse(parseText));
                        // Splits into high then low word, matching the read order. 100000 is
                        // 0x000186A0, giving hi 0x0001 and lo 0x86A0, while -1 gives 0xFFFF for
                        // both.
                        ushort hi = (ushort)((val32 >> 16) & 0xFFFF);
                        ushort lo = (ushort)(val32 & 0xFFFF);
                        // Always sends exactly two registers starting at StartAddr, whatever the
                        // RegCount (Modbus function 16).
                        _modbus.WriteMultipleRegisters(_slaveID, reg.StartAddr, new ushort[] { hi, lo });

                        if (reg.DisplayHex)
                            reg.Value = FormatHexValue(val32, 2);
                        else if (isSigned)
                            reg.Value = ((int)val32).ToString();
                        else
                            reg.Value = val32.ToString();
                    }

                    StatusLabel.Text = $"写入成功: {reg.Name} = {reg.Value}";
                    StatusLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                }
                catch (Exception ex)
                {
                    // Parse errors and Modbus failures both end here, and Value stays unchanged.
                    Alert($"写入失败: {ex.Message}");
                }
            }
            else if (e.Key == Key.Escape)
            {
                var textBox = sender as TextBox;
                if (textBox?.DataContext is RegisterEntry)
                {
                        // Reloads the box from its binding source, dropping the typed text;
                        // clearing focus then ends the edit.
                        textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                    Keyboard.ClearFocus();
                }
            }
        }

        /// <summary>
        /// Shows errors in the status line in red instead of in a dialog.
        /// </summary>
        private void Alert(string msg)
        {
            StatusLabel.Text = msg;
            StatusLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
        }

        /// <summary>
        /// Re-reads all values on demand, with the same open-port check as OnLoaded.
        /// </summary>
        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_serialPort == null || !_serialPort.IsOpen)
            {
                Alert("请先连接驱动器");
                return;
            }
            ReadAllValues();
        }

        /// <summary>
        /// Leaving a box without pressing Enter restores its text from the binding, so unsent edits
        /// do not linger. After a successful write, Value already holds the new number.
        /// </summary>
        private void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var be = (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty);
            if (be == null) return;
            be.UpdateTarget();
        }

        /// <summary>
        /// Both filter handlers rebuild the whole view from _allRegisters.
        /// </summary>
        private void CategoryFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyFilter();
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ApplyFilter();
        }

        /// <summary>
        /// Closing takes no action; the serial port and Modbus master passed in are not closed or
        /// disposed here.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
