/*
 * Reads a text file of key=value lines and writes each recognized parameter to the servo drive as
 * Modbus holding registers over the open serial port. It also lets other windows open and close
 * the same connection. The import handler first parses the whole file into a dictionary. It then
 * walks a fixed list of keys in a set order, stores each parsed value in the matching window
 * field, and sends it to the slaveID station. 32-bit values are split into a high and a low word
 * through the shared writetemp2 buffer. OpenPortExternal, ClosePortExternal and the two window
 * launchers share serialPort, modbusSerialMaster and slaveID, so every write here targets whatever
 * station slaveID holds at that moment.
 */
using Modbus.Device;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Text;

namespace ServoTool
{
    public partial class MainWindow : Window
    {
        /////////////////////////导入参数配置（仅导入本软件导出的文件）/////////////////////////
        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            // Importing writes straight to the drive, so without an open port the method stops
            // before the file dialog is even shown.
            if (!serialPort.IsOpen)
            {
                Alert("请先打开串口连接到驱动器！");
                return;
            }
            // The filter lists .txt first, so the dialog opens showing only text files. The second
            // entry lets the user pick any file, which is then parsed exactly the same way.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "文本文件 (*.txt)|*.txt|所有文件 (*.*)|*.*";
            // If the user types a file name with no extension, txt is appended before the dialog
            // looks for that file.
            openFileDialog.DefaultExt = "txt";
            // ShowDialog returns a nullable bool, and comparing it with true treats both Cancel
            // (false) and null as no selection. In that case nothing is read and no register is
            // written.
            if (openFileDialog.ShowDialog() == true)
            {
                // One try block covers reading, parsing and every register write. An exception at
                // any point abandons the remaining writes, while registers already sent stay
                // changed on the drive, and no completion count is shown.
                try
                {
                    // The file is read as UTF-8 because the keys are Chinese; a file saved in
                    // another encoding will not match any key, and nothing gets written.
                    string[] lines = File.ReadAllLines(openFileDialog.FileName, Encoding.UTF8);
                    // Maps each trimmed key to its trimmed value. The dictionary is filled
                    // completely before the first register write, so the order of lines in the
                    // file has no effect on what is sent or when.
                    var parsedParams = new Dictionary<string, string>();
                    // Example: the line "  电流环比例增益 = 800  " ends up as key "电流环比例增益" with value
                    // "800" after the trims below.
                    foreach (string rawLine in lines)
                    {
                        // Trim removes spaces and tabs at both ends, so a line holding only
                        // whitespace becomes empty and is skipped by the check that follows.
                        string line = rawLine.Trim();
                        // Lines are trimmed before these checks, so indented comments and section
                        // headers are skipped too. Section names are ignored, so the same key
                        // under two sections counts once.
                        if (line.StartsWith("#") || line.StartsWith("[") || string.IsNullOrEmpty(line))
                            continue;
                        // The split is at the first '=', so a value may itself contain '='. A line
                        // that starts with '=' gives index 0 and is skipped, like a line with no
                        // '='.
                        int eqIndex = line.IndexOf('=');
                        // Example: "a=b=c" gives eqIndex 1, key "a" and value "b=c".
                        if (eqIndex > 0)
                        {
                            // The key is trimmed again because spaces may sit before the '='. "X =
                            // 5" would otherwise give the key "X " and miss every lookup below.
                            string key = line.Substring(0, eqIndex).Trim();
                            // Substring(eqIndex + 1) stays valid when '=' is the last character
                            // and returns an empty string in that case.
                            string value = line.Substring(eqIndex + 1).Trim();
                            // A key that appears more than once keeps the value from its last
                            // line. Keys are matched exactly and case-sensitively against the
                            // names below.
                            parsedParams[key] = value;
                        }
                    }
                    // Registers are written in the order of the blocks below, not in the order the
                    // file lists them. A parameter missing from the file leaves that register
                    // untouched on the drive.
                    int writeCount = 0;
                    // The TryParse result is part of the condition here. A value that is not a
                    // number, or that is outside 0..65535, skips this block entirely and leaves
                    // RS485_Addr and register 120 as they were.
                    if (parsedParams.ContainsKey("站号") && ushort.TryParse(parsedParams["站号"], out ushort addr))
                    {
                        // The new station number is sent to the drive at the current slaveID.
                        // Every later write in this import also goes to that same slaveID.
                        RS485_Addr = addr;
                        // The parsed value is kept in RS485_Addr as well as sent, so the window's
                        // copy matches what the drive received even though slaveID is not
                        // switched.
                        modbusSerialMaster.WriteSingleRegister(slaveID, 120, RS485_Addr);
                        // writeCount counts executed blocks. This single-register write adds 1,
                        // the same as the 32-bit blocks that send two words.
                        writeCount++;
                    }
                    // A uint is used here because a value such as 115200 does not fit into one
                    // 16-bit register. It accepts 0..4294967295.
                    if (parsedParams.ContainsKey("RS485波特率"))
                    {
                        // The parsed value lands in the RS485_Baudrate field itself, so the window
                        // keeps the imported value after the write.
                        uint.TryParse(parsedParams["RS485波特率"], out RS485_Baudrate);
                        // Shift binds tighter than &, so this is (x >> 16) & 0xFFFF. The high word
                        // goes in the lower register address. Example: 115200 = 0x0001C200 gives
                        // writetemp2[0] = 0x0001 and writetemp2[1] = 0xC200.
                        writetemp2[0] = (ushort)(RS485_Baudrate >> 16 & 0xFFFF);
                        // The mask keeps the low 16 bits. Example: 115200 & 0xFFFF = 0xC200, which
                        // is 49664.
                        writetemp2[1] = (ushort)(RS485_Baudrate & 0xFFFF);
                        // writetemp2 is shared by every 32-bit block. Both words are refilled
                        // right before each write, so no block depends on what an earlier block
                        // left there.
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 122, writetemp2);
                        // A single WriteMultipleRegisters request carries both words, starting at
                        // register 122, so the drive receives the high and low halves together.
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("485断线检测时间"))
                    {
                        // Bus_Check_Time is a ushort, so the accepted text range is 0..65535. It
                        // is sent as one register at 254.
                        ushort.TryParse(parsedParams["485断线检测时间"], out Bus_Check_Time);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 254, Bus_Check_Time);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("电流环比例增益"))
                    {
                        ushort.TryParse(parsedParams["电流环比例增益"], out kcp);
                        // kcp goes to register 140 and kci, in the next block, to 141. The two
                        // gains occupy consecutive single registers.
                        modbusSerialMaster.WriteSingleRegister(slaveID, 140, kcp);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("电流环积分增益"))
                    {
                        ushort.TryParse(parsedParams["电流环积分增益"], out kci);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 141, kci);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("电流环积分限制"))
                    {
                        // kci_sum_limit is a uint, so >> 16 is a logical shift and no sign bits
                        // enter the high word. Example: 4294967295 becomes 0xFFFF and 0xFFFF.
                        uint.TryParse(parsedParams["电流环积分限制"], out kci_sum_limit);
                        writetemp2[0] = (ushort)(kci_sum_limit >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(kci_sum_limit & 0xFFFF);
                        // This pair starts at 144 and is sent before the Ilim pair at 142 further
                        // down, because the sending order follows the blocks, not the addresses.
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 144, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("电流环输出滤波"))
                    {
                        ushort.TryParse(parsedParams["电流环输出滤波"], out current_out_lpf_a);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 147, current_out_lpf_a);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("最大电流限制"))
                    {
                        uint.TryParse(parsedParams["最大电流限制"], out Ilim);
                        writetemp2[0] = (ushort)(Ilim >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(Ilim & 0xFFFF);
                        // Ilim starts at 142, between kci at 141 and the integral-limit pair at
                        // 144, yet it is the last of this group to be sent.
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 142, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("速度环比例增益"))
                    {
                        ushort.TryParse(parsedParams["速度环比例增益"], out kvp);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 150, kvp);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("速度环积分增益"))
                    {
                        ushort.TryParse(parsedParams["速度环积分增益"], out kvi);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 151, kvi);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("速度环积分限制"))
                    {
                        // kvi_sum_limit uses the same layout as the current-loop limit: a uint,
                        // high word first, here starting at 152.
                        uint.TryParse(parsedParams["速度环积分限制"], out kvi_sum_limit);
                        writetemp2[0] = (ushort)(kvi_sum_limit >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(kvi_sum_limit & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 152, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("速度反馈滤波"))
                    {
                        ushort.TryParse(parsedParams["速度反馈滤波"], out speed_in_lpf_a);
                        // speed_in_lpf_a at 154 and speed_out_lpf_a at 159 are separate single
                        // registers. The 32-bit vel_limit pair at 157 lies between them by
                        // address.
                        modbusSerialMaster.WriteSingleRegister(slaveID, 154, speed_in_lpf_a);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("速度环输出滤波"))
                    {
                        ushort.TryParse(parsedParams["速度环输出滤波"], out speed_out_lpf_a);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 159, speed_out_lpf_a);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("最大速度限制"))
                    {
                        uint.TryParse(parsedParams["最大速度限制"], out vel_limit);
                        writetemp2[0] = (ushort)(vel_limit >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(vel_limit & 0xFFFF);
                        // vel_limit is a uint pair starting at 157, so it accepts 0..4294967295
                        // but no negative text.
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 157, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("位置环比例增益"))
                    {
                        ushort.TryParse(parsedParams["位置环比例增益"], out kpp);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 160, kpp);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("位置环积分增益"))
                    {
                        ushort.TryParse(parsedParams["位置环积分增益"], out kpi);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 161, kpi);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("位置环积分限制"))
                    {
                        uint.TryParse(parsedParams["位置环积分限制"], out kpi_sum_limit);
                        writetemp2[0] = (ushort)(kpi_sum_limit >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(kpi_sum_limit & 0xFFFF);
                        // The kpi_sum_limit pair starts at 162. position_ff at 164 is sent two
                        // blocks later, after the filter at 167.
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 162, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("位置环输出滤波"))
                    {
                        ushort.TryParse(parsedParams["位置环输出滤波"], out position_out_lpf_a);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 167, position_out_lpf_a);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("位置环前馈"))
                    {
                        ushort.TryParse(parsedParams["位置环前馈"], out position_ff);
                        // position_ff is a ushort sent alone to 164.
                        modbusSerialMaster.WriteSingleRegister(slaveID, 164, position_ff);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("速度到窗口"))
                    {
                        // Signed 32-bit values use the same high-then-low split in two's
                        // complement. Example: -2 gives 0xFFFF then 0xFFFE, which the drive has to
                        // read back as a signed value.
                        int.TryParse(parsedParams["速度到窗口"], out speed_reach_window);
                        // For an int, >> 16 is an arithmetic shift, so a negative value fills the
                        // high word with sign bits before the mask. Example: -2 >> 16 is -1, and
                        // -1 & 0xFFFF is 0xFFFF.
                        writetemp2[0] = (ushort)(speed_reach_window >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(speed_reach_window & 0xFFFF);
                        // speed_reach_window starts at 273, and its time value follows as a single
                        // register at 275.
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 273, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("速度到时间窗口"))
                    {
                        ushort.TryParse(parsedParams["速度到时间窗口"], out speed_reach_time);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 275, speed_reach_time);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("位置到窗口"))
                    {
                        // position_reach_window uses the same signed split. Example: 100000 =
                        // 0x000186A0 gives 0x0001 and then 0x86A0, starting at 280.
                        int.TryParse(parsedParams["位置到窗口"], out position_reach_window);
                        writetemp2[0] = (ushort)(position_reach_window >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(position_reach_window & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 280, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("位置到时间窗口"))
                    {
                        // position_reach_time is a ushort sent alone to 282.
                        ushort.TryParse(parsedParams["位置到时间窗口"], out position_reach_time);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 282, position_reach_time);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("零速窗口"))
                    {
                        // The zero_speed_window pair starts at 276. It is sent after the 275
                        // register above and before its own time value at 278.
                        int.TryParse(parsedParams["零速窗口"], out zero_speed_window);
                        writetemp2[0] = (ushort)(zero_speed_window >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(zero_speed_window & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 276, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("零速时间窗口"))
                    {
                        ushort.TryParse(parsedParams["零速时间窗口"], out zero_speed_time);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 278, zero_speed_time);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("位置超差窗口"))
                    {
                        // following_error_window starts at 168, right after position_out_lpf_a at
                        // 167 by address, but it is sent much later in this sequence.
                        int.TryParse(parsedParams["位置超差窗口"], out following_error_window);
                        writetemp2[0] = (ushort)(following_error_window >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(following_error_window & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 168, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("电机型号"))
                    {
                        // motor_code is a ushort sent alone to 180.
                        ushort.TryParse(parsedParams["电机型号"], out motor_code);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 180, motor_code);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("反馈类型"))
                    {
                        ushort.TryParse(parsedParams["反馈类型"], out feedback_type);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 240, feedback_type);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("编码器分辨率"))
                    {
                        // feedback_resolution is parsed as an int and sent as two words. Example:
                        // 131072 = 0x00020000 gives 0x0002 and then 0x0000, starting at 182.
                        int.TryParse(parsedParams["编码器分辨率"], out feedback_resolution);
                        writetemp2[0] = (ushort)(feedback_resolution >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(feedback_resolution & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 182, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("电机极对数"))
                    {
                        // poles_num at 181 is sent only after the pair at 182, because block order
                        // decides the sequence, not address order.
                        ushort.TryParse(parsedParams["电机极对数"], out poles_num);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 181, poles_num);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("励磁模式"))
                    {
                        // The short is cast to ushort, which keeps the 16-bit pattern. Example: -1
                        // is sent as 65535 (0xFFFF).
                        short.TryParse(parsedParams["励磁模式"], out commutation_mode);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 184, (ushort)commutation_mode);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("励磁电流"))
                    {
                        // commutation_current is a signed int pair starting at 186, so negative
                        // text is accepted and sent in two's complement.
                        int.TryParse(parsedParams["励磁电流"], out commutation_current);
                        writetemp2[0] = (ushort)(commutation_current >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(commutation_current & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 186, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("编码器偏移"))
                    {
                        // tamagawa_offset is a short, so the accepted text range is -32768..32767.
                        // Example: -100 is sent as 65436 after the cast.
                        short.TryParse(parsedParams["编码器偏移"], out tamagawa_offset);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 188, (ushort)tamagawa_offset);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("编码器方向"))
                    {
                        // tamagawa_dir goes to 189, right after the offset at 188.
                        short.TryParse(parsedParams["编码器方向"], out tamagawa_dir);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 189, (ushort)tamagawa_dir);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("相位方向"))
                    {
                        // phase_dir at 198 and vel_dir at 199 are shorts, and each is cast to its
                        // 16-bit pattern in the same way.
                        short.TryParse(parsedParams["相位方向"], out phase_dir);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 198, (ushort)phase_dir);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("速度方向"))
                    {
                        short.TryParse(parsedParams["速度方向"], out vel_dir);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 199, (ushort)vel_dir);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("电机额定电流"))
                    {
                        // The three motor values that follow are int pairs starting at 200, 202
                        // and 204, and they are sent in that address order.
                        int.TryParse(parsedParams["电机额定电流"], out motor_rated_current);
                        writetemp2[0] = (ushort)(motor_rated_current >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(motor_rated_current & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 200, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("电流峰值电流"))
                    {
                        int.TryParse(parsedParams["电流峰值电流"], out motor_peak_current);
                        writetemp2[0] = (ushort)(motor_peak_current >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(motor_peak_current & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 202, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("电机过载时间"))
                    {
                        int.TryParse(parsedParams["电机过载时间"], out motor_overload_time);
                        writetemp2[0] = (ushort)(motor_overload_time >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(motor_overload_time & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 204, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("位置偏移"))
                    {
                        // pos_offset is a signed int pair starting at 231.
                        int.TryParse(parsedParams["位置偏移"], out pos_offset);
                        writetemp2[0] = (ushort)(pos_offset >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(pos_offset & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 231, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("原点模式"))
                    {
                        // homing_method goes to 241. The direction at 242 and the polarity at 243
                        // are sent only after the speed and acceleration pairs at 244 and 246.
                        short.TryParse(parsedParams["原点模式"], out homing_method);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 241, (ushort)homing_method);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("找原点速度"))
                    {
                        // homing_speed and homing_acce are parsed as int, so negative text is
                        // accepted and sent in two's complement.
                        int.TryParse(parsedParams["找原点速度"], out homing_speed);
                        writetemp2[0] = (ushort)(homing_speed >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(homing_speed & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 244, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("找原点加速度"))
                    {
                        int.TryParse(parsedParams["找原点加速度"], out homing_acce);
                        writetemp2[0] = (ushort)(homing_acce >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(homing_acce & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 246, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("找原点方向"))
                    {
                        short.TryParse(parsedParams["找原点方向"], out homing_dir);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 242, (ushort)homing_dir);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("原点信号极性"))
                    {
                        short.TryParse(parsedParams["原点信号极性"], out homing_signal_polarity);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 243, (ushort)homing_signal_polarity);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("原点偏移"))
                    {
                        // homing_offset is a signed int pair starting at 248.
                        int.TryParse(parsedParams["原点偏移"], out homing_offset);
                        writetemp2[0] = (ushort)(homing_offset >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(homing_offset & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 248, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("低压报警点"))
                    {
                        // under_voltage goes to 251, and over_voltage, in the next block, goes to
                        // 250, so this pair is sent in descending address order.
                        ushort.TryParse(parsedParams["低压报警点"], out under_voltage);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 251, under_voltage);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("高压报警点"))
                    {
                        ushort.TryParse(parsedParams["高压报警点"], out over_voltage);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 250, over_voltage);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("刹车电阻电压"))
                    {
                        // chop_voltage goes to 252 and over_temperature to 253. Bus_Check_Time,
                        // already sent near the top, is at 254.
                        ushort.TryParse(parsedParams["刹车电阻电压"], out chop_voltage);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 252, chop_voltage);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("过温报警点"))
                    {
                        ushort.TryParse(parsedParams["过温报警点"], out over_temperature);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 253, over_temperature);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("正向时间"))
                    {
                        // The two times are uint pairs starting at 170 and 172. The targets that
                        // follow are int pairs starting at 174 and 176, so only the targets accept
                        // negative text.
                        uint.TryParse(parsedParams["正向时间"], out auto_reverse_p_time);
                        writetemp2[0] = (ushort)(auto_reverse_p_time >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(auto_reverse_p_time & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 170, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("反向时间"))
                    {
                        uint.TryParse(parsedParams["反向时间"], out auto_reverse_n_time);
                        writetemp2[0] = (ushort)(auto_reverse_n_time >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(auto_reverse_n_time & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 172, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("正向目标值"))
                    {
                        int.TryParse(parsedParams["正向目标值"], out auto_p_pos);
                        writetemp2[0] = (ushort)(auto_p_pos >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(auto_p_pos & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 174, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("反向目标值"))
                    {
                        int.TryParse(parsedParams["反向目标值"], out auto_n_pos);
                        writetemp2[0] = (ushort)(auto_n_pos >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(auto_n_pos & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 176, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("上电使能"))
                    {
                        // auto_switch_on is a ushort sent alone to 178.
                        ushort.TryParse(parsedParams["上电使能"], out auto_switch_on);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 178, auto_switch_on);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("梯形速度"))
                    {
                        // The three profile values are uint pairs starting at 222, 224 and 226,
                        // and they are sent in that address order.
                        uint.TryParse(parsedParams["梯形速度"], out profile_speed);
                        writetemp2[0] = (ushort)(profile_speed >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(profile_speed & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 222, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("梯形加速度"))
                    {
                        uint.TryParse(parsedParams["梯形加速度"], out profile_acce);
                        writetemp2[0] = (ushort)(profile_acce >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(profile_acce & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 224, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("梯形减速度"))
                    {
                        uint.TryParse(parsedParams["梯形减速度"], out profile_dece);
                        writetemp2[0] = (ushort)(profile_dece >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(profile_dece & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 226, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("齿轮前脉冲"))
                    {
                        // pluse_num_beforegear starts at register 70, the lowest address in this
                        // import, yet it is sent near the end.
                        int.TryParse(parsedParams["齿轮前脉冲"], out pluse_num_beforegear);
                        writetemp2[0] = (ushort)(pluse_num_beforegear >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(pluse_num_beforegear & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 70, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("电子齿轮分子"))
                    {
                        // gear_factor_a starts at 210 and gear_factor_b at 212. Both are signed
                        // int pairs and are sent one after the other.
                        int.TryParse(parsedParams["电子齿轮分子"], out gear_factor_a);
                        writetemp2[0] = (ushort)(gear_factor_a >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(gear_factor_a & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 210, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("电子齿轮分母"))
                    {
                        int.TryParse(parsedParams["电子齿轮分母"], out gear_factor_b);
                        writetemp2[0] = (ushort)(gear_factor_b >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(gear_factor_b & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 212, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("最大输入电压速度"))
                    {
                        // AIN1_MAX_Speed is a signed int pair starting at 214.
                        int.TryParse(parsedParams["最大输入电压速度"], out AIN1_MAX_Speed);
                        writetemp2[0] = (ushort)(AIN1_MAX_Speed >> 16 & 0xFFFF);
                        writetemp2[1] = (ushort)(AIN1_MAX_Speed & 0xFFFF);
                        modbusSerialMaster.WriteMultipleRegisters(slaveID, 214, writetemp2);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DIN1功能"))
                    {
                        // The eight DIN function registers run from 290 to 297, one per input, and
                        // are followed by DIN_polarity at 298 and DOUT_polarity at 299.
                        ushort.TryParse(parsedParams["DIN1功能"], out DIN1_funtion);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 290, DIN1_funtion);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DIN2功能"))
                    {
                        ushort.TryParse(parsedParams["DIN2功能"], out DIN2_funtion);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 291, DIN2_funtion);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DIN3功能"))
                    {
                        ushort.TryParse(parsedParams["DIN3功能"], out DIN3_funtion);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 292, DIN3_funtion);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DIN4功能"))
                    {
                        ushort.TryParse(parsedParams["DIN4功能"], out DIN4_funtion);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 293, DIN4_funtion);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DIN5功能"))
                    {
                        ushort.TryParse(parsedParams["DIN5功能"], out DIN5_funtion);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 294, DIN5_funtion);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DIN6功能"))
                    {
                        ushort.TryParse(parsedParams["DIN6功能"], out DIN6_funtion);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 295, DIN6_funtion);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DIN7功能"))
                    {
                        ushort.TryParse(parsedParams["DIN7功能"], out DIN7_funtion);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 296, DIN7_funtion);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DIN8功能"))
                    {
                        ushort.TryParse(parsedParams["DIN8功能"], out DIN8_funtion);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 297, DIN8_funtion);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DIN极性"))
                    {
                        ushort.TryParse(parsedParams["DIN极性"], out DIN_polarity);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 298, DIN_polarity);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DOUT极性"))
                    {
                        ushort.TryParse(parsedParams["DOUT极性"], out DOUT_polarity);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 299, DOUT_polarity);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DOUT1功能"))
                    {
                        // The DOUT function registers run from 305 to 308. Registers 300 to 304
                        // are not touched by this import.
                        ushort.TryParse(parsedParams["DOUT1功能"], out DOUT1_funtion);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 305, DOUT1_funtion);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DOUT2功能"))
                    {
                        ushort.TryParse(parsedParams["DOUT2功能"], out DOUT2_funtion);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 306, DOUT2_funtion);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DOUT3功能"))
                    {
                        ushort.TryParse(parsedParams["DOUT3功能"], out DOUT3_funtion);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 307, DOUT3_funtion);
                        writeCount++;
                    }
                    if (parsedParams.ContainsKey("DOUT4功能"))
                    {
                        ushort.TryParse(parsedParams["DOUT4功能"], out DOUT4_funtion);
                        modbusSerialMaster.WriteSingleRegister(slaveID, 308, DOUT4_funtion);
                        writeCount++;
                    }
                    /////////////////////////速度段批量 INT32/////////////////////////
                    for (int i = 0; i < 16; i++)
                    {
                        // Keys run from 速度段0 to 速度段15. The index is not zero-padded, so a key such
                        // as "速度段01" never matches.
                        string key = $"速度段{i}";
                        // A segment is written only when its key exists and the value parses as
                        // int. A segment that fails to parse is skipped and not counted.
                        if (parsedParams.ContainsKey(key) && int.TryParse(parsedParams[key], out int v))
                        {
                            // Example: segment 3 with value 70000 (0x00011170) writes 0x0001 to
                            // register 420 and 0x1170 to register 421.
                            ushort sh = (ushort)((v >> 16) & 0xFFFF), sl = (ushort)(v & 0xFFFF);
                            // Segment i starts at register 414 + 2i. Example: segment 0 uses 414
                            // and 415, and segment 15 uses 444 and 445, just before the position
                            // segments at 446.
                            modbusSerialMaster.WriteSingleRegister(slaveID, (ushort)(414 + i * 2), sh);
                            // Each word goes out as its own WriteSingleRegister request, so until
                            // this second request arrives the drive holds the new high word next
                            // to the old low word.
                            modbusSerialMaster.WriteSingleRegister(slaveID, (ushort)(414 + i * 2 + 1), sl);
                            // Segments add 2 per entry, one per register, while every named block
                            // adds 1. The total shown at the end therefore mixes parameters and
                            // registers.
                            writeCount += 2;
                        }
                    }
                    /////////////////////////位置段批量 INT32/////////////////////////
                    for (int i = 0; i < 16; i++)
                    {
                        // The keys follow the same scheme as the speed segments, from 位置段0 to
                        // 位置段15.
                        string key = $"位置段{i}";
                        if (parsedParams.ContainsKey(key) && int.TryParse(parsedParams[key], out int v))
                        {
                            // v is an int, so a negative target such as -1 gives 0xFFFF for both
                            // words.
                            ushort pp_h = (ushort)((v >> 16) & 0xFFFF);
                            ushort pp_l = (ushort)(v & 0xFFFF);
                            // Segment i starts at register 446 + 2i. Example: segment 15 uses 476
                            // and 477.
                            modbusSerialMaster.WriteSingleRegister(slaveID, (ushort)(446 + i * 2), pp_h);
                            modbusSerialMaster.WriteSingleRegister(slaveID, (ushort)(446 + i * 2 + 1), pp_l);
                            // Each parsed segment adds two to writeCount. With all 16 keys present
                            // and valid, this loop adds 32.
                            writeCount += 2;
                        }
                    }
                    // Nothing in this method issues a store command. The message leaves storing to
                    // the user through the separate button.
                    Information($"参数导入完成！共写入 {writeCount} 个参数。请点击'存储参数'保存到Flash。");
                }
                catch (Exception ex)
                {
                    // ex.Message may come from reading the file or from a serial or Modbus write.
                    // The alert does not say how many registers were written before the failure.
                    Alert("导入失败：" + ex.Message);
                }
            }
        }
        /////////////////////////对象字典功能实现（关键）/////////////////////////
        //打开对象字典/写对象字典窗体
        private void ObjectDictButton_Click(object sender, RoutedEventArgs e)
        {
            // The try covers both construction and Show, so a failure in the dictionary window's
            // constructor is reported here instead of escaping the click handler.
            try
            {
                // The window gets the same port, master and station ID as this window, so both
                // talk over one connection. The instance is not kept in a field, so every click
                // opens another window.
                ObjectDictionaryWindow objectDictWindow = new ObjectDictionaryWindow(serialPort, modbusSerialMaster, slaveID);
                // Show returns at once, so this window stays usable while the new one is open, and
                // both can send requests over the shared connection.
                objectDictWindow.Show();
            }
            catch (Exception ex)
            {
                Alert("对象字典窗口打开失败：" + ex.Message);
            }
        }

        /////////////////////////多轴控制：外部串口调用接口/////////////////////////
        public bool IsPortOpen => serialPort.IsOpen;

        /// <summary>
        /// Entry point for other windows to connect this window's port to a given port name, baud
        /// rate and station.
        /// </summary>
        public bool OpenPortExternal(string portName, int baudRate, byte station)
        {
            // slaveID is set before the port is opened. It stays changed even when opening fails
            // and the method returns false.
            slaveID = station;
            // ret becomes true only after every step, through the status labels, has completed
            // without throwing.
            bool ret = false;
            try
            {
                // The port is configured before Open because these settings are applied to a
                // closed port.
                ConfigurePort(portName, baudRate);
                // Open throws when the port cannot be opened, for example when it is held
                // elsewhere or the name is invalid. The catch turns that into an alert and a false
                // result.
                serialPort.Open();
                // Clearing both buffers right after opening drops stale bytes. Otherwise leftover
                // bytes could be taken as the start of the first Modbus reply.
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
                // The labels change only after Open and both discards succeed, so a failed open
                // leaves the previous status text in place.
                ConnectionStatusText.Text = "● 已连接";
                // Green marks the connected state; ClosePortExternal sets the red counterpart.
                ConnectionStatusText.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(76, 175, 80));
                commStatusText.Text = "通信: 就绪";
                ret = true;
            }
            catch (Exception ex) { Alert("打开串口失败：" + ex.Message); }
            // Failures are reported to the user here and show up to the caller only as false.
            return ret;
        }

        /// <summary>
        /// Entry point for other windows to close the shared port and reset this window's status
        /// display.
        /// </summary>
        public bool ClosePortExternal()
        {
            // ret starts false, so an exception from any step, including stopping the timer, makes
            // the method return false.
            bool ret = false;
            try
            {
                // The timer is stopped before the port closes. Otherwise a pending tick could try
                // to poll a port that is already closed.
                StopAutoSendDataTimer();
                // ClosePort's own result is passed straight through as this method's return value.
                ret = ClosePort();
                // The status is set to disconnected whenever ClosePort returns without throwing,
                // even if it returned false.
                ConnectionStatusText.Text = "● 未连接";
                ConnectionStatusText.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(255, 85, 85));
                // The communication label goes back to the placeholder text it shows when nothing
                // is connected.
                commStatusText.Text = "通信: --";
            }
            catch (Exception ex) { Alert(ex.Message); }
            // true only when ClosePort reported success. An exception gives an alert and false.
            return ret;
        }

        // 打开独立的螺丝刀窗口，并隐藏主控制窗口
        private void OpenScrewDriverWindow()
        {
            // One screwdriver window is created and then reused. A second call shows the existing
            // window again instead of building a new one.
            if (_screwDriverWindow == null)
            {
                // The two callbacks let the screwdriver window pause and resume this window's
                // background refresh. Passing this gives it a way back to the main window.
                _screwDriverWindow = new ScrewDriverWindow(
                    serialPort, modbusSerialMaster, slaveID,
                    () => PauseBackgroundDataRefresh(),
                    () => ResumeBackgroundDataRefresh(),
                    this);
                // Show is called only when the window is first created. Later calls go through
                // ShowAsMain on the same instance.
                _screwDriverWindow.Show();
            }
            else
            {
                // ShowAsMain is called on the window created earlier, and the constructor
                // arguments are not passed to it again.
                _screwDriverWindow.ShowAsMain();
            }
            // The main window is hidden, not closed, so it and its port stay alive while the
            // screwdriver window is in use.
            this.Hide();
        }
    }
}
