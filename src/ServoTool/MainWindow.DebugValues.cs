/*
 * Writes a debug value to the Modbus slave when Enter is pressed in one of four value boxes, using
 * that row's address box and type combo box. Addresses must be below 500. Type index 1 sends a
 * 32-bit value as two registers, and every other type sends one 16-bit register. Unparsable input
 * is ignored, and write exceptions are shown through Alert.
 */
using Modbus.Device;
using OxyPlot;
using OxyPlot.Series;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace ServoTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private void DebugValTB_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Return triggers a write, so partially typed values are never sent.
            if (e.Key != System.Windows.Input.Key.Return)
                return;
            try
            {
                // 获取发生变化的文本框
                TextBox changedTB = sender as TextBox;
                if (changedTB == null)
                    return;

                // 根据文本框获取对应的地址文本框和下拉框
                TextBox addressTB;
                ComboBox typeCB;
                if (changedTB == DebugVal1TB)
                {
                    addressTB = DebugAddr1TB;
                    typeCB = DebugType1CB;
                }
                else if (changedTB == DebugVal2TB)
                {
                    addressTB = DebugAddr2TB;
                    typeCB = DebugType2CB;
                }
                else if (changedTB == DebugVal3TB)
                {
                    addressTB = DebugAddr3TB;
                    typeCB = DebugType3CB;
                }
                else if (changedTB == DebugVal4TB)
                {
                    addressTB = DebugAddr4TB;
                    typeCB = DebugType4CB;
                }
                else
                {
                    return;
                }

                // 获取地址和类型
                if (!ushort.TryParse(addressTB.Text, out ushort address) || address >= 500)
                    return;

                // 根据类型选择寄存器（index 1为32位，其他为int16）
                if (typeCB.SelectedIndex == 1 && address + 1 < 500) // 32位需要两个寄存器
                {
                    // The 32-bit path also needs address + 1 below 500. At address 499 with type
                    // index 1, the code falls through to the 16-bit branch instead.
                    if (!int.TryParse(changedTB.Text, out int value))
                        return;

                    // 拆分为高低字
                    ushort[] values = new ushort[2];
                    // The high word goes first. For example, 70000 (0x00011170) becomes registers
                    // 1 and 0x1170 (4464), and -1 becomes 0xFFFF, 0xFFFF.
                    values[0] = (ushort)((value >> 16) & 0xFFFF); // 高字
                    values[1] = (ushort)(value & 0xFFFF);         // 低字

                    this.modbusSerialMaster.WriteMultipleRegisters(slaveID, address, values);
                }
                else // int16或其他
                {
                    if (!short.TryParse(changedTB.Text, out short value))
                        return;

                    // The cast keeps the two's-complement bits, so -2 is written as 0xFFFE.
                    this.modbusSerialMaster.WriteSingleRegister(slaveID, address, (ushort)value);
                }
            }
            catch (System.Exception ex)
            {
                // Errors thrown by the serial master are reported here instead of escaping the key
                // handler.
                Alert(ex.Message);
            }
        }
    }
}
