/*
 * Shows the parameter list from the shared ParaControl in a grid, filtered by group buttons built
 * from ParaCtrl.GroupDef.GroupDefList. The constructor builds those buttons, takes paraCtrl from
 * App.ProtocolUpLayerMan1 and binds the grid, and every later refresh goes back through BindData
 * with the remembered groupIndex. Checkboxes toggle a default-value column and a column of values
 * read live from the drive, file dialogs load or save CSV parameter sets through ParaControl, and
 * a reset button asks ParaControl to restore factory values. On load the page computes display
 * text for every default value and forwards the main window's mouse events to the grid, removing
 * those handlers again on unload.
 */
using GaldeVik.GeneralService;
using GaldeVik.MenuTabControl;
using GaldeVik.Protocol;
using GaldeVik.ServoControls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace GaldeVik.MenuTabFrame
{
    /// <summary>
    /// ParameterPage.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterPage : Page
    {
        /// <summary>
        /// Taken from App.ProtocolUpLayerMan1 in the constructor; its ParaList is the collection
        /// the grid shows when no group is selected.
        /// </summary>
        ParaControl paraControl;
        /// <summary>
        /// Set from the default value of the entry whose paraInd is 0x1001 during the default-text
        /// pass; entries with subCommentMode above 1 take their text from the SubItemsDic
        /// dictionary at this index. It starts at 0 and keeps its last value between passes.
        /// </summary>
        ushort tmp_MotorTypeIndex;
        static string previousLocation;
        /// <summary>
        /// -1 selects the whole ParaList, any other value is an index into GroupDefList; kept so
        /// later refreshes rebind the same view.
        /// </summary>
        int groupIndex = -1;     // The current parameter group index
        int filterIndex = -1;

        bool waitToSaveEEP = false;
        public ParameterPage()
        {
            InitializeComponent();
            // Runs before paraControl is assigned, which works because it only uses the static
            // group list and resourceManager, whose field initializer has already run before the
            // constructor body.
            refreshTopBar();
            this.paraControl = App.ProtocolUpLayerMan1.paraCtrl;
            BindData(groupIndex);
            ParaListControl.BindControlPage(this);
        }
        /// <summary>
        /// Culture dictionary chosen by the configured language; refreshTopBar reads the "ParaAll"
        /// label from it, so a missing key makes the ToString call there throw.
        /// </summary>
        System.Windows.ResourceDictionary resourceManager = App.LoadComponent(new System.Uri("Cultures\\Culture_" + ConfigurationProcess.ConfigurationSoftware.Language + ".xaml", System.UriKind.Relative)) as System.Windows.ResourceDictionary;
        private void DefaultFilterButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so only a true value shows the column; unchecked and
            // indeterminate both hide it.
            if (DefaultFilterButton.IsChecked == true)
            {
                dgDataGrid.DefaultColumn.Visibility = Visibility.Visible;
            }
            else
            {
                dgDataGrid.DefaultColumn.Visibility = Visibility.Collapsed;
            }
        }
        private void SvroFilterButton_Click(object sender, RoutedEventArgs e)
        {
            if (SvroFilterButton.IsChecked == true)
            {
                // The drive column is shown only after a successful read has filled SvroValue; on
                // failure the box is unchecked again so its state matches the hidden column.
                if (ServoParaRead()) dgDataGrid.SvroColumn.Visibility = Visibility.Visible;
                else { SvroFilterButton.IsChecked = false; dgDataGrid.SvroColumn.Visibility = Visibility.Collapsed; }
            }
            else
            {
                dgDataGrid.SvroColumn.Visibility = Visibility.Collapsed;
            }
        }

        /* Read From Servo */
        public bool ServoParaRead()
        {
            // Returns true only when the drive read succeeded; with no connection a dialog is
            // shown first, and any exception during the read is turned into false.
            List<ParaCtrl.ParaDef> readParaResult = new List<ParaCtrl.ParaDef>();
            try
            {
                if (!App.CommLayer.IsConnect)
                {
                    string content = (string)FindResource("ParameterList_NotConnect");
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Error, content,
                        EDialogTheme.ERROR, "", "", false, false);
                    return false;
                }

                // Builds a parallel list with one new ParaDef constructed from each ParaList
                // entry, giving GetServoPara one slot per parameter.
                for (int i = 0; i < paraControl.ParaList.Count; i++)
                {
                    ParaCtrl.ParaDef tmp = new ParaCtrl.ParaDef(paraControl.ParaList[i]);
                    readParaResult.Add(tmp);
                }
                if (paraControl.GetServoPara(readParaResult))
                {
                    // Results are paired by position, readParaResult[i] with ParaList[i], so both
                    // lists must keep the same order and length; SvroValue is written only after
                    // the whole read reported success.
                    for (int i = 0; i < paraControl.ParaList.Count; i++)
                    {
                        paraControl.ParaList[i].SvroValue = readParaResult[i].ParaValue;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /* Download */
        private int DownloadParaCompare(out List<ParaCtrl.ParaDef> partParaList)
        {
            // Returns 0 when the comparison dialog is closed without confirming, 2 when
            // ParameterCompare.DownloadAllParas is true, and 1 otherwise.
            partParaList = null;
            ParameterCompare paraCompare = new ParameterCompare(true);
            paraCompare.ParaCompareEdited();
            // ParaCompareEdited is called before editedParaList is read, and the list is handed
            // out before the dialog opens, so the caller receives it even when the result is 0.
            partParaList = paraCompare.editedParaList;
            paraCompare.ShowDialog();
            if (!paraCompare.DialogResult.Value) return 0;
            else
            {
                if (ParameterCompare.DownloadAllParas == true) return 2;
                else return 1;
            }
        }
        #region "上传参数"
        private bool UploadParaValue()
        {
            bool result = true;
            // The grid is rebound only after a successful read. Success is reported only when
            // ParaList also holds more than one entry, so a successful read of a list with 0 or 1
            // entries still shows the failure dialog and returns false.
            result = paraControl.ReadMultiParameters(true, null);
            if (result) UpdateDatagrid();
            if (result && paraControl != null && paraControl.ParaList.Count > 1)
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ParameterUploadSucceeded,
                    EDialogTheme.INFO, "", "", false, true);
                return true;
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Error, Properties.ResourceString.ParameterUploadFailed,
                    EDialogTheme.ERROR, Properties.ResourceString.OKButtonText, "", false, false);
                return false;
            }
        }
        #endregion
        #region "参数导入&导出"
        private void ImportParaBtn_Click(object sender, RoutedEventArgs e)
        {
            // StdParaPath is only a starting value: it is replaced by the chosen file, and
            // cancelling returns before anything is read.
            string filePath = GlobalPara.StdParaPath;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = GlobalPara.ProjectPath + "\\Parameter\\export";
            openFileDialog.Filter = "CSV File|*.csv";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                filePath = openFileDialog.FileName;
            }
            else return;
            // ImportParaFile has already rebound the grid, so this only rebuilds the group
            // buttons; on failure ImportParaFile has already shown its own read-failed dialog, and
            // this branch adds the import-failed one after it.
            if (ImportParaFile(filePath))
            {
                refreshTopBar();
                MessageBoxEx.Show(GaldeVik.Properties.ResourceString.ParameterImportSucceeded, GaldeVik.Properties.ResourceString.Information, System.Windows.Forms.MessageBoxButtons.OK, 2000);
                Log4NetWrapper.Instance.LogInfo("ParameterList", "Import_Click", "参数导入成功");
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Error, GaldeVik.Properties.ResourceString.ParameterImportFailed,
                    EDialogTheme.ERROR, GaldeVik.Properties.ResourceString.OKButtonText, "", false, false);
                Log4NetWrapper.Instance.LogWarn("ParameterList", "Import_Click", "参数导入失败");
            }
        }
        private void ExportParaBtn_Click(object sender, RoutedEventArgs e)
        {
            string filePath = "";
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = GlobalPara.ProjectPath + "\\Parameter\\export";
            saveFileDialog.Filter = "CSV File|*.csv";
            // Offers paraControl.FileNameExported as the file name; cancelling the dialog ends the
            // handler without saving or logging.
            saveFileDialog.FileName = paraControl.FileNameExported;
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                filePath = saveFileDialog.FileName;
                if (paraControl.SaveParaToFile(filePath))
                {
                    MessageBoxEx.Show(GaldeVik.Properties.ResourceString.ParameterExportSucceeded, GaldeVik.Properties.ResourceString.Information,
                        System.Windows.Forms.MessageBoxButtons.OK, 2000);
                    Log4NetWrapper.Instance.LogInfo("ParameterList", "Export_Click", "参数导出成功");
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Error, GaldeVik.Properties.ResourceString.ParameterExportFailed,
                        EDialogTheme.ERROR, GaldeVik.Properties.ResourceString.OKButtonText, "", false, false);
                    Log4NetWrapper.Instance.LogWarn("ParameterList", "Export_Click", "参数导出失败");
                }
            }
        }

        private bool ImportParaFile(string filePath)
        {
            bool result = true;
            // On success the grid is rebound to the current group so it shows the values now held
            // by paraControl; on failure the grid is left as it was.
            bool ret = this.paraControl.ReadParaFromFile(filePath);
            if (!ret)
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Error, Properties.ResourceString.FailedToReadPara,
                    EDialogTheme.ERROR, Properties.ResourceString.OKButtonText, "", false, false);
                result = false;
            }
            else UpdateDatagrid();
            return result;
        }

        #endregion

        #region "回参数出厂值"
        private void RestoreParaBtn_Click(object sender, RoutedEventArgs e)
        {
            // The reset is refused while statReadCtrl.Enable is true; only a warning is shown and
            // nothing is sent.
            if (App.ProtocolUpLayerMan1.statReadCtrl.Enable)
            {
                ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Information, GaldeVik.Properties.ResourceString.EnableStateReset,
                    EDialogTheme.WARNING, "", "", false, false);
            }
            else
            {
                bool bRet = ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Information, GaldeVik.Properties.ResourceString.ParameterResetWarning,
                                                                        EDialogTheme.WARNING, GaldeVik.Properties.ResourceString.Yes, GaldeVik.Properties.ResourceString.No, false, false);
                // The dialog's true result is taken as the Yes answer; any other answer returns
                // before ResetPara is called.
                if (!bRet) return;

                if (this.paraControl.ResetPara())
                {
                    MessageBoxEx.Show(GaldeVik.Properties.ResourceString.ParameterResetSucceeded, GaldeVik.Properties.ResourceString.Information,
                        System.Windows.Forms.MessageBoxButtons.OK, 2000);
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Error, GaldeVik.Properties.ResourceString.ParameterResetFailed, EDialogTheme.ERROR,
                        GaldeVik.Properties.ResourceString.OKButtonText, "", false, false);
                }
            }
        }
        #endregion
        public void refreshTopBar()
        {
            // The bar is rebuilt from scratch on every call, so clearing first prevents duplicate
            // buttons after an import.
            Topbar.Children.Clear();
            System.Windows.Controls.Button allPara = new System.Windows.Controls.Button();
            allPara.Name = "AllParaBtn";
            allPara.Content = resourceManager["ParaAll"].ToString();
            // Tag carries the position: All gets 0 and the group at GroupDefList index k gets k +
            // 1, so filterClick's Tag - 1 maps All to -1.
            allPara.Tag = 0;
            allPara.Margin = new Thickness(2, 2, 0, 2);
            allPara.Click += new RoutedEventHandler(filterClick);
            Topbar.Children.Add(allPara);
            int count = 1;
            foreach (var item in ParaCtrl.GroupDef.GroupDefList)
            {
                System.Windows.Controls.Button button = new System.Windows.Controls.Button();
                button.Content = item.GroupDiscription;
                button.Tag = count;
                button.Click += new RoutedEventHandler(filterClick);
                button.Margin = new Thickness(2, 2, 0, 2);
                // Buttons with Tag 13 through 17, which are GroupDefList indices 12 to 16, are
                // still created and counted but collapsed, so every later button's Tag still
                // matches its list position.
                if (count >= 13 && count <= (13 + 4)) button.Visibility = Visibility.Collapsed;
                Topbar.Children.Add(button);
                count++;
            }
            filterIndex = 0;
        }
        private void filterClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
            // Tag holds a boxed int; for example Tag 3 binds GroupDefList[2], and Tag 0 binds the
            // full list through index -1.
            BindData((int)btn.Tag - 1);
        }

        private void dgDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the grid's MotorTypeCommentIndex into paraControl on every selection change.
            paraControl.MotorTypeCommentIndex = dgDataGrid.MotorTypeCommentIndex;
        }

        public void RefreshParaListValue()
        {
            // Rebinds the current view, then recomputes DefaultShowValue for every parameter with
            // the same steps as Page_Loaded, so the two loops have to be changed together.
            BindData(groupIndex);
            if (paraControl.ParaList.Count != 0)
            {
                for (int i = 0; i < paraControl.ParaList.Count; i++)
                {
                    // Mode 1 looks up the text in the first dictionary, keyed by DefaultValue. The
                    // 0x1001 entry also updates tmp_MotorTypeIndex, so only entries after it in
                    // ParaList see the new index in this pass, and earlier ones use the value left
                    // by the previous pass.
                    if (paraControl.ParaList[i].subCommentMode == 1 && paraControl.ParaList[i].SubItemsDic != null && paraControl.ParaList[i].SubItemsDic.Count > 0 && paraControl.ParaList[i].SubItemsDic[0].ContainsKey(paraControl.ParaList[i].DefaultValue))
                    {
                        paraControl.ParaList[i].DefaultShowValue = paraControl.ParaList[i].SubItemsDic[0][paraControl.ParaList[i].DefaultValue];
                        if (paraControl.ParaList[i].ParaIndex.paraInd == (ushort)0x1001)
                        {
                            tmp_MotorTypeIndex = (ushort)paraControl.ParaList[i].DefaultValue;
                        }
                    }
                    else if (paraControl.ParaList[i].subCommentMode > 1 && paraControl.ParaList[i].SubItemsDic != null && paraControl.ParaList[i].SubItemsDic.Count > tmp_MotorTypeIndex && tmp_MotorTypeIndex >= 0 && paraControl.ParaList[i].SubItemsDic[tmp_MotorTypeIndex].ContainsKey(paraControl.ParaList[i].DefaultValue))
                    {
                        // Reached only when subCommentMode is above 1 and the dictionary at
                        // tmp_MotorTypeIndex contains the default; a negative default shows "0"
                        // instead of the text from the dictionary.
                        if (paraControl.ParaList[i].DefaultValue >= 0)
                        {
                            paraControl.ParaList[i].DefaultShowValue = paraControl.ParaList[i].SubItemsDic[tmp_MotorTypeIndex][paraControl.ParaList[i].DefaultValue];
                        }
                        else
                        {
                            paraControl.ParaList[i].DefaultShowValue = "0";
                        }
                    }
                    else
                    {
                        // Plain numbers are scaled by 10^DotDividedBits and shown with that many
                        // decimals, e.g. DefaultValue 1500 with DotDividedBits 2 gives 1500 / 100
                        // = 15, shown as "15.00"; with 0 bits "F0" shows the whole number.
                        string format = "F" + paraControl.ParaList[i].DotDividedBits.ToString();
                        paraControl.ParaList[i].DefaultShowValue = (paraControl.ParaList[i].DefaultValue / Math.Pow(10, paraControl.ParaList[i].DotDividedBits)).ToString(format);
                    }
                }

            }


        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Same rebind and default-text pass as RefreshParaListValue, done every time the page
            // is loaded.
            BindData(groupIndex);
            if (this.paraControl.ParaList.Count != 0)
            {
                for (int i = 0; i < paraControl.ParaList.Count; i++)
                {
                    if (paraControl.ParaList[i].subCommentMode == 1 && paraControl.ParaList[i].SubItemsDic != null && paraControl.ParaList[i].SubItemsDic.Count > 0 && paraControl.ParaList[i].SubItemsDic[0].ContainsKey(paraControl.ParaList[i].DefaultValue))
                    {
                        paraControl.ParaList[i].DefaultShowValue = paraControl.ParaList[i].SubItemsDic[0][paraControl.ParaList[i].DefaultValue];
                        if (paraControl.ParaList[i].ParaIndex.paraInd == (ushort)0x1001)
                        {
                            tmp_MotorTypeIndex = (ushort)paraControl.ParaList[i].DefaultValue;
                        }
                    }
                    else if (paraControl.ParaList[i].subCommentMode > 1 && paraControl.ParaList[i].SubItemsDic != null && paraControl.ParaList[i].SubItemsDic.Count > tmp_MotorTypeIndex && tmp_MotorTypeIndex >= 0 && paraControl.ParaList[i].SubItemsDic[tmp_MotorTypeIndex].ContainsKey(paraControl.ParaList[i].DefaultValue))
                    {
                        if (paraControl.ParaList[i].DefaultValue >= 0)
                        {
                            paraControl.ParaList[i].DefaultShowValue = paraControl.ParaList[i].SubItemsDic[tmp_MotorTypeIndex][paraControl.ParaList[i].DefaultValue];
                        }
                        else
                        {
                            paraControl.ParaList[i].DefaultShowValue = "0";
                        }
                    }
                    else
                    {
                        string format = "F" + paraControl.ParaList[i].DotDividedBits.ToString();
                        paraControl.ParaList[i].DefaultShowValue = (paraControl.ParaList[i].DefaultValue / Math.Pow(10, paraControl.ParaList[i].DotDividedBits)).ToString(format);
                    }
                }
            }

            // The main window raises these preview events and the grid handles them; Unloaded
            // removes the same three, so each load and unload pair leaves no extra subscription
            // behind even when Loaded fires more than once.
            App.HMILayer.mainWindow.MainWin_PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(dgDataGrid.MouseLeftDown);
            App.HMILayer.mainWindow.MainWin_PreviewMouseWheel += new EventHandler(dgDataGrid.MouseWheele);
            App.HMILayer.mainWindow.MainWin_PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(dgDataGrid.MouseRightDown);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // New delegate instances still remove the earlier ones, because delegates compare
            // equal when their target and method match.
            App.HMILayer.mainWindow.MainWin_PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(dgDataGrid.MouseLeftDown);
            App.HMILayer.mainWindow.MainWin_PreviewMouseWheel -= new EventHandler(dgDataGrid.MouseWheele);
            App.HMILayer.mainWindow.MainWin_PreviewMouseRightButtonDown -= new System.Windows.Input.MouseButtonEventHandler(dgDataGrid.MouseRightDown);
        }


        public void BindData(int group)
        {
            // Values outside -1 to Count - 1 are ignored, and groupIndex keeps its previous value.
            if (group < -1 || group >= ParaCtrl.GroupDef.GroupDefList.Count) return;
            groupIndex = group;
            // Clearing first makes the grid regenerate its rows even when the same collection is
            // assigned again, which is how UpdateDatagrid shows changed values.
            this.dgDataGrid.dgData.ItemsSource = null;
            if (groupIndex == -1)
            {
                this.dgDataGrid.dgData.ItemsSource = paraControl.ParaList;
                return;
            }
            ParaCtrl.GroupDef groupDef = ParaCtrl.GroupDef.GroupDefList[groupIndex];
            // A group view binds that group's own subParas collection rather than a filtered copy
            // of ParaList.
            this.dgDataGrid.dgData.ItemsSource = groupDef.subParas;
        }
        public void UpdateDatagrid()
        {
            // Rebinds whatever view groupIndex currently selects, the full list or one group.
            BindData(groupIndex);
        }
        public void ExpandAllEvent()
        {
            // Passing true expands all rows and passing false collapses them.
            dgDataGrid.DoExpandOrCollapsed(true);
        }
        public void CollapseAllEvent()
        {
            dgDataGrid.DoExpandOrCollapsed(false);
        }
        public bool SearchKeyword(string keyWord, bool isPrevious, bool isNext)
        {
            // SearchParaBtn_Click passes both flags false, while the previous and next buttons
            // each set one flag; the handlers ignore the returned bool.
            return dgDataGrid.SearchOperation(keyWord, isPrevious, isNext);
        }

        private void SearchTXT_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Previous and next are disabled on every text change and enabled again only by
            // SearchParaBtn_Click, so stepping always follows a search on the current text; the
            // null check covers TextChanged being raised before those buttons are assigned.
            if (this.PrevSearchBTN != null && this.NextSearchBTN != null)
            {
                this.PrevSearchBTN.IsEnabled = false;
                this.NextSearchBTN.IsEnabled = false;
            }
        }

        private void SearchParaBtn_Click(object sender, RoutedEventArgs e)
        {
            SearchKeyword(this.SearchTXT.Text, false, false);
            this.PrevSearchBTN.IsEnabled = true;
            this.NextSearchBTN.IsEnabled = true;
        }

        private void PrevSearchBTN_Click(object sender, RoutedEventArgs e)
        {
            SearchKeyword(this.SearchTXT.Text, true, false);
        }

        private void NextSearchBTN_Click(object sender, RoutedEventArgs e)
        {
            SearchKeyword(this.SearchTXT.Text, false, true);
        }

        private void DgDataGrid_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
