/*
 * Shows a dialog grid of the parameters whose values differ between two sets, chosen from the
 * displayed list, the values read from the drive and the defaults. Changing the selector clears
 * diffParaCollection, which the grid is bound to, and refills it with one of three comparisons,
 * while editedParaList collects the differing parameters for the caller. In edit mode the selector
 * is hidden, the caller fills the lists through ParaCompareEdited, and the two download buttons
 * close the dialog with a static choice that ParaListTabCtrl reads afterwards.
 */
using GaldeVik.GeneralService;
using GaldeVik.Protocol;
using GaldeVik.ServoControls;
using System.Collections.Generic;
using System.Windows;
using GaldeVik.Properties;
using System.Collections.ObjectModel;

namespace GaldeVik.MenuTabControl
{
    /// <summary>
    /// ParameterCompare.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterCompare : Window
    {
        private ParaControl paraControlTmp;
        /// <summary>
        /// Public so the caller can supply the display set; if it stays the empty default, Display
        /// vs Default finds no differences.
        /// </summary>
        public List<Protocol.ParaCtrl.ParaDef> displayParaCollection = new List<Protocol.ParaCtrl.ParaDef>();
        private List<Protocol.ParaCtrl.ParaDef> servoParaCollection = new List<Protocol.ParaCtrl.ParaDef>();
        private List<Protocol.ParaCtrl.ParaDef> defaultParaCollection = new List<Protocol.ParaCtrl.ParaDef>();
        /// <summary>
        /// The compare methods rebuild it; ParaCompareWithDefault assigns a new list, so a
        /// reference taken earlier keeps the old contents.
        /// </summary>
        public List<Protocol.ParaCtrl.ParaDef> editedParaList = new List<Protocol.ParaCtrl.ParaDef>();
        private ObservableCollection<Protocol.ParaCtrl.ParaDifferent> diffParaCollection = new ObservableCollection<Protocol.ParaCtrl.ParaDifferent>();

        /// <summary>
        /// Static, so the last download choice outlives the dialog and is shared by all instances;
        /// only the two download buttons set it.
        /// </summary>
        private static bool downloadAllParas;
        public static bool DownloadAllParas
        {
            get { return downloadAllParas; }
        }

        public ParameterCompare(bool isEditType)
        {
            InitializeComponent();
            paraControlTmp = App.ProtocolUpLayerMan1.paraCtrl;
            // Bound once; ParaCompareWithDefault clears and refills this same collection, so the
            // grid follows without rebinding.
            dg_ParaCompare.ItemsSource = diffParaCollection;
            if (isEditType)
            {
                SetEditParaListWin();
            }
        }

        /// <summary>
        /// 打开编辑界面时，设置主要控件的显示状态
        /// </summary>
        private void SetEditParaListWin()
        {
            // Edit mode hides the selector and OK, shows Cancel and both download buttons, and
            // relabels the Value 1 and Value 2 columns, which sit at indices 2 and 3.
            this.Title = (string)this.FindResource("ParameterCompare_Title2");
            TopPanel.Visibility = Visibility.Collapsed;
            btn_Ok.Visibility = Visibility.Collapsed;
            btn_Cancel.Visibility = Visibility.Visible;
            btn_DownloadAllPara.Visibility = Visibility.Visible;
            btn_DownloadEditPara.Visibility = Visibility.Visible;
            dg_ParaCompare.Columns[2].Header = (string)this.FindResource("ParameterCompare_BeforeEdit");
            dg_ParaCompare.Columns[3].Header = (string)this.FindResource("ParameterCompare_AfterEdit");
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void cb_ParaCompare_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            diffParaCollection.Clear();
            switch (cb_ParaCompare.SelectedIndex)
            {
                case 0:
                    //参数界面参数对比伺服参数
                    DisplayVsServo();
                    break;
                case 1:
                    //参数界面参数对比默认值
                    DisplayVsDefault();
                    break;
                case 2:
                    //伺服参数对比默认值
                    ServoVsDefault();
                    break;
                default:
                    break;
            }
            // An empty result shows the identical-parameters label instead of an empty grid.
            if (diffParaCollection.Count == 0)
                ParaIdenticalLab.Visibility = Visibility.Visible;
            else
                ParaIdenticalLab.Visibility = Visibility.Hidden;
        }

        private void DisplayVsServo()
        {
            dg_ParaCompare.Columns[2].Header = (string)this.FindResource("ParameterCompare_ColUI");
            dg_ParaCompare.Columns[3].Header = (string)this.FindResource("ParameterCompare_ColServo");
            // DisplayParaRead always returns true, so the drive read alone decides whether the
            // comparison runs.
            if (DisplayParaRead() && ServoParaRead())
            {
                ParaControl.CompareParaList(ref editedParaList, ref diffParaCollection, displayParaCollection, servoParaCollection);
            }
        }

        private void DisplayVsDefault()
        {
            dg_ParaCompare.Columns[2].Header = (string)this.FindResource("ParameterCompare_ColUI");
            dg_ParaCompare.Columns[3].Header = (string)this.FindResource("ParameterCompare_ColDefault");
            if (DisplayParaRead())
            {
                ParaCompareWithDefault(displayParaCollection);
            }
        }

        private void ServoVsDefault()
        {
            dg_ParaCompare.Columns[2].Header = (string)this.FindResource("ParameterCompare_ColServo");
            dg_ParaCompare.Columns[3].Header = (string)this.FindResource("ParameterCompare_ColDefault");
            if (ServoParaRead())
            {
                ParaCompareWithDefault(servoParaCollection);
            }
        }


        private bool DisplayParaRead()
        {
            return true;
        }

        private bool ServoParaRead()
        {
            // Without a connection it shows an error and returns false, so no comparison runs;
            // otherwise servoParaCollection gets one copy of each ParaList entry, GetServoPara
            // reads the drive's values into those copies and its result is returned.
            if (!App.CommLayer.IsConnect)
            {
                string noConnect = (string)this.FindResource("ParameterList_NotConnect");
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, noConnect, EDialogTheme.ERROR);
                return false;
            }
            if (servoParaCollection.Count == 0)
            {
                foreach (Protocol.ParaCtrl.ParaDef para in paraControlTmp.ParaList)
                {
                    servoParaCollection.Add(new Protocol.ParaCtrl.ParaDef(para));
                }
            }
            return paraControlTmp.GetServoPara(servoParaCollection);
        }

        public void ParaCompareEdited()
        {
            paraControlTmp.ComparePara(ref editedParaList, ref diffParaCollection);
        }

        /// <summary>
        /// 参数区域内的参数对比默认值
        /// </summary>
        public void ParaCompareWithDefault(List<Protocol.ParaCtrl.ParaDef> collection1)
        {
            // Compares each parameter's integer value with DefaultValue. A mismatch, such as value
            // 100 against default 50, adds the parameter to editedParaList and a row to the grid,
            // while equal values add nothing.
            diffParaCollection.Clear();
            editedParaList = new List<Protocol.ParaCtrl.ParaDef>();
            int diffLineId = 0;

            for (int i = 0; i < collection1.Count; i++)
            {
                int intValue = collection1[i].GetParaIntValue();

                if (intValue != collection1[i].DefaultValue)
                {
                    editedParaList.Add(collection1[i]);
                    diffParaCollection.Add(new Protocol.ParaCtrl.ParaDifferent(collection1[i]));
                    diffLineId++;
                }
            }
        }

        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void btn_DownloadAllPara_Click(object sender, RoutedEventArgs e)
        {
            // Both download buttons close with DialogResult true; DownloadParaCompare turns all
            // into 2 and edited into 1.
            this.DialogResult = true;
            downloadAllParas = true;
            this.Close();
        }

        private void btn_DownloadEditPara_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            downloadAllParas = false;
            this.Close();
        }
    }
}
