/*
 * Binds the drive's uploaded gain and feedforward parameters to named ParaItem rows, downloads
 * edits, and holds back the EEPROM save until the drive is disabled. The constructor and
 * RefreashParaList both pass the shared parameter list from App.ProtocolUpLayerMan1 to Paralink,
 * which matches each entry to its row and label by index. downloadSave_Click asks
 * DownloadParaCompare which set to send and writes it through the shared ParaControl. It may then
 * re-read everything through UploadParaValue, and on success it raises waitToSaveEEP. TimerTick,
 * called from outside, waits for the drive to be disabled, performs the save once and clears the
 * flag. The tunrad check box mirrors the link switch read from index 0x6402 and writes its state
 * back on every change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using GaldeVik.Protocol;
using GaldeVik.ServoControls;
using GaldeVik.Properties;
using GaldeVik.MenuTabFrame;
using GaldeVik.MenuTabControl;
using static GaldeVik.GeneralService.ConfigurationProcess;

namespace GaldeVik.GainAdjust
{
    /// <summary>
    /// ParaListPage.xaml 的交互逻辑
    /// </summary>
    public partial class ParaListPage : Page
    {
        /// <summary>
        /// These controllers are shared through App.ProtocolUpLayerMan1; this page only keeps
        /// references to them and never creates them.
        /// </summary>
        ParaControl myparaControl;
        CommandSend mycmdSendCtrl;
        StatusRead mystatReadCtrl;
        internal ParameterPage paraPage;
        MainWindow mycontrolWindow;


        /// <summary>
        /// 如果参数下载成功，为true；否则，为false
        /// 为下一步操作的一部分
        /// </summary>
        bool waitToSaveEEP = false;

        private bool switchFlag = false;
        /// <summary>
        /// Loaded once, when the page is constructed, from Cultures\Culture_&lt;language&gt;.xaml,
        /// so every label Paralink sets later uses the language that was active at that moment; the
        /// as-cast gives null if the loaded component is not a ResourceDictionary.
        /// </summary>
        private ResourceDictionary resourceManager = Application.LoadComponent(new System.Uri("Cultures\\Culture_" + ConfigurationSoftware.Language + ".xaml", System.UriKind.Relative)) as ResourceDictionary;

        public ParaListPage()
        {
            InitializeComponent();
            // All three references are taken before any binding, because Paralink's side effects
            // on tunrad reach the drive through myparaControl.
            myparaControl = App.ProtocolUpLayerMan1.paraCtrl;
            mycmdSendCtrl = App.ProtocolUpLayerMan1.cmdSendCtrl;
            mystatReadCtrl = App.ProtocolUpLayerMan1.statReadCtrl;

            // Binding is skipped until parameters have been read, so a page built before the first
            // upload shows unbound rows until RefreashParaList runs with a filled list.
            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null && App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
            {
                Paralink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
            }
        }

        /// <summary>
        /// 刷新参数列表
        /// </summary>
        public void RefreashParaList()
        {
            // Same guard as the constructor: a null or empty list leaves the current bindings as
            // they are rather than clearing them.
            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null && App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
            {
                Paralink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
            }
        }

        /// <summary>
        /// 参数列跟变量连接在一起
        /// </summary>
        public void Paralink(List<ParaCtrl.ParaDef> paraList)
        {
            // Entries are matched by index alone; an index with no branch below is ignored, and a
            // repeated index rebinds its row to the later entry.
            foreach (ParaCtrl.ParaDef p in paraList)
            {
                if (p.ParaIndex.paraInd == 0x6402)
                {
                    // The switch state is the text before the first colon. For "1:abc", temp2 is
                    // "1" and the box is checked, and a "0" prefix unchecks it. A value with no
                    // colon, or with any other prefix, leaves the box unchanged. Changing
                    // IsChecked here raises tunrad_Checked or tunrad_Unchecked, which write the
                    // switch back to the drive.
                    int temp1 = p.ParaValue.IndexOf(':');
                    string temp2 = "";
                    if (temp1 != -1) temp2 = p.ParaValue.Substring(0, temp1);
                    if (temp2 == "0") tunrad.IsChecked = false;
                    else if (temp2 == "1") tunrad.IsChecked = true;
                }
                //位置前馈
                else if (p.ParaIndex.paraInd == 0x4101)
                {
                    // Each branch binds the row of the same name to the entry, then replaces its
                    // label with the localized text stored under GainAdjust_P followed by the
                    // index in hex.
                    P4101.ParaLink(p);
                    P4101.lbName.Content = resourceManager["GainAdjust_P4101"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x4102)
                {
                    P4102.ParaLink(p);
                    P4102.lbName.Content = resourceManager["GainAdjust_P4102"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x410D)
                {
                    P410D.ParaLink(p);
                    P410D.lbName.Content = resourceManager["GainAdjust_P410D"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x410E)
                {
                    P410E.ParaLink(p);
                    P410E.lbName.Content = resourceManager["GainAdjust_P410E"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x410F)
                {
                    P410F.ParaLink(p);
                    P410F.lbName.Content = resourceManager["GainAdjust_P410F"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x4110)
                {
                    P4110.ParaLink(p);
                    P4110.lbName.Content = resourceManager["GainAdjust_P4110"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x4111)
                {
                    P4111.ParaLink(p);
                    P4111.lbName.Content = resourceManager["GainAdjust_P4111"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x4112)
                {
                    P4112.ParaLink(p);
                    P4112.lbName.Content = resourceManager["GainAdjust_P4112"].ToString();
                }
                //速度前馈
                else if (p.ParaIndex.paraInd == 0x5001)
                {
                    P5001.ParaLink(p);
                    P5001.lbName.Content = resourceManager["GainAdjust_P5001"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x5002)
                {
                    P5002.ParaLink(p);
                    P5002.lbName.Content = resourceManager["GainAdjust_P5002"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x5004)
                {
                    P5004.ParaLink(p);
                    P5004.lbName.Content = resourceManager["GainAdjust_P5004"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x5005)
                {
                    P5005.ParaLink(p);
                    P5005.lbName.Content = resourceManager["GainAdjust_P5005"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x5007)
                {
                    P5007.ParaLink(p);
                    P5007.lbName.Content = resourceManager["GainAdjust_P5007"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x500E)
                {
                    P500E.ParaLink(p);
                    P500E.lbName.Content = resourceManager["GainAdjust_P500E"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x500F)
                {
                    P500F.ParaLink(p);
                    P500F.lbName.Content = resourceManager["GainAdjust_P500F"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x501E)
                {
                    P501E.ParaLink(p);
                    P501E.lbName.Content = resourceManager["GainAdjust_P501E"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x5024)
                {
                    P5024.ParaLink(p);
                    P5024.lbName.Content = resourceManager["GainAdjust_P5024"].ToString();
                }
                //内部位置控制器
                else if (p.ParaIndex.paraInd == 0x6001)
                {
                    P6001.ParaLink(p);
                    P6001.lbName.Content = resourceManager["GainAdjust_P6001"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x6002)
                {
                    P6002.ParaLink(p);
                    P6002.lbName.Content = resourceManager["GainAdjust_P6002"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x6003)
                {
                    P6003.ParaLink(p);
                    P6003.lbName.Content = resourceManager["GainAdjust_P6003"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x6004)
                {
                    P6004.ParaLink(p);
                    P6004.lbName.Content = resourceManager["GainAdjust_P6004"].ToString();
                }
                //速度控制器
                else if (p.ParaIndex.paraInd == 0x6301)
                {
                    P6301.ParaLink(p);
                    P6301.lbName.Content = resourceManager["GainAdjust_P6301"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x6302)
                {
                    P6302.ParaLink(p);
                    P6302.lbName.Content = resourceManager["GainAdjust_P6302"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x6310)
                {
                    P6310.ParaLink(p);
                    P6310.lbName.Content = resourceManager["GainAdjust_P6310"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x6311)
                {
                    P6311.ParaLink(p);
                    P6311.lbName.Content = resourceManager["GainAdjust_P6311"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x6312)
                {
                    P6312.ParaLink(p);
                    P6312.lbName.Content = resourceManager["GainAdjust_P6312"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x6313)
                {
                    P6313.ParaLink(p);
                    P6313.lbName.Content = resourceManager["GainAdjust_P6313"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x6314)
                {
                    P6314.ParaLink(p);
                    P6314.lbName.Content = resourceManager["GainAdjust_P6314"].ToString();
                }
                else if (p.ParaIndex.paraInd == 0x6315)
                {
                    P6315.ParaLink(p);
                    P6315.lbName.Content = resourceManager["GainAdjust_P6315"].ToString();
                }
                //模式切换滤波器
                else if (p.ParaIndex.paraInd == 0x6401)
                {
                    P6401.ParaLink(p);
                    P6401.lbName.Content = resourceManager["GainAdjust_P6401"].ToString();
                }
            }
        }

        /// <summary>
        /// 参数下载      对界面中的按钮的操作
        /// </summary>
        public void downloadSave_Click(object sender, RoutedEventArgs e)
        {
            // Download is refused outright while sampling runs; nothing is compared or written.
            if (App.ProtocolUpLayerMan1.channelCtrl.IsSampling)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.StopSamplingThenDownloadPara,
                                     EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                return;
            }

            // Unlike sampling, an enabled drive only brings up a notice, and the download still
            // goes ahead.
            if (App.ProtocolUpLayerMan1.statReadCtrl.Enable)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.EnableStateWillSaveParaToEPR,
                                     EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }

            List<ParaCtrl.ParaDef> partParaList;
            // 0 means the compare dialog was cancelled, 1 means only the edited parameters, and 2
            // means the full set; partParaList holds the edited list for both 1 and 2.
            int downloadAts = DownloadParaCompare(out partParaList);
            bool downloadRlt = false;
            if (downloadAts == 0)//无需下载
                return;
            else if( downloadAts == 1)//部分参数
            {   
                // With a null edited list, downloadRlt stays false and the failure branch reports
                // whatever ParaControl.ErrorPara already holds.
                if (partParaList != null)
                {
                     // 没有参数需要下载
                    if (partParaList.Count == 0)
                    {
                        // An empty edit list counts as success, so the success dialog still
                        // appears and the deferred EEPROM save is still armed.
                        downloadRlt = true;
                    }
                     // 有参数需要下载
                    else
                        downloadRlt = myparaControl.WriteMultiParameters(false, partParaList);
                }
            }
            else if (downloadAts == 2)  //下载全部参数
            {
                // Passes true and no list, whereas the partial branch passes false together with
                // the edited entries.
                downloadRlt = myparaControl.WriteMultiParameters(true, null);
            }

            // 下载后有需要更新的参数时，重新上传参数
            if (downloadRlt && partParaList != null)
            {
                // This also runs after a full download, because partParaList still holds the
                // edited list. The first entry flagged NeedUpdate triggers one full upload, and
                // its result replaces downloadRlt, so a failed upload turns the whole download
                // into a reported failure.
                for (int i = 0; i < partParaList.Count; i++)
                {
                    if (partParaList[i].NeedUpdate)
                    {
                        downloadRlt = UploadParaValue();
                        break;
                    }
                }
            }

            if (downloadRlt)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ParameterDownloadSucceeded,
                                     EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                // Arms the deferred EEPROM save, which TimerTick performs on its first tick with
                // the drive disabled.
                waitToSaveEEP = true;
            }
            else
            {
                // Each failed parameter adds two spaces, the Parameter label, its index string and
                // a comma, so the text ends with a comma even after the last entry.
                string errorParas = "";
                foreach (ParaCtrl.ParaDef p in myparaControl.ErrorPara)
                {
                    errorParas = errorParas + "  " + ResourceString.Parameter + p.ParaIndex.ParaIndexStr + ",";
                }
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, ResourceString.ParameterDownloadFailed + errorParas,
                                     EDialogTheme.ERROR, ResourceString.OKButtonText, "", false, false);
            }
            // Rebinds the rows from ParaList whether or not the download succeeded, so values
            // re-read by UploadParaValue also show on this page.
            RefreashParaList();
        }
        private int DownloadParaCompare(out List<ParaCtrl.ParaDef> partParaList)
        {
            // The edited list is captured before the dialog is shown, so it is handed back even
            // when the user cancels.
            partParaList = null;
            ParameterCompare paraCompare = new ParameterCompare(true);
            paraCompare.ParaCompareEdited();
            partParaList = paraCompare.editedParaList;
            paraCompare.ShowDialog();
            // DialogResult is read with .Value, which assumes the dialog set true or false before
            // closing.
            if (!paraCompare.DialogResult.Value)
            {
                return 0;
            }
            // Read as a static member of ParameterCompare, not from this instance, and checked
            // only after the dialog was confirmed.
            if (ParameterCompare.DownloadAllParas)
            {
                return 2;
            }
            return 1;
        }

        /// <summary>
        /// 参数上传
        /// </summary>
        public bool UploadParaValue()
        {
            bool uploadRlt = true;
            // Reads every parameter from the drive; the grid on paraPage is refreshed only after a
            // successful read.
            uploadRlt = myparaControl.ReadMultiParameters(true, null);
            if (uploadRlt)
                paraPage.UpdateDatagrid();
            // Success also needs more than one entry in ParaList, so a read that leaves zero or
            // one entry is reported as a failure. This dialog appears before the download result
            // dialog in downloadSave_Click.
            if (uploadRlt && myparaControl != null && myparaControl.ParaList.Count > 1)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ParameterUploadSucceeded,
                                    EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                return true;
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, ResourceString.ParameterUploadFailed,
                                    EDialogTheme.ERROR, ResourceString.OKButtonText, "", false, false);
                return false;
            }
        }

        /// <summary>
        /// Does nothing while the drive is enabled, so parameters downloaded in that state are
        /// written to EEPROM only once the drive reports disabled.
        /// </summary>
        public void TimerTick()
        {
            if (App.ProtocolUpLayerMan1.statReadCtrl.Enable == false)
            {
                if (waitToSaveEEP)
                {
                    // The flag is cleared after the call, so each successful download leads to
                    // exactly one save; passing null arguments is acceptable because the handler
                    // never reads them.
                    SaveParaBtn_Click(this, null);//写底层协议
                    waitToSaveEEP = false;
                }
            }
        }

        //保存参数到EEP
        private void SaveParaBtn_Click(object sender, RoutedEventArgs e)
        {
            // Reached only through TimerTick here, and it does not check the enable state itself.
            myparaControl.SaveParaToEEROMAndFile();
        }

        //标称惯量滤波开关
        private void tunrad_Checked(object sender, RoutedEventArgs e)
        {
            if (switchFlag) return;
            try
            {
               // Checking sends 1 to the link switch; on an exception the box returns to its
               // previous state and an error message is shown.
               myparaControl.paraSingleCtrl.SetServoGainAdLinkSwitch(1);
            }
            catch (Exception)
            {
                switchFlag = true;
                tunrad.IsChecked = false;
                switchFlag = false;
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, ResourceString.ParameterDownloadFailed,
                                     EDialogTheme.ERROR, ResourceString.OKButtonText, "", false, false);
            }
        }

        private void tunrad_Unchecked(object sender, RoutedEventArgs e)
        {
            if (switchFlag) return;
            try
            {
                // Unchecking sends 0, with exceptions handled the same way as in tunrad_Checked.
                myparaControl.paraSingleCtrl.SetServoGainAdLinkSwitch(0);
            }
            catch (Exception)
            {
                switchFlag = true;
                tunrad.IsChecked = true;
                switchFlag = false;
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, ResourceString.ParameterDownloadFailed,
                                     EDialogTheme.ERROR, ResourceString.OKButtonText, "", false, false);
            }
        }

        //解决CHeckbox的因为点击鼠标的原因的状态影响。
        /// <summary>
        /// 按下 Enter 或 Space 键时切换状态
        /// </summary>
        private void CheckBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // 切换Chekbox的状态
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Space)
            {
                // An indeterminate (null) IsChecked matches neither branch, so the key leaves it
                // as it is; the event is marked handled, so the CheckBox does not toggle again
                // through its own key handling.
                CheckBox checkBox = sender as CheckBox;

                if (checkBox != null && checkBox.IsChecked == true)
                {
                    checkBox.IsChecked = false;
                }
                else if (checkBox != null && checkBox.IsChecked == false)
                {
                    checkBox.IsChecked = true;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Left empty and unhandled, so a mouse click toggles the box through normal CheckBox
        /// behaviour and raises the Checked or Unchecked handler.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
    }
}
