/*
 * Polls a servo drive over Modbus and mirrors its holding registers into the readOD array, indexed
 * by register address, so that later code can read any register by its number. ReadAllData fetches
 * fast-changing status blocks on every call and the configuration blocks only on every twelfth
 * call. It then decodes the cached words into drive fields and refreshes the window, skipping any
 * box the user is editing. WriteControlData packs the control text boxes into the same register
 * layout starting at 60. UpdateDebugMonitor shows any cached register as a 16-bit or 32-bit value,
 * both during each poll and when Enter is pressed.
 */
using Modbus.Device;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;

namespace ServoTool
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs one poll cycle: bus reads first, then decoding of readOD into fields, then UI
        /// refresh. Fields filled from the slow blocks keep the values of the last slow read
        /// between those reads. The error bits, the encoder alarm bits and the direction label all
        /// depend on this decoding.
        /// </summary>
        private void ReadAllData()
        {
            // Reads cnt consecutive holding registers from slaveID starting at addr; any Modbus
            // exception propagates to the caller of ReadAllData.
            void ReadBlock(ushort addr, ushort cnt)
            {
                ushort[] res = modbusSerialMaster.ReadHoldingRegisters(slaveID, addr, cnt);
                // Each word lands at readOD[addr + i], so array index equals register address;
                // reading 80 registers from 30 fills indices 30 to 109.
                for (int i = 0; i < cnt; i++) readOD[addr + i] = res[i];
            }

            // These three blocks are read on every call, so status, diagnostics and the store flag
            // stay current.
            ReadBlock(30, 80);   // Bus, Physical, Special Func, OD1
            ReadBlock(922, 16);  // Diag block
            ReadBlock(10, 1);    // Store Flag

            // Once the drive reports a zero store flag, the store button label is set back to its
            // default text.
            if (readOD[10] == 0) Store1Button.Content = "存储参数";

            // Post-increment means the first call, with the counter at 0, also reads the slow
            // blocks; after that they are read on calls 13, 25 and so on.
            if (_staticReadCounter++ % 12 == 0)
            {
                ReadBlock(120, 20);  // Net
                ReadBlock(140, 120); // Pids, DIN, DOUT
                ReadBlock(260, 40);  // OD2
                ReadBlock(305, 4);   // OD3
                ReadBlock(414, 64);  // Special Func 2
                ReadBlock(88, 7);    // Alarms, temp
            }

            // Bus layer / hardware
            device_temperature = readOD[30];
            vbus_voltage = readOD[31];
            motor_temperature = readOD[32];
            // 32-bit values are stored high word first: a high word of 0x0001 and a low word of
            // 0x86A0 give 65536 + 34464 = 100000. The product is int arithmetic, so in the default
            // unchecked context a high word of 0xFFFF wraps negative; 0xFFFF:0xFFFF yields -1.
            Iq_real = (readOD[40] * 65536) + readOD[41];
            Speed_real = (readOD[42] * 65536) + readOD[43];
            Pos_actual = (readOD[44] * 65536) + readOD[45];
            Din_state = readOD[48];
            Dout_state = readOD[49];
            // The 65536u literal makes this uint arithmetic, so the 32-bit error word never goes
            // negative; only its low 16 bits drive the checkboxes further down.
            Error_State = readOD[50] * 65536u + readOD[51];
            DIR_State = readOD[55];
            int load_rate_accumlation = 0;

            // Accumulated load from registers 56 and 57; it is divided by the value from 257 and
            // 258 further down to form the load percentage.
            load_rate_accumlation = readOD[56] * 65536 + readOD[57];
            var avg_rate_interval = readOD[58];

            var avg_interval_count = readOD[59];


            // Casting to short turns register values above 0x7FFF into negatives, e.g. 0xFFFF
            // becomes -1.
            operation_mode = (short)readOD[60];
            control_word = (short)readOD[62];
            status_word = readOD[63];
            target_Iq = readOD[64] * 65536 + readOD[65];
            target_speed = readOD[66] * 65536 + readOD[67];
            target_position = readOD[68] * 65536 + readOD[69];
            Iq_demand = readOD[74] * 65536 + readOD[75];
            speed_demand = readOD[76] * 65536 + readOD[77];
            position_demand = readOD[78] * 65536 + readOD[79];


            // 硬件功能层
            set_tamagawa_zero = readOD[81];
            tamagawa_angle_32 = readOD[82] * 65536 + readOD[83];
            multi_turn = (short)readOD[84];
            ALMC = readOD[86];
            ENID = readOD[87];
            step_phase = (short)readOD[88];
            // Registers 206 and 207 come from the slow 140 to 259 block, so they change only on
            // every twelfth call.
            tamagawa_single_turn_bit = readOD[206];
            shift_bit = readOD[207];
            // The int sum is reinterpreted as uint, so a version or serial whose high word is
            // 0x8000 or more shows as a large positive number.
            software_version = (uint)(readOD[100] * 65536 + readOD[101]);
            serial_number = (uint)(readOD[102] * 65536 + readOD[103]);

            // 网络设置
            RS485_Addr = readOD[120];
            // RS-485 address and baud rate come from the slow 120 to 139 block.
            RS485_Baudrate = (uint)(readOD[122] * 65536 + readOD[123]);


            // 参数层OD2
            kcp = readOD[140];
            kci = readOD[141];
            kci_sum_limit = (uint)(readOD[144] * 65536 + readOD[145]);
            Ilim = (uint)(readOD[142] * 65536 + readOD[143]);
            current_out_lpf_a = readOD[147];

            kvp = readOD[150];
            kvi = readOD[151];
            kvi_sum_limit = (uint)(readOD[152] * 65536 + readOD[153]);
            vel_limit = (uint)(readOD[157] * 65536 + readOD[158]);
            speed_in_lpf_a = readOD[154];
            speed_out_lpf_a = readOD[159];

            kpp = readOD[160];
            kpi = readOD[161];
            kpi_sum_limit = (uint)(readOD[162] * 65536 + readOD[163]);
            position_ff = readOD[164];
            position_in_lpf_a = readOD[166];
            position_out_lpf_a = readOD[167];

            profile_speed = (uint)(readOD[222] * 65536 + readOD[223]);
            profile_acce = (uint)(readOD[224] * 65536 + readOD[225]);
            profile_dece = (uint)(readOD[226] * 65536 + readOD[227]);
            searching_speed = (readOD[228] * 65536 + readOD[229]);

            homing_current = readOD[238] * 65536 + readOD[239];
            homing_method = (short)readOD[241];
            homing_dir = (short)readOD[242];
            homing_signal_polarity = (short)readOD[243];
            homing_speed = readOD[244] * 65536 + readOD[245];
            homing_acce = readOD[246] * 65536 + readOD[247];
            homing_offset = readOD[248] * 65536 + readOD[249];

            //自动往复功能
            auto_reverse_p_time = (uint)(readOD[170] * 65536 + readOD[171]);
            auto_reverse_n_time = (uint)(readOD[172] * 65536 + readOD[173]);
            auto_p_pos = (readOD[174] * 65536 + readOD[175]);
            auto_n_pos = (readOD[176] * 65536 + readOD[177]);
            auto_switch_on = readOD[178];

            //电机参数
            motor_code = readOD[180];
            poles_num = readOD[181];
            feedback_resolution = readOD[182] * 65536 + readOD[183];
            commutation_mode = (short)readOD[184];
            commutation_time = (short)readOD[185];
            commutation_current = readOD[186] * 65536 + readOD[187];
            tamagawa_offset = (short)readOD[188];
            tamagawa_dir = (short)readOD[189];
            phase_dir = (short)readOD[198];
            vel_dir = (short)readOD[199];
            motor_rated_current = readOD[200] * 65536 + readOD[201];
            motor_peak_current = readOD[202] * 65536 + readOD[203];
            motor_overload_time = readOD[204] * 65536 + readOD[205];

            //齿轮比
            gear_factor_a = readOD[210] * 65536 + readOD[211];
            gear_factor_b = readOD[212] * 65536 + readOD[213];

            //pluse input
            pluse_num_beforegear = readOD[70] * 65536 + readOD[71];

            //AIN11
            AIN11_ADC_Value = readOD[72];
            AIN11_Voltage = readOD[73];


            //AIN1_MAX_Speed
            AIN1_MAX_Speed = readOD[214] * 65536 + readOD[215];

            //position zero offset
            pos_offset = readOD[231] * 65536 + readOD[232];
            feedback_type = readOD[240];



            //Hardware parameters
            over_voltage = readOD[250];
            under_voltage = readOD[251];
            chop_voltage = readOD[252];
            over_temperature = readOD[253];

            Bus_Check_Time = readOD[254];
            var bus_check_flag = readOD[256];
            var ENC_CRC_LOST_count = readOD[259];

            var vbus_high_check_flag = readOD[257] * 65536 + readOD[258];
            var bus_check_ena = readOD[260];
            var enc_fail_flag = readOD[261];


            //Speed reach window
            speed_reach_window = readOD[273] * 65536 + readOD[274];
            speed_reach_time = readOD[275];


            //zero speed window
            zero_speed_window = readOD[276] * 65536 + readOD[277];
            zero_speed_time = readOD[278];

            fw_enable = readOD[233];

            //following error window
            following_error_window = readOD[168] * 65536 + readOD[169];

            position_reach_window = readOD[280] * 65536 + readOD[281];
            position_reach_time = readOD[282];


            //DIN pin function
            DIN1_funtion = readOD[290];
            DIN2_funtion = readOD[291];
            DIN3_funtion = readOD[292];
            DIN4_funtion = readOD[293];
            DIN5_funtion = readOD[294];
            DIN6_funtion = readOD[295];
            DIN7_funtion = readOD[296];
            DIN8_funtion = readOD[297];
            DIN_polarity = readOD[298];
            DOUT_polarity = readOD[299];


            //DOUT pin function
            DOUT1_funtion = readOD[305];
            DOUT2_funtion = readOD[306];
            DOUT3_funtion = readOD[307];
            DOUT4_funtion = readOD[308];


            // Picks the target whose sign matches the active mode and labels the reverse button
            // forward for zero or positive, reverse for negative. Modes 1 and 7 use
            // target_position, 2, 3, 20 and 22 use target_speed, and 4 uses target_Iq. Any other
            // mode leaves the label as it was.
            switch (operation_mode)
            {
                case 1:
                    {
                        if (target_position >= 0)
                        {
                            ReverButton.Content = "正向";
                        }
                        else
                        {
                            ReverButton.Content = "反向";
                        }
                        break;
                    }
                case 2:
                    {
                        if (target_speed >= 0)
                        {
                            ReverButton.Content = "正向";
                        }
                        else
                        {
                            ReverButton.Content = "反向";
                        }
                        break;
                    }
                case 3:
                    {
                        if (target_speed >= 0)
                        {
                            ReverButton.Content = "正向";
                        }
                        else
                        {
                            ReverButton.Content = "反向";
                        }
                        break;
                    }
                case 4:
                    {
                        if (target_Iq >= 0)
                        {
                            ReverButton.Content = "正向";
                        }
                        else
                        {
                            ReverButton.Content = "反向";
                        }
                        break;
                    }
                // Modes 5 and 6 have no signed target here, so the button keeps its previous
                // label.
                case 5:
                    {
                        break;
                    }
                case 6:
                    {
                        break;
                    }
                case 7:
                    {
                        if (target_position >= 0)
                        {
                            ReverButton.Content = "正向";
                        }
                        else
                        {
                            ReverButton.Content = "反向";
                        }
                        break;
                    }
                case 20:
                    {
                        if (target_speed >= 0)
                        {
                            ReverButton.Content = "正向";
                        }
                        else
                        {
                            ReverButton.Content = "反向";
                        }
                        break;
                    }
                case 22:
                    {
                        if (target_speed >= 0)
                        {
                            ReverButton.Content = "正向";
                        }
                        else
                        {
                            ReverButton.Content = "反向";
                        }
                        break;
                    }


            }


            AnalogADCValue_TextBox.Text = AIN11_ADC_Value.ToString();
            AnalogVoltage_TextBox.Text = AIN11_Voltage.ToString();
            double port = double.Parse(readOD[1].ToString());
            // Boxes are written only when they lack keyboard focus, so the poll does not overwrite
            // a value the user is typing.
            if (!RS485ID.IsKeyboardFocused) RS485ID.Text = RS485_Addr.ToString();
            if (!RS485Baudrate.IsKeyboardFocused) RS485Baudrate.Text = RS485_Baudrate.ToString();
            if (!_485_Bus_Check_Time.IsKeyboardFocused) _485_Bus_Check_Time.Text = Bus_Check_Time.ToString();
            if (!FWversionTextBox.IsKeyboardFocused) FWversionTextBox.Text = software_version.ToString();

            // X4 pads to at least four hex digits; a uint above 0xFFFF prints more digits, e.g.
            // 0x10000 shows as 0x10000.
            ErrorStateHexText.Text = "0x" + Error_State.ToString("X4");
            if (Error_State != 0) ErrorStateHexText.Foreground = Brushes.Red;
            else ErrorStateHexText.Foreground = Brushes.Green;

            // ==========================================
            // 刷新 FOC 诊断状态面板
            // ==========================================
            ushort diagReason = readOD[922];
            // Registers 922 and 923 hold the ADC and encoder diagnostic codes; both come from the
            // 922 to 937 block read on every call.
            ushort diagEncSubReason = readOD[923];

            // 刷新编码器诊断原因
            string encReasonStr = DecodeEncReason(diagEncSubReason);
            EncDiagReasonText.Text = encReasonStr;
            // A zero code means no fault and is shown grey; any other code is shown red next to
            // its decoded text.
            EncDiagReasonText.Foreground = diagEncSubReason == 0 ? Brushes.Gray : Brushes.Red;

            // 刷新 ADC 诊断原因
            string adcReasonStr = DecodeAdcReason(diagReason);
            AdcDiagReasonText.Text = adcReasonStr;
            AdcDiagReasonText.Foreground = diagReason == 0 ? Brushes.Gray : Brushes.Red;

            // 刷新编码器通讯错误计数
            EncCrcCountText.Text = "CRC错:" + readOD[934].ToString();
            EncLostCountText.Text = "丢帧:" + readOD[935].ToString();

            // 刷新采样计数与环频
            uint seqCount = (uint)(readOD[936] * 65536 + readOD[937]);
            // Only the last five digits of the 32-bit sample counter are shown, e.g. 1234567
            // displays as 34567.
            AdcSeqCountText.Text = "采样:" + (seqCount % 100000).ToString();
            CtrlRateText.Text = "环频:" + readOD[94].ToString() + "Hz";

            // Each of the sixteen low bits of Error_State mirrors one checkbox, from bit 0 (drive
            // fault) to bit 15; higher bits have no checkbox.
            if (((Error_State >> 0) & 1) == 0) DrvFault.IsChecked = false;
            else DrvFault.IsChecked = true;

            if (((Error_State >> 1) & 1) == 0) ADCError.IsChecked = false;
            else ADCError.IsChecked = true;

            if (((Error_State >> 2) & 1) == 0) UndefBit2.IsChecked = false;
            else UndefBit2.IsChecked = true;

            if (((Error_State >> 3) & 1) == 0) Encoder_error.IsChecked = false;
            else Encoder_error.IsChecked = true;

            if (((Error_State >> 4) & 1) == 0) HallError.IsChecked = false;
            else HallError.IsChecked = true;

            if (((Error_State >> 5) & 1) == 0) CommutationError.IsChecked = false;
            else CommutationError.IsChecked = true;

            if (((Error_State >> 6) & 1) == 0) FollowingError.IsChecked = false;
            else FollowingError.IsChecked = true;

            if (((Error_State >> 7) & 1) == 0) UndefBit7.IsChecked = false;
            else UndefBit7.IsChecked = true;

            if (((Error_State >> 8) & 1) == 0) VoltageLow.IsChecked = false;
            else VoltageLow.IsChecked = true;

            if (((Error_State >> 9) & 1) == 0) VoltageHigh.IsChecked = false;
            else VoltageHigh.IsChecked = true;

            if (((Error_State >> 10) & 1) == 0) OverTemperature.IsChecked = false;
            else OverTemperature.IsChecked = true;

            if (((Error_State >> 11) & 1) == 0) OverCurrent.IsChecked = false;
            else OverCurrent.IsChecked = true;

            if (((Error_State >> 12) & 1) == 0) OverLoad.IsChecked = false;
            else OverLoad.IsChecked = true;

            if (((Error_State >> 13) & 1) == 0) BusError.IsChecked = false;
            else BusError.IsChecked = true;

            if (((Error_State >> 14) & 1) == 0) UndefBit14.IsChecked = false;
            else UndefBit14.IsChecked = true;

            if (((Error_State >> 15) & 1) == 0) UndefBit15.IsChecked = false;
            else UndefBit15.IsChecked = true;

            // Current and speed arrive scaled by 1000, voltage and temperature by 10: Iq_real 1500
            // shows 1.5, vbus_voltage 245 shows 24.5.
            float f1 = Iq_real / 1000.0f;
            read1TextBox.Text = f1.ToString();
            float f2 = Speed_real / 1000.0f;
            read2TextBox.Text = f2.ToString();
            read3TextBox.Text = Pos_actual.ToString();
            float f4 = vbus_voltage / 10.0f;
            read4TextBox.Text = f4.ToString();
            float f5 = device_temperature / 10.0f;
            read5TextBox.Text = f5.ToString();
            // Float division, so a zero divisor gives Infinity or NaN rather than throwing; 500
            // over 1000 gives 50.
            Load_Rate = load_rate_accumlation * 100.0f / vbus_high_check_flag;
            read6TextBox.Text = Load_Rate.ToString();
            read7TextBox.Text = Error_State.ToString("X4");
            read8TextBox.Text = status_word.ToString("X4");
            float f9 = Iq_demand / 1000.0f;
            read9TextBox.Text = f9.ToString();
            float f10 = speed_demand / 1000.0f;
            read10TextBox.Text = f10.ToString();
            read11TextBox.Text = position_demand.ToString();



            // 刷新调试监视面板
            UpdateDebugMonitor();

            // These control fields share their text boxes with WriteControlData, which parses them
            // back; the focus guard keeps user input until it is sent.
            if (!readwrite1TextBox.IsKeyboardFocused) readwrite1TextBox.Text = operation_mode.ToString();
            if (!readwrite2TextBox.IsKeyboardFocused) readwrite2TextBox.Text = control_word.ToString("X4");
            if (!readwrite3TextBox.IsKeyboardFocused) readwrite3TextBox.Text = target_Iq.ToString();
            if (!readwrite4TextBox.IsKeyboardFocused) readwrite4TextBox.Text = target_speed.ToString();
            if (!readwrite5TextBox.IsKeyboardFocused) readwrite5TextBox.Text = target_position.ToString();
            if (!readwrite6TextBox.IsKeyboardFocused) readwrite6TextBox.Text = profile_speed.ToString();
            if (!readwrite7TextBox.IsKeyboardFocused) readwrite7TextBox.Text = profile_acce.ToString();
            if (!readwrite8TextBox.IsKeyboardFocused) readwrite8TextBox.Text = profile_dece.ToString();

            // Skipped while the drop-down is open so the poll does not change a selection in
            // progress. Drive modes map to list positions, e.g. mode 7 selects index 2 and mode 0
            // selects index 6.
            if (!OperationSelectComboBox.IsDropDownOpen)
            {
                switch (operation_mode)
                {
                    case 0:
                        OperationSelectComboBox.SelectedIndex = 6;
                        break;
                    case 1:
                        OperationSelectComboBox.SelectedIndex = 3;
                        break;
                    case 2:
                        OperationSelectComboBox.SelectedIndex = 0;
                        break;
                    case 3:
                        OperationSelectComboBox.SelectedIndex = 1;
                        break;
                    case 4:
                        OperationSelectComboBox.SelectedIndex = 4;
                        break;
                    case 5:
                        OperationSelectComboBox.SelectedIndex = 5;
                        break;
                    case 6:
                        OperationSelectComboBox.SelectedIndex = 7;
                        break;
                    case 7:
                        OperationSelectComboBox.SelectedIndex = 2;
                        break;
                    // Any unlisted mode, including 20 and 22, falls back to index 0, the same
                    // entry as mode 2.
                    default:
                        OperationSelectComboBox.SelectedIndex = 0;
                        break;
                }
            }

            if (!parameter1TextBox.IsKeyboardFocused) parameter1TextBox.Text = kcp.ToString();
            if (!parameter2TextBox.IsKeyboardFocused) parameter2TextBox.Text = kci.ToString();
            if (!parameter3TextBox.IsKeyboardFocused) parameter3TextBox.Text = kci_sum_limit.ToString();
            if (!parameter4TextBox.IsKeyboardFocused) parameter4TextBox.Text = Ilim.ToString();
            if (!parameter5TextBox.IsKeyboardFocused) parameter5TextBox.Text = kvp.ToString();
            if (!parameter6TextBox.IsKeyboardFocused) parameter6TextBox.Text = kvi.ToString();
            if (!parameter7TextBox.IsKeyboardFocused) parameter7TextBox.Text = kvi_sum_limit.ToString();
            if (!parameter8TextBox.IsKeyboardFocused) parameter8TextBox.Text = speed_in_lpf_a.ToString();
            if (!parameter9TextBox.IsKeyboardFocused) parameter9TextBox.Text = searching_speed.ToString();
            if (!parameter10TextBox.IsKeyboardFocused) parameter10TextBox.Text = speed_out_lpf_a.ToString();
            if (!parameter11TextBox.IsKeyboardFocused) parameter11TextBox.Text = vel_limit.ToString();
            if (!parameter12TextBox.IsKeyboardFocused) parameter12TextBox.Text = kpp.ToString();
            if (!parameter13TextBox.IsKeyboardFocused) parameter13TextBox.Text = kpi.ToString();
            if (!parameter14TextBox.IsKeyboardFocused) parameter14TextBox.Text = position_reach_window.ToString();
            if (!parameter15TextBox.IsKeyboardFocused) parameter15TextBox.Text = position_reach_time.ToString();
            if (!parameter16TextBox.IsKeyboardFocused) parameter16TextBox.Text = following_error_window.ToString();
            if (!speedReachWindowTextBox.IsKeyboardFocused) speedReachWindowTextBox.Text = speed_reach_window.ToString();
            if (!parameter17TextBox.IsKeyboardFocused) parameter17TextBox.Text = speed_reach_time.ToString();
            if (!parameter18TextBox.IsKeyboardFocused) parameter18TextBox.Text = zero_speed_window.ToString();
            if (!parameter19TextBox.IsKeyboardFocused) parameter19TextBox.Text = zero_speed_time.ToString();
            if (!parameter20TextBox.IsKeyboardFocused) parameter20TextBox.Text = fw_enable.ToString();


            //自动往复功能
            if (!autorever1TextBox.IsKeyboardFocused) autorever1TextBox.Text = auto_reverse_p_time.ToString();
            if (!autorever2TextBox.IsKeyboardFocused) autorever2TextBox.Text = auto_reverse_n_time.ToString();
            if (!autorever3TextBox.IsKeyboardFocused) autorever3TextBox.Text = auto_p_pos.ToString();
            if (!autorever4TextBox.IsKeyboardFocused) autorever4TextBox.Text = auto_n_pos.ToString();
            if (!autorever5TextBox.IsKeyboardFocused) autorever5TextBox.Text = auto_switch_on.ToString();



            //电机参数
            if (!Mparameter1TextBox.IsKeyboardFocused) Mparameter1TextBox.Text = motor_code.ToString();
            if (!Mparameter2TextBox.IsKeyboardFocused) Mparameter2TextBox.Text = feedback_type.ToString();
            if (!Mparameter3TextBox.IsKeyboardFocused) Mparameter3TextBox.Text = feedback_resolution.ToString();
            if (!Mparameter4TextBox.IsKeyboardFocused) Mparameter4TextBox.Text = poles_num.ToString();
            if (!Mparameter5TextBox.IsKeyboardFocused) Mparameter5TextBox.Text = commutation_mode.ToString();
            if (!Mparameter6TextBox.IsKeyboardFocused) Mparameter6TextBox.Text = motor_rated_current.ToString();
            if (!Mparameter7TextBox.IsKeyboardFocused) Mparameter7TextBox.Text = motor_peak_current.ToString();
            if (!Mparameter8TextBox.IsKeyboardFocused) Mparameter8TextBox.Text = phase_dir.ToString();
            if (!Mparameter9TextBox.IsKeyboardFocused) Mparameter9TextBox.Text = commutation_current.ToString();
            if (!Mparameter10TextBox.IsKeyboardFocused) Mparameter10TextBox.Text = tamagawa_offset.ToString();
            if (!Mparameter11TextBox.IsKeyboardFocused) Mparameter11TextBox.Text = tamagawa_dir.ToString();
            if (!Mparameter12TextBox.IsKeyboardFocused) Mparameter12TextBox.Text = pos_offset.ToString();
            if (!Mparameter13TextBox.IsKeyboardFocused) Mparameter13TextBox.Text = vel_dir.ToString();

            if (!Hparameter1TextBox.IsKeyboardFocused) Hparameter1TextBox.Text = homing_method.ToString();
            if (!Hparameter2TextBox.IsKeyboardFocused) Hparameter2TextBox.Text = homing_speed.ToString();
            if (!Hparameter3TextBox.IsKeyboardFocused) Hparameter3TextBox.Text = homing_acce.ToString();
            if (!Hparameter4TextBox.IsKeyboardFocused) Hparameter4TextBox.Text = homing_dir.ToString();
            if (!Hparameter5TextBox.IsKeyboardFocused) Hparameter5TextBox.Text = homing_signal_polarity.ToString();
            if (!Hparameter6TextBox.IsKeyboardFocused) Hparameter6TextBox.Text = homing_offset.ToString();
            if (!Homing_Current_TextBox.IsKeyboardFocused) Homing_Current_TextBox.Text = homing_current.ToString();



            //齿轮比
            if (!gear_factor_a_TextBox.IsKeyboardFocused) gear_factor_a_TextBox.Text = gear_factor_a.ToString();
            if (!gear_factor_b_TextBox.IsKeyboardFocused) gear_factor_b_TextBox.Text = gear_factor_b.ToString();

            //pulse
            pluse_num_beforegear_TextBox.Text = pluse_num_beforegear.ToString();


            //AIN1_MAX_Speed
            if (!AIN1_MAX_Speed_TextBox.IsKeyboardFocused) AIN1_MAX_Speed_TextBox.Text = AIN1_MAX_Speed.ToString();

            if (!SinglePosition_TextBox.IsKeyboardFocused) SinglePosition_TextBox.Text = tamagawa_angle_32.ToString();

            if (!MultiTurn_TextBox.IsKeyboardFocused) MultiTurn_TextBox.Text = multi_turn.ToString();

            if (!ENID_TextBox.IsKeyboardFocused) ENID_TextBox.Text = ENID.ToString();

            if (!Single_turn_bit_TextBox.IsKeyboardFocused) Single_turn_bit_TextBox.Text = tamagawa_single_turn_bit.ToString();

            if (!Right_shift_bit_TextBox.IsKeyboardFocused) Right_shift_bit_TextBox.Text = shift_bit.ToString();


            //Hardware parameters
            tamagawa_single_turn_bit = readOD[206];
            shift_bit = readOD[207];


            if (!ALMC_TextBox.IsKeyboardFocused) ALMC_TextBox.Text = ALMC.ToString();
            // ALMC is the encoder alarm word; each checkbox is set when any bit of its mask is
            // set.
            if ((ALMC & THRESH_VALUE) == 0) Battery_Voltage_Low.IsChecked = false;
            else Battery_Voltage_Low.IsChecked = true;


            if ((ALMC & 0x40) == 0) Battery_Error.IsChecked = false;
            else Battery_Error.IsChecked = true;

            // Mask 0x24 covers two bits, so either one marks the encoder data error.
            if ((ALMC & 0x24) == 0) ENC_Data_Error.IsChecked = false;
            else ENC_Data_Error.IsChecked = true;

            if ((ALMC & 0x01) == 0) ENC_Over_Speed.IsChecked = false;
            else ENC_Over_Speed.IsChecked = true;

            float f11 = motor_temperature / 10.0f;
            Motor_Temp_TextBox.Text = f11.ToString();


            if (!CUversion_TextBox.IsKeyboardFocused) CUversion_TextBox.Text = serial_number.ToString();

            if (!under_voltage_TextBox.IsKeyboardFocused) under_voltage_TextBox.Text = under_voltage.ToString();

            if (!over_voltage_TextBox.IsKeyboardFocused) over_voltage_TextBox.Text = over_voltage.ToString();

            if (!chop_voltage_TextBox.IsKeyboardFocused) chop_voltage_TextBox.Text = chop_voltage.ToString();

            if (!over_temperature_TextBox.IsKeyboardFocused) over_temperature_TextBox.Text = over_temperature.ToString();

        }
        /// <summary>
        /// Sends the control boxes to registers 60 onward in the layout ReadAllData decodes:
        /// writetemp[i] goes to register 60 + i. Mode goes to 60, the control word to 62, and
        /// target current, speed and position to 64/65, 66/67 and 68/69. The whole writetemp array
        /// is written in one request, so indices this method does not set are sent with whatever
        /// they already hold.
        /// </summary>
        private void WriteControlData()
        {
            ushort staAddr = 40;
            staAddr = 0 + 60;
            // A failed parse sets the out value to 0, so an empty or invalid box sends 0 for that
            // field.
            short.TryParse(readwrite1TextBox.Text, out w_operation_mode);
            // The control word box is read as hex without a prefix, matching the X4 display: 000F
            // parses to 15.
            short.TryParse(readwrite2TextBox.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out w_control_word);
            int.TryParse(readwrite3TextBox.Text, out w_target_Iq);
            int.TryParse(readwrite4TextBox.Text, out w_target_speed);
            int.TryParse(readwrite5TextBox.Text, out w_target_position);
            writetemp[0] = (ushort)w_operation_mode;
            writetemp[2] = (ushort)w_control_word;
            // The high word is taken by arithmetic shift and the low word by remainder cast to
            // ushort, which give the same bits for negatives: -1 becomes 0xFFFF and 0xFFFF, and
            // -65536 becomes 0xFFFF and 0x0000.
            writetemp[4] = (ushort)(w_target_Iq >> 16);
            writetemp[5] = (ushort)(w_target_Iq % 65536);
            writetemp[6] = (ushort)(w_target_speed >> 16);
            writetemp[7] = (ushort)(w_target_speed % 65536);
            writetemp[8] = (ushort)(w_target_position >> 16);
            writetemp[9] = (ushort)(w_target_position % 65536);
            modbusSerialMaster.WriteMultipleRegisters(slaveID, staAddr, writetemp);
        }

        /// <summary>
        /// Fills four watch slots from the cached readOD, so it shows the last polled values and
        /// does no bus traffic. Addresses must parse as ushort and be below 500, or the slot is
        /// left unchanged. Any exception is swallowed so a bad slot does not stop the poll that
        /// calls this method.
        /// </summary>
        private void UpdateDebugMonitor()
        {
            try
            {
                ushort addr;
                if (ushort.TryParse(DebugAddr1TB.Text, out addr) && addr < 500)
                {
                    // Type index 1 shows a 32-bit value from addr (high) and addr + 1 (low). At
                    // address 499 the second word is out of range, so the slot falls back to
                    // 16-bit.
                    if (DebugType1CB.SelectedIndex == 1 && addr + 1 < 500)
                    {
                        // The int shift puts the high word in the sign bit: 0xFFFF and 0xFFFE give
                        // -65536 | 65534 = -2.
                        int v32 = (readOD[addr] << 16) | readOD[addr + 1];
                        if (!DebugVal1TB.IsKeyboardFocused) DebugVal1TB.Text = v32.ToString();
                    }
                    else
                    {
                        // Any other type shows the single register as signed 16-bit, so 0xFFFF
                        // displays as -1.
                        if (!DebugVal1TB.IsKeyboardFocused) DebugVal1TB.Text = ((short)readOD[addr]).ToString();
                    }
                }

                if (ushort.TryParse(DebugAddr2TB.Text, out addr) && addr < 500)
                {
                    if (DebugType2CB.SelectedIndex == 1 && addr + 1 < 500)
                    {
                        int v32 = (readOD[addr] << 16) | readOD[addr + 1];
                        if (!DebugVal2TB.IsKeyboardFocused) DebugVal2TB.Text = v32.ToString();
                    }
                    else
                    {
                        if (!DebugVal2TB.IsKeyboardFocused) DebugVal2TB.Text = ((short)readOD[addr]).ToString();
                    }
                }

                if (ushort.TryParse(DebugAddr3TB.Text, out addr) && addr < 500)
                {
                    if (DebugType3CB.SelectedIndex == 1 && addr + 1 < 500)
                    {
                        int v32 = (readOD[addr] << 16) | readOD[addr + 1];
                        if (!DebugVal3TB.IsKeyboardFocused) DebugVal3TB.Text = v32.ToString();
                    }
                    else
                    {
                        if (!DebugVal3TB.IsKeyboardFocused) DebugVal3TB.Text = ((short)readOD[addr]).ToString();
                    }
                }

                if (ushort.TryParse(DebugAddr4TB.Text, out addr) && addr < 500)
                {
                    if (DebugType4CB.SelectedIndex == 1 && addr + 1 < 500)
                    {
                        int v32 = (readOD[addr] << 16) | readOD[addr + 1];
                        if (!DebugVal4TB.IsKeyboardFocused) DebugVal4TB.Text = v32.ToString();
                    }
                    else
                    {
                        if (!DebugVal4TB.IsKeyboardFocused) DebugVal4TB.Text = ((short)readOD[addr]).ToString();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Pressing Enter in an address box refreshes the watch values at once from the cached
        /// registers, without waiting for the next poll.
        /// </summary>
        private void DebugAddrTB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UpdateDebugMonitor();
            }
        }
    }
}
