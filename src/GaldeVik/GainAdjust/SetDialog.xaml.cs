/*
 * Binds seven parameter controls to entries in the shared protocol layer's parameter list. It
 * shows and toggles the drive's gain-link switch, and it moves values to and from the drive. A
 * download refuses to run while sampling, then opens a ParameterCompare dialog to pick either the
 * edited subset or all parameters. It writes them and re-reads everything if any written entry has
 * NeedUpdate, then reports the result. A successful download only raises waitToSaveEEP; the
 * EEPROM-and-file save happens later, when the owner calls TimerTick and the drive is no longer
 * enabled. Upload reads every parameter and relinks the controls.
 */
using GaldeVik.GeneralService;
using static GaldeVik.GeneralService.ConfigurationProcess;
using GaldeVik.MenuTabControl;
using GaldeVik.PageEvent;
using GaldeVik.Properties;
using GaldeVik.Protocol;
using GaldeVik.Protocol.ParaCtrl;
using GaldeVik.ServoControls;
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace GaldeVik.GainAdjust
{
    /// <summary>
    /// SetDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SetDialog : Window
    {
        /// <summary>
        /// These three are fetched from App.ProtocolUpLayerMan1 in the constructor; every read,
        /// write and switch call in this window goes through myparaControl.
        /// </summary>
        ParaControl myparaControl;
        CommandSend mycmdSendCtrl;
        StatusRead mystatReadCtrl;
        /// <summary>
        /// Loaded once per window from Cultures\Culture_&lt;Language&gt;.xaml, using
        /// ConfigurationSoftware.Language as it is when the field initializer runs; Paralink takes
        /// the control labels from it.
        /// </summary>
        ResourceDictionary resourceManager = Application.LoadComponent(new Uri(@"Cultures\Culture_" + ConfigurationSoftware.Language + ".xaml",
                                                                                               UriKind.Relative)) as ResourceDictionary;


        /// <summary>
        /// Only refreshed after a successful full upload; the null-conditional call skips it
        /// whenever no page is held.
        /// </summary>
        private GaldeVik.MenuTabFrame.ParameterPage paraPage;

        MainWindow mycontrolWindow;
        /// <summary>
        /// Set only after a successful download and cleared by TimerTick after one save, so each
        /// successful download leads to at most one EEPROM save.
        /// </summary>
        private bool waitToSaveEEP = false;//写入EEROM参数中

        public SetDialog()
        {
            InitializeComponent();
            myparaControl = App.ProtocolUpLayerMan1.paraCtrl as ParaControl;
            mycmdSendCtrl = App.ProtocolUpLayerMan1.cmdSendCtrl;
            mystatReadCtrl = App.ProtocolUpLayerMan1.statReadCtrl;

            // With a null or empty list the ParaItem controls stay unbound and unlabeled.
            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null &&
                App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
            {
                Paralink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
            }

            // Setting IsChecked to true raises tunrad_Checked, so a read state of 1 is written
            // back to the drive once; false matches the CheckBox default, so no Unchecked event
            // and no write happen.
            switchFlag = HistoryStatus();
            if (switchFlag) { tunrad.IsChecked = true; }
            else { tunrad.IsChecked = false; }
        }

        /// <summary>
        /// Reads the gain-link switch as a string and keeps the text before the first ':'; only "1"
        /// yields true. For example, "1:x" gives true, while "0:x", text with no colon, or a null
        /// string gives false. A null string fails on IndexOf, the exception is swallowed, and str1
        /// stays empty.
        /// </summary>
        public bool HistoryStatus()
        {
            string str = "";
            int index = 0;
            string str1 = "";
            str = myparaControl.paraSingleCtrl.GetGainLinkSwitch();
            try
            {
                index = str.IndexOf(':');
                if (index != -1)
                    str1 = str.Substring(0, index);
            }
            catch { }

            if (str != null && str1 == "0")
            { return false; }
            else if (str1 == "1")
            {
               return true;
            }
            return false;
        }

        public void RefreashParaList()
        {
            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null &&
                App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
            {
                Paralink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
            }
        }

        /// <summary>
        /// Scans the whole list and binds each ParaItem whose fixed index matches, labeling it from
        /// the resource key "GainAdjust_P" plus that index in hex. Entries with other indices are
        /// ignored. A control whose index is absent keeps its earlier binding, and a later
        /// duplicate index rebinds the control.
        /// </summary>
        public void Paralink(List<ParaCtrl.ParaDef> paraList)
        {
            foreach (ParaCtrl.ParaDef tempItem in paraList)
            {
                if (tempItem.ParaIndex.paraInd == 0x5001) 
                {
                    posgain.ParaLink(tempItem);
                    posgain.lbName.Content = resourceManager["GainAdjust_P5001"].ToString();
                }
                else if (tempItem.ParaIndex.paraInd == 0x6001)
                {
                    velgain.ParaLink(tempItem);
                    velgain.lbName.Content = resourceManager["GainAdjust_P6001"].ToString();
                }
                else if (tempItem.ParaIndex.paraInd == 0x5002)
                {
                    veltime.ParaLink(tempItem);
                    veltime.lbName.Content = resourceManager["GainAdjust_P5002"].ToString();
                }
                else if (tempItem.ParaIndex.paraInd == 0x4101)
                {
                    toretime.ParaLink(tempItem);
                    toretime.lbName.Content = resourceManager["GainAdjust_P4101"].ToString();
                }
                else if (tempItem.ParaIndex.paraInd == 0x6301)
                {
                    rationInertias.ParaLink(tempItem);
                    rationInertias.lbName.Content = resourceManager["GainAdjust_P6301"].ToString();
                }
                else if (tempItem.ParaIndex.paraInd == 0x501E)
                {
                    Gravitycompensation.ParaLink(tempItem);
                    Gravitycompensation.lbName.Content = resourceManager["GainAdjust_P501E"].ToString();
                }
                else if (tempItem.ParaIndex.paraInd == 0x5024)
                {
                    comp.ParaLink(tempItem);
                    comp.lbName.Content = resourceManager["GainAdjust_P5024"].ToString();
                }
            }
        }

        /// <summary>
        /// Binds the same seven controls straight to ParaControl's named parameter properties
        /// instead of searching the list, and sets no labels.
        /// </summary>
        private void addControlData()
        {
            posgain.ParaLink(myparaControl.ParaPosKp);
            velgain.ParaLink(myparaControl.ParaVelKp);
            veltime.ParaLink(myparaControl.ParaVelTi);
            toretime.ParaLink(myparaControl.ParaToreTime);
            rationInertias.ParaLink(myparaControl.ParaRationInertias);
            Gravitycompensation.ParaLink(myparaControl.ParaGravitycompensation);
            comp.ParaLink(myparaControl.ParaComp);
        }


        /// <summary>
        /// A failed write is reported and the box is cleared again without writing the switch;
        /// the unchecked handler below sets it again the same way.
        /// </summary>
        private void tunrad_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
               myparaControl.paraSingleCtrl.SetServoGainAdLinkSwitch(1);//增益联动开关ON
            }
            catch (Exception ex)
            {
                tunrad.Unchecked -= tunrad_Unchecked;
                tunrad.IsChecked = false;
                tunrad.Unchecked += tunrad_Unchecked;
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error,
                                                            ex.Message,
                                                            EDialogTheme.ERROR,
                                                            ResourceString.OKButtonText, "", false, false);
            }
        }

        private void tunrad_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                myparaControl.paraSingleCtrl.SetServoGainAdLinkSwitch(0);//增益联动开关OFF
            }
            catch (Exception ex)
            {
                tunrad.Checked -= tunrad_Checked;
                tunrad.IsChecked = true;
                tunrad.Checked += tunrad_Checked;
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error,
                                                            ex.Message,
                                                            EDialogTheme.ERROR,
                                                            ResourceString.OKButtonText, "", false, false);
            }
        }

        #region 数据下载/保存/刷新


        /// <summary>
        /// Holds the switch state read in the constructor.
        /// </summary>
        private bool switchFlag = false;
        /// <summary>
        /// 下载显示在界面上的参数,弹出Dialog是否下载和保存在EEPROM中
        /// </summary>
        private void downloadSave_Click(object sender, RoutedEventArgs e)
        {
            // Returns before any comparison or write while the channel is sampling.
            if (App.ProtocolUpLayerMan1.channelCtrl.IsSampling)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                                                            ResourceString.StopSamplingThenDownloadPara,
                                                            EDialogTheme.INFO,
                                                            ResourceString.OKButtonText, "", false, false);
                return;
            }
            // Only informs; the download still goes ahead while the drive is enabled.
            if (App.ProtocolUpLayerMan1.statReadCtrl.Enable)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                                                            ResourceString.EnableStateWillSaveParaToEPR,
                                                            EDialogTheme.INFO,
                                                            ResourceString.OKButtonText, "", false, false);
            }

            List<ParaCtrl.ParaDef> partParaList;
            // 0 means the compare dialog was cancelled, 1 means write the edited subset, and 2
            // means write all parameters.
            int result = DownloadParaCompare(out partParaList);
            bool isDownloadSuccess = false;
            switch (result)
            {
                case 0:
                    return;
                case 1:
                    // A null edited list leaves the flag false and leads to the failure dialog; an
                    // empty list counts as success without sending anything.
                    if (partParaList != null)
                    {
                        if (partParaList.Count == 0)
                        {
                            isDownloadSuccess = true;
                        }
                        else
                        {
                            isDownloadSuccess = myparaControl.WriteMultiParameters(false, partParaList);
                        }
                    }
                    break;
                case 2:
                    isDownloadSuccess = myparaControl.WriteMultiParameters(true, null);
                    break;
            }

            // The scan uses the edited list even in the write-all case. One NeedUpdate entry
            // triggers a single full upload, whose result replaces the success flag, so a failed
            // re-read reports the download as failed.
            if (isDownloadSuccess && partParaList != null)
            {
                for (int i = 0; i < partParaList.Count; i++)
                {
                    if (partParaList[i].NeedUpdate)
                    {
                        isDownloadSuccess = UploadParaValue();
                        break;
                    }
                }
            }

            if (isDownloadSuccess)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                                                            ResourceString.ParameterDownloadSucceeded,
                                                            EDialogTheme.INFO,
                                                            ResourceString.OKButtonText, "", false, false);
                // The EEPROM save is deferred here; TimerTick performs it once the drive reports
                // not enabled.
                waitToSaveEEP = true;
            }
            else
            {
                // Builds the failure text by adding two spaces, the localized word, the index
                // string and a comma for each entry in ErrorPara.
                string tempErrorParaString = "";
                foreach (ParaCtrl.ParaDef tempItem in myparaControl.ErrorPara)
                {
                    tempErrorParaString += "  " + ResourceString.Parameter + tempItem.ParaIndex.ParaIndexStr + ",";
                }
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error,
                                                            ResourceString.ParameterDownloadFailed + tempErrorParaString,
                                                            EDialogTheme.ERROR,
                                                            ResourceString.OKButtonText, "", false, false);
            }
            // Runs after both success and failure, but not after a cancel, which returned earlier.
            RefreashParaList();
        }

        /// <summary>
        /// ParaCompareEdited fills editedParaList before the modal dialog opens, so the out list is
        /// set even when the user cancels; the return code then depends on DialogResult and the
        /// static DownloadAllParas flag.
        /// </summary>
        private int DownloadParaCompare(out List<ParaCtrl.ParaDef> partParaList)
        {
            partParaList = null;

            ParameterCompare compareDialog = new ParameterCompare(true);
            compareDialog.ParaCompareEdited();
            partParaList = compareDialog.editedParaList;

            // 开始比较参数，并提示
            compareDialog.ShowDialog();

            if (!(bool)compareDialog.DialogResult)
            {
                return 0;
            }
            else
            {
                if (ParameterCompare.DownloadAllParas == true)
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
        /// Reads every parameter, refreshes the parameter page on success, and shows exactly one
        /// dialog either way. Success also needs ParaList to hold more than one entry, so a read
        /// that leaves zero or one entries is reported as failed.
        /// </summary>
        public bool UploadParaValue()
        {
            bool isReadSuccess = true;
            isReadSuccess = myparaControl.ReadMultiParameters(true, null);
            if (isReadSuccess)
            {
                paraPage?.UpdateDatagrid();
            }

            if (isReadSuccess && myparaControl != null && myparaControl.ParaList.Count > 1)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                                                            ResourceString.ParameterUploadSucceeded,
                                                            EDialogTheme.INFO,
                                                            ResourceString.OKButtonText, "", false, false);
                return true;
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error,
                                                            ResourceString.ParameterUploadFailed,
                                                            EDialogTheme.ERROR,
                                                            ResourceString.OKButtonText, "", false, false);
                return false;
            }
        }

        /// <summary>
        /// Must be called periodically by the owner. The save waits until statReadCtrl.Enable is
        /// false, and it runs through the button handler with null event args.
        /// </summary>
        public void TimerTick()
        {
            if (!App.ProtocolUpLayerMan1.statReadCtrl.Enable)
            {
                if (waitToSaveEEP == true)
                {
                    SaveParaBtn_Click(this, null);
                    waitToSaveEEP = false;
                }
            }
         }

        private void SaveParaBtn_Click(object sender, RoutedEventArgs e)
        {
            // Saves both to the drive's EEPROM and to a file in one call.
            myparaControl.SaveParaToEEROMAndFile();
        }

        #endregion

        /// <summary>
        /// Enter or Space flips the box and so raises Checked or Unchecked, which writes the
        /// switch.
        /// </summary>
        private void CheckBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Space)
            {
                var checkBox = sender as CheckBox;

                // A null IsChecked, the indeterminate state, matches neither branch and is left as
                // it is.
                if (checkBox?.IsChecked == true)
                {
                    checkBox.IsChecked = false;
                }
                else if (checkBox?.IsChecked == false)
                {
                    checkBox.IsChecked = true;
                }
                e.Handled = true;

            }
        }

        private void CheckBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }


        /// <summary>
        /// 上传参数并刷新界面
        /// </summary>
        private void upload_Click(object sender, RoutedEventArgs e)
        {
            // Refuses to run while sampling, showing a warning with no button captions.
            if (App.ProtocolUpLayerMan1.channelCtrl.IsSampling)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                                                            ResourceString.StopSamplingThenUploadPara,
                                                            EDialogTheme.WARNING,
                                                            "", "", false, false);
                return;
            }
            UploadParaValue1();
            
        }

        /// <summary>
        /// Reads all parameters and relinks the controls whatever the read returned, with no
        /// dialog, unlike UploadParaValue.
        /// </summary>
        private void UploadParaValue1()
        {
            bool isReadSuccess = true;
            isReadSuccess = myparaControl.ReadMultiParameters(true, null);
            RefreashParaList();
        }
    }
}
