/*
 * A progress window that worker threads can drive. Every member that touches the bar or the tip
 * text runs through Dispatcher.Invoke, so the caller is blocked until the UI thread has done the
 * work. The window hides itself when progress reaches 100. It refuses to close while
 * SetUpdatingData(true) is in effect.
 */
using GaldeVik.GeneralService;
using GaldeVik.ProtocolUpLayer.Protocol.ParaCtrl;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GaldeVik.ServoControls
{
    /// <summary>
    /// ProgressBarWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressBarWindow : Window
    {
        #region 属性
        /// <summary>
        /// Reads and writes go through the window's dispatcher, so this property can be used from
        /// any thread.
        /// </summary>
        public double ProgValue
        {
            get
            {
                double barValue = 0.0;
                this.Dispatcher.Invoke(new Action(() => 
                {

                    barValue = this.ProgressBar1.Value;
                }));
                return barValue;
            }
            set
            {
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.ProgressBar1.Value = value;

                        // Any value of 100 or more resets the bar to 0 and hides the window. For
                        // example, setting 100 leaves the bar at 0, ready for the next run.
                        if (value >= 100.0)
                        {                           
                            this.ProgressBar1.Value = 0;
                            this.Hide();
                        }
                    }));

            }
        }

        /// <summary>
        /// Performs the same reset and hide as reaching 100, for callers that stop early.
        /// </summary>
        public void HideAsyncThread()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.ProgressBar1.Value = 0;
                this.Hide();
            }));

        }

        #endregion
        /// <summary>
        /// While this is true, the Closing handler cancels every close request, including one from
        /// the title bar.
        /// </summary>
        public bool isUpdatingData = false;

        public ProgressBarWindow()
        {
            InitializeComponent();

            string json = "";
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
                    // The icon comes from the entry titled "Servo". If there are several, the last
                    // one wins.
                    if (info.Title == "Servo")
                    {
                        byte[] _logoImageBase64 = Convert.FromBase64String(info.LogoImageBase64);
                        using (MemoryStream ms = new MemoryStream(_logoImageBase64))
                        {
                            using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms))
                            {
                                this.Icon = ImageTool.ConvertImageToBitmapImage(img);
                            }
                        }

                    }
                }
            }

            this.Closing += ProgressBarWindow_Closing;
        }

  
        /// <summary>
        /// 设置需要显示的信息
        /// </summary>
        /// <param name="disMsg">显示额信息</param>
        public void SetTipText(string disMsg)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.TipTextBlock.Text = disMsg;
            }));
          
        }



        /// <summary>
        /// Hides Window.ShowDialog. It opens the window modally only when it is not already
        /// visible, so a second call while it is showing does nothing. A call made through a
        /// Window-typed reference reaches the base method instead.
        /// </summary>
        public void ShowDialog()
        {
            if(this.Visibility != Visibility.Visible)
                base.ShowDialog();
        }

        public void SetUpdatingData(bool updating)
        {
            this.isUpdatingData = updating;
        }

        /// <summary>
        /// Cancels closing while isUpdatingData is set. Hide does not raise Closing, so ProgValue
        /// and HideAsyncThread still hide the window during an update.
        /// </summary>
        private void ProgressBarWindow_Closing(object sender, CancelEventArgs e)
        {
            if (isUpdatingData)
            {
                e.Cancel = true;
            }
        }
    }
}
