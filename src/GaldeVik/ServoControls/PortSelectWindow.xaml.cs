/*
 * Lists the serial ports present on the machine and stores the one the user picks as the current
 * connection. The constructor loads the logo image from the encrypted Config.ser file. The port
 * list is filled when the window loads and again on Refresh. OK writes the chosen port name into
 * the shared connection data and into the current project's configuration.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GaldeVik.Communication;
using static GaldeVik.GeneralService.UserConfiguration;
using GaldeVik.Properties;
using GaldeVik.Protocol.ParaCtrl;
using GaldeVik.ProtocolUpLayer.Protocol.ParaCtrl;
using System.Drawing;
using System.IO;
using GaldeVik.GeneralService;

namespace GaldeVik.ServoControls
{
    /// <summary>
    /// PortSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PortSelectWindow : Window
    {
        /// <summary>
        /// Static, so the count from the last search is shared by all instances. It is shown in the
        /// refresh message.
        /// </summary>
        private static int portNum;
        public PortSelectWindow()
        {
            InitializeComponent();

            string json = "";
            // Config.ser is read from the application's base directory and decrypted into JSON
            // that holds a list of JsonInfo entries. Failures while reading or decrypting
            // propagate out of the constructor.
            using (StreamReader sReader = new StreamReader(System.AppDomain.CurrentDomain.BaseDirectory + "/Config.ser"))
            {
                var fileContent = sReader.ReadToEnd();
                json = FileEncipher.DecryptStringFromBytes_Aes(fileContent);
            }

            List<JsonInfo> jsonInfo = new List<JsonInfo>();
            jsonInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<List<JsonInfo>>(json);
            if (jsonInfo != null)
            {
                foreach (var info in jsonInfo)
                {
                    // Every entry titled "Connect" is applied, so the last one wins.
                    if (info.Title == "Connect")
                    {
                        byte[] _logoImageBase64 = Convert.FromBase64String(info.LogoImageBase64);
                        using (MemoryStream ms = new MemoryStream(_logoImageBase64))
                        {
                            using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms))
                            {
                                this.connectImg.Source = ImageTool.ConvertImageToBitmapImage(img);
                            }
                        }

                    }                  
                }
            }

        }


        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SearchAndUpdateCOMportInfo();
        }

        private void UpdateComBTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SearchAndUpdateCOMportInfo();
            ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.FinishRefreshCOM + portNum.ToString(), EDialogTheme.INFO, ResourceString.OKButtonText);

        }

        private void SearchAndUpdateCOMportInfo()
        {         
            // The HashSet drops duplicate names that GetPortNames can return. The resulting order
            // is whatever the set enumerates, not sorted.
            System.Collections.Generic.HashSet<string> hs = new System.Collections.Generic.HashSet<string>(SerialPort.GetPortNames());
            string[] tt = hs.ToArray();            
           
            string[] ports = tt;

            portNum = ports.Length;
            this.CBOX_RSCom.Items.Clear();
            foreach (string s in ports)                
            {                
                this.CBOX_RSCom.Items.Add(s);
            }

            // Selecting index 0 means OK works without a user choice whenever at least one port
            // exists.
            if (this.CBOX_RSCom.Items.Count != 0)
            {
                this.CBOX_RSCom.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// With no port selected, DialogResult is false and nothing is stored. Otherwise an
        /// existing CurConnData is reused, and the cast requires it to be a COMConnData; if none
        /// exists, a new one is created. The current project's ConnCfg is then set to that same
        /// object.
        /// </summary>
        private void OKBTN_Click(object sender, RoutedEventArgs e)
        {
            if (this.CBOX_RSCom.SelectedIndex >= 0)
            {
                if(App.CommLayer.CurConnData == null)
                    App.CommLayer.CurConnData = new Communication.COMConnData();

                COMConnData cs = (COMConnData)App.CommLayer.CurConnData;               
                // For a non-editable combo box, Text is the selected port name.
                cs.PortName = this.CBOX_RSCom.Text;

                UserConfiguration.ConfigDataInstance.CurrentProject.ConnCfg = App.CommLayer.CurConnData;
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }

            this.Close();
        }
    }
}
