/*
 * Drives the curve-analysis side panel for the signal graph page: it loads a sample file into that
 * page, keeps one channel selector and one gain/offset row in step with each loaded channel, and
 * toggles the graph between time and frequency views. BindControlPage must run before the control
 * loads, because every handler reaches the graph through the bound page's curveCtrl and
 * zedGraphControl. Channel selectors report display and colour changes back through
 * ChannelSetChanged. The gain and offset text boxes push both conversion arrays into the curve
 * control whenever any text box loses focus, and Enter is turned into a Tab to cause that focus
 * change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GaldeVik.MenuTabFrame;
using GaldeVik.GeneralService;
using GaldeVik.Properties;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using GaldeVik.ServoControls;
using GaldeVik.Protocol;
using System.Windows.Media;
using System.Windows.Input;

namespace GaldeVik.MenuTabControl
{
    /// <summary>
    /// CurveAnalyTabCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class CurveAnalyTabCtrl : UserControl, BasePageInterface
    {
        /// <summary>
        /// Win32 call used to synthesize keystrokes; the key handler below sends a Tab press
        /// followed by its release.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, int dwFlags, UIntPtr dwExtraInfo);
        /// <summary>
        /// Flag passed as dwFlags for the release half of the synthesized keystroke.
        /// </summary>
        public const int KEYEVENT_KEYUP = 2;
        public const byte KEY_Tab = 9;

        /// <summary>
        /// Set by BindControlPage and null until then; all loading, channel and conversion handlers
        /// reach the graph through it.
        /// </summary>
        SignalGraphPage sigGraphPage;
        CheckCombox[] checkCtrlArray;
        StackPanel[] chConvPanels;
        TextBlock[] chTextblocks;
        ChannelControl channelCtrl;

        /// <summary>
        /// One X and one Y linear conversion per channel, indexed like the selectors; only the Y
        /// entries become data contexts of the rows, and both arrays are passed whole to the curve
        /// control.
        /// </summary>
        LinearConversion[] linearConverse_X = new LinearConversion[8];
        LinearConversion[] linearConverse_Y = new LinearConversion[8];

        bool m_isFileUpdateRAM = false;
        public CurveAnalyTabCtrl()
        {
            InitializeComponent();

            channelCtrl = App.ProtocolUpLayerMan1.channelCtrl;

            // These arrays map channel index 0 to 7 onto the named XAML controls so the rest of
            // the code can loop instead of naming each control.
            checkCtrlArray = new CheckCombox[] { ccBox1, ccBox2, ccBox3, ccBox4, ccBox5, ccBox6, ccBox7, ccBox8 };
            chConvPanels = new StackPanel[] { ch1StackPanel, ch2StackPanel, ch3StackPanel, ch4StackPanel, ch5StackPanel, ch6StackPanel, ch7StackPanel, ch8StackPanel };
            chTextblocks = new TextBlock[] { stackLb1, stackLb2, stackLb3, stackLb4, stackLb5, stackLb6, stackLb7, stackLb8 };
            for (int i = 0; i < checkCtrlArray.Length; i++)
            {
                // ChannelIndex comes back to ChannelSetChanged as e.ChannelIndex, so it must equal
                // the array position.
                checkCtrlArray[i].ChannelIndex = i;
                checkCtrlArray[i].BulletCheckBox1.Content = "CH" + (i + 1).ToString();
                // In this panel the selector shows the channel's comment text instead of a
                // data-type combo box.
                checkCtrlArray[i].ComboBox1.Visibility = Visibility.Collapsed;
                checkCtrlArray[i].TextBlock1.Visibility = Visibility.Visible;
                checkCtrlArray[i].ChannelHasSet += new ChannelSetEvent(ChannelSetChanged);
            }
            for (int i = 0; i < chConvPanels.Length; i++)
            {
                linearConverse_X[i] = new LinearConversion();
                linearConverse_Y[i] = new LinearConversion();
                // Each gain/offset row takes its channel's Y conversion as data context; the X
                // conversions have no row and are only reset and applied.
                chConvPanels[i].DataContext = linearConverse_Y[i];
            }
        }
        public void BindControlPage(Page page)
        {
            sigGraphPage = page as SignalGraphPage;
        }
        //Exit Page
        public bool IsCanExitPage()
        {
            // IsDataChanged always returns false here, so the dialog is never shown and the page
            // can always be left.
            if (IsDataChanged())
            {
                bool isTime = ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.AreYouSureToExitThisPage, EDialogTheme.INFO, ResourceString.Yes, ResourceString.No, false, false);
                if (!isTime)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
        public bool IsDataChanged()
        {
            return false;
        }
        public bool DoShowAxisCombo(){
           return false;
        }
        public void AxisChanged(string axis){
        }
        public void ConnectedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
            }));
        }
        public void DisconnectedEvent(object sender, EventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                }));
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
            }
        }
        public void LoginEvent(object sender, SimpleEventArgs<byte> e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (e.Arg != 0)
                {
                }
                else
                {
                }
            }));
        }
        /// <summary>
        /// Resets every conversion and hides all selectors, then shows the gain/offset panel only
        /// when at least one channel is loaded and re-shows one selector per channel. If
        /// channelArray is null, all selectors stay hidden and the panel keeps its current
        /// visibility.
        /// </summary>
        private void ChannelStatusInit()
        {
            for (int i = 0; i < checkCtrlArray.Length; i++)
            {
                checkCtrlArray[i].Visibility = Visibility.Collapsed;
            }
            for (int i = 0; i < linearConverse_Y.Length; i++)
            {
                linearConverse_X[i].Reset();
                linearConverse_Y[i].Reset();
            }
            sigGraphPage.curveCtrl.ResetLinearTransform();
            sigGraphPage.zedGraphControl.Refresh();
            if (sigGraphPage.curveCtrl.channelArray != null)
            {
                if (sigGraphPage.curveCtrl.channelArray.Count > 0)
                {
                    stackPanGainOffset.Visibility = Visibility.Visible;
                    SetChConversionVisible();                 
                }
                else
                {
                    stackPanGainOffset.Visibility = Visibility.Collapsed;                
                }
                SetCheckCtrlVisible();            
            }
        }
        /// <summary>
        /// 通道状态改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChannelSetChanged(object sender, ChannelSetEvent_EventArgs e)
        {
            int i = e.ChannelIndex;
            // Ignores events for indices beyond the channel limit or the loaded channel count, for
            // example CH6 when only four channels are loaded, and events that arrive before any
            // curve control or channel list exists.
            if (!(i >= 0 && i < FbkReadSignal.MaxChannelCnt && sigGraphPage.curveCtrl != null && sigGraphPage.curveCtrl.channelArray != null && i < sigGraphPage.curveCtrl.channelArray.Count))
            {
                return;
            }
            switch (e.EventType)
            {
                case ChannenEvntType.DisplayChanged:
                    ChannelDisplayChanged(i, checkCtrlArray[i].BulletCheckBox1.IsChecked == true);
                    break;
                case ChannenEvntType.ColorChanged:
                    // The colour is stored on the channel first so later refreshes of the
                    // selectors and row labels read the new value, then the drawn curve is
                    // recoloured.
                    sigGraphPage.curveCtrl.channelArray[i].lineColor = checkCtrlArray[i].ColorCombo.SelectedColor;
                    sigGraphPage.ChangeSelectedCurveColor(i, checkCtrlArray[i].ColorCombo.SelectedColor);
                    break;
                case ChannenEvntType.None:
                    break;
                case ChannenEvntType.SwitchChanged:
                    break;
                case ChannenEvntType.DataTypeChanged:
                    break;
                case ChannenEvntType.DataValueChanged:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 子控件变化影响到父界面
        /// </summary>
        /// <param name="index"></param>
        /// <param name="isChecked"></param>
        private void ChannelDisplayChanged(int index, bool isChecked)
        {
            if (isChecked)
            {
                sigGraphPage.curveCtrl.channelArray[index].isDisplay = true;
            }
            else
            {
                sigGraphPage.curveCtrl.channelArray[index].isDisplay = false;
            }
            // The graph page is told only after the flag is set, so it sees the new isDisplay
            // value when it reacts.
            sigGraphPage.CurveDisplayChanged(sigGraphPage.curveCtrl.channelArray.Count);
        }
        private void SetCheckCtrlVisible()
        {
            if (sigGraphPage.curveCtrl.channelArray == null)
            {
                return;
            }
            // All selectors are hidden first so a file with fewer channels leaves no stale
            // selectors from the previous one.
            for (int i = 0; i < checkCtrlArray.Length; i++)
            {
                checkCtrlArray[i].Visibility = Visibility.Collapsed;
            }
            // Assumes at most eight loaded channels, one per selector; the label text comes from
            // the channel info list at the channel's dataIndex, not at its position.
            for (int i = 0; i < sigGraphPage.curveCtrl.channelArray.Count; i++)
            {
                checkCtrlArray[i].Visibility = Visibility.Visible;
                checkCtrlArray[i].BulletCheckBox1.IsChecked = sigGraphPage.curveCtrl.channelArray[i].isDisplay;
                checkCtrlArray[i].TextBlock1.Content = channelCtrl.channelComCtrl.chInfoList[sigGraphPage.curveCtrl.channelArray[i].dataIndex].Comment;
                checkCtrlArray[i].ColorCombo.SelectedColor = sigGraphPage.curveCtrl.channelArray[i].lineColor;
            }
        }
        private void SetChConversionVisible()
        {
            if (sigGraphPage.curveCtrl.channelArray == null)
            {
                return;
            }
            // Example: with three loaded channels, rows CH1 to CH3 are shown with labels tinted in
            // their curve colours and rows CH4 to CH8 are collapsed.
            for (int i = 0; i < 8; i++)
            {
                if (i < sigGraphPage.curveCtrl.channelArray.Count)
                {
                    chConvPanels[i].Visibility = Visibility.Visible;
                    chTextblocks[i].Foreground = new SolidColorBrush(sigGraphPage.curveCtrl.channelArray[i].lineColor);
                }
                else
                {
                    chConvPanels[i].Visibility = Visibility.Collapsed;
                }
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ChannelStatusInit();
            // Label is the placeholder from the XAML, so the default sample path is shown only
            // until a file has been picked; a chosen path survives later reloads of the control.
            if ("Label".Equals(lbPath.Content)) lbPath.Content = GlobalPara.SamplePath;
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // If the button still offers the time view, the graph was left in the other view;
            // toggling it back and restoring the button text and gain/offset panel means the panel
            // starts consistent the next time it loads.
            if (Equals(FreqCurvBtn.Content, this.FindResource("CurveLoad_TimeAnalyse").ToString()))
            {
                sigGraphPage.FrequencyTimeZoneChanged(false);
                FreqCurvBtn.Content = this.FindResource("CurveLoad_FreqAnalyse").ToString();
                stackPanGainOffset.Visibility = Visibility.Visible;                
            }
        }
        //----------------------------------------------------------------------------------
        // Function Button
        //----------------------------------------------------------------------------------
        private void LoadCurvBtn_Click(object sender, RoutedEventArgs e)
        {
            // The channel configuration is written out before a new file replaces the displayed
            // curves.
            channelCtrl.SaveXmlFile();
            string dir = GlobalPara.ProjectPath;
            dir = Directory.GetParent(dir).ToString();
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = ConfigurationProcess.ConfigurationSoftware.SampleFilePath;
            // With no remembered sample folder, the dialog opens in the parent of the project
            // folder.
            if (ConfigurationProcess.ConfigurationSoftware.SampleFilePath.Length==0)
            {
                openFileDialog.InitialDirectory = dir;
            }
            openFileDialog.RestoreDirectory = false;
            openFileDialog.Filter = "CLD File|*.cld";
            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                dir = openFileDialog.FileName;
                lbPath.Content = dir;
                // Remembers the chosen file's folder so the next Load opens there.
                ConfigurationProcess.ConfigurationSoftware.SampleFilePath = Path.GetDirectoryName(dir);
            }
            else return;
            // Cancelling the dialog returns above without touching the graph. lbPath already shows
            // the new path even if loading fails; on failure the gain/offset panel is Hidden,
            // which keeps its layout space.
            if (sigGraphPage.LoadCurveEvent(dir))
            {
                stackPanGainOffset.Visibility = Visibility.Visible;
                SetChConversionVisible();
                SetCheckCtrlVisible();
            }
            else
            {
                stackPanGainOffset.Visibility = Visibility.Hidden;
            }
        }
        private void FreqCurvBtn_Click(object sender, RoutedEventArgs e)
        {
            // FrequencyTimeZoneChanged toggles the graph view and reports the outcome: 1 and 2 set
            // the button to offer the other view and hide or show the gain/offset panel, while 0
            // means nothing changed and the UI is left alone.
            int result = sigGraphPage.FrequencyTimeZoneChanged(false);
            switch (result)
            {
                case 1://time
                    FreqCurvBtn.Content = this.FindResource("CurveLoad_TimeAnalyse").ToString();
                    stackPanGainOffset.Visibility = Visibility.Hidden;
                    break;
                case 2://freq
                    FreqCurvBtn.Content = this.FindResource("CurveLoad_FreqAnalyse").ToString();
                    stackPanGainOffset.Visibility = Visibility.Visible;
                    break;
                case 0://不发生改变
                    break;
                default:
                    break;
            }
        }
        private void ResetOffsetBtn_Click(object sender, RoutedEventArgs e)
        {
            // Every conversion goes back to its default, then the transform already applied to the
            // curves is cleared; the ZedGraph control only shows the change after Refresh.
            for (int i = 0; i < linearConverse_Y.Length; i++)
            {
                linearConverse_X[i].Reset();
                linearConverse_Y[i].Reset();
            }
            sigGraphPage.curveCtrl.ResetLinearTransform();
            sigGraphPage.zedGraphControl.Refresh();
        }
        private void XOffsetBtn_Click(object sender, RoutedEventArgs e)
        {
            // Makes the two buttons act like radio buttons: clicking the unchecked one selects it
            // and clears the other, clicking the checked one changes nothing.
            if (!XOffsetBtn.IsChecked)
            {
                XOffsetBtn.IsChecked = true;
                YOffsetBtn.IsChecked = false;
            }
        }
        private void YOffsetBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!YOffsetBtn.IsChecked)
            {
                XOffsetBtn.IsChecked = false;
                YOffsetBtn.IsChecked = true;
            }
        }
        private void SetLinearConversion()
        {
            // Both whole arrays are applied at once, so editing one channel's gain or offset
            // reapplies the conversions of all eight.
            sigGraphPage.curveCtrl.LinearTransformed(linearConverse_X, linearConverse_Y);
            sigGraphPage.zedGraphControl.Refresh();
        }
        private void textbox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Every TextBox in this control gets this handler through the style in the XAML, so
            // leaving any gain or offset box applies the values.
            SetLinearConversion();
        }
        //关联tab键，让界面进行跳转
        private void textbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter is swallowed and replaced by a synthesized Tab press and release; focus
                // moves on, the LostFocus handler fires, and the typed value takes effect without
                // leaving the keyboard.
                e.Handled = true;
                keybd_event(KEY_Tab, 0,0, (UIntPtr)0);
                keybd_event(KEY_Tab, 0, KEYEVENT_KEYUP, (UIntPtr)0);
            }
        }
    }
}
