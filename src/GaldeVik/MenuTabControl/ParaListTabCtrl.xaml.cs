/*
 * Drives the parameter-list tab: it uses the shared parameter controller and command sender from
 * App.ProtocolUpLayerMan1, and the ParameterPage given to BindControlPage, which must be bound
 * before any handler that touches paraPage runs. Loaded subscribes to the connect, close and login
 * events that enable Upload, Download and Restore, and Unloaded removes them again. Upload reads
 * every value from the drive and refreshes the page. Download lets ParameterCompare choose edited
 * or all parameters, writes them, and sets waitToSaveEEP so TimerTick saves to EEPROM once the
 * drive is no longer enabled. Update reloads parameter definitions and rebuilds each default's
 * display text.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using GaldeVik.Protocol;
using GaldeVik.GeneralService;
using GaldeVik.ServoControls;
using System;
using System.Collections.Generic;
using GaldeVik.MenuTabFrame;
using GaldeVik.Properties;
using System.Windows.Forms;
using GaldeVik.QuickSettingGuide;
using System.Threading.Tasks;

namespace GaldeVik.MenuTabControl
{
    /// <summary>
    /// ParaListTabCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class ParaListTabCtrl : System.Windows.Controls.UserControl, BasePageInterface
    {
        /// <summary>
        /// Shared controller from App.ProtocolUpLayerMan1 that holds ParaList and performs every
        /// read, write, file, reset and save done from this tab.
        /// </summary>
        private ParaControl paraControl;
        /// <summary>
        /// Null until BindControlPage receives a ParameterPage; only UpdateGroupCombox checks for
        /// null, so the other handlers that refresh the grid expect it to be bound.
        /// </summary>
        private ParameterPage paraPage;
        /// <summary>
        /// Set after a successful download and cleared by TimerTick once it has run the save, so
        /// each download causes at most one deferred EEPROM save.
        /// </summary>
        private bool waitToSaveEEP = false;
        /// <summary>
        /// Raw default of parameter 0x1001, captured during Update; it picks the SubItemsDic group
        /// for multi-group parameters. As a field it keeps its value between runs, so parameters
        /// listed before 0x1001 use the previous run's value, or 0 on the first run.
        /// </summary>
        private UInt16 tmp_MotorTypeIndex;
        private CommandSend cmdSendCtrl;
        private string GetTuneMode = "";

        public ParaListTabCtrl()
        {
            InitializeComponent();
            paraControl = App.ProtocolUpLayerMan1.paraCtrl;
            cmdSendCtrl = App.ProtocolUpLayerMan1.cmdSendCtrl;
            UpdateGroupCombox();
        }

        /// <summary>
        /// The as-cast leaves paraPage null when the page is not a ParameterPage.
        /// </summary>
        public void BindControlPage(Page page)
        {
            paraPage = page as ParameterPage;
        }

        /// <summary>
        /// Leaving is allowed at once when nothing changed; otherwise the Yes/No answer decides,
        /// with No keeping the user on the page.
        /// </summary>
        public bool IsCanExitPage()
        {
            if (IsDataChanged())
            {
                bool result = ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.AreYouSureToExitThisPage, EDialogTheme.INFO, ResourceString.Yes, ResourceString.No);
                if (result == false)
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

        /// <summary>
        /// Delegates to the controller and reports no changes when there is no controller.
        /// </summary>
        public bool IsDataChanged()
        {
            if (paraControl != null)
            {
                return paraControl.IsDataChanged();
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

        /// <summary>
        /// Button changes are posted to the UI thread with BeginInvoke, so the handler works from
        /// whatever thread raises the event. A connection enables only Upload; if the user is
        /// already logged in, a login event with Arg 1 lets LoginEvent enable Download and Restore.
        /// </summary>
        public void ConnectedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UploadParaBtn.IsEnabled = true;
                if (GlobalPara.HasLogin)
                {
                    LoginEvent(this, new SimpleEventArgs<byte>(1));
                }
            }));

        }
        /// <summary>
        /// Refreshes the ParameterPage top bar; before BindControlPage it does nothing, as in the
        /// constructor.
        /// </summary>
        public void UpdateGroupCombox()
        {
            if (paraPage != null)
            {
                paraPage.refreshTopBar();
            }
        }

        /// <summary>
        /// Disables every drive action synchronously. Dispatcher.Invoke throws
        /// TaskCanceledException when the dispatcher shuts down before the call runs, as while the
        /// application closes, and that case is ignored.
        /// </summary>
        public void DisconnectedEvent(object sender, EventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    UploadParaBtn.IsEnabled = false;
                    DownloadParaBtn.IsEnabled = false;
                    RestoreParaBtn.IsEnabled = false;
                });
            }
            catch (TaskCanceledException) { }
        }

        /// <summary>
        /// Download and Restore need both a nonzero Arg and a live connection; any other
        /// combination disables them. The grid is refreshed every time, so paraPage must already be
        /// bound.
        /// </summary>
        public void LoginEvent(object sender, SimpleEventArgs<byte> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (e.Arg != 0 && App.CommLayer.IsConnect)
                {
                    DownloadParaBtn.IsEnabled = true;
                    RestoreParaBtn.IsEnabled = true;
                }
                else
                {
                    DownloadParaBtn.IsEnabled = false;
                    RestoreParaBtn.IsEnabled = false;
                }
                paraPage.UpdateDatagrid();
            });
        }

        /// <summary>
        /// 下载参数对比页
        /// </summary>
        /// <returns></returns>
        private int DownloadParaCompare(out List<Protocol.ParaCtrl.ParaDef> partParaList)
        {
            // Opens ParameterCompare in edit mode after filling its edited-parameter list, and
            // hands that list out even when the user cancels. Returns 0 for cancel, 1 for Download
            // Edited and 2 for Download All; for example, Download Edited sets DialogResult true
            // and the static flag false, giving 1.
            partParaList = null;

            ParameterCompare pc = new ParameterCompare(true);
            pc.ParaCompareEdited();
            // Taken before ShowDialog, so it is the list ParaCompareEdited produced.
            partParaList = pc.editedParaList;
            pc.ShowDialog();
            if (pc.DialogResult.Value == false)
            {
                return 0;
            }
            else
            {
                // The choice is read from a static flag that only the two download buttons set.
                if (ParameterCompare.DownloadAllParas)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// 读取pn文件并更新至参数列表，不下载到伺服
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool ImportParaFile(string filePath)
        {
            // Only updates ParaList and the displayed values; nothing is sent to the drive. On
            // failure it shows its own error dialog and returns false without refreshing the
            // displayed values.
            bool isSuccess = true;
            //导入参数
            bool readPara = paraControl.ReadParaFromFile(filePath);
            if (!readPara)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, ResourceString.FailedToReadPara,
                    EDialogTheme.ERROR, ResourceString.OKButtonText);
                isSuccess = false;
            }
            else//刷新参数列表值显示
            {
                paraPage.RefreshParaListValue();
            }
            return isSuccess;
        }

        /// <summary>
        /// 全部参数上传       
        /// </summary>
        /// <returns></returns>
        public bool UploadParaValue()
        {
            // Reads every parameter from the drive and refreshes the grid when the read succeeds.
            // Success also needs more than one entry in ParaList, so a read that leaves 0 or 1
            // parameters counts as failure. It shows the result dialog itself, which matters when
            // Download calls it again.
            bool isSuccess = true;
            isSuccess = paraControl.ReadMultiParameters(true);
            if(isSuccess)
            {
                paraPage.UpdateDatagrid();
            }

            if (isSuccess && paraControl != null && paraControl.ParaList.Count > 1)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                        ResourceString.ParameterUploadSucceeded, EDialogTheme.INFO, ResourceString.OKButtonText);
                return true;
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, ResourceString.ParameterUploadFailed,
                        EDialogTheme.ERROR, ResourceString.OKButtonText);
                return false;
            }
        }

        /// <summary>
        /// Runs the deferred save: while the drive reports enabled, the flag stays set and nothing
        /// happens; on the first tick with the drive disabled it saves once and clears the flag.
        /// </summary>
        public void TimerTick()
        {
            if (!App.ProtocolUpLayerMan1.statReadCtrl.Enable) // 未处于使能状态
            {
                if (waitToSaveEEP)
                {
                    SaveParaBtn_Click(this, null);
                    waitToSaveEEP = false;
                }
            }
        }

        /// <summary>
        /// Sets the buttons for a connection that already existed before the tab loaded, then
        /// subscribes; Unloaded removes the same three handlers, so repeated loads do not register
        /// them twice.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.CommLayer.IsConnect)
            {
                UploadParaBtn.IsEnabled = true;
                if (GlobalPara.HasLogin)
                {
                    DownloadParaBtn.IsEnabled = true;
                    RestoreParaBtn.IsEnabled = true;
                }
            }
            App.CommLayer.ComLayerStartEventHdl += ConnectedEvent;
            App.CommLayer.ComLayerCloseEventHdl += DisconnectedEvent;
            App.HMILayer.mainWindow.LoginEvent += LoginEvent;
        }

        /// <summary>
        /// Buttons are disabled so a reload starts from the state that Loaded sets.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UploadParaBtn.IsEnabled = false;
            DownloadParaBtn.IsEnabled = false;
            RestoreParaBtn.IsEnabled = false;
            App.CommLayer.ComLayerStartEventHdl -= ConnectedEvent;
            App.CommLayer.ComLayerCloseEventHdl -= DisconnectedEvent;
            App.HMILayer.mainWindow.LoginEvent -= LoginEvent;
        }

        /// <summary>
        /// 保存参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveParaBtn_Click(object sender, RoutedEventArgs e)
        {
            // Also called from TimerTick with null arguments, so it must not use sender or e.
            paraControl.SaveParaToEEROMAndFile();
        }

        /// <summary>
        /// 上传参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UploadParaBtn_Click(object sender, RoutedEventArgs e)
        {
            // Reading parameters is refused while channel sampling runs.
            if (App.ProtocolUpLayerMan1.channelCtrl.IsSampling)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                    ResourceString.StopSamplingThenUploadPara, EDialogTheme.WARNING, ResourceString.OKButtonText);
                return;
            }
            // UploadParaValue shows its own result dialog; the top bar is refreshed either way.
            UploadParaValue();
            UpdateGroupCombox();
        }

        /// <summary>
        /// 下载参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadParaBtn_Click(object sender, RoutedEventArgs e)
        {
            if (App.ProtocolUpLayerMan1.channelCtrl.IsSampling)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                    ResourceString.StopSamplingThenDownloadPara, EDialogTheme.INFO, ResourceString.OKButtonText);
                return;
            }
            // An enabled drive only triggers a notice; the download still goes ahead.
            if (App.ProtocolUpLayerMan1.statReadCtrl.Enable)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                    ResourceString.EnableStateWillSaveParaToEPR, EDialogTheme.INFO, ResourceString.OKButtonText);
            }

            List<Protocol.ParaCtrl.ParaDef> partParaList;
            int everyDownType = DownloadParaCompare(out partParaList);
            bool isSuccess = false;
            if (everyDownType == 0)
            {
                return;
            }
            else if (everyDownType == 1)
            {
                // A null list leaves isSuccess false. An empty edited list counts as success
                // without writing anything, so it still reaches the success dialog and schedules
                // the EEPROM save.
                if (partParaList != null)
                {
                    if (partParaList.Count == 0)
                        isSuccess = true;
                    else
                        isSuccess = paraControl.WriteMultiParameters(false, partParaList);
                }
            }
            else if (everyDownType == 2)
            {
                // The PROGRAM_EEPROM command is switched on only around the full write.
                cmdSendCtrl.WriteCommand(ControlCommand.PROGRAM_EEPROM, true);
                isSuccess = paraControl.WriteMultiParameters(true);
                cmdSendCtrl.WriteCommand(ControlCommand.PROGRAM_EEPROM, false);//此处下载会保存到EEP，所以下载完成要把bit2关闭，否者后面主页面修改参数，会修改到EEP
            }

            // If any parameter in the edited list has NeedUpdate, the whole list is read back once
            // and that result replaces isSuccess; in mode 2 the check still uses the edited list,
            // not all parameters. The read shows its own dialog before the download dialog below.
            if (isSuccess && partParaList != null)
            {
                for (int i = 0; i < partParaList.Count; i++)
                {
                    if (partParaList[i].NeedUpdate)
                    {
                        isSuccess = UploadParaValue();
                        break;
                    }
                }
            }

            if (isSuccess)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ParameterDownloadSucceeded, EDialogTheme.INFO, ResourceString.OKButtonText);
                // The save itself waits for TimerTick, which runs it once the drive is disabled.
                waitToSaveEEP = true;
            }
            else
            {
                // Lists the failed parameters from ErrorPara: each one adds two spaces, the
                // Parameter text, its index string and a comma. Two failures give two such pieces
                // appended to the failure message, and none gives the bare message.
                string errorPara = "";
                foreach (Protocol.ParaCtrl.ParaDef para in paraControl.ErrorPara)
                {
                    errorPara += "  " + ResourceString.Parameter + para.ParaIndex.ParaIndexStr + ",";
                }
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, ResourceString.ParameterDownloadFailed + errorPara,
                    EDialogTheme.ERROR, ResourceString.OKButtonText);
            }
        }

        /// <summary>
        /// 导入参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImportParaBtn_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens in the parent folder of ProjectPath and accepts only .csv;
            // cancelling returns before anything is read, so only the chosen file path is ever
            // used.
            string filePath = GlobalPara.StdParaPath;
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.InitialDirectory = Directory.GetParent(GlobalPara.ProjectPath).ToString();
            fileDialog.Filter = "CSV File|*.csv";

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                filePath = fileDialog.FileName;
            }
            else
            {
                return; //放弃读取文件
            }
            // On success the top bar is refreshed and the result is logged as well as shown.
            bool suc = ImportParaFile(filePath);
            if (suc == true)
            {
                UpdateGroupCombox();
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ParameterImportSucceeded, EDialogTheme.INFO, ResourceString.OKButtonText);     //显示导入成功


                Log4NetWrapper.Instance.LogInfo("ParameterList", "Import_Click", "参数导入成功");
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, ResourceString.ParameterImportFailed, EDialogTheme.ERROR, ResourceString.OKButtonText);


                Log4NetWrapper.Instance.LogWarn("ParameterList", "Import_Click", "参数导入失败");
            }

        }

        /// <summary>
        /// 导出参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExportParaBtn_Click(object sender, RoutedEventArgs e)
        {
            // The suggested file name comes from the controller; cancelling the dialog does
            // nothing.
            string filePath = "";
            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.InitialDirectory = Directory.GetParent(GlobalPara.ProjectPath).ToString();
            fileDialog.Filter = "CSV File|*.csv";
            fileDialog.FileName = paraControl.FileNameExported;

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                filePath = fileDialog.FileName;

                if (paraControl.SaveParaToFile(filePath))
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ParameterExportSucceeded, EDialogTheme.INFO, ResourceString.OKButtonText);


                    Log4NetWrapper.Instance.LogInfo("ParameterList", "Export_Click", "参数导出成功");
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, ResourceString.ParameterExportFailed, EDialogTheme.ERROR, ResourceString.OKButtonText);


                    Log4NetWrapper.Instance.LogWarn("ParameterList", "Export_Click", "参数导出失败");
                }
            }
        }

        /// <summary>
        /// 展开所有参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExpandParaBtn_Click(object sender, RoutedEventArgs e)
        {
            paraPage.ExpandAllEvent();
        }

        /// <summary>
        /// 收起所有参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CollapseParaBtn_Click(object sender, RoutedEventArgs e)
        {
            paraPage.CollapseAllEvent();
        }

        /// <summary>
        /// 参数恢复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RestoreParaBtn_Click(object sender, RoutedEventArgs e)
        {
            // Reset is refused while the drive is enabled, and otherwise needs explicit
            // confirmation before ResetPara runs.
            if (App.ProtocolUpLayerMan1.statReadCtrl.Enable)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                    ResourceString.EnableStateReset, EDialogTheme.WARNING);
                return;
            }
            bool upPara = ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Confirm,
                ResourceString.ParameterResetWarning, EDialogTheme.WARNING, ResourceString.Yes, ResourceString.No);
            if (upPara == false)
            {
                return;
            }
            if (paraControl.ResetPara())
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                    ResourceString.ParameterResetSucceeded, EDialogTheme.INFO, ResourceString.OKButtonText);
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, ResourceString.ParameterResetFailed,
                    EDialogTheme.ERROR, ResourceString.OKButtonText);
            }
        }

        /// <summary>
        /// 参数对比
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CompareParaBtn_Click(object sender, RoutedEventArgs e)
        {
            // View mode keeps the selector and the OK button. The live ParaList is passed by
            // reference, not copied, as the display set, and the main window as owner lets the
            // dialog centre on it.
            ParameterCompare pc = new ParameterCompare(false);
            pc.displayParaCollection = paraControl.ParaList;
            pc.Owner = App.HMILayer.mainWindow;
            pc.ShowDialog();
        }

        private void BtnQuickSet_Click(object sender, RoutedEventArgs e)
        {
            // Opens the guide only when parameters are loaded.
            if (paraControl != null && paraControl.ParaList.Count > 0)
            {
                QuickGuid quickGuid = new QuickGuid();
                quickGuid.ParaLink(paraControl);
            }
        }

        /// <summary>
        /// 环切换按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPosLoop_Click(object sender, RoutedEventArgs e)
        {
            LoopCtrlWin LoopCtrl = new LoopCtrlWin();
            LoopCtrl.ShowDialog();
            // The grid is refreshed after the modal loop window closes.
            paraPage.UpdateDatagrid();
        }

        /// <summary>
        /// 自定义按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UploadParaCfgBtn_Click(object sender, RoutedEventArgs e) //参数更新按钮
        {
            // Updates parameter definitions: it sets the command language, refuses while sampling,
            // rereads configuration through ReadConfigPromptPara, rebuilds each parameter's
            // DefaultShowValue from its DefaultValue, then asks whether to read values from the
            // drive. Yes runs the Upload handler; No calls RestoreParaValue instead.
            paraControl.paraSingleCtrl.SetServoCMDLanguage();
            if (App.ProtocolUpLayerMan1.channelCtrl.IsSampling)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                    ResourceString.StopSamplingThenUpdatePara, EDialogTheme.INFO, ResourceString.OKButtonText);
            }
            else
            {
                bool comState = App.ProtocolUpLayerMan1.ReadConfigPromptPara();
                      
                if (comState == true)
                {
                    if(paraControl.ParaList.Count!=0)
                    {
                        for (int i = 0; i < paraControl.ParaList.Count; i++)           
                        {
                            // Mode 1 uses group 0 of SubItemsDic as a map from value to text for
                            // the default, provided that group holds the default as a key.
                            if (paraControl.ParaList[i].subCommentMode == 1
                                && paraControl.ParaList[i].SubItemsDic != null && paraControl.ParaList[i].SubItemsDic.Count > 0
                                && paraControl.ParaList[i].SubItemsDic[0].ContainsKey(paraControl.ParaList[i].DefaultValue))              //一组
                            {
                                paraControl.ParaList[i].DefaultShowValue = paraControl.ParaList[i].SubItemsDic[0][paraControl.ParaList[i].DefaultValue];
                                // The raw default of 0x1001 becomes the motor type index for later
                                // multi-group parameters, so 0x1001 must come before them in
                                // ParaList to affect this pass.
                                if(paraControl.ParaList[i].ParaIndex.paraInd == 0x1001)  //1001电机型号
                                    tmp_MotorTypeIndex = (UInt16)paraControl.ParaList[i].DefaultValue;
                            }
                            else if (paraControl.ParaList[i].subCommentMode >= 2
                                && paraControl.ParaList[i].SubItemsDic != null && paraControl.ParaList[i].SubItemsDic.Count > tmp_MotorTypeIndex && tmp_MotorTypeIndex>=0
                                && paraControl.ParaList[i].SubItemsDic[tmp_MotorTypeIndex].ContainsKey(paraControl.ParaList[i].DefaultValue))        //多组
                            {
                                // Mode 2 and above pick the group by motor type index; for
                                // example, index 3 uses SubItemsDic[3], and a parameter with only
                                // three groups, or without that key, falls through to numeric
                                // formatting. A negative default found in the group still shows
                                // "0".
                                if (paraControl.ParaList[i].DefaultValue >= 0)
                                    paraControl.ParaList[i].DefaultShowValue = paraControl.ParaList[i].SubItemsDic[tmp_MotorTypeIndex][paraControl.ParaList[i].DefaultValue];
                                else
                                    paraControl.ParaList[i].DefaultShowValue = "0";
                            }
                            else
                            {
                                // Scales by DotDividedBits decimal places: DefaultValue 1234 with
                                // 2 gives 1234 / 100 = 12.34, formatted as F2 to "12.34"; with 0
                                // it gives "1234". ToString uses the current culture, so the
                                // decimal separator follows it.
                                string strDp = "F" + paraControl.ParaList[i].DotDividedBits.ToString();
                                paraControl.ParaList[i].DefaultShowValue = (paraControl.ParaList[i].DefaultValue / Math.Pow(10, paraControl.ParaList[i].DotDividedBits)).ToString(strDp);
                            }
                        }
                    }
                    // Values are not read automatically after new definitions; the user chooses
                    // between reading them from the drive and calling RestoreParaValue.
                    bool downloadNow = ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt,ResourceString.WhetherToReadParaValue, EDialogTheme.INFO, ResourceString.Yes, ResourceString.No);
                    if (downloadNow == true)
                        UploadParaBtn_Click(this, null);
                    else
                    {
                        paraControl.RestoreParaValue();
                    }

                }                  
            }
        }
    }
}
