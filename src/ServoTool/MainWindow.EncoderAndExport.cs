/*
 * Event handlers on the main window that drive a servo over the shared Modbus master,
 * `modbusSerialMaster` and `slaveID`. They start the drive's automatic encoder-offset routine and
 * poll its status on a background task, send encoder zero and auto-align commands, write a 32-bit
 * value as two registers, and request an EEPROM store. The export handler sends no Modbus
 * requests. It writes values already held in fields and in `readOD` to a UTF-8 text file. Errors
 * are reported through `MessageBox`, `Alert` or `Information`.
 */
using Modbus.Device;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.IO.Ports;
using System.Text;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace ServoTool
{
    public partial class MainWindow
    {
        // -------------------------------常用功能区-----------------------
        #region
        // ========== 自动找编码器偏移模块 ==========
        private void AutoEncOffsetButton_Click(object sender, RoutedEventArgs e)
        {
            // Guard clause: without a master and an open port, the register write below would
            // throw, so the handler prompts and returns before sending anything.
            if (modbusSerialMaster == null || serialPort == null || !serialPort.IsOpen)
            {
                MessageBox.Show("请先连接驱动器");
                return;
            }
            try
            {
                modbusSerialMaster.WriteSingleRegister(slaveID, 483, 1);  // 写0x01E3触发自动找编码器偏移
                // MessageBox.Show is modal, so the polling task below starts only after the user
                // closes this dialog.
                MessageBox.Show("已开始自动找编码器偏移，请观察电机动作...\n（励磁锁定→抖动→读取位置→写入偏移）", "自动找编码器偏移");
                // Polling runs off the UI thread so the window stays responsive during the wait.
                // Every UI call inside the task goes back to the window's thread through
                // Dispatcher.Invoke.
                System.Threading.Tasks.Task.Run(() =>
                {
                    // Each pass sleeps 100 ms before reading, so 150 passes give roughly 15 s plus
                    // the time the reads themselves take. Running out of passes falls through to
                    // the timeout message after the loop.
                    for (int i = 0; i < 150; i++)   // 最多等15秒
                    {
                        System.Threading.Thread.Sleep(100);
                        // A failed read on one pass is swallowed by the empty catch, and the loop
                        // simply tries again on the next pass.
                        try
                        {
                            ushort[] st = modbusSerialMaster.ReadHoldingRegisters(slaveID, 484, 2);  // 0x01E4 状态 / 0x01E5 结果
                            if (st != null && st.Length >= 2)
                            {
                                var st2 = st;
                                // Status is tested before the result word, so a status of 1
                                // reports success whatever the result word holds.
                                if (st2[0] == 1)     // 已完成
                                {
                                    this.Dispatcher.Invoke(() => MessageBox.Show("完成编码器偏移设置！"));
                                    return;
                                }
                                else if (st2[1] == 0)  // 结果=0，失败
                                {
                                    // On any pass where status is not 1 and the result word is 0,
                                    // the loop ends with the failure message. Here the two words
                                    // at 486 are joined high word first into a signed int, e.g.
                                    // {0x0001, 0x0002} gives 65538 and {0xFFFF, 0xFFFF} gives -1.
                                    ushort[] deltas = modbusSerialMaster.ReadHoldingRegisters(slaveID, 486, 2);
                                    int delta = (deltas != null && deltas.Length >= 2)
                                        ? ((int)deltas[0] << 16) | deltas[1]
                                        : 0;
                                    // Per the message built below, these three words are the
                                    // pole-pair count followed by the resolution as high and low
                                    // words.
                                    ushort[] res = modbusSerialMaster.ReadHoldingRegisters(slaveID, 181, 3);
                                    string range = "";
                                    // Requiring res[0] > 0 keeps the range division from dividing
                                    // by zero; otherwise the message simply omits the range hint.
                                    if (res != null && res.Length >= 3 && res[0] > 0)
                                    {
                                        // Worked example: res = {4, 2, 0} gives 131072 units, and
                                        // the hint shows 131072/20 = 6553 to 131072/12 = 10922
                                        // counts, using integer division.
                                        int resUnits = res[1] * 65536 + res[2];
                                        range = $"\n当前 {res[0]} 对极/{resUnits} 分辨率，合理位移约 {resUnits / (5 * res[0])}~{resUnits / (3 * res[0])} counts。";
                                    }
                                    // Invoke blocks the background task until the user dismisses
                                    // the box, and the return below then ends polling.
                                    this.Dispatcher.Invoke(() => MessageBox.Show(
                                        $"编码器偏移学习未完成：换相位移校验未通过。\n实测位移 = {delta} counts。{range}\n请检查极对数、分辨率、励磁电流，并卸除负载后重试。"));
                                    return;
                                }
                            }
                        }
                        catch { }
                    }
                    // 如果循环结束还没结果
                    this.Dispatcher.Invoke(() => MessageBox.Show("正在找编码器偏移...（超时未完成，请检查电机是否动作）"));
                });
            }
            catch (Exception ex)
            {
                // This catch sees only exceptions from the trigger write and the first dialog;
                // anything thrown inside the task never reaches it.
                MessageBox.Show("触发失败: " + ex.Message);
            }
        }

        /// <summary>
        /// This handler and the auto-align handler share command register 0x0051 and differ only in
        /// the value written: 1 here, 2 there.
        /// </summary>
        private void Set_encoder_zero_Button_Click(object sender, RoutedEventArgs e)
        {
            ushort address = 0x0051;

            try
            {
                // There is no connection check, so a null master or closed port surfaces as an
                // exception that is shown through Alert.
                modbusSerialMaster.WriteSingleRegister(slaveID, address, 0x0001);
            }
            catch (Exception exe)
            {
                Alert(exe.Message);
            }
        }

        /// <summary>
        /// Same register as the zero handler, but the value 2 selects the align command.
        /// </summary>
        private void Encoder_Auto_Alin_Button_Click(object sender, RoutedEventArgs e)
        {
            ushort address = 0x0051;

            try
            {
                modbusSerialMaster.WriteSingleRegister(slaveID, address, 0x0002);
            }
            catch (Exception exe)
            {
                Alert(exe.Message);
            }
        }

        /// <summary>
        /// Acts only on the Return key; every other key passes through untouched.
        /// </summary>
        private void readwrite3TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ushort address = 0x003E;
            if (e.Key == Key.Return)
            {
                // The parse result is not checked. TryParse sets w_target_Iq to 0 on failure, so
                // non-numeric text writes 0 to the drive.
                Int32.TryParse(readwrite3TextBox.Text, out w_target_Iq);
                try
                {
                    address = 0x0040;
                    ushort[] value = new ushort[2];
                    // The value is split high word first, e.g. -100 (0xFFFFFF9C) becomes {0xFFFF,
                    // 0xFF9C}.
                    value[0] = (ushort)(w_target_Iq >> 16);
                    value[1] = (ushort)(w_target_Iq);
                    // The high word goes to 0x0040 and the low word to 0x0041 in a single
                    // multi-register write.
                    modbusSerialMaster.WriteMultipleRegisters(slaveID, address, value);
                }
                catch (Exception exe)
                {
                    Alert(exe.Message);
                }
            }
        }

        //控制参数写EEPROM
        private void Store1Button_Click(object sender, RoutedEventArgs e)
        {
            ushort address = 0x000A;
            try
            {
                // Writing 1 to 0x000A issues the store request the section comment refers to.
                modbusSerialMaster.WriteSingleRegister(slaveID, address, 0x0001);
                // The button label changes only after the write returns without an exception.
                Store1Button.Content = "存储中";
            }
            catch (Exception exe)
            {
                Alert(exe.Message);
            }
        }

        // 导出参数到文件
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the port state is checked; the exported values come from fields already in
            // memory, not from fresh reads.
            if (!serialPort.IsOpen)
            {
                Alert("请先打开串口连接到驱动器！");
                return;
            }

            // 让用户选择保存位置
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "文本文件 (*.txt)|*.txt|所有文件 (*.*)|*.*";
            saveFileDialog.DefaultExt = "txt";
            // The default file name carries the current local time in yyyyMMdd_HHmmss form, so
            // repeated exports get distinct names.
            saveFileDialog.FileName = "ServoParams_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";

            // ShowDialog returns bool?, and comparing with true treats both cancel (false) and
            // null as "do nothing".
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // Output is INI-like: lines starting with # form a header, [name] lines open
                    // sections, and each entry is key=value text from the field's ToString.
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    // 文件头
                    sb.AppendLine("# ==========================================");
                    sb.AppendLine("# 伺服驱动器参数配置文件");
                    sb.AppendLine("# 导出时间: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    sb.AppendLine("# ==========================================");
                    sb.AppendLine();

                    // ========== 通讯参数 ==========
                    sb.AppendLine("[通讯参数]");
                    // Entries within each section are written in a fixed order, so files from the
                    // same build line up field for field.
                    sb.AppendLine($"站号={RS485_Addr}");
                    sb.AppendLine($"RS485波特率={RS485_Baudrate}");
                    sb.AppendLine($"485断线检测时间={Bus_Check_Time}");
                    sb.AppendLine();

                    // ========== 控制参数 ==========
                    sb.AppendLine("[控制参数]");
                    sb.AppendLine($"电流环比例增益={kcp}");
                    sb.AppendLine($"电流环积分增益={kci}");
                    sb.AppendLine($"电流环积分限制={kci_sum_limit}");
                    sb.AppendLine($"电流环输出滤波={current_out_lpf_a}");
                    sb.AppendLine($"最大电流限制={Ilim}");
                    sb.AppendLine($"速度环比例增益={kvp}");
                    sb.AppendLine($"速度环积分增益={kvi}");
                    sb.AppendLine($"速度环积分限制={kvi_sum_limit}");
                    sb.AppendLine($"速度反馈滤波={speed_in_lpf_a}");
                    sb.AppendLine($"速度环输出滤波={speed_out_lpf_a}");
                    sb.AppendLine($"最大速度限制={vel_limit}");
                    sb.AppendLine($"位置环比例增益={kpp}");
                    sb.AppendLine($"位置环积分增益={kpi}");
                    sb.AppendLine($"位置环积分限制={kpi_sum_limit}");
                    sb.AppendLine($"位置环输出滤波={position_out_lpf_a}");
                    sb.AppendLine($"位置环前馈={position_ff}");
                    sb.AppendLine($"速度到窗口={speed_reach_window}");
                    sb.AppendLine($"速度到时间窗口={speed_reach_time}");
                    sb.AppendLine($"位置到窗口={position_reach_window}");
                    sb.AppendLine($"位置到时间窗口={position_reach_time}");
                    sb.AppendLine($"零速窗口={zero_speed_window}");
                    sb.AppendLine($"零速时间窗口={zero_speed_time}");
                    sb.AppendLine($"位置超差窗口={following_error_window}");
                    sb.AppendLine();

                    // ========== 电机参数 ==========
                    sb.AppendLine("[电机参数]");
                    sb.AppendLine($"电机型号={motor_code}");
                    sb.AppendLine($"反馈类型={feedback_type}");
                    sb.AppendLine($"编码器分辨率={feedback_resolution}");
                    sb.AppendLine($"电机极对数={poles_num}");
                    sb.AppendLine($"励磁模式={commutation_mode}");
                    sb.AppendLine($"励磁电流={commutation_current}");
                    sb.AppendLine($"编码器偏移={tamagawa_offset}");
                    sb.AppendLine($"编码器方向={tamagawa_dir}");
                    sb.AppendLine($"相位方向={phase_dir}");
                    sb.AppendLine($"速度方向={vel_dir}");
                    sb.AppendLine($"电机额定电流={motor_rated_current}");
                    sb.AppendLine($"电流峰值电流={motor_peak_current}");
                    sb.AppendLine($"电机过载时间={motor_overload_time}");
                    sb.AppendLine($"位置偏移={pos_offset}");
                    sb.AppendLine();

                    // ========== 原点设置 ==========
                    sb.AppendLine("[原点设置]");
                    sb.AppendLine($"原点模式={homing_method}");
                    sb.AppendLine($"找原点速度={homing_speed}");
                    sb.AppendLine($"找原点加速度={homing_acce}");
                    sb.AppendLine($"找原点方向={homing_dir}");
                    sb.AppendLine($"原点信号极性={homing_signal_polarity}");
                    sb.AppendLine($"原点偏移={homing_offset}");
                    sb.AppendLine();

                    // ========== 保护设置 ==========
                    sb.AppendLine("[保护设置]");
                    sb.AppendLine($"低压报警点={under_voltage}");
                    sb.AppendLine($"高压报警点={over_voltage}");
                    sb.AppendLine($"刹车电阻电压={chop_voltage}");
                    sb.AppendLine($"过温报警点={over_temperature}");
                    sb.AppendLine();

                    // ========== 自动控制 ==========
                    sb.AppendLine("[自动控制]");
                    sb.AppendLine($"正向时间={auto_reverse_p_time}");
                    sb.AppendLine($"反向时间={auto_reverse_n_time}");
                    sb.AppendLine($"正向目标值={auto_p_pos}");
                    sb.AppendLine($"反向目标值={auto_n_pos}");
                    sb.AppendLine($"上电使能={auto_switch_on}");
                    sb.AppendLine();

                    // ========== 梯形参数 ==========
                    sb.AppendLine("[梯形参数]");
                    sb.AppendLine($"梯形速度={profile_speed}");
                    sb.AppendLine($"梯形加速度={profile_acce}");
                    sb.AppendLine($"梯形减速度={profile_dece}");
                    sb.AppendLine();

                    // ========== 电子齿轮 ==========
                    sb.AppendLine("[电子齿轮]");
                    sb.AppendLine($"齿轮前脉冲={pluse_num_beforegear}");
                    sb.AppendLine($"电子齿轮分子={gear_factor_a}");
                    sb.AppendLine($"电子齿轮分母={gear_factor_b}");
                    sb.AppendLine();

                    // ========== 模拟量控制 ==========
                    sb.AppendLine("[模拟量控制]");
                    sb.AppendLine($"最大输入电压速度={AIN1_MAX_Speed}");
                    sb.AppendLine();

                    // ========== IO配置 ==========
                    sb.AppendLine("[IO配置]");
                    sb.AppendLine($"DIN1功能={DIN1_funtion}");
                    sb.AppendLine($"DIN2功能={DIN2_funtion}");
                    sb.AppendLine($"DIN3功能={DIN3_funtion}");
                    sb.AppendLine($"DIN4功能={DIN4_funtion}");
                    sb.AppendLine($"DIN5功能={DIN5_funtion}");
                    sb.AppendLine($"DIN6功能={DIN6_funtion}");
                    sb.AppendLine($"DIN7功能={DIN7_funtion}");
                    sb.AppendLine($"DIN8功能={DIN8_funtion}");
                    sb.AppendLine($"DOUT1功能={DOUT1_funtion}");
                    sb.AppendLine($"DOUT2功能={DOUT2_funtion}");
                    sb.AppendLine($"DOUT3功能={DOUT3_funtion}");
                    sb.AppendLine($"DOUT4功能={DOUT4_funtion}");
                    sb.AppendLine($"DIN极性={DIN_polarity}");
                    sb.AppendLine($"DOUT极性={DOUT_polarity}");
                    sb.AppendLine();

                    // ========== 速度段预设值 ==========
                    sb.AppendLine("// 多段速度预设值 (s32)");
                    for (int i = 0; i < 16; i++)
                    {
                        // Each preset is two readOD words, high first: index 414 + 2i and the one
                        // after, so i = 3 reads 420 and 421. The loop covers indices 414 to 445.
                        int val = readOD[414 + i * 2] * 65536 + readOD[414 + i * 2 + 1];
                        sb.AppendLine($"速度段{i}={val}");
                    }
                    sb.AppendLine();

                    // ========== 位置段预设值 ==========
                    sb.AppendLine("// 多段位置预设值 (s32)");
                    for (int i = 0; i < 16; i++)
                    {
                        // Same pairing as the speed presets, starting at 446 and covering indices
                        // 446 to 477.
                        int val = readOD[446 + i * 2] * 65536 + readOD[446 + i * 2 + 1];
                        sb.AppendLine($"位置段{i}={val}");
                    }
                    sb.AppendLine();

                    // 写入文件
                    System.IO.File.WriteAllText(saveFileDialog.FileName, sb.ToString(), System.Text.Encoding.UTF8);
                    // The success message is shown only after the write returns, so it never
                    // appears for a partially built file.
                    Information("参数导出成功：" + saveFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    // Catches failures from building the text, such as a readOD index out of
                    // range, as well as I/O errors, and reports them without leaving a file half
                    // written by this call.
                    Alert("导出失败：" + ex.Message);
                }
            }
        }
        #endregion
    }
}
