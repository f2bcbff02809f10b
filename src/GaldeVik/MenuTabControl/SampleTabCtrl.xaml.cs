/*
 * Drives the recording panel: the constructor and the Loaded handler copy each of the eight
 * channel records in the shared channel controller into the CheckCombox rows, and user edits in
 * the rows flow back into those records. Edits are then saved to the XML file, except while
 * m_isFileUpdateRAM marks a file-to-screen refresh. Start, stop, save, colour and trigger actions
 * go through the SignalGraphPage given to BindControlPage, so that call must come before any of
 * them. Connect and disconnect events from the communication layer enable or disable the controls
 * on the UI thread. The trigger section edits one SampleCHPara in the graph page's trigger data
 * and arms a callback that stops recording when it fires. HMILayerMng creates and shows the main
 * window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using GaldeVik.GeneralService;
using GaldeVik.MenuTabFrame;
using System.Collections.Generic;
using GaldeVik.Properties;
using GaldeVik.ServoControls;
using System.Collections;
using GaldeVik.Protocol;
using GaldeVik.Communication;
using ZedGraph;
using Newtonsoft.Json.Linq;

namespace GaldeVik.MenuTabControl
{
    /// <summary>
    /// SampleTabCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class SampleTabCtrl : UserControl, BasePageInterface
    {
        /// <summary>
        /// Set while the screen is being filled from the channel records, so
        /// ChannelCntComboBox_SelectionChanged returns early and ChannelSetChanged skips
        /// SaveXmlFile.
        /// </summary>
        bool m_isFileUpdateRAM = false;                    // 通道个数设置时，文件刷新到界面，不是界面刷新到文件
        /// <summary>
        /// The eight channel rows; element i always edits channelCtrl.channelArray[i].
        /// </summary>
        private CheckCombox[] checkCtrlArray;
        /// <summary>
        /// Set to true by both stop paths and never cleared in this class.
        /// </summary>
        public bool StopSampleFlag = false;
        private bool noSelctionChange = false;
        /// <summary>
        /// Assigned in BindControlPage; of the handlers that use it, only
        /// EventTriggerComboBox_SelectionChanged checks it for null first.
        /// </summary>
        private SignalGraphPage sigGraphPage;
        private ChannelControl channelCtrl;                // 波形变量控制块
        /// <summary>
        /// Trigger record of the channel chosen in EventTriggerComboBox; it stays null until a
        /// channel with a record is selected, and SetupTriggerBtn_Click does nothing while it is
        /// null.
        /// </summary>
        private SampleCHPara curSampleEventPara = null;                     // 存储波形采样信息，用于Trigger事件处理

        public event EventHandler<SimpleEventArgs<byte>> ListenClickEvent;

        public SampleTabCtrl()
        {
            InitializeComponent();

            // The controller is shared through App rather than owned by this control.
            channelCtrl = App.ProtocolUpLayerMan1.channelCtrl;
            // Loads the saved channel settings into channelArray before the rows below read them.
            channelCtrl.ReadXmlFile();          // 读取填写XML文件

            checkCtrlArray = new CheckCombox[8] { ccBox1, ccBox2, ccBox3, ccBox4, ccBox5, ccBox6, ccBox7, ccBox8 };

            // flag becomes true at the first switched-off channel, so switchOnCnt counts only the
            // leading run of switched-on channels; for example, on, on, off, on gives 2.
            bool flag = false;
            int switchOnCnt = 0;
            for (int i = 0; i < this.checkCtrlArray.Length; i++)
            {
                checkCtrlArray[i].ChannelIndex = i;

                checkCtrlArray[i].BulletCheckBox1.Content = "CH" + (i + 1).ToString(); 
                checkCtrlArray[i].ColorCombo.SelectedColor = channelCtrl.channelArray[i].lineColor;
                // Every row shares the same list object. dataIndex is applied as a position in
                // that list through SelectedIndex and is not matched against the items' Index
                // values.
                checkCtrlArray[i].ComboBox1.ItemsSource = channelCtrl.channelComCtrl.chInfoList;
                checkCtrlArray[i].ComboBox1.SelectedValuePath = "Index";
                checkCtrlArray[i].ComboBox1.DisplayMemberPath = "Comment";
                checkCtrlArray[i].ComboBox1.SelectedIndex = channelCtrl.channelArray[i].dataIndex;

                if (channelCtrl.channelArray[i].switchOn == true)
                {
                    checkCtrlArray[i].Visibility = Visibility.Visible;
                    if (flag == false)
                    {
                        switchOnCnt++;
                    }
                   
                }
                else
                {
                    checkCtrlArray[i].Visibility = Visibility.Hidden;
                    flag = true;
                }

                if (channelCtrl.channelArray[i].isDisplay == true)
                {
                    checkCtrlArray[i].BulletCheckBox1.IsChecked = true;
                }
                else
                {
                    checkCtrlArray[i].BulletCheckBox1.IsChecked = false;
                }
                // Subscribed once per row for the control's lifetime; the row raises it for
                // display, colour and data-type edits.
                checkCtrlArray[i].ChannelHasSet += new ChannelSetEvent(ChannelSetChanged);
            }
            // Setting the index fires ChannelCntComboBox_SelectionChanged, which rewrites switchOn
            // as one leading block and saves the file, so in the on, on, off, on example the
            // fourth channel is hidden and switched off. A count of 0 gives -1, which that handler
            // ignores.
            ChannelCntComboBox.SelectedIndex = switchOnCnt - 1;
   
        }

        public void BindControlPage(Page page)
        {
            // Most handlers reach the graph page through this field. Selecting index 0 after it is
            // set lets EventTriggerComboBox_SelectionChanged load CH1's trigger settings, which it
            // skips while the page is null.
            sigGraphPage = page as SignalGraphPage;
            EventTriggerComboBox.SelectedIndex = 0;
        }

        public bool IsCanExitPage()
        {
            return true;
        }
        public bool IsDataChanged()
        {
            // Returns true only while the controller is sampling.
            if (channelCtrl.IsSampling == true)
            {
                return true;
            }
            else
                return false;
        }

        public bool DoShowAxisCombo()
        {
            return false;
        }

        public void AxisChanged(string axis)
        {

        }

        public void ConnectedEvent(object sender, EventArgs e)
        {
            
            // BeginInvoke queues the work asynchronously on the UI thread, because the handler
            // touches controls. Rebinding gives every row the current chInfoList.
            this.Dispatcher.BeginInvoke(new Action(delegate 
            {
                StartSampleBtn.IsEnabled = true;
                PosStackPanel.IsEnabled = true;
                
                SetComboBoxItemsSource(channelCtrl.channelComCtrl.chInfoList);

            }));
            
        }
        public void DisconnectedEvent(object sender, EventArgs e)
        {
            try
            {
                // The blocking Invoke makes recording stop before this handler returns. A
                // TaskCanceledException from the dispatcher call is ignored.
                this.Dispatcher.Invoke(new Action(delegate
                {
                    // Runs the full stop sequence, which re-enables Start and the row editors;
                    // Start and Stop are then disabled because there is no connection.
                    StopSampleBtn_Click(this, null);
                    StartSampleBtn.IsEnabled = false;
                    StopSampleBtn.IsEnabled = false;
                    PosStackPanel.IsEnabled = false;

                }));
            } catch (System.Threading.Tasks.TaskCanceledException )
            {

            }

        }
        public void LoginEvent(object sender, SimpleEventArgs<byte> e)
        {
            this.Dispatcher.Invoke(new Action(delegate 
            {
                if (e.Arg != 0)
                {

                }
                else
                {

                }

            }));
        }

        // 设置提取器列表数据
        private void SetComboBoxItemsSource(IEnumerable collection)
        {
            // Does nothing while chInfoList is empty, so the rows keep their previous source and
            // selection.
            if (channelCtrl.channelComCtrl.chInfoList.Count > 0)
            {
                for (int i = 0; i < checkCtrlArray.Length; i++)
                {
                    // The row handler is detached while ItemsSource is replaced and the items are
                    // refreshed, so those steps do not reach it; it is attached again before
                    // SelectedIndex is restored from dataIndex.
                    checkCtrlArray[i].ComboBox1.SelectionChanged -= checkCtrlArray[i].ComboBox1_SelectionChanged;
                    checkCtrlArray[i].ComboBox1.ItemsSource = collection;
                    checkCtrlArray[i].ComboBox1.Items.Refresh();
                    checkCtrlArray[i].ComboBox1.SelectionChanged += checkCtrlArray[i].ComboBox1_SelectionChanged;
                    checkCtrlArray[i].ComboBox1.SelectedValuePath = "Index";
                    checkCtrlArray[i].ComboBox1.DisplayMemberPath = "Comment";
                    checkCtrlArray[i].ComboBox1.SelectedIndex = channelCtrl.channelArray[i].dataIndex;
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed on every load and removed on unload, so a control that enters the visual
            // tree again keeps a single subscription.
            App.CommLayer.ComLayerStartEventHdl += new EventHandler(ConnectedEvent);
            App.CommLayer.ComLayerCloseEventHdl += new EventHandler(DisconnectedEvent);

            // The selections below only update the screen; ChannelSetChanged may still copy them
            // into channelArray, but it does not save the file.
            m_isFileUpdateRAM = true;                    // 根据文件，刷新界面， 不是界面刷新到文件
            for (int i = 0; i < this.checkCtrlArray.Length; i++)
            {
                checkCtrlArray[i].ComboBox1.IsEnabled = true;
                checkCtrlArray[i].ColorCombo.IsEnabled = true;
                checkCtrlArray[i].BulletCheckBox1.IsChecked = channelCtrl.channelArray[i].isDisplay;
                checkCtrlArray[i].ColorCombo.SelectedColor = channelCtrl.channelArray[i].lineColor;
                try
                {
                    checkCtrlArray[i].ComboBox1.SelectedIndex = channelCtrl.channelArray[i].dataIndex;
                }
                catch (IOException)
                {
                    throw;
                }
                
            }
            m_isFileUpdateRAM = false;

            // Save is disabled only while a recording runs, and Start and the trigger group need a
            // connection.
            if (App.CommLayer.IsConnect == true)
            {
                if (channelCtrl.IsSampling)
                {
                    StartSampleBtn.IsEnabled = false;
                    StopSampleBtn.IsEnabled = true;
                    SaveSampleBtn.IsEnabled = false;
                }
                else
                {
                    StartSampleBtn.IsEnabled = true;
                    StopSampleBtn.IsEnabled = false;
                    SaveSampleBtn.IsEnabled = true;
                }
                PosStackPanel.IsEnabled = true;
            }
            else
            {
                StartSampleBtn.IsEnabled = false;
                StopSampleBtn.IsEnabled = false;
                SaveSampleBtn.IsEnabled = true;
                PosStackPanel.IsEnabled = false;
            }

            SetComboBoxItemsSource(channelCtrl.channelComCtrl.chInfoList);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing a new delegate for the same method and instance works because delegates
            // compare by target and method.
            App.CommLayer.ComLayerStartEventHdl -= new EventHandler(ConnectedEvent);
            App.CommLayer.ComLayerCloseEventHdl -= new EventHandler(DisconnectedEvent);
        }

        /// <summary>
        /// 选择波形通道
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChannelCntComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // These guards cover the file-to-screen refresh and calls that come before the
            // controller and rows are set up.
            if (this.m_isFileUpdateRAM || channelCtrl == null)
            {
                return;
            }

            if (ChannelCntComboBox == null || checkCtrlArray == null)
                return;

            if (ChannelCntComboBox.SelectedIndex < 0)
                return;

            // SelectedIndex n means n+1 channels: rows 0..n are shown and switched on, and the
            // rest are hidden and switched off. For example, index 2 turns on CH1 to CH3, so
            // active channels always form a leading block.
            for (int i = 0; i <= ChannelCntComboBox.SelectedIndex; i++)
            {
                if (i < checkCtrlArray.Length)
                {
                    checkCtrlArray[i].Visibility = Visibility.Visible;
                    channelCtrl.channelArray[i].switchOn = true;
                }
            }

            for (int i = ChannelCntComboBox.SelectedIndex + 1; i < checkCtrlArray.Length; i++)
            {
                checkCtrlArray[i].Visibility = Visibility.Hidden;
                channelCtrl.channelArray[i].switchOn = false;
            }
            
            channelCtrl.SaveXmlFile();               // 界面数值刷新到文件保存
        }


        /// <summary>
        /// 启停采样命令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartSampleBtn_Click(object sender, RoutedEventArgs e)
        {
            // All eight rows need a signal, hidden ones included; otherwise a warning is shown and
            // nothing starts.
            for (int i = 0; i < checkCtrlArray.Length; i++)
            {
                if (checkCtrlArray[i].ComboBox1.SelectedIndex == -1)
                {
                    bool? ret = ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Information, ResourceString.PleaseSelectSignalForSampleChannel, EDialogTheme.WARNING, "", "", false, false);
                    return;
                }
            }

            int tempInt = channelCtrl.GetMinCycle();   // 根据所有选择的数据类型，确定最小可选采样周期
            // 当前采样周期进行调整
            if (tempInt > 0)
            {
                // Combo index k stands for cycle k+1, so a minimum cycle of 3 forces index 2 when
                // the user chose index 0 or 1; a larger choice is kept.
                if (SampleCycleComboBox.SelectedIndex < (tempInt - 1))
                {
                    bool? ret = ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Information,
                        GaldeVik.Properties.ResourceString.SamplePeriodTooSmall, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    // 重新读取选择匹配的采样周期
                    SampleCycleComboBox.SelectedIndex = (tempInt - 1);
                }
            }
            else
            {
                // When no positive minimum comes back, the user is told, but sampling still starts
                // with the chosen cycle.
                bool? ret = ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Information,
                GaldeVik.Properties.ResourceString.SamplingPeriodCalculationFailed, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }

            int sampleRunFlag = SampleCycleComboBox.SelectedIndex + 1;
            // The cycle is passed by ref, and its value afterwards is not read here.
            int retval = sigGraphPage.StartStopSample(true, ref sampleRunFlag);

            // -1 means the graph page did not start, so the buttons stay as they are. On success
            // the selectors are locked for the run and the rate from CurrentFrq is shown.
            if (retval == -1)
            {
                return;
            }
            else
            {
                StartSampleBtn.IsEnabled = false;
                StopSampleBtn.IsEnabled = true;
                SaveSampleBtn.IsEnabled = false;
                SampleHzTxt.Content = channelCtrl.CurrentFrq;
                for (int i = 0; i < checkCtrlArray.Length; i++)
                {
                    checkCtrlArray[i].ComboBox1.IsEnabled = false;
                    checkCtrlArray[i].ColorCombo.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// 停止采样
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StopSampleBtn_Click(object sender, RoutedEventArgs e)
        {

            // The controller gets the stop command before the graph page is stopped. This handler
            // is also called with a null argument from DisconnectedEvent and from the trigger
            // callback set in SetupTriggerBtn_Click.
            StopSampleFlag = true;
            channelCtrl.StopSampleCmd();
            int nonValue = 0;
            sigGraphPage.StartStopSample(false, ref nonValue);

            StartSampleBtn.IsEnabled = true;
            StopSampleBtn.IsEnabled = false;
            SaveSampleBtn.IsEnabled = true;

            for (int i = 0; i < checkCtrlArray.Length; i++)
            {
                checkCtrlArray[i].ComboBox1.IsEnabled = true;
                checkCtrlArray[i].ColorCombo.IsEnabled = true;
            }
        }

        /// <summary>
        /// Public entry for stopping from outside the control; it performs the same steps as the
        /// Stop button.
        /// </summary>
        public void stopSample()
        {

            StopSampleFlag = true;
            channelCtrl.StopSampleCmd();
            int nonValue = 0;
            sigGraphPage.StartStopSample(false, ref nonValue);

            StartSampleBtn.IsEnabled = true;
            StopSampleBtn.IsEnabled = false;
            SaveSampleBtn.IsEnabled = true;

            for (int i = 0; i < checkCtrlArray.Length; i++)
            {
                checkCtrlArray[i].ComboBox1.IsEnabled = true;
                checkCtrlArray[i].ColorCombo.IsEnabled = true;
            }
        }

        private void SaveSampleBtn_Click(object sender, RoutedEventArgs e)
        {
            // A save is offered only when the graph holds at least one curve.
            if (sigGraphPage.zedGraphControl.GraphPane.CurveList.Count > 0)
            {
                string selectedFileName = "";
                System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog1.InitialDirectory = GlobalPara.ProjectPath;
                // The dialog opens in the parent of GlobalPara.ProjectPath; Directory.GetParent on
                // a path that ends in a separator returns that same folder.
                saveFileDialog1.InitialDirectory = Directory.GetParent(saveFileDialog1.InitialDirectory).ToString();
                saveFileDialog1.Filter = "CLD File|*.cld";
                // The proposed name is SampleData_ followed by a yyMMddHHmmss timestamp and .cld.
                saveFileDialog1.FileName = "SampleData_" + DateTime.Now.ToString("yyMMddHHmmss") + ".cld";

                // Cancelling writes nothing; writing the file is left to the controller.
                if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    selectedFileName = saveFileDialog1.FileName;
                    channelCtrl.SaveSampleDataCmd(selectedFileName);
                }
            }
        }

        /// <summary>
        /// 波形变量选择后触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChannelSetChanged(object sender, ChannelSetEvent_EventArgs e)
        {
            int curChannel = e.ChannelIndex;
            // Indices outside 0..MaxChannelCnt-1 are ignored before the row and channel arrays are
            // indexed.
            if ((curChannel < 0) || (curChannel >= FbkReadSignal.MaxChannelCnt))            // 未读到通道索引号
            {
                return;
            }

            switch (e.EventType)
            {
                case ChannenEvntType.DisplayChanged:
                    ChannelDisplayChanged(curChannel, checkCtrlArray[curChannel].BulletCheckBox1.IsChecked == true);
                    break;
                case ChannenEvntType.ColorChanged:     // 通道颜色改变
                    // The new colour goes into the channel record and onto the existing curve at
                    // once.
                    this.channelCtrl.channelArray[curChannel].lineColor = checkCtrlArray[curChannel].ColorCombo.SelectedColor;
                    sigGraphPage.ChangeSelectedCurveColor(curChannel, checkCtrlArray[curChannel].ColorCombo.SelectedColor);
                    break;
                case ChannenEvntType.DataTypeChanged:                                       // 通道数据改变
                    // With no selection, the record falls back to dataIndex 0 and an empty
                    // comment.
                    if(checkCtrlArray[curChannel].ComboBox1.SelectedIndex < 0)
                    {
                        this.channelCtrl.channelArray[curChannel].dataIndex = 0;
                        channelCtrl.channelArray[curChannel].dataComment = "";
                    }
                    else
                    {
                        this.channelCtrl.channelArray[curChannel].dataIndex = checkCtrlArray[curChannel].ComboBox1.SelectedIndex;
                        try
                        {
                            // If the item is not a ChannelInfo, the cast throws and the item's
                            // ToString text is stored instead.
                            this.channelCtrl.channelArray[curChannel].dataComment = ((ChannelInfo)checkCtrlArray[curChannel].ComboBox1.SelectedItem).Comment;
                        }
                        catch (Exception)
                        {
                            this.channelCtrl.channelArray[curChannel].dataComment = checkCtrlArray[curChannel].ComboBox1.SelectedItem.ToString();
                        }
                    }
                    break;
                // Unknown event types return before the save.
                default:
                    return;
            }
            // Skipped during the refresh in UserControl_Loaded, where the values already came from
            // the file.
            if (m_isFileUpdateRAM == false)
            {
                channelCtrl.SaveXmlFile();
            }
        }

        /// <summary>
        /// 通道显示选择框(包括主通道、副通道）
        /// </summary>
        /// <param name="index"></param>
        /// <param name="isChecked"></param>
        private void ChannelDisplayChanged(int index, bool isChecked)
        {
            if (isChecked == true)
            {
                channelCtrl.channelArray[index].isDisplay = true;
            }
            else
            {
                channelCtrl.channelArray[index].isDisplay = false;
            }

            // The graph is given the number of active channels, ChannelCntComboBox index plus one;
            // for example, index 3 gives 4.
            sigGraphPage.CurveDisplayChanged(ChannelCntComboBox.SelectedIndex + 1);     // 通道刷新
        }

        private void EventTriggerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sigGraphPage == null) return;
            
            int index = EventTriggerComboBox.SelectedIndex;
            // Returns when nothing is selected or the channel has no trigger record.
            if (index <= -1 || sigGraphPage.eventTriggerSetData.SampleChSetParaArray[index] == null) return;
            
            EventTriggerSetData m_userPara = sigGraphPage.eventTriggerSetData;
            curSampleEventPara = m_userPara.SampleChSetParaArray[index];

            // Changing a checkbox here raises GreaterLessEqualSet_Checked against the newly
            // selected record: that keeps at most one comparison set, writes it back, and calls
            // Reset, which disarms any armed trigger.
            cb_GreaterEqual.IsChecked = curSampleEventPara.IsGreaterEqual;
            cb_Equal.IsChecked = curSampleEventPara.IsEqual;
            cb_LessEqual.IsChecked = curSampleEventPara.IsLessEqual;

            tb_GreaterEqual.Text = curSampleEventPara.GreatEqualData.ToString();
            tb_Equal.Text = curSampleEventPara.EqualData.ToString();
            tb_LessEqual.Text = curSampleEventPara.LessEqualData.ToString();
        }

        private void SetupTriggerBtn_Click(object sender, RoutedEventArgs e)
        {
            if (curSampleEventPara == null) return;

            // Arms exactly one channel: the selected record is flagged and every other record is
            // cleared.
            foreach (SampleCHPara item in sigGraphPage.eventTriggerSetData.SampleChSetParaArray)
            {
                if (item == curSampleEventPara)
                    curSampleEventPara.IsEventTriggerSet = true;
                else
                    item.IsEventTriggerSet = false;
            }

            // The callback is installed before the master switch is turned on.
            sigGraphPage.eventTriggerSetData.TriggerComplete = () => { this.StopSampleBtn_Click(this, null); }; // 触发完成则停止采样
            sigGraphPage.eventTriggerSetData.IsEventTriggerSetOn = true;

            // The checked button shows the armed state; Reset and CancelTriggerBtn_Click uncheck
            // it.
            this.SetupTriggerBtn.IsChecked = true;
        }

        private void CancelTriggerBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the master switch is turned off; the per-channel flags and the TriggerComplete
            // callback stay in place.
            if (sigGraphPage.eventTriggerSetData.IsEventTriggerSetOn == true)
            {
                sigGraphPage.eventTriggerSetData.IsEventTriggerSetOn = false;
                this.SetupTriggerBtn.IsChecked = false;
            }
        }

        /// <summary>
        /// Makes the three comparison boxes act as an exclusive group: checking one unchecks the
        /// other two, whose Unchecked events clear their own flags in the record. Any change,
        /// including an uncheck, disarms the trigger through Reset.
        /// </summary>
        private void GreaterLessEqualSet_Checked(object sender, RoutedEventArgs e)
        {
            int index = EventTriggerComboBox.SelectedIndex;
            if (index == -1) return;    // 如果是第一次创建，则当前参数不合理

            CheckBox cb = sender as CheckBox;
            switch (cb.Name)
            {
                case "cb_GreaterEqual":
                    if (cb.IsChecked == true)
                    {
                        this.cb_Equal.IsChecked = false;
                        this.cb_LessEqual.IsChecked = false;
                        this.curSampleEventPara.IsGreaterEqual = true;
                    }
                    else
                        this.curSampleEventPara.IsGreaterEqual = false;
                    break;
                case "cb_Equal":
                    if (cb.IsChecked == true)
                    {
                        this.cb_GreaterEqual.IsChecked = false;
                        this.cb_LessEqual.IsChecked = false;
                        this.curSampleEventPara.IsEqual = true;
                    }
                    else
                        this.curSampleEventPara.IsEqual = false;
                    break;
                case "cb_LessEqual":
                    if (cb.IsChecked == true)
                    {
                        this.cb_Equal.IsChecked = false;
                        this.cb_GreaterEqual.IsChecked = false;
                        this.curSampleEventPara.IsLessEqual = true;
                    }
                    else
                        this.curSampleEventPara.IsLessEqual = false;
                    break;
                default:
                    break;
            }

            Reset();
        }

        private void GreaterLessEqualData_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            double data = 0.0;

            try
            {
                // An empty box is ignored and keeps the stored value.
                if (tb.Text == "") return;//ignore
                data = Convert.ToDouble(tb.Text);
            }
            catch
            {
                // Text that cannot be parsed shows a warning, moves focus to this control and
                // leaves the record unchanged.
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                this.Focus();
                if (tb != null)
                {
                    tb.SelectionStart = tb.Text.Length;
                }
                return;
            }

            // The box name picks which threshold is stored; any valid entry disarms the trigger,
            // even when the value is unchanged.
            switch (tb.Name)
            {
                case "tb_GreaterEqual":
                    this.curSampleEventPara.GreatEqualData = data;
                    break;
                case "tb_Equal":
                    this.curSampleEventPara.EqualData = data;
                    break;
                case "tb_LessEqual":
                    this.curSampleEventPara.LessEqualData = data;
                    break;
                default:
                    break;
            }

            Reset();
        }

        /// <summary>
        /// Called after every comparison or threshold edit, from GreaterLessEqualSet_Checked and
        /// GreaterLessEqualData_LostFocus.
        /// </summary>
        private void Reset()
        {
            // 参数改变后自动关闭Trigger
            sigGraphPage.eventTriggerSetData.IsEventTriggerSetOn = false;
            this.SetupTriggerBtn.IsChecked = false;
        }
    }
}
