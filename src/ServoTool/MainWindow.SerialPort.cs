/*
 * Declares one static serial port, shared across all windows, and two delegate types for a
 * download's success flag and progress value.
 */
using System.Windows;
using System.IO.Ports;
using Microsoft.Win32;
using System.Timers;
using System.Windows.Controls;

namespace ServoTool
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The initial Modbus master wraps this port until ConfigurePort rebuilds the master around
        /// serialPort.
        /// </summary>
        public static SerialPort serialPort1 = new SerialPort();

        private delegate void DownloadFinish(bool finish);
        private delegate void NowDownloadProgress(int nowValue);
    }
}
