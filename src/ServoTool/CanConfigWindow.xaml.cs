/*
 * Lets the user view and edit a servo drive's CAN and CANopen settings, all of which live in
 * Modbus holding registers of one slave. When the window loads, ReadAllConfig reads the node,
 * timing, RPDO, TPDO and mapping-extension register blocks and then fills the controls. Each
 * 32-bit PDO value is stored as a high word followed by a low word and is shown as 8-digit hex.
 * Edits are sent when the user presses Enter in a text box or closes a combo box dropdown. Each
 * such edit goes through SafeModbusWrite, which checks the port, pauses the owner's background
 * refresh, runs the write and resumes the refresh in a finally block. The NMT buttons ask for
 * confirmation and then write a command code to a single register.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Modbus.Device;

namespace ServoTool
{
    /// <summary>
    /// CanConfigWindow.xaml 的交互逻辑
    /// 配置 CAN 节点所有参数，通过 Modbus HoldRegister 读写 (holdRegMap_e)
    /// </summary>
    public partial class CanConfigWindow : Window
    {
        // Holding Register 地址 (holdRegMap_e，Modbus offset=0，absolute_addr = 40001 + N)
        //   NODE_ID          = 120 → ushort[0]，读 8 个: 120~127
        //   GUARD_TIME       = 300 → ushort[0]，连读 4 个: 300~303
        //   NMT_COMMAND      = 304 → ushort[0]，写 0x0001~0x0082
        //   CAN_BAUDRATE     = 126→ ushort[6]
        //   RPDO_x_COBID     = 310 + (x-1)*8 →  ushort[0~7]: COBID高, 低, TransType, NumMapped, Map0高, 低, Map1高, 低 (偏移 310)
        //   RPDO_x_MAP_EXT   = 382 + (x-1)*4       →  ushort[0~3]: Map2高, 低, Map3高, 低 (偏移 382)
        //   TPDO_x_COBID     = 342 + (x-1)*10 →  ushort[0~9]: COBID高, 低, TransType, Inhibit, Timer, NumMapped, Map0高, 低, Map1高, 低 (偏移 342)
        //   TPDO_x_MAP_EXT   = 398 + (x-1)*4       →  ushort[0~3]: Map2高, 低, Map3高, 低 (偏移 398)
        //   CAN_BUS_CHECK_TIME = 254  → ushort[0]，读写
        const ushort REG_RS485_ADDR = 120;       // NODE_ID, ushort[0]
        const ushort REG_CAN_BAUDRATE = 126;     // NODE_BAUDRATE, ushort[6]
        const ushort REG_CAN_BUS_CHECK_TIME = 254; // CAN_BUS_CHECK_TIME, 1个寄存器
        const ushort REG_GUARD_TIME = 300;       // [0]=guardTime,[1]=lifeTimeFactor,[2]=heartbeatPeriod
        const ushort REG_LIFE_TIME_FACTOR = 301; // 同上
        const ushort REG_HEARTBEAT_PERIOD = 302; // 同上
        const ushort REG_CANOPEN_AUTO_START = 303; // CANOPEN_AUTO_START, ushort[3]
        const ushort REG_NMT_COMMAND = 304;      // NMT_COMMAND, 0x0001~0x0082
        /// <summary>
        /// These are the mapping-extension blocks, which hold the third and fourth mapping entries
        /// of each PDO in 4 registers. PDO n (1-based) starts at base + (n-1)*4, so TPDO 3 starts
        /// at 398 + 8 = 406.
        /// </summary>
        const ushort REG_RPDO_MAP_EXT_BASE = 382;
        const ushort REG_TPDO_MAP_EXT_BASE = 398;
        /// <summary>
        /// The RPDO extension block (382..397) and the TPDO extension block (398..413) are
        /// adjacent, so one 32-register read starting at 382 covers both.
        /// </summary>
        const int MAP_EXT_REG_COUNT = 32;        // RPDO、TPDO 各4组×4寄存器=32
        /// <summary>
        /// Four RPDO blocks of 8 registers span 310..341, and four TPDO blocks of 10 registers
        /// follow at 342..381. Both runs are contiguous, which lets ReadAllConfig fetch each kind
        /// with a single request.
        /// </summary>
        const int RPDO_REG_COUNT = 8;           // 每组8个(128bit)
        const int TPDO_REG_COUNT = 10;          // 10个(160bit)

        /// <summary>
        /// Modbus master supplied by the owner. Every read and write in this window goes through it
        /// and is addressed to _slaveID.
        /// </summary>
        private IModbusSerialMaster _modbus;
        private byte _slaveID;
        /// <summary>
        /// The port is used only to test whether the connection is open before any Modbus traffic
        /// is sent.
        /// </summary>
        private SerialPort _serialPort;
        /// <summary>
        /// These callbacks are optional, and the null-conditional invokes let the window work
        /// without an owner refresh loop. In this class, every pause call is paired with a resume
        /// call in a finally block.
        /// </summary>
        private Action _onPauseBackgroundRefresh;
        private Action _onResumeBackgroundRefresh;

        // 各 RPDO 基地址
        static readonly ushort[] RPDO_BASE = { 310, 318, 326, 334 };
        // 各 TPDO 基地址
        static readonly ushort[] TPDO_BASE = { 342, 352, 362, 372 };

        public CanConfigWindow(SerialPort serialPort, IModbusSerialMaster modbus, byte slaveID,
            Action onPauseBackgroundRefresh = null, Action onResumeBackgroundRefresh = null)
        {
            InitializeComponent();
            _serialPort = serialPort;
            _modbus = modbus;
            _slaveID = slaveID;
            _onPauseBackgroundRefresh = onPauseBackgroundRefresh;
            _onResumeBackgroundRefresh = onResumeBackgroundRefresh;

            // Each time the window is opened, it triggers one full read of the device's CAN
            // configuration.
            Loaded += (s, e) => ReadAllConfig();
        }

        // ==================== 读取所有配置 ====================
        private void ReadAllConfig()
        {
            // If the port is closed, a prompt is shown and the whole read is skipped, so the
            // controls keep whatever they already held.
            if (!CheckConnection()) return;

            try
            {
                // The refresh is paused before the six reads and resumed in finally, even if a
                // read throws. All reads finish before any control is touched, so a failure in any
                // read leaves every field unchanged and only the status line reports the error.
                // The RPDO read passes MAP_EXT_REG_COUNT as its count because 4 blocks × 8
                // registers is also 32, covering 310..341. The TPDO read of 40 registers covers
                // 342..381.
                _onPauseBackgroundRefresh?.Invoke();
                // 节点配置: ushort[0~7] (addr 120~127)，[0]=nodeId，[6]=CAN波特率
                ushort[] nodeRegs = _modbus.ReadHoldingRegisters(_slaveID, REG_RS485_ADDR, 8);
                // 时间配置: ushort[0~3] (addr 300~303) = guardTime, lifeFactor, heartbeat, autoStart
                ushort[] heartbeatRegs = _modbus.ReadHoldingRegisters(_slaveID, REG_GUARD_TIME, 4);

                // RPDO配置: addr 310~341 = 32 个 ushort
                ushort[] rpdoRegs = _modbus.ReadHoldingRegisters(_slaveID, RPDO_BASE[0], MAP_EXT_REG_COUNT);
                // TPDO配置: addr 342~381 = 40 个 ushort
                ushort[] tpdoRegs = _modbus.ReadHoldingRegisters(_slaveID, TPDO_BASE[0], 40);
                // 映射扩展: addr 382~413，[0~15]=RPDO，[16~31]=TPDO
                ushort[] mapExtRegs = _modbus.ReadHoldingRegisters(_slaveID, REG_RPDO_MAP_EXT_BASE, MAP_EXT_REG_COUNT);
                // CAN断线检测时间: addr 254
                ushort[] checkReg = _modbus.ReadHoldingRegisters(_slaveID, REG_CAN_BUS_CHECK_TIME, 1);

                // UI 更新
                Dispatcher.Invoke(() =>
                {
                    // ---- 节点配置 ----
                    TxtNodeId.Text = nodeRegs[0].ToString();
                    // CAN波特率: ushort[6] (addr 126)
                    ushort canBaud = nodeRegs[6];
                    // Device baud codes 3, 4, 5 and 7 map to combo indexes 0 to 3, and
                    // WriteCanBaudrate applies the reverse mapping. Any other code clears the
                    // selection instead of adding an entry.
                    switch (canBaud)
                    {
                        case 3: CmbCanBaudrate.SelectedIndex = 0; break;   // 1MHz
                        case 4: CmbCanBaudrate.SelectedIndex = 1; break;   // 500K
                        case 5: CmbCanBaudrate.SelectedIndex = 2; break;   // 250K
                        case 7: CmbCanBaudrate.SelectedIndex = 3; break;   // 125K
                        default: CmbCanBaudrate.SelectedIndex = -1; break;
                    }

                    // ---- 时间配置 ----
                    TxtGuardTime.Text = heartbeatRegs[0].ToString();
                    TxtLifeTimeFactor.Text = heartbeatRegs[1].ToString();
                    TxtHeartbeatPeriod.Text = heartbeatRegs[2].ToString();
                    // Any non-zero auto-start value is shown as index 1. WriteCanopenAutoStart
                    // writes 1 for that index, so a stored value such as 5 comes back as 1 after a
                    // write.
                    CmbCanopenAutoStart.SelectedIndex = (heartbeatRegs[3] == 0) ? 0 : 1;
                    TxtCanBusCheckTime.Text = checkReg[0].ToString();

                    // ---- RPDO 配置 ----
                    for (int i = 0; i < 4; i++)
                    {
                        // For RPDO i, the 8-register slice starts at i*8 in rpdoRegs. For example,
                        // i = 2 gives rpdoRegs[16..23], which are addresses 326..333 and match
                        // RPDO_BASE[2]. Its extension slice is mapExtRegs[8..11], which are
                        // addresses 390..393.
                        int offset = i * RPDO_REG_COUNT;
                        ushort[] data = new ushort[RPDO_REG_COUNT];
                        Array.Copy(rpdoRegs, offset, data, 0, RPDO_REG_COUNT);
                        ushort[] mapExt = new ushort[4];
                        Array.Copy(mapExtRegs, i * 4, mapExt, 0, 4);
                        FillRpdoUI(i, data, mapExt);
                    }

                    // ---- TPDO 配置 ----
                    for (int i = 0; i < 4; i++)
                    {
                        // For TPDO i, the 10-register slice starts at i*10. For example, i = 1
                        // gives tpdoRegs[10..19], which are addresses 352..361.
                        int offset = i * TPDO_REG_COUNT;
                        ushort[] data = new ushort[TPDO_REG_COUNT];
                        Array.Copy(tpdoRegs, offset, data, 0, TPDO_REG_COUNT);
                        ushort[] mapExt = new ushort[4];
                        // TPDO extension slices begin after the 16 RPDO words. For example, i = 1
                        // gives mapExtRegs[20..23], which are addresses 402..405 and match
                        // REG_TPDO_MAP_EXT_BASE + 4.
                        Array.Copy(mapExtRegs, 16 + i * 4, mapExt, 0, 4);
                        FillTpdoUI(i, data, mapExt);
                    }

                    SetStatus("读取完成", true);
                });
            }
            catch (Exception ex)
            {
                // The exception message is shown in red in the status line. Dispatcher.Invoke
                // keeps the UI update on the window's thread.
                Dispatcher.Invoke(() => SetStatus("读取失败: " + ex.Message, false));
            }
            finally
            {
                _onResumeBackgroundRefresh?.Invoke();
            }
        }

        // ==================== 时间配置 ====================
        private void WriteHeartbeatConfig()
        {
            ushort guard, life, hb;
            // When TryParse fails, the out value is left at 0. Empty, non-numeric or out-of-range
            // text (above 65535) therefore writes 0 to the device.
            ushort.TryParse(TxtGuardTime.Text, out guard);
            ushort.TryParse(TxtLifeTimeFactor.Text, out life);
            ushort.TryParse(TxtHeartbeatPeriod.Text, out hb);
            // Only registers 300..302 are written. The auto-start flag at 303 belongs to the same
            // block but is written separately by WriteCanopenAutoStart.
            ushort[] vals = { guard, life, hb };
            _modbus.WriteMultipleRegisters(_slaveID, REG_GUARD_TIME, vals);
        }

        // ==================== CAN波特率 ====================
        private void WriteCanBaudrate()
        {
            // The value starts at 0, so with no selection (index -1) the value 0 is written to
            // register 126.
            ushort baudOpt = 0;
            if (CmbCanBaudrate.SelectedIndex == 0) baudOpt = 3;   // CAN_BAUD_1MHZ
            else if (CmbCanBaudrate.SelectedIndex == 1) baudOpt = 4;   // CAN_BAUD_500K
            else if (CmbCanBaudrate.SelectedIndex == 2) baudOpt = 5;   // CAN_BAUD_250K
            else if (CmbCanBaudrate.SelectedIndex == 3) baudOpt = 7;   // CAN_BAUD_125K
            _modbus.WriteSingleRegister(_slaveID, REG_CAN_BAUDRATE, baudOpt);
        }

        // ==================== CAN断线检测时间 ====================
        private void WriteCanBusCheckTime()
        {
            ushort val;
            // Text that fails to parse writes 0, as in the other numeric fields.
            ushort.TryParse(TxtCanBusCheckTime.Text, out val);
            _modbus.WriteSingleRegister(_slaveID, REG_CAN_BUS_CHECK_TIME, val);
        }

        // ==================== NMT 命令发送 ====================
        private void SendNmtCommand(ushort cs)
        {
            try
            {
                // The NMT command is sent as an ordinary single-register write. Failures appear in
                // a message box rather than in the status line.
                _modbus.WriteSingleRegister(_slaveID, REG_NMT_COMMAND, cs);
            }
            catch (Exception ex)
            {
                MessageBox.Show("NMT 命令发送失败: " + ex.Message, "NMT 错误",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Each NMT button asks for confirmation in a dialog first. Cancel or closing the dialog
        /// sends nothing, and OK sends that button's command code.
        /// </summary>
        private void BtnNmtStart_Click(object sender, RoutedEventArgs e)
        {
            // NMT Start: CS=1, 用户确认弹窗
            var result = MessageBox.Show(
                "确定要将节点切换到运行 (Operational) 状态吗？\n此状态下 SDO、PDO 均可正常通信。",
                "NMT Start", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
                SendNmtCommand(0x0001);
        }

        /// <summary>
        /// When confirmed, this writes the Stop code 2.
        /// </summary>
        private void BtnNmtStop_Click(object sender, RoutedEventArgs e)
        {
            // NMT Stop: CS=2
            var result = MessageBox.Show(
                "确定要将节点切换到停止 (Stopped) 状态吗？\n此状态下仅响应 NMT 命令，SDO/PDO 将被忽略。",
                "NMT Stop", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if (result == MessageBoxResult.OK)
                SendNmtCommand(0x0002);
        }

        /// <summary>
        /// When confirmed, this writes the Pre-Operational code 0x0080.
        /// </summary>
        private void BtnNmtPreOp_Click(object sender, RoutedEventArgs e)
        {
            // NMT Enter Pre-Operational: CS=0x0080
            var result = MessageBox.Show(
                "确定要将节点切换到预运行 (Pre-Operational) 状态吗？\n此状态下可进行 SDO 配置，但 PDO 不发送。",
                "NMT Pre-Op", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
                SendNmtCommand(0x0080);
        }

        /// <summary>
        /// When confirmed, this writes the Reset Node code 0x0081.
        /// </summary>
        private void BtnNmtReset_Click(object sender, RoutedEventArgs e)
        {
            // NMT Reset Node: CS=0x0081
            var result = MessageBox.Show(
                "确定要复位节点 (Reset Node) 吗？\n这将触发 MCU 软件复位，电机将停止运行！",
                "NMT Reset Node", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if (result == MessageBoxResult.OK)
                SendNmtCommand(0x0081);
        }

        /// <summary>
        /// When confirmed, this writes the Reset Communication code 0x0082.
        /// </summary>
        private void BtnNmtResetComm_Click(object sender, RoutedEventArgs e)
        {
            // NMT Reset Communication: CS=0x0082
            var result = MessageBox.Show(
                "确定要复位通信 (Reset Communication) 吗？\nCANopen 参数将重新初始化并进入 Pre-Op 状态。",
                "NMT Reset Comm", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
                SendNmtCommand(0x0082);
        }

        // ==================== COB-ID 8位16进制转换 ====================

        /// <summary>
        /// 将高低16位寄存器拼成8位16进制大写字符串，如 "0x20000100"
        /// </summary>
        private static string FormatUint32Hex(ushort regHi, ushort regLo)
        {
            // The high word fills the top 16 bits. For example, 0x2000 and 0x0100 give 0x20000100,
            // which X8 renders as "0x20000100" with leading zeros kept, so 0x0000 and 0x0201
            // become "0x00000201".
            uint val = ((uint)regHi << 16) | (uint)regLo;
            return "0x" + val.ToString("X8");
        }

        /// <summary>
        /// 从16进制字符串解析为uint32，支持 "0x20000100"/"20000100"/"32768" 等
        /// </summary>
        private static uint ParseUint32Hex(string text)
        {
            // Empty text throws FormatException. The PDO write paths let it propagate to
            // SafeModbusWrite, which reports it in the status line.
            if (string.IsNullOrWhiteSpace(text))
                throw new FormatException("值为空，请输入有效的16进制(如0x20000100)或十进制数值");
            text = text.Trim();
            bool hasHex = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                       || text.StartsWith("0X", StringComparison.OrdinalIgnoreCase);
            // HexNumber does not accept a "0x" prefix, so the prefix is stripped first. Text
            // without the prefix is read as decimal, so "20000100" becomes 20,000,100 rather than
            // 0x20000100.
            string num = hasHex ? text.Substring(2) : text;
            var style = hasHex
                ? System.Globalization.NumberStyles.HexNumber
                : (System.Globalization.NumberStyles.AllowLeadingWhite
                 | System.Globalization.NumberStyles.AllowTrailingWhite
                 | System.Globalization.NumberStyles.Integer);
            // More than 8 hex digits, or a decimal value above 4294967295, makes TryParse fail,
            // and this method then throws.
            if (uint.TryParse(num, style, null, out uint result))
                return result;
            throw new FormatException("无法解析 '" + text + "' 为有效32位数值");
        }

        // ==================== RPDO中映射 ====================

        private void WriteSingleRpdo(int index)
        {
            // Every field is parsed before either write, so any bad mapping text stops the write
            // with nothing sent. The base block is written before the extension block, so if the
            // second write fails, the first has already been applied.
            GetRpdoFromUI(index, out ushort[] baseData, out ushort[] mapExt);
            _modbus.WriteMultipleRegisters(_slaveID, RPDO_BASE[index], baseData);
            _modbus.WriteMultipleRegisters(_slaveID, (ushort)(REG_RPDO_MAP_EXT_BASE + index * 4), mapExt);
        }

        private void GetRpdoFromUI(int index, out ushort[] baseData, out ushort[] mapExt)
        {
            // Each 32-bit field is split into a high word followed by a low word, the reverse of
            // FormatUint32Hex. For example, 0x12345678 gives baseData[4] = 0x1234 and baseData[5]
            // = 0x5678.
            var t = GetRpdoTexts(index);
            baseData = new ushort[RPDO_REG_COUNT];
            uint cobid = ParseUint32Hex(t.Cobid.Text);
            baseData[0] = (ushort)((cobid >> 16) & 0xFFFF);
            baseData[1] = (ushort)(cobid & 0xFFFF);
            // Unlike the hex fields, transmission type and mapped count do not throw when they
            // fail to parse. They are silently written as 0.
            ushort.TryParse(t.TransType.Text, out baseData[2]);
            ushort.TryParse(t.NumMapped.Text, out baseData[3]);
            uint map0 = ParseUint32Hex(t.Map0.Text);
            baseData[4] = (ushort)((map0 >> 16) & 0xFFFF);
            baseData[5] = (ushort)(map0 & 0xFFFF);
            uint map1 = ParseUint32Hex(t.Map1.Text);
            baseData[6] = (ushort)((map1 >> 16) & 0xFFFF);
            baseData[7] = (ushort)(map1 & 0xFFFF);
            mapExt = new ushort[4];
            uint map2 = ParseUint32Hex(t.Map2.Text);
            mapExt[0] = (ushort)((map2 >> 16) & 0xFFFF);
            mapExt[1] = (ushort)(map2 & 0xFFFF);
            uint map3 = ParseUint32Hex(t.Map3.Text);
            mapExt[2] = (ushort)((map3 >> 16) & 0xFFFF);
            mapExt[3] = (ushort)(map3 & 0xFFFF);
        }

        /// <summary>
        /// This is the inverse of GetRpdoFromUI over the same layout, so reading a PDO and pressing
        /// Enter writes the same words back.
        /// </summary>
        private void FillRpdoUI(int index, ushort[] data, ushort[] mapExt)
        {
            var t = GetRpdoTexts(index);
            t.Cobid.Text = FormatUint32Hex(data[0], data[1]);
            t.TransType.Text = data[2].ToString();
            t.NumMapped.Text = data[3].ToString();
            t.Map0.Text = FormatUint32Hex(data[4], data[5]);
            t.Map1.Text = FormatUint32Hex(data[6], data[7]);
            t.Map2.Text = FormatUint32Hex(mapExt[0], mapExt[1]);
            t.Map3.Text = FormatUint32Hex(mapExt[2], mapExt[3]);
        }

        // ==================== TPDO中映射 ====================

        private void WriteSingleTpdo(int index)
        {
            // The write order and failure behavior are the same as WriteSingleRpdo, with the TPDO
            // register layout.
            GetTpdoFromUI(index, out ushort[] baseData, out ushort[] mapExt);
            _modbus.WriteMultipleRegisters(_slaveID, TPDO_BASE[index], baseData);
            _modbus.WriteMultipleRegisters(_slaveID, (ushort)(REG_TPDO_MAP_EXT_BASE + index * 4), mapExt);
        }

        private void GetTpdoFromUI(int index, out ushort[] baseData, out ushort[] mapExt)
        {
            var t = GetTpdoTexts(index);
            // The TPDO layout inserts inhibit time and event timer at words 3 and 4. This pushes
            // the mapped count to word 5 and Map0/Map1 to words 6..9, unlike the RPDO layout.
            baseData = new ushort[TPDO_REG_COUNT];
            uint cobid = ParseUint32Hex(t.Cobid.Text);
            baseData[0] = (ushort)((cobid >> 16) & 0xFFFF);
            baseData[1] = (ushort)(cobid & 0xFFFF);
            ushort.TryParse(t.TransType.Text, out baseData[2]);
            ushort.TryParse(t.Inhibit.Text, out baseData[3]);
            ushort.TryParse(t.EventTimer.Text, out baseData[4]);
            // As for RPDO, a numeric field that fails to parse is written as 0.
            ushort.TryParse(t.NumMapped.Text, out baseData[5]);
            uint map0 = ParseUint32Hex(t.Map0.Text);
            baseData[6] = (ushort)((map0 >> 16) & 0xFFFF);
            baseData[7] = (ushort)(map0 & 0xFFFF);
            uint map1 = ParseUint32Hex(t.Map1.Text);
            baseData[8] = (ushort)((map1 >> 16) & 0xFFFF);
            baseData[9] = (ushort)(map1 & 0xFFFF);
            mapExt = new ushort[4];
            uint map2 = ParseUint32Hex(t.Map2.Text);
            mapExt[0] = (ushort)((map2 >> 16) & 0xFFFF);
            mapExt[1] = (ushort)(map2 & 0xFFFF);
            uint map3 = ParseUint32Hex(t.Map3.Text);
            mapExt[2] = (ushort)((map3 >> 16) & 0xFFFF);
            mapExt[3] = (ushort)(map3 & 0xFFFF);
        }

        private void FillTpdoUI(int index, ushort[] data, ushort[] mapExt)
        {
            var t = GetTpdoTexts(index);
            // This uses the same word positions as GetTpdoFromUI, so fill and parse stay
            // symmetric.
            t.Cobid.Text = FormatUint32Hex(data[0], data[1]);
            t.TransType.Text = data[2].ToString();
            t.Inhibit.Text = data[3].ToString();
            t.EventTimer.Text = data[4].ToString();
            t.NumMapped.Text = data[5].ToString();
            t.Map0.Text = FormatUint32Hex(data[6], data[7]);
            t.Map1.Text = FormatUint32Hex(data[8], data[9]);
            t.Map2.Text = FormatUint32Hex(mapExt[0], mapExt[1]);
            t.Map3.Text = FormatUint32Hex(mapExt[2], mapExt[3]);
        }

        // ==================== RPDO/TPDO UI 分组获取 ====================

        private RPDOTexts GetRpdoTexts(int index)
        {
            // Maps a zero-based PDO index to its named text boxes. Only indexes 0 to 3 have
            // controls, and any other index yields null.
            switch (index)
            {
                case 0: return new RPDOTexts
                {
                    Cobid = TxtRpdo1Cobid, TransType = TxtRpdo1TransType, NumMapped = TxtRpdo1NumMapped,
                    Map0 = TxtRpdo1Map0, Map1 = TxtRpdo1Map1, Map2 = TxtRpdo1Map2, Map3 = TxtRpdo1Map3
                };
                case 1: return new RPDOTexts
                {
                    Cobid = TxtRpdo2Cobid, TransType = TxtRpdo2TransType, NumMapped = TxtRpdo2NumMapped,
                    Map0 = TxtRpdo2Map0, Map1 = TxtRpdo2Map1, Map2 = TxtRpdo2Map2, Map3 = TxtRpdo2Map3
                };
                case 2: return new RPDOTexts
                {
                    Cobid = TxtRpdo3Cobid, TransType = TxtRpdo3TransType, NumMapped = TxtRpdo3NumMapped,
                    Map0 = TxtRpdo3Map0, Map1 = TxtRpdo3Map1, Map2 = TxtRpdo3Map2, Map3 = TxtRpdo3Map3
                };
                case 3: return new RPDOTexts
                {
                    Cobid = TxtRpdo4Cobid, TransType = TxtRpdo4TransType, NumMapped = TxtRpdo4NumMapped,
                    Map0 = TxtRpdo4Map0, Map1 = TxtRpdo4Map1, Map2 = TxtRpdo4Map2, Map3 = TxtRpdo4Map3
                };
                default: return null;
            }
        }

        /// <summary>
        /// TPDO counterpart of GetRpdoTexts, with the extra Inhibit and EventTimer boxes. Indexes
        /// outside 0 to 3 yield null.
        /// </summary>
        private TPDOTexts GetTpdoTexts(int index)
        {
            switch (index)
            {
                case 0: return new TPDOTexts
                {
                    Cobid = TxtTpdo1Cobid, TransType = TxtTpdo1TransType, Inhibit = TxtTpdo1Inhibit,
                    EventTimer = TxtTpdo1EventTimer, NumMapped = TxtTpdo1NumMapped,
                    Map0 = TxtTpdo1Map0, Map1 = TxtTpdo1Map1, Map2 = TxtTpdo1Map2, Map3 = TxtTpdo1Map3
                };
                case 1: return new TPDOTexts
                {
                    Cobid = TxtTpdo2Cobid, TransType = TxtTpdo2TransType, Inhibit = TxtTpdo2Inhibit,
                    EventTimer = TxtTpdo2EventTimer, NumMapped = TxtTpdo2NumMapped,
                    Map0 = TxtTpdo2Map0, Map1 = TxtTpdo2Map1, Map2 = TxtTpdo2Map2, Map3 = TxtTpdo2Map3
                };
                case 2: return new TPDOTexts
                {
                    Cobid = TxtTpdo3Cobid, TransType = TxtTpdo3TransType, Inhibit = TxtTpdo3Inhibit,
                    EventTimer = TxtTpdo3EventTimer, NumMapped = TxtTpdo3NumMapped,
                    Map0 = TxtTpdo3Map0, Map1 = TxtTpdo3Map1, Map2 = TxtTpdo3Map2, Map3 = TxtTpdo3Map3
                };
                case 3: return new TPDOTexts
                {
                    Cobid = TxtTpdo4Cobid, TransType = TxtTpdo4TransType, Inhibit = TxtTpdo4Inhibit,
                    EventTimer = TxtTpdo4EventTimer, NumMapped = TxtTpdo4NumMapped,
                    Map0 = TxtTpdo4Map0, Map1 = TxtTpdo4Map1, Map2 = TxtTpdo4Map2, Map3 = TxtTpdo4Map3
                };
                default: return null;
            }
        }

        // UI 辅助类
        private class RPDOTexts
        {
            /// <summary>
            /// Grouping the boxes lets one fill routine and one parse routine serve all four PDOs
            /// of each kind.
            /// </summary>
            public TextBox Cobid, TransType, NumMapped, Map0, Map1, Map2, Map3;
        }
        private class TPDOTexts
        {
            public TextBox Cobid, TransType, Inhibit, EventTimer, NumMapped, Map0, Map1, Map2, Map3;
        }

        // ==================== UI 事件处理 ====================

        // ---- 时间配置 PreviewKeyDown ----
        private void TxtGuardTime_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in any of the three time boxes writes all three values together,
            // since they form one contiguous block.
            if (e.Key == Key.Enter)
                SafeModbusWrite("节点时间配置", () => WriteHeartbeatConfig());
        }
        private void TxtLifeTimeFactor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                SafeModbusWrite("节点时间配置", () => WriteHeartbeatConfig());
        }
        private void TxtHeartbeatPeriod_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                SafeModbusWrite("节点时间配置", () => WriteHeartbeatConfig());
        }

        // ---- 节点配置 PreviewKeyDown ----
        private void TxtNodeId_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                SafeModbusWrite("节点ID", () => {
                    // Only register 120 is written. Text that fails to parse writes 0.
                    ushort val; ushort.TryParse(TxtNodeId.Text, out val);
                    _modbus.WriteSingleRegister(_slaveID, REG_RS485_ADDR, val);
                });
        }

        private void WriteCanopenAutoStart()
        {
            // Index 1 writes 1. Any other index, including no selection, writes 0.
            ushort val = (CmbCanopenAutoStart.SelectedIndex == 1) ? (ushort)1 : (ushort)0;
            _modbus.WriteSingleRegister(_slaveID, REG_CANOPEN_AUTO_START, val);
        }

        private void CmbCanBaudrate_DropDownClosed(object sender, EventArgs e)
        {
            // DropDownClosed fires whenever the list closes, even without a change, so closing the
            // dropdown rewrites the current selection.
            SafeModbusWrite("CAN波特率", () => WriteCanBaudrate());
        }
        private void CmbCanopenAutoStart_DropDownClosed(object sender, EventArgs e)
        {
            SafeModbusWrite("CANopen自动启动", () => WriteCanopenAutoStart());
        }
        private void TxtCanBusCheckTime_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                SafeModbusWrite("CAN断线检测时间", () => WriteCanBusCheckTime());
        }

        // ---- RPDO / TPDO PreviewKeyDown ----
        private void PdoCobid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // The PDO number comes from the TextBox Tag. A tag must be "RPDO" or "TPDO"
                // followed only by digits: for example, "TPDO3" gives index 2.
                var tb = sender as TextBox;
                if (tb == null) return;
                string tag = tb.Tag as string ?? "";
                if (tag.StartsWith("RPDO"))
                {
                    int idx = int.Parse(tag.Substring(4)) - 1;
                    SafeModbusWrite(tag, () => WriteSingleRpdo(idx));
                }
                else if (tag.StartsWith("TPDO"))
                {
                    int idx = int.Parse(tag.Substring(4)) - 1;
                    SafeModbusWrite(tag, () => WriteSingleTpdo(idx));
                }
            }
        }
        /// <summary>
        /// Uses the same tag dispatch as the COB-ID handler. Pressing Enter in any field rewrites
        /// the whole PDO, including all four mapping entries.
        /// </summary>
        private void PdoTransType_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var tb = sender as TextBox;
                if (tb == null) return;
                string tag = tb.Tag as string ?? "";
                if (tag.StartsWith("RPDO"))
                {
                    int idx = int.Parse(tag.Substring(4)) - 1;
                    SafeModbusWrite(tag, () => WriteSingleRpdo(idx));
                }
                else if (tag.StartsWith("TPDO"))
                {
                    int idx = int.Parse(tag.Substring(4)) - 1;
                    SafeModbusWrite(tag, () => WriteSingleTpdo(idx));
                }
            }
        }
        private void TpdoParam_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var tb = sender as TextBox;
                if (tb == null) return;
                string tag = tb.Tag as string ?? "";
                if (tag.StartsWith("TPDO"))
                {
                    // Only the single character after "TPDO" is read, so a tag may carry more text
                    // after the digit. The status name is rebuilt as "TPDO" plus the number, so
                    // the shown name stays short.
                    int idx = int.Parse(tag.Substring(4, 1)) - 1;
                    SafeModbusWrite("TPDO" + (idx + 1), () => WriteSingleTpdo(idx));
                }
            }
        }

        // ==================== 辅助方法 ====================

        private bool CheckConnection()
        {
            // A missing or closed port shows a prompt and returns false, and callers stop before
            // any Modbus traffic is sent.
            if (_serialPort == null || !_serialPort.IsOpen)
            {
                MessageBox.Show("请先在主窗口打开串口连接到驱动器！",
                    "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Connection check, pause, write, status and resume, in that order. The resume call in
        /// finally runs after both success and failure. Any exception from the write action,
        /// including parse errors, becomes a red status message instead of escaping.
        /// </summary>
        private bool SafeModbusWrite(string name, Action writeAction)
        {
            if (!CheckConnection()) return false;
            try
            {
                _onPauseBackgroundRefresh?.Invoke();
                writeAction();
                // Dispatcher.Invoke ensures the status controls are updated on the window's
                // thread.
                Dispatcher.Invoke(() => SetStatus(name + " 写入成功", true));
                return true;
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() => SetStatus(name + " 写入失败: " + ex.Message, false));
                return false;
            }
            finally
            {
                _onResumeBackgroundRefresh?.Invoke();
            }
        }

        /// <summary>
        /// Green marks success and red marks failure. The local time is stamped in 24-hour format,
        /// so a repeated message can be told apart from the previous one.
        /// </summary>
        private void SetStatus(string msg, bool success)
        {
            StatusText.Text = msg;
            StatusText.Foreground = success ? Brushes.Green : Brushes.Red;
            StatusTime.Text = DateTime.Now.ToString("HH:mm:ss");
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The resume callback is invoked once more on close, so the owner's refresh is resumed
            // as the window goes away.
            _onResumeBackgroundRefresh?.Invoke();
        }
    }
}
