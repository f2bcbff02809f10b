/*
 * Sends servo parameters to a Modbus slave and polls its live readings for display. Each parameter
 * text box handler acts only on Enter: it parses the box into a class field and writes it to one
 * fixed holding register of slaveID. 16-bit values go into one register, and 32-bit values are
 * split high word first over two consecutive registers; any write exception is shown through
 * Alert. The refresh timers, the window-state overrides and SyncPollingWithScrewWindow keep this
 * window and _screwDriverWindow from polling the shared link at the same time: the main window
 * polls only while it is visible and not minimized, and hands polling back otherwise. ReadRealData
 * reads four register blocks into readOD at their own addresses, rebuilds 32-bit values from word
 * pairs and writes scaled text to the read boxes.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using OxyPlot;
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
        /// <summary>
        /// Runs on every key press before the box handles it, but acts only on Enter and never sets
        /// e.Handled, so the box still receives the key. The parse result is ignored: empty text,
        /// letters or a number above 65535 leave w_kci at 0, and 0 is then written to register
        /// 0x008D.
        /// </summary>
        void parameter2TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                UInt16.TryParse(parameter2TextBox.Text, out w_kci);
                try
                {
                    write_address = 0x008D;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, w_kci);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Same Enter-then-write flow for a 32-bit unsigned value, which is stored in
        /// w_kci_sum_limit and written to the two registers starting at 0x0090. Text that does not
        /// parse as UInt32 writes 0 to both registers.
        /// </summary>
        void parameter3TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == Key.Return)
            {
                UInt32.TryParse(parameter3TextBox.Text, out w_kci_sum_limit);
                try
                {
                    write_address = 0x0090;
                    // The high word goes to the lower address: 70000, which is 0x00011170, becomes
                    // {1, 0x1170}, so register 0x0090 gets 1 and 0x0091 gets 4464.
                    writetemp2[0] = (ushort)(w_kci_sum_limit >> 16);
                    // The cast keeps only the low 16 bits of the value.
                    writetemp2[1] = (ushort)(w_kci_sum_limit);
                    // writetemp2 is a shared buffer that the 32-bit handlers overwrite just before
                    // sending, so it holds whichever value was written last.
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, writetemp2);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes w_Ilim as two registers at 0x008E and 0x008F, high word first, using the same
        /// split as the other 32-bit handlers; unparseable text sends 0.
        /// </summary>
        void parameter4TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == Key.Return)
            {
                UInt32.TryParse(parameter4TextBox.Text, out w_Ilim);
                try
                {
                    write_address = 0x008E;
                    writetemp2[0] = (ushort)(w_Ilim >> 16);
                    writetemp2[1] = (ushort)(w_Ilim);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, writetemp2);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Single-register write of w_kvp to 0x0096 on Enter; a failed parse writes 0.
        /// </summary>
        void parameter5TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == Key.Return)
            {
                UInt16.TryParse(parameter5TextBox.Text, out w_kvp);
                try
                {
                    write_address = 0x0096;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, w_kvp);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }

        }

        /// <summary>
        /// Single-register write of w_kvi to 0x0097 on Enter; a failed parse writes 0.
        /// </summary>
        void parameter6TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                UInt16.TryParse(parameter6TextBox.Text, out w_kvi);
                try
                {
                    write_address = 0x0097;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, w_kvi);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes w_kvi_sum_limit as a high/low word pair at 0x0098 and 0x0099 through writetemp2.
        /// </summary>
        void parameter7TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == Key.Return)
            {
                UInt32.TryParse(parameter7TextBox.Text, out w_kvi_sum_limit);
                try
                {
                    write_address = 0x0098;
                    writetemp2[0] = (ushort)(w_kvi_sum_limit >> 16);
                    writetemp2[1] = (ushort)(w_kvi_sum_limit);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, writetemp2);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }


        /// <summary>
        /// Single-register write of w_speed_in_lpf_a to 0x009A on Enter.
        /// </summary>
        void parameter8TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                UInt16.TryParse(parameter8TextBox.Text, out w_speed_in_lpf_a);
                try
                {
                    write_address = 0x009A;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, w_speed_in_lpf_a);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Signed 32-bit write: the text is parsed as Int32, so negative values are accepted and
        /// sent as their two's-complement words at 0x00E4 and 0x00E5.
        /// </summary>
        void parameter9TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == Key.Return)
            {
                Int32.TryParse(parameter9TextBox.Text, out w_searching_speed);
                try
                {
                    write_address = 0x00E4;
                    // Shifting an int right keeps the sign, so -2 (0xFFFFFFFE) gives high word
                    // 0xFFFF and low word 0xFFFE, while 100000 gives {1, 0x86A0}.
                    writetemp2[0] = (ushort)(w_searching_speed >> 16);
                    writetemp2[1] = (ushort)(w_searching_speed);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, writetemp2);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Single-register write of w_speed_out_lpf_a to 0x009F on Enter.
        /// </summary>
        void parameter10TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == Key.Return)
            {
                UInt16.TryParse(parameter10TextBox.Text, out w_speed_out_lpf_a);
                try
                {
                    write_address = 0x009F;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, w_speed_out_lpf_a);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes w_vel_limit as a high/low word pair at 0x009D and 0x009E.
        /// </summary>
        void parameter11TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == Key.Return)
            {
                UInt32.TryParse(parameter11TextBox.Text, out w_vel_limit);
                try
                {
                    write_address = 0x009D;
                    writetemp2[0] = (ushort)(w_vel_limit >> 16);
                    writetemp2[1] = (ushort)(w_vel_limit);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, writetemp2);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }


        /// <summary>
        /// Single-register write of w_kpp to 0x00A0 on Enter.
        /// </summary>
        void parameter12TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == Key.Return)
            {
                UInt16.TryParse(parameter12TextBox.Text, out w_kpp);
                try
                {
                    write_address = 0x00A0;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, w_kpp);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Single-register write of w_kpi to 0x00A1 on Enter.
        /// </summary>
        void parameter13TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == Key.Return)
            {
                UInt16.TryParse(parameter13TextBox.Text, out w_kpi);
                try
                {
                    write_address = 0x00A1;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, w_kpi);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Signed 32-bit write of position_reach_window to 0x0118 and 0x0119, high word first.
        /// </summary>
        void parameter14TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x0A;
            if (e.Key == Key.Return)
            {
                Int32.TryParse(parameter14TextBox.Text, out position_reach_window);
                try
                {
                    write_address = 0x0118;
                    writetemp2[0] = (ushort)(position_reach_window >> 16);
                    writetemp2[1] = (ushort)(position_reach_window);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, writetemp2);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Single-register write of position_reach_time to 0x011A; text outside 0–65535 sends 0.
        /// </summary>
        void parameter15TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x0A;
            if (e.Key == Key.Return)
            {
                UInt16.TryParse(parameter15TextBox.Text, out position_reach_time);
                try
                {
                    write_address = 0x011A;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, position_reach_time);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Signed 32-bit write of following_error_window to 0x00A8 and 0x00A9.
        /// </summary>
        void parameter16TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x0A;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Int32.TryParse(parameter16TextBox.Text, out following_error_window);
                try
                {
                    write_address = 0x00A8;
                    // A fresh two-element array is built here instead of using writetemp2, so this
                    // write leaves the shared buffer unchanged.
                    ushort[] temp = new ushort[2];
                    temp[0] = (ushort)(following_error_window >> 16);
                    temp[1] = (ushort)(following_error_window);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, temp);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Signed 32-bit write of speed_reach_window to 0x0111 and 0x0112, using its own
        /// two-element array like the following-error handler.
        /// </summary>
        void speedReachWindowTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x0A;
            if (e.Key == Key.Return)
            {
                Int32.TryParse(speedReachWindowTextBox.Text, out speed_reach_window);
                try
                {
                    write_address = 0x0111;
                    ushort[] tempData = new ushort[2];
                    tempData[0] = (ushort)(speed_reach_window >> 16);
                    tempData[1] = (ushort)(speed_reach_window);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, tempData);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Single-register write of speed_reach_time to 0x0113 on Enter.
        /// </summary>
        void parameter17TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x0A;
            if (e.Key == Key.Return)
            {
                UInt16.TryParse(parameter17TextBox.Text, out speed_reach_time);
                try
                {
                    write_address = 0x0113;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, speed_reach_time);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }
        /// <summary>
        /// Signed 32-bit write of zero_speed_window to 0x0114 and 0x0115 through writetemp2.
        /// </summary>
        void parameter18TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x0A;
            if (e.Key == Key.Return)
            {
                Int32.TryParse(parameter18TextBox.Text, out zero_speed_window);
                try
                {
                    write_address = 0x0114;
                    writetemp2[0] = (ushort)(zero_speed_window >> 16);
                    writetemp2[1] = (ushort)(zero_speed_window);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, writetemp2);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Single-register write of zero_speed_time to 0x0116 on Enter.
        /// </summary>
        void parameter19TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x0A;
            if (e.Key == Key.Return)
            {
                UInt16.TryParse(parameter19TextBox.Text, out zero_speed_time);
                try
                {
                    write_address = 0x0116;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, zero_speed_time);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Single-register write of fw_enable to 0x00E9. Any parsed 16-bit number is sent as typed,
        /// with no check against a set of allowed values.
        /// </summary>
        void parameter20TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x0A;
            if (e.Key == Key.Return)
            {
                UInt16.TryParse(parameter20TextBox.Text, out fw_enable);
                try
                {
                    write_address = 0x00E9;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, fw_enable);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }
        /// <summary>
        /// Writes 1 to register 0x0A with no Enter check, since it is a button click. The caption
        /// change comes after the try/catch, so the button reads "存储中" even when the write threw
        /// and Alert reported it; this method never sets the caption back.
        /// </summary>
        private void StoreButton_Click(object sender, RoutedEventArgs e)
        {
            ushort write_address = 0x0A;
            try
            {
                modbusSerialMaster.WriteSingleRegister(slaveID, write_address, (ushort)1);
            }
            catch (Exception ex)
            {
                Alert(ex.Message);
            }
            Store1Button.Content = "存储中";
        }
        /// <summary>
        /// Single-register write of motor_code to 0x00B4 on Enter.
        /// </summary>
        void Mparameter1TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                UInt16.TryParse(Mparameter1TextBox.Text, out motor_code);
                try
                {
                    write_address = 0x00B4;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, motor_code);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }
        /// <summary>
        /// Single-register write of feedback_type to 0x00F0 on Enter.
        /// </summary>
        void Mparameter2TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                UInt16.TryParse(Mparameter2TextBox.Text, out feedback_type);
                try
                {
                    write_address = 0x00F0;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, feedback_type);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Signed 32-bit write of feedback_resolution to 0x00B6 and 0x00B7, high word first.
        /// </summary>
        void Mparameter3TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Int32.TryParse(Mparameter3TextBox.Text, out feedback_resolution);
                try
                {
                    write_address = 0x00B6;
                    writetemp2[0] = (ushort)(feedback_resolution >> 16);
                    writetemp2[1] = (ushort)(feedback_resolution);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, writetemp2);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }
        /// <summary>
        /// Single-register write of poles_num to 0x00B5 on Enter.
        /// </summary>
        void Mparameter4TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                UInt16.TryParse(Mparameter4TextBox.Text, out poles_num);
                try
                {
                    write_address = 0x00B5;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, poles_num);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }
        /// <summary>
        /// Parses commutation_mode as a signed 16-bit value. The ushort cast sends its bit pattern,
        /// so -1 goes out as 0xFFFF, and text outside -32768–32767 sends 0.
        /// </summary>
        void Mparameter5TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Int16.TryParse(Mparameter5TextBox.Text, out commutation_mode);
                try
                {
                    write_address = 0x00B8;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, (ushort)commutation_mode);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }
        /// <summary>
        /// Signed 32-bit write of motor_rated_current to 0x00C8 and 0x00C9.
        /// </summary>
        void Mparameter6TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Int32.TryParse(Mparameter6TextBox.Text, out motor_rated_current);
                try
                {
                    write_address = 0x00C8;
                    writetemp2[0] = (ushort)(motor_rated_current >> 16);
                    writetemp2[1] = (ushort)(motor_rated_current);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, writetemp2);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }
        /// <summary>
        /// Signed 32-bit write of motor_peak_current to 0x00CA and 0x00CB.
        /// </summary>
        void Mparameter7TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Int32.TryParse(Mparameter7TextBox.Text, out motor_peak_current);
                try
                {
                    write_address = 0x00CA;
                    writetemp2[0] = (ushort)(motor_peak_current >> 16);
                    writetemp2[1] = (ushort)(motor_peak_current);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, writetemp2);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }

        }
        /// <summary>
        /// Signed 16-bit write of phase_dir to 0x00C6; a negative entry such as -1 is sent as
        /// 0xFFFF.
        /// </summary>
        void Mparameter8TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Int16.TryParse(Mparameter8TextBox.Text, out phase_dir);
                try
                {
                    write_address = 0x00C6;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, (ushort)phase_dir);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }

        }
        /// <summary>
        /// Signed 32-bit write of commutation_current to 0x00BA and 0x00BB.
        /// </summary>
        void Mparameter9TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Int32.TryParse(Mparameter9TextBox.Text, out commutation_current);
                try
                {
                    write_address = 0x00BA;
                    writetemp2[0] = (ushort)(commutation_current >> 16);
                    writetemp2[1] = (ushort)(commutation_current);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, writetemp2);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }
        }
        /// <summary>
        /// Signed 16-bit write of tamagawa_offset to 0x00BC. The cast to ushort keeps the bits, so
        /// -100 is sent as 0xFF9C.
        /// </summary>
        void Mparameter10TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Int16.TryParse(Mparameter10TextBox.Text, out tamagawa_offset);
                try
                {
                    write_address = 0x00BC;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, (ushort)tamagawa_offset);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }

        }
        /// <summary>
        /// Signed 16-bit write of tamagawa_dir to 0x00BD on Enter.
        /// </summary>
        void Mparameter11TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Int16.TryParse(Mparameter11TextBox.Text, out tamagawa_dir);
                try
                {
                    write_address = 0x00BD;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, (ushort)tamagawa_dir);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }

        }
        /// <summary>
        /// Signed 32-bit write of pos_offset to 0x00E7 and 0x00E8; -1 is sent as {0xFFFF, 0xFFFF}.
        /// </summary>
        void Mparameter12TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Int32.TryParse(Mparameter12TextBox.Text, out pos_offset);
                try
                {
                    write_address = 0x00E7;
                    writetemp2[0] = (ushort)(pos_offset >> 16);
                    writetemp2[1] = (ushort)(pos_offset);
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, write_address, writetemp2);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }

        }
        /// <summary>
        /// Signed 16-bit write of vel_dir to 0x00C7 on Enter.
        /// </summary>
        void Mparameter13TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort write_address = 0x003C;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Int16.TryParse(Mparameter13TextBox.Text, out vel_dir);
                try
                {
                    write_address = 0x00C7;
                    modbusSerialMaster.WriteSingleRegister(slaveID, write_address, (ushort)vel_dir);
                }
                catch (Exception ex)
                {
                    Alert(ex.Message);
                }
            }

        }

        private void CyctimeTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        #region serial



        /// <summary>
        /// Rescans the available serial ports through FindPorts.
        /// </summary>
        private void FindPortButton_Click(object sender, RoutedEventArgs e)
        {
            FindPorts();
        }
        #endregion

        #region 刷新状态管理
        /// <summary>
        /// Prepares the polling timer in a disabled state and attaches its tick handler. Each call
        /// adds another handler, so a second call would run AutoSendDataTimer_Tick twice per tick;
        /// call it once, before any StartAutoSendDataTimer.
        /// </summary>
        private void InitAutoSendDataTimer()
        {
            autoSendDataTimer.IsEnabled = false;
            autoSendDataTimer.Tick += new EventHandler(AutoSendDataTimer_Tick);
        }

        /// <summary>
        /// Same one-time setup for ReadRealDataTimer, whose tick handler is ReadRealDataTimer_Tick.
        /// </summary>
        private void InitReadRealDataTimer()
        {
            ReadRealDataTimer.IsEnabled = false;
            ReadRealDataTimer.Tick += new EventHandler(ReadRealDataTimer_Tick);
        }

        /// <summary>
        /// Starts polling at the given period in milliseconds and turns the refresh lamp and its
        /// text green, so the indicator matches the timer state before the first tick.
        /// </summary>
        private void StartAutoSendDataTimer(int interval)
        {
            autoSendDataTimer.IsEnabled = true;
            autoSendDataTimer.Interval = TimeSpan.FromMilliseconds(interval);
            autoSendDataTimer.Start();
            // 更新刷新状态灯
            refreshLed.Fill = System.Windows.Media.Brushes.LimeGreen;
            refreshStatusText.Text = "刷新中";
            refreshStatusText.Foreground = System.Windows.Media.Brushes.LimeGreen;
        }

        /// <summary>
        /// Starts ReadRealDataTimer with the given period; unlike the polling timer, it changes no
        /// status indicator.
        /// </summary>
        private void StartReadRealDataTimer(int interval)
        {
            ReadRealDataTimer.IsEnabled = true;
            ReadRealDataTimer.Interval = TimeSpan.FromMilliseconds(interval);
            ReadRealDataTimer.Start();
        }

        /// <summary>
        /// Stops polling and greys the lamp with "已暂停", which lets the user tell a deliberate pause
        /// from the red error state that a failing tick sets.
        /// </summary>
        private void StopAutoSendDataTimer()
        {
            autoSendDataTimer.IsEnabled = false;
            autoSendDataTimer.Stop();
            // 更新刷新状态灯
            refreshLed.Fill = System.Windows.Media.Brushes.Gray;
            refreshStatusText.Text = "已暂停";
            refreshStatusText.Foreground = System.Windows.Media.Brushes.Gray;
        }

        /// <summary>
        /// Stops ReadRealDataTimer; no indicator is touched.
        /// </summary>
        private void StopReadRealDataTimer()
        {
            ReadRealDataTimer.IsEnabled = false;
            ReadRealDataTimer.Stop();
        }

        /// <summary>
        /// 公开暂停当前串口主窗口的数据刷新。
        /// </summary>
        public void PauseBackgroundDataRefresh()
        {
            // Both timers are stopped here, but resuming restarts only the polling timer, so
            // ReadRealDataTimer stays stopped after a pause until StartReadRealDataTimer is called
            // again.
            StopAutoSendDataTimer();
            StopReadRealDataTimer();
        }

        /// <summary>
        /// 公开恢复当前串口主窗口的数据刷新。
        /// </summary>
        public void ResumeBackgroundDataRefresh()
        {
            // Faster links poll more often: at 115200 baud or above a tick comes every 40 ms, and
            // below that every 80 ms. With no serialPort, the slower 80 ms period is used.
            int timerInterval = serialPort != null && serialPort.BaudRate >= 115200 ? 40 : 80;
            StartAutoSendDataTimer(timerInterval);
        }

        private void SyncPollingWithScrewWindow()
        {
            // The window counts as usable only when it is shown and not minimized; a hidden or
            // minimized window hands the link over.
            bool isMainWindowUsable = IsVisible && WindowState != WindowState.Minimized;
            if (isMainWindowUsable)
            {
                // 恢复主窗数据刷新后，拧紧高速采集必须让位，避免共用链路相互争抢
                ResumeBackgroundDataRefresh();
                // Main polling resumes first and the screw window pauses second; the
                // null-conditional skips the call when no screw window exists.
                _screwDriverWindow?.PauseScrewPolling();
            }
            else
            {
                // 主窗隐藏或最小化时，交还全部轮询资源
                PauseBackgroundDataRefresh();
                // This window's timers are stopped before the screw window resumes, so this method
                // never leaves both pollers running.
                _screwDriverWindow?.ResumeScrewPolling();
            }
        }
        #endregion

        #region 状态变化
        /// <summary>
        /// Keeps polling in step with minimize, restore and maximize.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // Window-state changes that arrive before the window has loaded are ignored, so no
            // timer starts before load.
            if (!IsLoaded)
            {
                return;
            }
            // Minimizing pauses both of this window's timers and resumes the screw window's
            // polling, the same hand-over as hiding.
            if (WindowState == WindowState.Minimized)
            {
                PauseBackgroundDataRefresh();
                _screwDriverWindow?.ResumeScrewPolling();
            }
            else if (IsVisible)
            {
                // Restoring or maximizing a visible window re-runs the shared sync, which resumes
                // main polling and pauses the screw window.
                SyncPollingWithScrewWindow();
            }
        }

        /// <summary>
        /// Mirrors OnStateChanged for showing and hiding. Becoming visible runs the sync check,
        /// which still leaves polling paused if the window is minimized; becoming hidden hands
        /// polling to the screw window. Events that arrive before load are ignored.
        /// </summary>
        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (IsVisible)
            {
                SyncPollingWithScrewWindow();
            }
            else
            {
                PauseBackgroundDataRefresh();
                _screwDriverWindow?.ResumeScrewPolling();
            }
        }

        /// <summary>
        /// While a loaded screw window exists, closing only cancels and hides this window, so the
        /// object, its serial master and its fields stay alive and the window can be shown again.
        /// Otherwise the close goes ahead normally.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (_screwDriverWindow != null && _screwDriverWindow.IsLoaded)
            {
                e.Cancel = true;
                Hide();
            }
            else
            {
                base.OnClosing(e);
            }
        }
        #endregion

        #region 数据读取与显示
        /// <summary>
        /// Runs one polling cycle. ReadAllData does the reads, and only a run without an exception
        /// bumps commCounter, stamps the time and sets the green indicators. Any exception goes to
        /// the catch, which turns the lamp red, the status text yellow and the status bar red. The
        /// timer keeps running, so the next tick retries, and a successful one restores the green
        /// state and the normal bar colour.
        /// </summary>
        private void AutoSendDataTimer_Tick(object sender, EventArgs e)
        {
            bool success = true;
            try
            {
                ReadAllData();
                // 更新通信计数和状态
                commCounter++;
                // commCounter counts successful cycles only, so it stops climbing while the link
                // fails.
                commStatusText.Text = $"通信: #{commCounter}";
                // 更新时间戳
                timeStampText.Text = DateTime.Now.ToString("HH:mm:ss");
                // 更新刷新状态灯为正常
                refreshLed.Fill = System.Windows.Media.Brushes.LimeGreen;
                refreshStatusText.Text = "刷新中";
                refreshStatusText.Foreground = System.Windows.Media.Brushes.LimeGreen;
                // 恢复状态栏背景
                statusBar.Background = (SolidColorBrush)SystemColors.ControlBrush;
            }
            catch (Exception)
            {
                // 通信异常，亮红灯
                refreshLed.Fill = System.Windows.Media.Brushes.Red;
                refreshStatusText.Text = "通信异常";
                refreshStatusText.Foreground = System.Windows.Media.Brushes.Yellow;
                // 状态栏红色警告
                statusBar.Background = System.Windows.Media.Brushes.Red;
            }

            if (!success)
            {
                StopAutoSendDataTimer();
            }
        }

        private void ReadRealDataTimer_Tick(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Reads four holding-register blocks from slaveID and copies each word into readOD at its
        /// own register address: 0x1E–0x1F, 0x28–0x31, 0x32–0x3B and 0x4A–0x4F. readOD therefore
        /// needs at least 0x50 entries. If any read throws, the method stops there, and none of the
        /// fields or text boxes below are updated.
        /// </summary>
        private void ReadRealData()
        {
            ushort start_address = 0x0028;
            ushort read_number = 6;
            start_address = 0x001E;
            read_number = 2;
            readtemp = modbusSerialMaster.ReadHoldingRegisters(slaveID, start_address, read_number);
            for (int i = 0; i < read_number; i++)
            {
                // Storing by address lets the decoding below index readOD with device register
                // numbers directly.
                readOD[start_address + i] = readtemp[i];
            }
            start_address = 0x0028;
            read_number = 10;
            readtemp = modbusSerialMaster.ReadHoldingRegisters(slaveID, start_address, read_number);
            for (int i = 0; i < read_number; i++)
            {
                readOD[start_address + i] = readtemp[i];
            }
            start_address = 0x0032;
            read_number = 10;
            readtemp = modbusSerialMaster.ReadHoldingRegisters(slaveID, start_address, read_number);
            for (int i = 0; i < read_number; i++)
            {
                readOD[start_address + i] = readtemp[i];
            }
            start_address = 0x004A;
            read_number = 6;
            readtemp = modbusSerialMaster.ReadHoldingRegisters(slaveID, start_address, read_number);
            for (int i = 0; i < read_number; i++)
            {
                readOD[start_address + i] = readtemp[i];
            }
            device_temperature = readOD[0x1E];
            vbus_voltage = readOD[0x1F];
            // Each 32-bit value is rebuilt high word first: readOD[0x28]=1 and readOD[0x29]=0x86A0
            // give 65536 + 34464 = 100000, which read1TextBox then shows as 100.
            Iq_real = readOD[0x28] * 65536 + readOD[0x29];
            Speed_real = readOD[0x2A] * 65536 + readOD[0x2B];
            Pos_actual = readOD[0x2C] * 65536 + readOD[0x2D];
            Iq_demand = readOD[0x4A] * 65536 + readOD[0x4B];
            speed_demand = readOD[0x4C] * 65536 + readOD[0x4D];
            position_demand = readOD[0x4E] * 65536 + readOD[0x4F];

            // Error_State comes from a single register and is shown in hex. err_reason_flag joins
            // 0x38 and 0x39 the same high-word-first way and is shown in decimal.
            Error_State = readOD[0x32];
            int err_reason_flag = 0;
            err_reason_flag = readOD[0x38] * 65536 + readOD[0x39];

            // 数据解析与显示（mA / mRPM / 计数 / 0.1degC / 0.1V）
            read1TextBox.Text = (((float)(Iq_real)) / 1000).ToString();     // A
            read2TextBox.Text = (((float)(Speed_real)) / 1000).ToString();  // rpm
            read3TextBox.Text = Pos_actual.ToString();                       // 计数
            read4TextBox.Text = (((float)(vbus_voltage)) / 10).ToString();   // V
            read5TextBox.Text = (((float)(device_temperature)) / 10).ToString(); // °C
            read6TextBox.Text = err_reason_flag.ToString();                   // 故障原因位图
            // X4 pads to four uppercase hex digits, so 0x12 shows as "0012".
            read7TextBox.Text = Error_State.ToString("X4");        // 错误标志
            // status_word is not read by this method; the box shows whatever value that field
            // already holds.
            read8TextBox.Text = status_word.ToString("X4");           // 状态字
            read9TextBox.Text = (((float)(Iq_demand)) / 1000).ToString();    // A
            read10TextBox.Text = (((float)(speed_demand)) / 1000).ToString();// rpm
            read11TextBox.Text = position_demand.ToString();         // 计数
            // Runs after every field and box above has been refreshed.
            UpdateDebugMonitor();
        }

        // 子原因翻译
        private static string DecodeEncReason(ushort er)
        {
            // Zero means no reason and returns "无". Otherwise each known bit adds its label and
            // the raw hex is always appended, so 0x5 gives "配置错/启动失败/0x5", while a value with only
            // unlisted bits, such as 0x10, gives just "0x10".
            if (er == 0) return "无";
            var s = new List<string>();
            if ((er & 0x1) != 0) s.Add("配置错");
            if ((er & 0x2) != 0) s.Add("发送超时");
            if ((er & 0x4) != 0) s.Add("启动失败");
            if ((er & 0x8) != 0) s.Add("连续丢帧");
            s.Add("0x" + er.ToString("X"));
            return string.Join("/", s);
        }
        /// <summary>
        /// Uses the same scheme over seven bits from 0x1 to 0x40: 0x48 gives "采样顶轨/未标定/0x48", 0
        /// gives "无", and bits above 0x40 appear only in the hex tail.
        /// </summary>
        private static string DecodeAdcReason(ushort ar)
        {
            if (ar == 0) return "无";
            var s = new List<string>();
            if ((ar & 0x1) != 0) s.Add("标定超时");
            if ((ar & 0x2) != 0) s.Add("标定超范围");
            if ((ar & 0x4) != 0) s.Add("标定噪声");
            if ((ar & 0x8) != 0) s.Add("采样顶轨");
            if ((ar & 0x10) != 0) s.Add("注入组停跳");
            if ((ar & 0x20) != 0) s.Add("DMA停跳");
            if ((ar & 0x40) != 0) s.Add("未标定");
            s.Add("0x" + ar.ToString("X"));
            return string.Join("/", s);
        }

        #endregion
    }

}
