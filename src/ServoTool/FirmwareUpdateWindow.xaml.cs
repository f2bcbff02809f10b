/*
 * Opens its own serial connection to a device and drives the device's bootloader from a WPF
 * window. The window can pick a .bin or .hex image (a .hex is converted to .bin first), erase,
 * send fixed commands, and push the image as YMODEM-style 1024-byte packets with CRC-16 on a
 * background thread. While idle, SerialPort_DataReceived echoes incoming text to the log box. The
 * erase and update paths detach that handler so their own blocking reads receive the device's
 * replies, then re-attach it when they finish. The window owns the port and closes and disposes it
 * in OnClosing.
 */
using System;
using System.Windows;
using System.IO.Ports;
using System.Windows.Media;
using System.Text;
using System.Threading;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace ServoTool
{
    public partial class FirmwareUpdateWindow : Window
    {
        /// <summary>
        /// Path of the image the update sends; after a .hex is picked and converted, it holds the
        /// converted .bin path instead.
        /// </summary>
        private string filePath = "";
        /// <summary>
        /// Payload bytes per packet and the length of every packet buffer; btn_Update_Click resets
        /// it to 1024 before each transfer.
        /// </summary>
        private int dataSize = 1024;
        private byte STX = 0xa8;
        /// <summary>
        /// Opened in the constructor and closed and disposed in OnClosing.
        /// </summary>
        private SerialPort mySerialPort;
        /// <summary>
        /// Set once a file has been chosen; together with an open port it enables the update
        /// button.
        /// </summary>
        private bool hasSelectBin = false;
        int fsLen;
        /// <summary>
        /// ASCII 'C', which the receiver sends to request CRC-mode packets.
        /// </summary>
        private const byte C = 0x43;

        public FirmwareUpdateWindow(string portName, int baudRate)
        {
            InitializeComponent();
            // The settings are 8N1 with RTS and DTR off and a 5 s read/write timeout. That
            // ReadTimeout bounds every blocking ReadByte in the transfer, so a silent device
            // surfaces as a TimeoutException.
            mySerialPort = new SerialPort(portName, baudRate);
            mySerialPort.Parity = Parity.None;
            mySerialPort.DataBits = 8;
            mySerialPort.StopBits = StopBits.One;
            // Text returned by ReadExisting and text written with Write(string) are converted with
            // this encoding.
            mySerialPort.Encoding = Encoding.GetEncoding("gb2312");
            mySerialPort.RtsEnable = false;
            mySerialPort.DtrEnable = false;
            mySerialPort.ReadTimeout = 5000;
            mySerialPort.WriteTimeout = 5000;
            try
            {
                mySerialPort.Open();
                // Drops stale bytes so the first reads see only replies to this window's commands.
                mySerialPort.DiscardInBuffer();
                mySerialPort.DiscardOutBuffer();
                tb_PortStatus.Text = $"已连接: {portName} {baudRate}";
                tb_PortStatus.Foreground = Brushes.Green;
                // Attached only after a successful open; if opening fails the port stays closed
                // and every command button's IsOpen check refuses to act.
                mySerialPort.DataReceived += SerialPort_DataReceived;
            }
            catch (Exception ex)
            {
                tb_PortStatus.Text = "打开串口失败: " + ex.Message;
                tb_PortStatus.Foreground = Brushes.Red;
            }
        }

        private void UpdateButtonStates()
        {
            // Update needs both an open port and a selected file.
            btn_Update.IsEnabled = mySerialPort != null && mySerialPort.IsOpen && hasSelectBin;
        }

        private void btn_SelectFile_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "固件文件 (*.bin;*.hex)|*.bin;*.hex|所有文件 (*.*)|*.*";
            if (openFileDialog.ShowDialog() == true)
            {
                filePath = openFileDialog.FileName;
                // A .hex file is converted to binary first; if conversion fails the method returns
                // before marking a file as selected.
                if (Path.GetExtension(filePath) == ".hex")
                {
                    if (HexToBin.convertHexToBin(filePath))
                    {
                        tbx_show.AppendText("> 文件转换完成!\r\n");
                        filePath = HexToBin.convertedBinPath;
                    }
                    else
                    {
                        tbx_show.AppendText("> 文件转换失败!\r\n");
                        return;
                    }
                }
                txb_FilePath.Text = filePath;
                hasSelectBin = true;
                UpdateButtonStates();
                // The length is read only to report the size; the transfer reopens the file
                // itself.
                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                fsLen = (int)fs.Length;
                fs.Close();
                tbx_show.AppendText("文件大小: " + fsLen.ToString() + " 字节\r\n");
            }
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // The event can still fire while the port is closing, so a closed port is ignored.
                if (mySerialPort == null || !mySerialPort.IsOpen)
                {
                    return;
                }
                // This runs on a serial-port worker thread, so the text is marshalled to the UI
                // thread with Dispatcher.Invoke before the log box is touched.
                string revData = mySerialPort.ReadExisting();
                if (!string.IsNullOrEmpty(revData))
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        tbx_show.AppendText(revData);
                        tbx_show.ScrollToEnd();
                    }));
                }
            }
            catch (IOException ioEx) when (ioEx.HResult == -2147023901)
            {
                // For an IOException with this HResult, and for InvalidOperationException below,
                // the handler detaches itself so it stops firing on a broken port; any other
                // exception is ignored and the handler stays attached.
                if (mySerialPort != null)
                {
                    try 
                    { 
                        mySerialPort.DataReceived -= SerialPort_DataReceived;
                    } 
                    catch { }
                }
            }
            catch (InvalidOperationException)
            {
                if (mySerialPort != null)
                {
                    try 
                    { 
                        mySerialPort.DataReceived -= SerialPort_DataReceived;
                    } 
                    catch { }
                }
            }
            catch
            {
            }
        }

        private void btn_Update_Click(object sender, RoutedEventArgs e)
        {
            if (mySerialPort == null || !mySerialPort.IsOpen)
            {
                MessageBox.Show("请先在主界面打开串口！", "提示");
                return;
            }
            if (!File.Exists(filePath) || Path.GetExtension(filePath) != ".bin")
            {
                MessageBox.Show("请选择有效的bin文件", "提示");
                return;
            }

            // Packet parameters are reset before each run.
            dataSize = 1024;
            STX = 0xa8;
            // Detached so the echo handler doesn't consume the 'C' and ACK bytes the transfer
            // reads directly; the catch below or YmodemUpdateFile's finally block re-attaches it.
            mySerialPort.DataReceived -= SerialPort_DataReceived;

            try
            {
                // Blocks the UI thread for up to 10 s waiting for the receiver's 'C'. Bytes before
                // it are returned and logged, and the 'C' itself is consumed, so YmodemUpdateFile
                // begins by sending the initial packet.
                string rec = ReadToWithTimeout('C', 10000);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    tbx_show.AppendText("> 收到设备准备信号: " + rec + "C\r\n");
                }));

                // The transfer runs on its own thread; the button stays disabled until
                // YmodemUpdateFile's finally block calls UpdateButtonStates.
                Thread thread = new Thread(new ThreadStart(updateFileThread));
                btn_Update.IsEnabled = false;
                thread.Start();
            }
            catch (Exception ex)
            {
                // No transfer was started, so the echo handler is restored here.
                mySerialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                if (ex is TimeoutException)
                    MessageBox.Show("等待设备响应超时，请确保设备已进入IAP模式！", "提示");
                else
                    MessageBox.Show("后台下载失败: " + ex.Message);
            }
        }

        private void updateFileThread()
        {
            YmodemUpdateFile(filePath);
        }

        private void btn_Erase_Click(object sender, RoutedEventArgs e)
        {
            if (mySerialPort == null || !mySerialPort.IsOpen)
            {
                MessageBox.Show("请先在主界面打开串口！", "提示");
                return;
            }

            progressBar1.Value = 0;
            // Detached for the same reason as in the update, so ReadTo receives the device's
            // reply; the finally block re-attaches it.
            mySerialPort.DataReceived -= SerialPort_DataReceived;
            mySerialPort.Write("erase\r\n");
            // Set to 1000 ms here and restored to 5000 ms when the erase ends, so later reads use
            // the usual timeout.
            mySerialPort.ReadTimeout = 1000;

            // This handler runs on the UI thread, so the Dispatcher.Invoke calls inside execute
            // inline.
            try
            {
                // The reply is a series of '@'-terminated fields. The first is discarded and the
                // second is the page count, so "x@12@" gives a maximum of 12.
                string rec = mySerialPort.ReadTo("@");
                rec = mySerialPort.ReadTo("@");
                
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // A non-numeric field makes Convert.ToInt32 throw, which the general catch
                    // reports.
                    progressBar1.Maximum = Convert.ToInt32(rec);
                    tbx_show.AppendText("\r\n> 需要擦除 " + rec + " 页:\r\n");
                }));

                // Each later field is the current page, and empty fields from consecutive '@' are
                // skipped. The loop ends when a page reaches the maximum or when no '@' arrives
                // within 1000 ms; with a maximum of 12, fields 1 to 11 move the bar and 12
                // completes it.
                while (true)
                {
                    rec = mySerialPort.ReadTo("@");
                    if (rec != "")
                    {
                        int val = Convert.ToInt32(rec);
                        if (val >= progressBar1.Maximum)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                progressBar1.Value = progressBar1.Maximum;
                                tbx_show.AppendText("> 正在擦除 " + val + " 页.\r\n");
                                tbx_show.AppendText("> 擦除完成.\r\n");
                            }));
                            break;
                        }
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            progressBar1.Value = val;
                            tbx_show.AppendText("> 正在擦除 " + val + " 页.\r\n");
                        }));
                    }
                }
            }
            catch (TimeoutException tocEx)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // A timeout is only logged; the bar keeps its last value.
                    tbx_show.AppendText("> 响应超时.\r\n");
                }));
            }
            catch (Exception ex)
            {
                MessageBox.Show("擦除失败: " + ex.Message);
            }
            finally
            {
                // Restores the timeout and the handler whether the erase completed, timed out or
                // failed.
                mySerialPort.ReadTimeout = 5000;
                mySerialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
            }
        }

        private void btn_IAPMenu_Click(object sender, RoutedEventArgs e)
        {
            if (mySerialPort == null || !mySerialPort.IsOpen)
            {
                MessageBox.Show("请先在主界面打开串口！", "提示");
                return;
            }
            try
            {
                // The eight fixed bytes are written raw, bypassing the port's text encoding.
                byte[] IAPMenuFrame = { 0xff, 0x06, 0x00, 0x0a, 0x00, 0x06, 0x3C, 0x14 };
                mySerialPort.Write(IAPMenuFrame, 0, 8);
                tbx_show.AppendText("> 已发送进入IAP菜单命令\r\n");
            }
            catch (Exception ex)
            {
                MessageBox.Show("发送失败: " + ex.Message);
            }
        }

        private void btn_RunApp_Click(object sender, RoutedEventArgs e)
        {
            if (mySerialPort == null || !mySerialPort.IsOpen)
            {
                MessageBox.Show("请先在主界面打开串口！", "提示");
                return;
            }
            try
            {
                // Write(string) passes through the port's gb2312 encoding; a single ASCII letter
                // stays one byte.
                mySerialPort.Write("a");
                tbx_show.AppendText("> 已发送运行App命令\r\n");
            }
            catch (Exception ex)
            {
                MessageBox.Show("发送失败: " + ex.Message);
            }
        }

        private void btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            if (mySerialPort == null || !mySerialPort.IsOpen)
            {
                MessageBox.Show("请先在主界面打开串口！", "提示");
                return;
            }
            try
            {
                mySerialPort.Write("reset\r\n");
                tbx_show.AppendText("> 已发送复位命令\r\n");
            }
            catch (Exception ex)
            {
                MessageBox.Show("发送失败: " + ex.Message);
            }
        }

        private void btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            tbx_show.Text = "";
        }

        private string ReadToWithTimeout(char endChar, int timeoutMs)
        {
            // Uses a wall-clock deadline and polls BytesToRead every 1 ms instead of relying on
            // ReadTimeout, so the whole wait is bounded by timeoutMs however slowly bytes trickle
            // in.
            DateTime endTime = DateTime.Now.AddMilliseconds(timeoutMs);
            StringBuilder result = new StringBuilder();

            while (DateTime.Now < endTime)
            {
                if (mySerialPort.BytesToRead > 0)
                {
                    // Each byte becomes one char of the same value with no decoding. For example,
                    // bytes 'x', 'y', 'C' with endChar 'C' return "xy".
                    char c = (char)mySerialPort.ReadByte();
                    if (c == endChar)
                    {
                        return result.ToString();
                    }
                    result.Append(c);
                }
                Thread.Sleep(1);
            }
            // Reached once the deadline passes without endChar; the bytes collected so far are
            // discarded.
            throw new TimeoutException("等待设备响应超时");
        }

        /// <summary>
        /// The exchange runs in order: initial packet with name and size, then ACK, two 'C' bytes,
        /// each data packet with its own ACK, the EOT handshake, and a zero closing packet with its
        /// ACK. It returns false at the first failed step after showing a message on the UI thread.
        /// A silent device makes ReadByte throw TimeoutException, caught below.
        /// </summary>
        private bool YmodemUpdateFile(string filePath)
        {
            int progressVal = 0;
            int packetNumber = 0;
            int invertedPacketNumber = 0xff;
            byte[] data = new byte[dataSize];
            byte[] CRC = new byte[2];

            FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            // Ceiling division: 2500 bytes gives 2 full packets plus a remainder of 452, so 3
            // packets; 2048 bytes gives exactly 2.
            int packetCnt = fileStream.Length % dataSize == 0 ? (int)(fileStream.Length / dataSize) : (int)(fileStream.Length / dataSize) + 1;
            // The Func form only performs the assignment on the UI thread; its return value is
            // unused.
            this.Dispatcher.Invoke(new Func<double>(() => { return progressBar1.Maximum = packetCnt; }));

            try
            {
                this.Dispatcher.Invoke(new Action(() => { tbx_show.AppendText("> 正在发送初始包...\r\n"); }));
                if (!sendYmodemInitialPacket(STX, packetNumber, invertedPacketNumber, data, dataSize, filePath, fileStream, CRC, 2))
                {
                    this.Dispatcher.Invoke(new Action(() => { tbx_show.AppendText("> 发送初始包失败.\r\n"); }));
                    return false;
                }

                this.Dispatcher.Invoke(new Action(() => { tbx_show.AppendText("> 等待设备ACK...\r\n"); }));
                int ack = mySerialPort.ReadByte();
                if (ack != 0x06)
                {
                    this.Dispatcher.Invoke(new Action(() => { 
                        tbx_show.AppendText("> 未收到ACK，收到: 0x" + ack.ToString("X2") + "\r\n");
                        MessageBox.Show("传输数据被干扰，请把驱动器断电再重新上电，再次尝试更新固件", "提示");
                    }));
                    return false;
                }
                this.Dispatcher.Invoke(new Action(() => { tbx_show.AppendText("> 收到ACK\r\n"); }));

                this.Dispatcher.Invoke(new Action(() => { tbx_show.AppendText("> 等待设备发送C...\r\n"); }));
                int c1 = mySerialPort.ReadByte();
                if (c1 != C)
                {
                    this.Dispatcher.Invoke(new Action(() => { tbx_show.AppendText("> 未收到C，收到: 0x" + c1.ToString("X2") + "\r\n"); }));
                    return false;
                }
                this.Dispatcher.Invoke(new Action(() => { tbx_show.AppendText("> 收到C，开始传输数据...\r\n"); }));

                this.Dispatcher.Invoke(new Action(() => { tbx_show.AppendText("> 等待设备发送C...\r\n"); }));
                int c2 = mySerialPort.ReadByte();
                if (c2 != C)
                {
                    this.Dispatcher.Invoke(new Action(() => { tbx_show.AppendText("> 设备未准备好，收到: 0x" + c2.ToString("X2") + "\r\n"); }));
                    return false;
                }
                this.Dispatcher.Invoke(new Action(() => { tbx_show.AppendText("> 初始包发送成功，开始传输数据...\r\n"); }));

                int realReadSize;
                do
                {
                    realReadSize = fileStream.Read(data, 0, dataSize);
                    // When the file length is a multiple of dataSize, the last full read keeps the
                    // loop going, the next read returns 0, and the loop exits here without sending
                    // an empty packet.
                    if (realReadSize == 0)
                        break;

                    // A short final read is zero-padded to the full size: 452 bytes read leaves
                    // indexes 452 to 1023 set to 0.
                    if (realReadSize != dataSize)
                    {
                        for (int i = realReadSize; i < dataSize; i++)
                        {
                            data[i] = 0;
                        }
                    }

                    // Data packets start at 1 because the initial packet used 0, and the number
                    // wraps from 255 to 0; the inverted byte is 0xff minus it, so packet 3 carries
                    // 252.
                    packetNumber++;
                    if (packetNumber > 0xff)
                        packetNumber -= 0x100;
                    invertedPacketNumber = 0xff - packetNumber;

                    // CRC-16/CCITT with a zero initial value, computed over the whole padded
                    // buffer; its two bytes follow the payload.
                    Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);
                    CRC = crc.ComputeChecksumBytes(data);

                    if (!sendYmodemPacket(STX, packetNumber, invertedPacketNumber, data, dataSize, CRC, 2))
                    {
                        this.Dispatcher.Invoke(new Action(() => {
                            progressBar1.Value = 0;
                            MessageBox.Show("数据包发送失败，请检查连接并重试");
                        }));
                        return false;
                    }

                    // Progress advances once a packet is written, before its ACK is read.
                    this.Dispatcher.Invoke(new Func<double>(() => { return progressBar1.Value = ++progressVal; }));

                    // Each packet must be answered with ACK (0x06) before the next is sent; any
                    // other byte aborts the transfer.
                    int resp = mySerialPort.ReadByte();
                    if (resp != 0x06)
                    {
                        this.Dispatcher.Invoke(new Action(() => { 
                            tbx_show.AppendText("> 发送数据包失败，收到: 0x" + resp.ToString("X2") + "\r\n");
                            MessageBox.Show("传输数据被干扰，请把驱动器断电再重新上电，再次尝试更新固件", "提示");
                        }));
                        return false;
                    }
                } while (realReadSize == dataSize);

                // Sends EOT (0x04). If the reply is NAK (0x15), a second EOT must be answered with
                // ACK; any other first reply goes straight to the closing packet.
                mySerialPort.Write(new byte[] { 0x04 }, 0, 1);
                int respEOT = mySerialPort.ReadByte();
                if (respEOT == 0x15)
                {
                    mySerialPort.Write(new byte[] { 0x04 }, 0, 1);
                    respEOT = mySerialPort.ReadByte();
                    if (respEOT != 0x06)
                    {
                        this.Dispatcher.Invoke(new Action(() => {
                            tbx_show.AppendText("> 结束确认失败，收到: 0x" + respEOT.ToString("X2") + "\r\n");
                            MessageBox.Show("传输数据被干扰，请把驱动器断电再重新上电，再次尝试更新固件", "提示");
                        }));
                        return false;
                    }
                    Thread.Sleep(50);
                }

                // The closing packet is number 0, inverted 0xff, with an all-zero payload of
                // dataSize bytes.
                packetNumber = 0;
                invertedPacketNumber = 0xff;
                data = new byte[dataSize];
                CRC = new byte[2];

                if (!sendYmodemClosingPacket(STX, packetNumber, invertedPacketNumber, data, dataSize, CRC, crcSize: 2))
                {
                    this.Dispatcher.Invoke(new Action(() => {
                        progressBar1.Value = 0;
                        MessageBox.Show("CRC数据传输超时");
                    }));
                    return false;
                }

                // The closing packet must also be answered with ACK.
                int CRCBack = mySerialPort.ReadByte();
                if (CRCBack != 0x06)
                {
                    this.Dispatcher.Invoke(new Action(() => { 
                        tbx_show.AppendText("> 关闭包确认失败.\r\n");
                        MessageBox.Show("传输数据被干扰，请把驱动器断电再重新上电，再次尝试更新固件", "提示");
                    }));
                    return false;
                }

                this.Dispatcher.Invoke(new Action(() => { 
                    tbx_show.AppendText("> 固件更新成功!\r\n");
                    MessageBox.Show("固件更新成功！", "提示");
                }));
                return true;
            }
            catch (TimeoutException timeOutEx)
            {
                this.Dispatcher.Invoke(new Action(() => { 
                    progressBar1.Value = 0; 
                    MessageBox.Show("数据传输超时，请检查连接并重试"); 
                }));
                return false;
            }
            catch (InvalidOperationException invOperEx)
            {
                this.Dispatcher.Invoke(new Action(() => { 
                    progressBar1.Value = 0; 
                    MessageBox.Show("端口未打开"); 
                }));
                return false;
            }
            catch (IOException IOEx)
            {
                this.Dispatcher.Invoke(new Action(() => { 
                    progressBar1.Value = 0; 
                    MessageBox.Show("端口被中断，请检查连接"); 
                }));
                return false;
            }
            finally
            {
                // Runs on the worker thread, so re-attaching the handler and refreshing the
                // button, which touches a control, go through the Dispatcher.
                fileStream.Close();
                this.Dispatcher.Invoke(new Action(() => {
                    mySerialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                    UpdateButtonStates();
                }));
            }
        }

        /// <summary>
        /// Writes one frame as separate writes: byte 0x02, packet number, inverted number, dataSize
        /// payload bytes, then crcSize CRC bytes. Returns false if any write throws.
        /// </summary>
        private bool sendYmodemPacket(byte stx, int packetNumber, int invertedPacketNumber, byte[] data, int dataSize, byte[] CRC, int crcSize)
        {
            try
            {
                mySerialPort.Write(new byte[] { 0x02 }, 0, 1);
                mySerialPort.Write(new byte[] { (byte)packetNumber }, 0, 1);
                mySerialPort.Write(new byte[] { (byte)invertedPacketNumber }, 0, 1);
                mySerialPort.Write(data, 0, dataSize);
                mySerialPort.Write(CRC, 0, crcSize);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fills block 0 with the file name bytes, a NUL, the decimal length text, a NUL and zero
        /// fill. For "fw.bin" of 2500 bytes, indexes 0-5 hold the name, 6 is 0, 7-10 hold "2500",
        /// and 11 onward are 0.
        /// </summary>
        private bool sendYmodemInitialPacket(byte STX, int packetNumber, int invertedPacketNumber, byte[] data, int dataSize, string path, FileStream fileStream, byte[] CRC, int crcSize)
        {
            int i = 0;
            string filename = Path.GetFileName(path);
            string fileLen = fileStream.Length.ToString();

            // Stops at the end of the name or at an embedded NUL char; each char is cast to a
            // byte, keeping only its low 8 bits.
            for (i = 0; (i < filename.Length) && (filename.ToCharArray()[i] != 0); i++)
            {
                data[i] = (byte)filename.ToCharArray()[i];
            }

            data[i] = 0x00;

            int j = 0;
            for (j = 0; (j < fileLen.Length) && (fileLen.ToCharArray()[j] != 0); j++)
            {
                data[i + 1 + j] = (byte)fileLen.ToCharArray()[j];
            }

            data[i + 1 + j] = 0x00;

            for (int end = i + 1 + j + 1; end < dataSize; end++)
            {
                data[end] = 0x00;
            }

            Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);
            // The CRC is computed only after the block is filled; assigning the parameter doesn't
            // change the caller's array.
            CRC = crc.ComputeChecksumBytes(data);

            if (!sendYmodemPacket(STX, packetNumber, invertedPacketNumber, data, dataSize, CRC, crcSize))
            {
                return false;
            }
            return true;
        }

        private bool sendYmodemClosingPacket(byte STX, int packetNumber, int invertedPacketNumber, byte[] data, int dataSize, byte[] CRC, int crcSize)
        {
            // Computes the CRC over data exactly as passed; YmodemUpdateFile supplies a freshly
            // zeroed buffer.
            Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);
            CRC = crc.ComputeChecksumBytes(data);

            if (!sendYmodemPacket(STX, packetNumber, invertedPacketNumber, data, dataSize, CRC, crcSize))
            {
                return false;
            }
            return true;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The handler is detached before closing so it won't fire on a closing port; errors
            // are ignored so the window still closes.
            if (mySerialPort != null)
            {
                try
                {
                    mySerialPort.DataReceived -= SerialPort_DataReceived;
                    if (mySerialPort.IsOpen)
                    {
                        mySerialPort.Close();
                    }
                    mySerialPort.Dispose();
                }
                catch
                {
                }
            }

            // When owned by MainWindow, calls its ResumeBackgroundDataRefresh as this window
            // closes.
            if (this.Owner is MainWindow mainWindow)
            {
                try
                {
                    mainWindow.ResumeBackgroundDataRefresh();
                }
                catch
                {
                }
            }

            base.OnClosing(e);
        }
    }
}
