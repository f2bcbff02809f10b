/*
 * Shows a stiffness level and the eight gain and filter boxes it presets, and writes them to the
 * drive's parameters. ParaLink (or refresh) binds the level ParaItem and fills paraArr so that
 * slot i holds the parameter shown in tbArr[i]; the order of tbArr is the shared index for every
 * loop below. Editing one box writes only that parameter when the box loses focus, after a range
 * check. Leaving the level field loads the matching StiffnessInfo preset into the boxes, writes
 * the level and all linked parameters, then asks the bound MainWindow to update its stiffness
 * view, so bindWindowControl must come first.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System;
using GaldeVik.Protocol.ParaCtrl;
using static GaldeVik.GeneralService.ConfigurationProcess;
using GaldeVik.ServoControls;
using GaldeVik.GeneralService;
using System.Windows.Input;
using GaldeVik.Properties;
using System.Linq;

namespace GaldeVik.QuickSettingGuide
{
    /// <summary>
    /// UCStiffness.xaml 的交互逻辑
    /// </summary>
    public partial class UCStiffness : UserControl
    {
        /// <summary>
        /// Maps a parameter index to the box that shows it; linking uses it to pick which entries
        /// of ParaList belong to this page.
        /// </summary>
        IDictionary<int, TextBox> mapTbDict = new Dictionary<int, TextBox>();
        private TextBox[] tbArr;
        private List<StiffnessInfo> xStiff;
        private MainWindow controlWindow;
        ParaDef paraStiff_;
        /// <summary>
        /// Slot i is the parameter for tbArr[i]; a slot stays null when ParaList has no matching
        /// parameter, and every loop checks for that.
        /// </summary>
        ParaDef[] paraArr = new ParaDef[8 ];
        /// <summary>
        /// Level read from the drive when linking; it is compared with the entered level to decide
        /// whether the first pass should write.
        /// </summary>
        int oldValue;
        /// <summary>
        /// Counts passes where the entered level equals oldValue; it is never reset, so only the
        /// first such pass skips writing.
        /// </summary>
        int flagold = 0;
        StiffnessInfo CurStiffList;

        public UCStiffness()
        {
            InitializeComponent();
            xStiff = ConfigurationSoftware.StiffnessInfos;
            // This order fixes the slot numbers used by paraArr and by every loop over the boxes.
            tbArr = new TextBox[] { posKp1, posKp2, velKp1, velTi1, velKp2, velTi2, filter1, filter2 };
            mapTbDict.Add((int)eParaIndex.PP_Gn11_PosFreq,		posKp1	);
            mapTbDict.Add((int)eParaIndex.PP_Gn21_PosFreq,		posKp2	);
            mapTbDict.Add((int)eParaIndex.PV_Gn11_VelFreq,		velKp1	);
            mapTbDict.Add((int)eParaIndex.PV_Gn12_VelTi,		velTi1	);
            mapTbDict.Add((int)eParaIndex.PV_Gn21_VelFreq,		velKp2	);
            mapTbDict.Add((int)eParaIndex.PV_Gn22_VelTi,		velTi2	);
            mapTbDict.Add((int)eParaIndex.CP_Visual_TargetPos,	filter1	);
            mapTbDict.Add((int)eParaIndex.CP_Visual_PosErr,		filter2	);
        }

        public void ParaLink()
        {
            paraStiff_ = App.ProtocolUpLayerMan1.paraCtrl.ParaStiff;
            if (paraStiff_ != null)
            {
                oldValue = paraStiff_.GetParaIntValue();
                paraStiff.ParaLink(paraStiff_);
                paraStiff.ToolTip = paraStiff_.MIN.ToString() + " - " + paraStiff_.MAX.ToString();
                paraStiff.DeleteTextBoxEvent();
            }
            paraStiff.KeyUp += tbKeyUp;
            // Runs the level check once at link time: the boxes get the preset for the current
            // level, and because that level equals oldValue this pass only bumps flagold and
            // writes nothing; the loop below then overwrites the linked boxes with the drive's
            // stored values.
            paraStiff_LostFocus(this, null);

            foreach (var item in App.ProtocolUpLayerMan1.paraCtrl.ParaList)
            {
                TextBox tbTemp;
                if (mapTbDict.TryGetValue((int)item.ParaIndex.paraInd, out tbTemp) == true)
                {
                    // IndexOf turns the matched box into its slot number, so paraArr lines up with
                    // tbArr.
                    paraArr[Array.IndexOf<TextBox>(tbArr, tbTemp)] = item;
                }
            }
            for (int i = 0; i < tbArr.Length; i++)
            {
                tbArr[i].KeyUp += tbKeyUp;
                if (paraArr[i] != null)
                {
                    tbArr[i].Text = paraArr[i].ParaValue;
                    // The focus-loss write is hooked only for linked boxes, since tbLostFocus
                    // reads paraArr at the box's slot without a null check.
                    tbArr[i].LostFocus += tbLostFocus;
                }
            }
        }

        /// <summary>
        /// Enter on the level field jumps to the first gain box, posKp1; Enter in a box moves focus
        /// to the next element in tab order.
        /// </summary>
        private void tbKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return == true)
            {
                if(sender == paraStiff)
                {
                    tbArr[0].Focus();
                } else
                {
                    TextBox tbTemp = sender as TextBox;
                    tbTemp.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        private void tbLostFocus(object sender, RoutedEventArgs e)
        {

            double xNum;
            TextBox tbTemp = sender as TextBox;

            // Text that does not parse leaves the parameter unchanged and the box as typed.
            if (double.TryParse(tbTemp.Text, out xNum) == false)
                return;

            int nIndex = Array.IndexOf<TextBox> (tbArr, tbTemp);
            if(nIndex == -1)
            {
                return;
            }

            string strValue = "";
            // Rounds to the parameter's number of decimal places, e.g. DotDividedBits 2 turns
            // 3.456 into "3.46".
            switch(paraArr[nIndex].DotDividedBits)
            {
                case 0:
                    strValue = xNum.ToString("#0");
                    break;

                case 1:
                    strValue = xNum.ToString("#0.0");
                    break;

                case 2:
                    strValue = xNum.ToString("#0.00");
                    break;

                case 3:
                    strValue = xNum.ToString("#0.000");
                    break;
            }

            // Out-of-range input is not written: the box is reset to the limit, a dialog reports
            // it, and the caret goes back to the start.
            if(xNum > paraArr[nIndex].MAX)
            {
                tbTemp.Text = paraArr[nIndex].MAX.ToString();
                GaldeVik.ServoControls.ModalDialogHandler.Instance.ShowModalWindow(
                    ResourceString.Information, ResourceString.ErrorMaximum + tbTemp.Text,
                    EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                this.Focus();
                tbTemp.SelectionStart = 0;
                return;
            }

            if(xNum < paraArr[nIndex].MIN)
            {
                tbTemp.Text = paraArr[nIndex].MIN.ToString();
                GaldeVik.ServoControls.ModalDialogHandler.Instance.ShowModalWindow(
                    ResourceString.Information, ResourceString.ErrorMinimum + tbTemp.Text,
                    EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                this.Focus();
                tbTemp.SelectionStart = 0;
                return;
            }

            // Only parsed, in-range input reaches the parameter.
            paraArr[nIndex].ParaValue = strValue;
        }

        /// <summary>
        /// Validates the level, loads preset xStiff[n] into the boxes and writes the level plus the
        /// gains. Example: level 3 loads xStiff[3], and with u16SpdFreq 400 the velKp1 box shows
        /// 40.
        /// </summary>
        private void paraStiff_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Non-integer text throws here and lands in the catch, which resets the level text
                // to 0.
                int n = int.Parse(paraStiff.tbValue.Text);
                if (n < 0)
                {
                    paraStiff.tbValue.Text = "0";
                    GaldeVik.ServoControls.ModalDialogHandler.Instance.ShowModalWindow(
                    ResourceString.Information, ResourceString.ErrorMinimum + paraStiff.tbValue.Text,
                    EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    paraStiff.Focus();
                    return;
                }
                // Values above 31 are reset to 31 and nothing is written.
                if (n > 31)
                {
                    paraStiff.tbValue.Text = "31";
                    GaldeVik.ServoControls.ModalDialogHandler.Instance.ShowModalWindow(
                    ResourceString.Information, ResourceString.ErrorMaximum + paraStiff.tbValue.Text,
                    EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    paraStiff.Focus();
                    return;
                }
                // A level in range but past the end of the preset list changes nothing.
                if (n < xStiff.Count() && n > -1)
                {
                    StiffnessInfo nt = xStiff[n];
                    // Fields stored in tenths are scaled by 0.1, e.g. u16PosFreq 250 shows as 25;
                    // posKp2 and both filters are shown as stored.
                    posKp1.Text = (nt.u16PosFreq * 0.1).ToString();
                    posKp2.Text = nt.u16PosFreq2.ToString();
                    velKp1.Text = (nt.u16SpdFreq * 0.1).ToString();
                    velTi1.Text = (nt.u16SpdTi * 0.1).ToString();
                    velKp2.Text = (nt.u16SpdFreq2 * 0.1).ToString();
                    velTi2.Text = (nt.u16SpdTi2 * 0.1).ToString();
                    filter1.Text = nt.u16Filter1.ToString();
                    filter2.Text = nt.u16Filter2.ToString();
                    CurStiffList = nt;
                    // Entering the level that was read from the drive writes only from the second
                    // such pass on, since linking itself makes the first pass.
                    if (oldValue == n)
                    {
                        flagold++;
                        if (flagold > 1)
                        {
                            paraStiff_.ParaValue = paraStiff.tbValue.Text;
                            for (int i = 0; i < 8; i++)
                            {
                                if (paraArr[i] != null)
                                {
                                    paraArr[i].ParaValue = paraArr[i].ParaValue;
                                }
                            }
                            ApplyChanges();
                            // controlWindow must already be set through bindWindowControl, or this
                            // call throws and the catch reports an invalid number.
                            controlWindow.UpdateStiffness();
                        }
                    }
                    else
                    {
                        // A changed level writes the level and copies each box into its linked
                        // parameter, then ApplyChanges writes them again rounded and clamped.
                        paraStiff_.ParaValue = paraStiff.tbValue.Text;
                        for (int i = 0; i < 8; i++)
                        {
                            if (paraArr[i] != null)
                            {
                                paraArr[i].ParaValue = tbArr[i].Text;
                            }
                        }
                        ApplyChanges();
                        controlWindow.UpdateStiffness();
                    }
                }
            }
            catch
            {
                GaldeVik.ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.EnterValidNumber,
                    EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                paraStiff.tbValue.Text = "0";
                paraStiff.Focus();
            }
        }
        /// <summary>
        /// Writes every linked box to its parameter, skipping boxes that do not parse; unlike
        /// tbLostFocus it clamps instead of rejecting, e.g. 500 with MAX 300 writes "300" with no
        /// dialog.
        /// </summary>
        private void ApplyChanges()
        {
            double value;

            for (int i = 0; i < tbArr.Length; i++)
            {
                if (paraArr[i] != null)
                {
                    if (!double.TryParse(tbArr[i].Text, out value))
                        continue;

                    string strValue = "";
                    switch (paraArr[i].DotDividedBits)
                    {
                        case 0:
                            strValue = value.ToString("#0");
                            break;

                        case 1:
                            strValue = value.ToString("#0.0");
                            break;

                        case 2:
                            strValue = value.ToString("#0.00");
                            break;

                        case 3:
                            strValue = value.ToString("#0.000");
                            break;
                    }

                    if (value > paraArr[i].MAX)
                    {
                        paraArr[i].ParaValue = paraArr[i].MAX.ToString();
                    }
                    else if (value < paraArr[i].MIN)
                    {
                        paraArr[i].ParaValue = paraArr[i].MIN.ToString();
                    }
                    else
                    {
                        paraArr[i].ParaValue = strValue;
                    }
                }
            }
        }

        private bool IsNumeric(string input)
        {
            double result;
            return double.TryParse(input, out result);
        }
        public void refresh()
        {
            RefreshTextBoxes();
        }

        /// <summary>
        /// Re-reads the level and the eight parameters and shows their stored values; unlike
        /// ParaLink it adds no event handlers and loads no preset.
        /// </summary>
        private void RefreshTextBoxes()
        {
            paraStiff_ = App.ProtocolUpLayerMan1.paraCtrl.ParaStiff;
            if (paraStiff_ != null)
            {
                oldValue = paraStiff_.GetParaIntValue();
                paraStiff.ParaLink(paraStiff_);
                paraStiff.ToolTip = paraStiff_.MIN.ToString() + " - " + paraStiff_.MAX.ToString();
                paraStiff.DeleteTextBoxEvent();
            }

            foreach (var item in App.ProtocolUpLayerMan1.paraCtrl.ParaList)
            {
                TextBox tbTemp;
                if (mapTbDict.TryGetValue((int)item.ParaIndex.paraInd, out tbTemp) == true)
                {
                    paraArr[Array.IndexOf<TextBox>(tbArr, tbTemp)] = item;
                }
            }
            for (int i = 0; i < tbArr.Length; i++)
            {
                if (paraArr[i] != null)
                {
                    tbArr[i].Text = paraArr[i].ParaValue;
                }
            }
        }

        /// <summary>
        /// Must be called before any level write, since the stiffness pass calls back into this
        /// window.
        /// </summary>
        public void bindWindowControl(MainWindow window)
        {
            this.controlWindow = window;
        }
        public void updateStiffness()
        {
            controlWindow.UpdateStiffness();
        }
    }
}
