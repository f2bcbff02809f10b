/*
 * Event handlers of the main window that open tool windows and write drive parameters over Modbus,
 * through the shared serialPort and modbusSerialMaster, addressed to slaveID. Tool windows receive
 * that same port, master and slave ID, plus two callbacks that pause and resume the main window's
 * background data refresh, so a child can stop polling while it uses the link. Parameter text
 * boxes act when Return is pressed: the text is parsed into a field, and that field is written to
 * a fixed holding register, with 32-bit values sent as two registers, high word first. Buttons
 * write fixed command values, and write exceptions are caught and shown through Alert.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Modbus.Device;
using MessageBox = System.Windows.MessageBox;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Security.Cryptography;



namespace ServoTool
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Opening is delegated to OpenScrewDriverWindow. Any exception it throws is caught and
        /// shown with its message, so the click returns normally instead of propagating the error
        /// to the dispatcher.
        /// </summary>
        private void ScrewDriverButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenScrewDriverWindow();
            }
            catch (Exception ex)
            {
                Alert($"电批调试窗口打开失败：{ex.Message}");
            }
        }

        /// <summary>
        /// 从电批窗口返回时重新显示本窗口并恢复后台数据刷新。
        /// </summary>
        public void ShowDriverPanel()
        {
            Show();
            Activate();
            // Called after Show and Activate, so refresh restarts only once the window is visible
            // and in front again.
            ResumeBackgroundDataRefresh();
        }

        private void OscilloscopeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The child gets the shared port and master, not a new connection, together with
                // lambdas that call PauseBackgroundDataRefresh and ResumeBackgroundDataRefresh, so
                // the child decides when main-window polling stops and restarts. The last two
                // constructor arguments are passed as null.
                OscilloscopeWindow oscilloscope = new OscilloscopeWindow(
                    serialPort,
                    modbusSerialMaster,
                    slaveID,
                    () => PauseBackgroundDataRefresh(),
                    () => ResumeBackgroundDataRefresh(),
                    null,
                    null);
                // Show is modeless: the handler returns at once, the main window stays usable, and
                // each click creates a new instance, so several oscilloscope windows can be open
                // on the same master.
                oscilloscope.Show();
            }
            catch (Exception ex)
            {
                Alert($"示波器窗口打开失败：{ex.Message}");
            }
        }

        private void CanConfigButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same hand-over as the oscilloscope: shared port, master and slave ID, plus the
                // pause and resume callbacks, and the window is opened modeless with a new
                // instance per click.
                CanConfigWindow canConfig = new CanConfigWindow(
                    serialPort,
                    modbusSerialMaster,
                    slaveID,
                    () => PauseBackgroundDataRefresh(),
                    () => ResumeBackgroundDataRefresh());
                canConfig.Show();
            }
            catch (Exception ex)
            {
                Alert($"CAN配置窗口打开失败：{ex.Message}");
            }
        }

        private void FirmwareUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Port name and baud rate are read from the open port, so a closed port is refused
            // here before anything is paused or closed.
            if (!serialPort.IsOpen)
            {
                Alert("请先打开串口！");
                return;
            }

            try
            {
                // Captured before ClosePort, because the update window receives only the name and
                // baud rate, not the serialPort object itself.
                string portName = serialPort.PortName;
                int baudRate = serialPort.BaudRate;

                // Order matters: refresh is paused before ClosePort and resumed only after
                // OpenPort, so background refresh is stopped for the whole time the port is
                // closed.
                PauseBackgroundDataRefresh();
                ClosePort();

                FirmwareUpdateWindow dialog = new FirmwareUpdateWindow(portName, baudRate);
                dialog.Owner = this;
                // ShowDialog blocks this handler until the update window closes, so the port is
                // reopened only after the update has finished or been abandoned.
                dialog.ShowDialog();

                // The port is configured and then reopened, the same sequence the error path below
                // repeats.
                ConfigurePort();
                OpenPort();
                ResumeBackgroundDataRefresh();
            }
            catch (Exception ex)
            {
                Alert($"固件升级失败：{ex.Message}");
                // Recovery is best effort: any failure while reopening is swallowed so that the
                // Alert above is the only message, and refresh is resumed whether or not the port
                // came back.
                try
                {
                    ConfigurePort();
                    OpenPort();
                }
                catch
                {
                }
                ResumeBackgroundDataRefresh();
            }
        }

        private void RS485ID_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0x78;
            ushort[] array_to_write = new ushort[2];
            // Only Return triggers the write; every other key passes through untouched and nothing
            // is sent.
            if (e.Key == Key.Return)
            {
                // ushort.TryParse sets RS485_Addr to 0 when the text is empty, non-numeric or
                // outside 0 to 65535, so such input writes 0. The field keeps the parsed value
                // even if the write below throws.
                ushort.TryParse(RS485ID.Text, out RS485_Addr);
                try
                {
                    register_address = 0x78;
                    // One 16-bit register at 0x78. Any exception from the write is shown and the
                    // handler returns.
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, RS485_Addr);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }


            }
        }

        private void RS485Baudrate_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0x7A;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                // Parsed as unsigned 32-bit; invalid or out-of-range text leaves RS485_Baudrate at
                // 0, which is then written.
                uint.TryParse(RS485Baudrate.Text, out RS485_Baudrate);
                try
                {
                    register_address = 0x7A;
                    // The 32-bit value goes out as two registers starting at 0x7A, high word
                    // first, so it occupies 0x7A and 0x7B. For example 115200 is 0x0001C200 and is
                    // sent as 0x0001 then 0xC200.
                    array_to_write[0] = (ushort)(RS485_Baudrate >> 16);
                    array_to_write[1] = (ushort)(RS485_Baudrate & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

            }
        }



        private void Autorever5TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void Reset_Multiturn_Click(object sender, RoutedEventArgs e)
        {
            ushort register_address = 0x51;
            try
            {
                // Register 0x51 takes a command code: this writes 6, while Reset_ENC_Error_Click
                // writes 7 to the same register.
                modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 6);
            }
            catch (Exception ex)
            {
                Alert(ex.Message);
            }

        }

        private void Reset_ENC_Error_Click(object sender, RoutedEventArgs e)
        {
            ushort register_address = 0x51;
            try
            {
                // Writes 7 to the command register 0x51 shared with Reset_Multiturn_Click.
                modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 7);
            }
            catch (Exception ex)
            {
                Alert(ex.Message);
            }
        }

        private void gear_factor_a_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xD2;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {

                // int.TryParse leaves gear_factor_a at 0 on invalid text, so a bad entry writes 0
                // to both registers.
                int.TryParse(gear_factor_a_TextBox.Text, out gear_factor_a);

                try
                {
                    register_address = 0xD2;
                    // Signed 32-bit split: the right shift is arithmetic and the ushort cast keeps
                    // the low 16 bits, so -2 (0xFFFFFFFE) goes out as 0xFFFF then 0xFFFE. The pair
                    // occupies 0xD2 and 0xD3, directly before gear_factor_b at 0xD4.
                    array_to_write[0] = (ushort)(gear_factor_a >> 16);
                    array_to_write[1] = (ushort)(gear_factor_a & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

            }
        }

        private void Front_Go_Click(object sender, RoutedEventArgs e)
        {
            ushort register_address = 0x5A;
            try
            {
                // Register 0x5A takes a command code: this writes 1, Back_go_Click writes 2 and
                // Quick_Stop_Click writes 3.
                modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 1);
            }
            catch (Exception ex)
            {
                Alert(ex.Message);
            }
        }


        private void AnalogOffset_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void IoConfigButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same hand-over pattern as the other tool windows: shared link, pause and resume
                // callbacks, modeless Show.
                IoConfigWindow ioConfig = new IoConfigWindow(
                    serialPort,
                    modbusSerialMaster,
                    slaveID,
                    () => PauseBackgroundDataRefresh(),
                    () => ResumeBackgroundDataRefresh());
                ioConfig.Show();
            }
            catch (Exception ex)
            {
                Alert($"IO配置窗口打开失败：{ex.Message}");
            }
        }

        private void ModbusMsgButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The message window shares the master with the main window's polling, and the
                // callbacks let it pause that polling while it sends its own frames.
                ModbusMessageWindow modbusMessageWindow = new ModbusMessageWindow(
                    serialPort,
                    modbusSerialMaster,
                    slaveID,
                    () => PauseBackgroundDataRefresh(),
                    () => ResumeBackgroundDataRefresh());
                modbusMessageWindow.Show();
            }
            catch (Exception ex)
            {
                Alert($"MODBUS报文助手窗口打开失败：{ex.Message}");
            }
        }

        /// <summary>
        /// DropDownClosed fires whenever the list closes, even when the user keeps the same entry,
        /// so the current mode code is written again on each close.
        /// </summary>
        private void OperationSelectComboBox_DropDownClosed(object sender, EventArgs e)
        {
            ushort register_address = 0x3C;

            try
            {
                // The list index is mapped to a different mode code, so the item order in the
                // combo box must match these cases: indexes 0 to 7 write 2, 3, 7, 1, 4, 5, 0 and 6
                // to register 60 (0x3C). Any other index, including -1 when nothing is selected,
                // writes nothing.
                switch (OperationSelectComboBox.SelectedIndex)
                {
                    case 0:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 2);	//轮廓位置模式
                        break;
                    case 1:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 3);	//轮廓速度模式
                        break;
                    case 2:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 7);	//位置模式
                        break;
                    case 3:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 1);	//转矩模式
                        break;
                    case 4:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 4);	//回原点模式
                        break;
                    case 5:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 5);	//力矩测试
                        break;
                    case 6:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 0);	//无模式
                        break;
                    case 7:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 6);	//自动反吐模式
                        break;
                }
            }

            catch (Exception ex)
            {
                Alert(ex.Message);
            }
        }




        private void Homing_Current_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xEE;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                // Invalid text leaves w_homing_current at 0. The signed value is split high word
                // first into 0xEE and 0xEF.
                int.TryParse(Homing_Current_TextBox.Text, out w_homing_current);
                try
                {
                    register_address = 0xEE;
                    array_to_write[0] = (ushort)(w_homing_current >> 16);
                    array_to_write[1] = (ushort)(w_homing_current & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void Right_shift_bit_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void Readwrite8TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void CUversion_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // serial_number is unsigned, so the shift is logical; 4294967295 goes out as
                // 0xFFFF, 0xFFFF and 65536 as 0x0001, 0x0000. The pair is written at 0x66 and
                // 0x67, with the address given inline.
                uint.TryParse(CUversion_TextBox.Text, out serial_number);

                try
                {
                    ushort[] array_to_write = new ushort[2];
                    array_to_write[0] = (ushort)((serial_number >> 16) & 0xFFFF);
                    array_to_write[1] = (ushort)(serial_number & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, 0x66, array_to_write);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }




        private void Single_turn_bit_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xCE;

            if (e.Key == Key.Return)
            {
                // Invalid or out-of-range text leaves tamagawa_single_turn_bit at 0. The value is
                // written to 0xCE, next to the shift_bit register at 0xCF.
                ushort.TryParse(Single_turn_bit_TextBox.Text, out tamagawa_single_turn_bit);

                try
                {
                    register_address = 0xCE;
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, tamagawa_single_turn_bit);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void Right_shift_bit_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xCF;

            if (e.Key == Key.Return)
            {
                // One 16-bit register at 0xCF; invalid text writes 0.
                ushort.TryParse(Right_shift_bit_TextBox.Text, out shift_bit);

                try
                {
                    register_address = 0xCF;
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, shift_bit);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void Step_Phase_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0x58;

            if (e.Key == Key.Return)
            {
                // Non-numeric text gives temp = 0, which still produces a nonzero write of 1571.
                int.TryParse(Step_Phase_TextBox.Text, out int temp);
                // Integer arithmetic truncating toward zero: 0 gives 90 * 6284 / 360 = 1571, 90
                // gives 3142, -100 gives -62840 / 360 = -174. Results above 32767 wrap in the
                // short cast, for example 1800 gives 32993, stored as -32543. The product
                // overflows int for entries above about 341,600.
                step_phase = (short)(((temp + 90) * 6284) / 360);

                try
                {
                    register_address = 0x58;
                    // The cast to ushort keeps the 16-bit pattern, so -1571 is sent as 63965 and a
                    // wrapped -32543 is sent as 32993.
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, (ushort)step_phase);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void AIN1_MAX_Speed_TextBox_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xD6;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                // Invalid text leaves AIN1_MAX_Speed at 0. The signed value is split high word
                // first into 0xD6 and 0xD7.
                int.TryParse(AIN1_MAX_Speed_TextBox.Text, out AIN1_MAX_Speed);
                try
                {
                    register_address = 0xD6;
                    array_to_write[0] = (ushort)(AIN1_MAX_Speed >> 16);
                    array_to_write[1] = (ushort)(AIN1_MAX_Speed & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

            }
        }

        private void Back_go_Click(object sender, RoutedEventArgs e)
        {
            ushort register_address = 0x5A;
            try
            {
                // Command code 2 on register 0x5A, the register shared with Front_Go_Click and
                // Quick_Stop_Click.
                modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 2);
            }
            catch (Exception ex)
            {
                Alert(ex.Message);
            }
        }

        private void Under_voltage_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0x78;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                // Out-of-range or non-numeric text leaves under_voltage at 0, which is then
                // written.
                ushort.TryParse(under_voltage_TextBox.Text, out under_voltage);
                try
                {
                    // 0xFB holds one 16-bit value. The sibling limits go to 0xFA (over_voltage),
                    // 0xFC (chop_voltage) and 0xFD (over_temperature), with 0xFE used by the bus
                    // check time, so these handlers fill 0xFA to 0xFE.
                    register_address = 0xFB;
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, under_voltage);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }


            }
        }

        private void _485_Bus_Check_Time_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xFE;

            if (e.Key == Key.Return)
            {
                // Parsed as ushort; invalid text writes 0 to 0xFE.
                ushort.TryParse(_485_Bus_Check_Time.Text, out Bus_Check_Time);

                try
                {
                    register_address = 0xFE;
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, Bus_Check_Time);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void Over_voltage_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0x78;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                ushort.TryParse(over_voltage_TextBox.Text, out over_voltage);

                try
                {
                    // Single register 0xFA, just below under_voltage at 0xFB.
                    register_address = 0xFA;
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, over_voltage);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void Chop_voltage_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0x78;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                ushort.TryParse(chop_voltage_TextBox.Text, out chop_voltage);

                try
                {
                    // Single register 0xFC; the value is stored in chop_voltage before the write
                    // is attempted.
                    register_address = 0xFC;
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, chop_voltage);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }


            }
        }

        private void Over_temperature_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0x78;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                ushort.TryParse(over_temperature_TextBox.Text, out over_temperature);

                try
                {
                    // Single register 0xFD, the last of the limit registers that start at 0xFA.
                    register_address = 0xFD;
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, over_temperature);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }


            }
        }

        private void Quick_Stop_Click(object sender, RoutedEventArgs e)
        {
            ushort register_address = 0x5A;
            try
            {
                // Command code 3 on register 0x5A.
                modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 3);
            }
            catch (Exception ex)
            {
                Alert(ex.Message);
            }
        }

        private void gear_factor_b_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xD4;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {

                // Invalid text leaves gear_factor_b at 0.
                int.TryParse(gear_factor_b_TextBox.Text, out gear_factor_b);

                try
                {
                    register_address = 0xD4;
                    // Split high word first into 0xD4 and 0xD5, directly after gear_factor_a's
                    // pair at 0xD2 and 0xD3.
                    array_to_write[0] = (ushort)(gear_factor_b >> 16);
                    array_to_write[1] = (ushort)(gear_factor_b & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

            }
        }

        private void Image_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {

        }

        private void Hparameter1TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xF1;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                // short.TryParse accepts -32768 to 32767 and gives 0 otherwise.
                short.TryParse(Hparameter1TextBox.Text, out w_homing_method);
                try
                {
                    register_address = 0xF1;
                    // The ushort cast keeps the bit pattern, so -1 is sent as 65535. The homing
                    // parameters sit at 0xF1, 0xF2 and 0xF3 as single registers, and 0xF4, 0xF6
                    // and 0xF8 as 32-bit pairs.
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, (ushort)w_homing_method);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

            }
        }

        private void Hparameter2TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xF1;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                int.TryParse(Hparameter2TextBox.Text, out w_homing_speed);
                try
                {
                    // w_homing_speed is written as a pair at 0xF4 and 0xF5, high word first.
                    register_address = 0xF4;
                    array_to_write[0] = (ushort)(w_homing_speed >> 16);
                    array_to_write[1] = (ushort)(w_homing_speed & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

            }
        }

        private void Hparameter3TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xF1;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                int.TryParse(Hparameter3TextBox.Text, out w_homing_acce);
                try
                {
                    // w_homing_acce is written as a pair at 0xF6 and 0xF7.
                    register_address = 0xF6;
                    array_to_write[0] = (ushort)(w_homing_acce >> 16);
                    array_to_write[1] = (ushort)(w_homing_acce & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void Hparameter4TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xF1;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                short.TryParse(Hparameter4TextBox.Text, out w_homing_dir);
                try
                {
                    // Single register 0xF2; a negative w_homing_dir is sent in two's complement,
                    // for example -1 as 65535.
                    register_address = 0xF2;
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, (ushort)w_homing_dir);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void Hparameter5TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xF1;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                short.TryParse(Hparameter5TextBox.Text, out w_homing_signal_polarity);
                try
                {
                    // Single register 0xF3, between w_homing_dir at 0xF2 and the speed pair at
                    // 0xF4.
                    register_address = 0xF3;
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, (ushort)w_homing_signal_polarity);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void Hparameter6TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xF1;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                int.TryParse(Hparameter6TextBox.Text, out w_homing_offset);
                try
                {
                    // Signed pair at 0xF8 and 0xF9; -1000 (0xFFFFFC18) goes out as 0xFFFF then
                    // 0xFC18.
                    register_address = 0xF8;
                    array_to_write[0] = (ushort)(w_homing_offset >> 16);
                    array_to_write[1] = (ushort)(w_homing_offset & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void Mparameter12TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void readwrite4TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0x3E;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                int.TryParse(readwrite4TextBox.Text, out w_target_speed);
                try
                {
                    // 0x42 is also the address ReverButton_Click writes, as decimal 66, when it
                    // negates target_speed. This handler stores into w_target_speed and leaves
                    // target_speed unchanged.
                    register_address = 0x42;
                    array_to_write[0] = (ushort)(w_target_speed >> 16);
                    array_to_write[1] = (ushort)(w_target_speed & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

            }
        }

        private void readwrite5TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0x3E;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                int.TryParse(readwrite5TextBox.Text, out w_target_position);
                try
                {
                    // 0x44 is also the address ReverButton_Click writes, as decimal 68 or 0x44,
                    // when it negates target_position. This handler stores into w_target_position
                    // only.
                    register_address = 0x44;
                    array_to_write[0] = (ushort)(w_target_position >> 16);
                    array_to_write[1] = (ushort)(w_target_position & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

            }
        }
        private void readwrite6TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0x3E;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                uint.TryParse(readwrite6TextBox.Text, out w_profile_speed);
                try
                {
                    // Unsigned 32-bit pair at 0xDE and 0xDF. It is followed by w_profile_acce at
                    // 0xE0 and w_profile_dece at 0xE2, so the three handlers fill 0xDE to 0xE3.
                    register_address = 0xDE;
                    array_to_write[0] = (ushort)(w_profile_speed >> 16);
                    array_to_write[1] = (ushort)(w_profile_speed & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

            }
        }

        private void readwrite7TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0x3E;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                // Parsed as uint, so a leading minus sign fails the parse and writes 0.
                uint.TryParse(readwrite7TextBox.Text, out w_profile_acce);

                try
                {
                    register_address = 0xE0;
                    array_to_write[0] = (ushort)(w_profile_acce >> 16);
                    array_to_write[1] = (ushort)(w_profile_acce & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

            }
        }

        private void readwrite8TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0x3E;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                uint.TryParse(readwrite8TextBox.Text, out w_profile_dece);
                try
                {
                    // Last of the profile pairs, 0xE2 and 0xE3.
                    register_address = 0xE2;
                    array_to_write[0] = (ushort)(w_profile_dece >> 16);
                    array_to_write[1] = (ushort)(w_profile_dece & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

            }
        }

        /// <summary>
        /// SelectionChanged also fires when SelectedIndex is changed from code, so this writes a
        /// mode even without user input.
        /// </summary>
        private void OperationSelectComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            ushort register_address = 60;

            try
            {
                // Same mapping as OperationSelectComboBox_DropDownClosed for indexes 0 to 6. Index
                // 7 has no case here, so selecting it writes nothing from this handler.
                switch (OperationSelectComboBox.SelectedIndex)
                {
                    case 0:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 2);	//轮廓位置模式
                        break;
                    case 1:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 3);	//轮廓速度模式
                        break;
                    case 2:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 7);	//位置模式
                        break;
                    case 3:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 1);	//转矩模式
                        break;
                    case 4:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 4);	//回原点模式
                        break;
                    case 5:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 5);	//力矩测试
                        break;
                    case 6:
                        register_address = 60;
                        modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 0);	//无模式
                        break;
                }
            }

            catch (Exception ex)
            {
                Alert(ex.Message);
            }
        }

        private void EnableButton_Click(object sender, RoutedEventArgs e)
        {

            ushort register_address = 0x3E;

            // The branch uses control_word as this window holds it, not a fresh read: 0x000F
            // writes 0x06 to 0x3E and any other value writes 0x000F. This handler leaves
            // control_word unchanged.
            if (control_word == 0x000F)
            {
                try
                {
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 0x06);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

                // Set after the try block, so the caption changes even when the write threw.
                EnableButton.Content = "使能";
            }
            else
            {
                try
                {
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 0x000F);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

                EnableButton.Content = "去使能";
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            ushort register_address = 0x3E;

            // Nothing is sent while Error_State is 0. Otherwise 0x0086 goes to register 0x3E, the
            // same register EnableButton_Click writes.
            if (Error_State != 0)
            {
                try
                {
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, 0x0086);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void ReverButton_Click(object sender, RoutedEventArgs e)
        {
            ushort register_address = 0x3E;
            ushort[] array_to_write = new ushort[2];

            // Negates the setpoint that belongs to operation_mode and writes it back as a 32-bit
            // pair. Modes 1 and 11 use address 68 (0x44), and modes 27, 17 and 21 also use 0x44.
            // Modes 2, 3 and 22 use 66 (0x42), and modes 4 and 20 use 64 (0x40). Modes 18, 19 and
            // any other value write nothing.
            switch (operation_mode)
            {
                case 1:
                case 11:
                    {
                        try
                        {
                            // The field is negated before the write, so it stays negated even if
                            // the write throws; within this handler two clicks restore its
                            // starting sign. For example 10000 becomes -10000 and is sent as
                            // 0xFFFF then 0xD8F0.
                            target_position *= -1;
                            register_address = 68;
                            array_to_write[0] = (ushort)(target_position >> 16);
                            array_to_write[1] = (ushort)(target_position & 0xFFFF);
                            modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                        }
                        catch (Exception ex)
                        {
                            Alert(ex.Message);
                        }
                        break;
                    }
                case 27:
                case 17:
                case 21:
                    {
                        try
                        {
                            target_position *= -1;
                            register_address = 0x44;
                            array_to_write[0] = (ushort)(target_position >> 16);
                            array_to_write[1] = (ushort)(target_position & 0xFFFF);
                            modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                        }
                        catch (Exception ex)
                        {
                            Alert(ex.Message);
                        }
                        break;
                    }
                case 2:
                case 3:
                case 22:
                    {
                        try
                        {
                            // Same negate-then-write pattern for target_speed at 66 (0x42), the
                            // address readwrite4TextBox_PreviewKeyDown writes.
                            target_speed *= -1;
                            register_address = 66;
                            array_to_write[0] = (ushort)(target_speed >> 16);
                            array_to_write[1] = (ushort)(target_speed & 0xFFFF);
                            modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                        }
                        catch (Exception ex)
                        {
                            Alert(ex.Message);
                        }
                        break;
                    }
                case 4:
                case 20:
                    {
                        try
                        {
                            // target_Iq is negated and written at 64 (0x40), the pair just below
                            // the speed pair at 0x42.
                            target_Iq *= -1;
                            register_address = 64;
                            array_to_write[0] = (ushort)(target_Iq >> 16);
                            array_to_write[1] = (ushort)(target_Iq & 0xFFFF);
                            modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                        }
                        catch (Exception ex)
                        {
                            Alert(ex.Message);
                        }
                        break;
                    }
                case 18:
                case 19:
                default:
                    break;
            }
        }

        private void autorever1TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xAA;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                // Parsed as uint; invalid or negative text writes 0.
                uint.TryParse(autorever1TextBox.Text, out w_auto_reverse_p_time);
                try
                {
                    // These handlers fill 0xAA to 0xB2: unsigned pairs w_auto_reverse_p_time at
                    // 0xAA and w_auto_reverse_n_time at 0xAC, signed pairs w_auto_p_pos at 0xAE
                    // and w_auto_n_pos at 0xB0, and the single register w_auto_switch_on at 0xB2.
                    register_address = 0xAA;
                    array_to_write[0] = (ushort)(w_auto_reverse_p_time >> 16);
                    array_to_write[1] = (ushort)(w_auto_reverse_p_time & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }

            }
        }

        private void autorever2TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xAA;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                uint.TryParse(autorever2TextBox.Text, out w_auto_reverse_n_time);
                try
                {
                    // Pair at 0xAC and 0xAD, high word first.
                    register_address = 0xAC;
                    array_to_write[0] = (ushort)(w_auto_reverse_n_time >> 16);
                    array_to_write[1] = (ushort)(w_auto_reverse_n_time & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void autorever3TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xAA;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                // Signed parse, so negative entries are accepted and split in two's complement: -1
                // goes out as 0xFFFF, 0xFFFF.
                int.TryParse(autorever3TextBox.Text, out w_auto_p_pos);
                try
                {
                    register_address = 0xAE;
                    array_to_write[0] = (ushort)(w_auto_p_pos >> 16);
                    array_to_write[1] = (ushort)(w_auto_p_pos & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void autorever4TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xAA;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                int.TryParse(autorever4TextBox.Text, out w_auto_n_pos);
                try
                {
                    // Pair at 0xB0 and 0xB1, directly before the single switch register at 0xB2.
                    register_address = 0xB0;
                    array_to_write[0] = (ushort)(w_auto_n_pos >> 16);
                    array_to_write[1] = (ushort)(w_auto_n_pos & 0xFFFF);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, register_address, array_to_write);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void autorever5TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0xAA;
            ushort[] array_to_write = new ushort[2];
            if (e.Key == Key.Return)
            {
                ushort.TryParse(autorever5TextBox.Text, out w_auto_switch_on);
                try
                {
                    register_address = 0xB2;
                    // One 16-bit register; invalid text leaves w_auto_switch_on at 0.
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, (ushort)w_auto_switch_on);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        private void parameter1TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort register_address = 0x3C;
            if (e.Key == Key.Return)
            {
                // Invalid or out-of-range text leaves w_kcp at 0. The value is written as one
                // register at 0x8C.
                ushort.TryParse(parameter1TextBox.Text, out w_kcp);

                try
                {
                    register_address = 0x8C;
                    modbusSerialMaster.WriteSingleRegister(slaveID, register_address, w_kcp);

                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }
    }
}
