/*
 * Reads and writes two holding registers over a caller-owned serial Modbus master and reports
 * every outcome in TxtStatus rather than in dialogs. ReadAllConfig fills both boxes from a single
 * block read when the window loads. Each box's Enter handler goes through WriteRegister, and every
 * read or write first passes CheckConnection.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Modbus.Device;

namespace ServoTool
{
    /// <summary>
    /// 电批配置: the screwdriver's scene (516) and torque ratio (518). Both are read when the
    /// window opens; Enter in a box writes that box's register.
    /// </summary>
    public partial class CalibrationWindow : Window
    {
        private const ushort REG_SCENE = 516;
        private const ushort REG_TORQUE_RATIO = 518;

        private IModbusSerialMaster _modbus;
        private byte _slaveID;
        private SerialPort _serialPort;

        /// <summary>
        /// The port and master belong to the caller. This window never opens or closes the port.
        /// </summary>
        public CalibrationWindow(SerialPort serialPort, IModbusSerialMaster modbus, byte slaveID)
        {
            InitializeComponent();
            _serialPort = serialPort;
            _modbus = modbus;
            _slaveID = slaveID;

            // 打开时自动读取
            this.Loaded += (s, e) => ReadAllConfig();
        }

        // ==================== 读取配置 ====================
        private void ReadAllConfig()
        {
            if (!CheckConnection()) return;
            try
            {
                // 516~518: regs[0] is the scene, regs[2] the torque ratio.
                ushort[] regs = _modbus.ReadHoldingRegisters(_slaveID, REG_SCENE, 3);
                // A read of three registers from 516 returns 516, 517 and 518 in that order, so
                // regs[2] is 518; register 517 is read but never shown.
                TxtScene.Text = regs[0].ToString();
                TxtTorqueRatio.Text = regs[2].ToString();
                TxtStatus.Text = "配置读取成功";
            }
            catch (Exception ex)
            {
                // Whatever the master throws lands here, and the boxes keep their earlier text.
                TxtStatus.Text = "读取失败: " + ex.Message;
            }
        }

        // ==================== 回车写入 ====================
        private void TxtScene_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) WriteRegister(REG_SCENE, TxtScene);
        }

        private void TxtTorqueRatio_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) WriteRegister(REG_TORQUE_RATIO, TxtTorqueRatio);
        }

        private void WriteRegister(ushort regAddr, TextBox box)
        {
            if (!CheckConnection()) return;
            // Parsing as ushort rejects negatives, fractions and values above 65535, such as "-1"
            // or "70000". Those only set the status text and never touch the port.
            if (!ushort.TryParse(box.Text.Trim(), out ushort val))
            {
                TxtStatus.Text = "输入无效";
                return;
            }
            try
            {
                _modbus.WriteSingleRegister(_slaveID, regAddr, val);
                TxtStatus.Text = $"写入 {regAddr} 成功";
            }
            catch (Exception ex)
            {
                TxtStatus.Text = "写入失败: " + ex.Message;
            }
        }

        // ==================== 连接检查 ====================
        private bool CheckConnection()
        {
            // This check runs again on each Enter, so a port closed after the window loaded is
            // caught before any call to the master.
            if (_modbus == null || _serialPort == null || !_serialPort.IsOpen)
            {
                TxtStatus.Text = "串口未连接";
                return false;
            }
            return true;
        }
    }
}
