/*
 * Keeps eight text boxes for position, speed and filter gains in step with parameter objects from
 * the protocol layer's parameter list, and lets a stiffness level fill them from a preset table.
 * The constructor pairs each box with its parameter by index through a lookup dictionary, so slot
 * i of the box array and slot i of the parameter array always describe the same value. Edits are
 * checked when a box loses focus: the text is parsed, rounded to the parameter's decimal places,
 * clamped to its MIN and MAX, written to the parameter, and the bound main window is told to
 * update its stiffness. Refresh and Reload copy parameter values back into the boxes, and upload
 * is handed to the main window, which must be bound through BindControlWindow before any commit or
 * upload runs.
 */
#region

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GaldeVik.GeneralService;
using static GaldeVik.GeneralService.ConfigurationProcess;
using GaldeVik.ServoControls;
using GaldeVik.Properties;
using GaldeVik.Protocol.ParaCtrl;

#endregion

namespace GaldeVik.QuickSettingGuide
{
    /// <summary>
    ///     Interaction logic for Summary.xaml
    /// </summary>
    public partial class Summary : UserControl
    {
        // 添加映射字典，用于通过索引访问参数
        private readonly IDictionary<int, TextBox> mapTbDict = new Dictionary<int, TextBox>();
        
        /// <summary>
        /// Parameters shown by the boxes, in the same order as tbArr. A slot stays null when the
        /// protocol parameter list has no entry mapped to that box.
        /// </summary>
        private readonly ParaDef[] paraArr = new ParaDef[8];

        /// <summary>
        /// Boxes in a fixed order: two position gains, two speed gain and integral pairs, then two
        /// filters. A box's position here is the shared index into paraArr.
        /// </summary>
        private TextBox[] tbArr;

        /// <summary>
        /// Set once the hosting window starts closing, so that the stiffness box's lost-focus check
        /// stops raising dialogs while the window shuts down.
        /// </summary>
        private bool closing;

        /// <summary>
        /// Window that hosts this control, found when the control is loaded. It is only used to
        /// hook that window's Closing event.
        /// </summary>
        private Window parent;

        /// <summary>
        /// Preset table for stiffness levels. The level entered in paraStiff is used directly as an
        /// index into this list.
        /// </summary>
        private List<StiffnessInfo> xStiff;

        /// <summary>
        /// Main window that receives stiffness updates and performs the upload. It stays null until
        /// BindControlWindow is called, and every commit path and the upload button call into it.
        /// </summary>
        private MainWindow controlWindow = null;

        public Summary()
        {
            // The named boxes exist only after InitializeComponent, so the arrays and the map
            // below must be built after it.
            InitializeComponent();

            // tbArr中的顺序与paraArr中的顺序相对应
            tbArr = new[] { posKp1, posKp2, velKp1, velTi1, velKp2, velTi2, filter1, filter2 };
            xStiff = ConfigurationSoftware.StiffnessInfos;

            // 初始化映射字典，将参数索引与UI控件关联
            mapTbDict.Add(24577, posKp1);
            mapTbDict.Add(24580, posKp2);
            mapTbDict.Add(20481, velKp1);
            mapTbDict.Add(20482, velTi1);
            mapTbDict.Add(20484, velKp2);
            mapTbDict.Add(20485, velTi2);
            mapTbDict.Add(-7, filter1);
            mapTbDict.Add(-8, filter2);
            
            // 遍历所有参数并直接映射到正确的数组位置
            foreach (var param in App.ProtocolUpLayerMan1.paraCtrl.ParaList)
            {
                // Each protocol parameter whose index matches a key in mapTbDict is stored at the
                // same position its box has in tbArr. For example, index 20481 maps to velKp1,
                // which sits at position 2, so that parameter lands in paraArr[2]. A later
                // parameter with the same index replaces an earlier one, and parameters with no
                // key are ignored. The negative keys are matched as they stand.
                if (mapTbDict.TryGetValue((int)param.ParaIndex.paraInd, out var textbox))
                {
                    paraArr[System.Array.IndexOf(tbArr, textbox)] = param;
                }
            }

            // Return in any gain box moves focus on, as Tab does.
            foreach (var t in tbArr)
            {
                t.KeyUp += tbKeyUp;
            }
        }

        private void tbKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Return is handled here. Other keys are left to the box.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                var textbox = sender as TextBox;
                // Moving focus to the next control makes this box lose focus, which raises its
                // LostFocus event.
                textbox.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        ///     检查输入的参数是否符合上下限 并将其应用到项目
        /// </summary>
        private void ApplyChanges()
        {
            // Commits every box to its parameter in one pass. It is used after stiffness presets
            // have been written into the boxes from code. Boxes without a parameter, or whose text
            // does not parse, are skipped without notice. In-range values are rounded to
            // DotDividedBits decimals. Out-of-range values show a dialog and store the bound
            // itself, so one call can raise several dialogs.
            for (var i = 0; i < tbArr.Length; i++)
                if (paraArr[i] != null)
                    if (double.TryParse(tbArr[i].Text, out var parsed)) 
                    {
                        var formatStr = "";
                        // DotDividedBits picks the number of decimals. With 2, a parsed 3.456
                        // becomes "3.46"; with 0 it becomes "3". The string uses the current
                        // culture's number format.
                        switch (paraArr[i].DotDividedBits)
                        {
                            case 0:
                                formatStr = parsed.ToString("#0");
                                break;
                            case 1:
                                formatStr = parsed.ToString("#0.0");
                                break;
                            case 2:
                                formatStr = parsed.ToString("#0.00");
                                break;
                            case 3:
                                formatStr = parsed.ToString("#0.000");
                                break;
                        }

                        // The bound is stored through its own ToString, not the decimal format
                        // above. The box text is left unchanged here until Refresh or Reload
                        // copies the value back.
                        if (parsed > paraArr[i].MAX)
                        {
                            ModalDialogHandler.Instance.ShowModalWindow(
                                                                        ResourceString.Information,
                                                                        ResourceString.ErrorMaximum + paraArr[i].MAX,
                                                                        EDialogTheme.INFO,
                                                                        ResourceString.OKButtonText);
                            paraArr[i].ParaValue = paraArr[i].MAX.ToString();
                        }
                        else if (parsed < paraArr[i].MIN)
                        {
                            ModalDialogHandler.Instance.ShowModalWindow(
                                                                        ResourceString.Information,
                                                                        ResourceString.ErrorMinimum + paraArr[i].MIN,
                                                                        EDialogTheme.INFO,
                                                                        ResourceString.OKButtonText);
                            paraArr[i].ParaValue = paraArr[i].MIN.ToString();
                        }
                        else
                        {
                            // Only an in-range value is stored in the rounded form.
                            paraArr[i].ParaValue = formatStr;
                        }
                    }
        }

        /// <summary>
        /// True when the text parses as a double under the current culture. Empty or null text
        /// gives false.
        /// </summary>
        private bool IsNumeric(string input)
        {
            return double.TryParse(input, out _);
        }

        /// <summary>
        /// Lost-focus check for a gain box whose fallback text is "0". Empty or unparsable text
        /// shows a dialog, puts focus back and sets the text to "0" without committing it. A value
        /// above MAX or below MIN replaces the text with that bound, writes the bound to the
        /// parameter and shows a dialog. Only an in-range value is rounded before it is written and
        /// followed by a stiffness update.
        /// </summary>
        private void tbLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is TextBox textbox)
                {
                    var str = textbox.Text;
                    if (string.IsNullOrEmpty(str))
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(
                                                                    ResourceString.Information,
                                                                    ResourceString.EnterValidNumber,
                                                                    EDialogTheme.INFO,
                                                                    ResourceString.OKButtonText);
                        textbox.Focus();
                        textbox.Text = "0";
                        return;
                    }

                    if (!IsNumeric(str))
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(
                                                                    ResourceString.Information,
                                                                    ResourceString.EnterValidNumber,
                                                                    EDialogTheme.INFO,
                                                                    ResourceString.OKButtonText);
                        textbox.Focus();
                        textbox.Text = "0";
                        return;
                    }

                    if (!double.TryParse(str, out var parsed))
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(
                                                                    ResourceString.Information,
                                                                    ResourceString.EnterValidNumber,
                                                                    EDialogTheme.INFO,
                                                                    ResourceString.OKButtonText);
                        textbox.Focus();
                        textbox.Text = "0";
                        return;
                    }

                    // The sender's position in tbArr selects its parameter. A box with no mapped
                    // parameter is accepted without any check or update.
                    var index = System.Array.IndexOf(tbArr, textbox);
                    if (paraArr[index] == null)
                        return;
                    if (index != -1)
                    {
                        var formatStr = "";
                        switch (paraArr[index].DotDividedBits)
                        {
                            case 0:
                                formatStr = parsed.ToString("#0");
                                break;
                            case 1:
                                formatStr = parsed.ToString("#0.0");
                                break;
                            case 2:
                                formatStr = parsed.ToString("#0.00");
                                break;
                            case 3:
                                formatStr = parsed.ToString("#0.000");
                                break;
                        }

                        // Example: with MAX 100 and text 150, the box shows "100" and the dialog
                        // names that bound, and the parameter is set to that bound.
                        if (parsed > paraArr[index].MAX)
                        {
                            textbox.Text = paraArr[index].MAX.ToString();
                            paraArr[index].ParaValue = textbox.Text;
                            ModalDialogHandler.Instance.ShowModalWindow(
                                                                        ResourceString.Information,
                                                                        ResourceString.ErrorMaximum + textbox.Text,
                                                                        EDialogTheme.INFO,
                                                                        ResourceString.OKButtonText);
                            // Focus moves to the control itself, not back to the box, and the
                            // caret is then put at the start of the clamped text.
                            Focus();
                            // The main window is notified after the bound was written.
                            controlWindow.UpdateStiffness();
                            textbox.SelectionStart = 0;
                            return;
                        }

                        if (parsed < paraArr[index].MIN)
                        {
                            textbox.Text = paraArr[index].MIN.ToString();
                            paraArr[index].ParaValue = textbox.Text;
                            ModalDialogHandler.Instance.ShowModalWindow(
                                                                        ResourceString.Information,
                                                                        ResourceString.ErrorMinimum + textbox.Text,
                                                                        EDialogTheme.INFO,
                                                                        ResourceString.OKButtonText);
                            Focus();
                            controlWindow.UpdateStiffness();
                            textbox.SelectionStart = 0;
                            return;
                        }

                        // The parameter is written before the main window is notified.
                        paraArr[index].ParaValue = formatStr;
                        controlWindow.UpdateStiffness();
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(
                                                                ResourceString.Information,
                                                                ResourceString.EnterValidNumber,
                                                                EDialogTheme.INFO,
                                                                ResourceString.OKButtonText);
                }
            }
            catch
            {
                // Any exception raised in the steps above ends in this same invalid-number dialog.
                ModalDialogHandler.Instance.ShowModalWindow(
                                                            ResourceString.Information,
                                                            ResourceString.EnterValidNumber,
                                                            EDialogTheme.INFO,
                                                            ResourceString.OKButtonText);
            }
        }

        /// <summary>
        /// Same checks and clamping as tbLostFocus, except that empty or unparsable text is
        /// replaced with "48" instead of "0".
        /// </summary>
        private void pos_tbLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is TextBox textbox)
                {
                    var str = textbox.Text;
                    if (string.IsNullOrEmpty(str))
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(
                                                                    ResourceString.Information,
                                                                    ResourceString.EnterValidNumber,
                                                                    EDialogTheme.INFO,
                                                                    ResourceString.OKButtonText);
                        textbox.Focus();
                        textbox.Text = "48";
                        return;
                    }

                    if (!IsNumeric(str))
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(
                                                                    ResourceString.Information,
                                                                    ResourceString.EnterValidNumber,
                                                                    EDialogTheme.INFO,
                                                                    ResourceString.OKButtonText);
                        textbox.Focus();
                        textbox.Text = "48";
                        return;
                    }

                    if (!double.TryParse(str, out var parsed))
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(
                                                                    ResourceString.Information,
                                                                    ResourceString.EnterValidNumber,
                                                                    EDialogTheme.INFO,
                                                                    ResourceString.OKButtonText);
                        textbox.Focus();
                        textbox.Text = "48";
                        return;
                    }

                    // The parameter lookup, rounding and clamping from here on match tbLostFocus
                    // step for step.
                    var index = System.Array.IndexOf(tbArr, textbox);
                    if (paraArr[index] == null)
                        return;
                    if (index != -1)
                    {
                        var formatStr = "";
                        switch (paraArr[index].DotDividedBits)
                        {
                            case 0:
                                formatStr = parsed.ToString("#0");
                                break;
                            case 1:
                                formatStr = parsed.ToString("#0.0");
                                break;
                            case 2:
                                formatStr = parsed.ToString("#0.00");
                                break;
                            case 3:
                                formatStr = parsed.ToString("#0.000");
                                break;
                        }

                        if (parsed > paraArr[index].MAX)
                        {
                            textbox.Text = paraArr[index].MAX.ToString();
                            paraArr[index].ParaValue = textbox.Text;
                            ModalDialogHandler.Instance.ShowModalWindow(
                                                                        ResourceString.Information,
                                                                        ResourceString.ErrorMaximum + textbox.Text,
                                                                        EDialogTheme.INFO,
                                                                        ResourceString.OKButtonText);
                            Focus();
                            controlWindow.UpdateStiffness();
                            textbox.SelectionStart = 0;
                            return;
                        }

                        if (parsed < paraArr[index].MIN)
                        {
                            textbox.Text = paraArr[index].MIN.ToString();
                            paraArr[index].ParaValue = textbox.Text;
                            ModalDialogHandler.Instance.ShowModalWindow(
                                                                        ResourceString.Information,
                                                                        ResourceString.ErrorMinimum + textbox.Text,
                                                                        EDialogTheme.INFO,
                                                                        ResourceString.OKButtonText);
                            Focus();
                            controlWindow.UpdateStiffness();
                            textbox.SelectionStart = 0;
                            return;
                        }

                        paraArr[index].ParaValue = formatStr;
                        controlWindow.UpdateStiffness();
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(
                                                                ResourceString.Information,
                                                                ResourceString.EnterValidNumber,
                                                                EDialogTheme.INFO,
                                                                ResourceString.OKButtonText);
                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(
                                                            ResourceString.Information,
                                                            ResourceString.EnterValidNumber,
                                                            EDialogTheme.INFO,
                                                            ResourceString.OKButtonText);
            }
        }

        /// <summary>
        /// Same checks and clamping as tbLostFocus, except that empty or unparsable text is
        /// replaced with "27".
        /// </summary>
        private void kpvel_tbLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is TextBox textbox)
                {
                    var str = textbox.Text;
                    if (string.IsNullOrEmpty(str))
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(
                                                                    ResourceString.Information,
                                                                    ResourceString.EnterValidNumber,
                                                                    EDialogTheme.INFO,
                                                                    ResourceString.OKButtonText);
                        textbox.Focus();
                        textbox.Text = "27";
                        return;
                    }

                    if (!IsNumeric(str))
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(
                                                                    ResourceString.Information,
                                                                    ResourceString.EnterValidNumber,
                                                                    EDialogTheme.INFO,
                                                                    ResourceString.OKButtonText);
                        textbox.Focus();
                        textbox.Text = "27";
                        return;
                    }

                    if (!double.TryParse(str, out var parsed))
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(
                                                                    ResourceString.Information,
                                                                    ResourceString.EnterValidNumber,
                                                                    EDialogTheme.INFO,
                                                                    ResourceString.OKButtonText);
                        textbox.Focus();
                        textbox.Text = "27";
                        return;
                    }

                    // The parameter lookup, rounding and clamping from here on match tbLostFocus,
                    // so a change to one handler's rules must be repeated in the others.
                    var index = System.Array.IndexOf(tbArr, textbox);
                    if (paraArr[index] == null)
                        return;
                    if (index != -1)
                    {
                        var formatStr = "";
                        switch (paraArr[index].DotDividedBits)
                        {
                            case 0:
                                formatStr = parsed.ToString("#0");
                                break;
                            case 1:
                                formatStr = parsed.ToString("#0.0");
                                break;
                            case 2:
                                formatStr = parsed.ToString("#0.00");
                                break;
                            case 3:
                                formatStr = parsed.ToString("#0.000");
                                break;
                        }

                        if (parsed > paraArr[index].MAX)
                        {
                            textbox.Text = paraArr[index].MAX.ToString();
                            paraArr[index].ParaValue = textbox.Text;
                            ModalDialogHandler.Instance.ShowModalWindow(
                                                                        ResourceString.Information,
                                                                        ResourceString.ErrorMaximum + textbox.Text,
                                                                        EDialogTheme.INFO,
                                                                        ResourceString.OKButtonText);
                            Focus();
                            controlWindow.UpdateStiffness();
                            textbox.SelectionStart = 0;
                            return;
                        }

                        if (parsed < paraArr[index].MIN)
                        {
                            textbox.Text = paraArr[index].MIN.ToString();
                            paraArr[index].ParaValue = textbox.Text;
                            ModalDialogHandler.Instance.ShowModalWindow(
                                                                        ResourceString.Information,
                                                                        ResourceString.ErrorMinimum + textbox.Text,
                                                                        EDialogTheme.INFO,
                                                                        ResourceString.OKButtonText);
                            Focus();
                            controlWindow.UpdateStiffness();
                            textbox.SelectionStart = 0;
                            return;
                        }

                        paraArr[index].ParaValue = formatStr;
                        controlWindow.UpdateStiffness();
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(
                                                                ResourceString.Information,
                                                                ResourceString.EnterValidNumber,
                                                                EDialogTheme.INFO,
                                                                ResourceString.OKButtonText);
                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(
                                                            ResourceString.Information,
                                                            ResourceString.EnterValidNumber,
                                                            EDialogTheme.INFO,
                                                            ResourceString.OKButtonText);
            }
        }

        /// <summary>
        /// Same checks and clamping as tbLostFocus, except that empty or unparsable text is
        /// replaced with "40".
        /// </summary>
        private void tivel_tbLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is TextBox textbox)
                {
                    var str = textbox.Text;
                    if (string.IsNullOrEmpty(str))
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(
                                                                    ResourceString.Information,
                                                                    ResourceString.EnterValidNumber,
                                                                    EDialogTheme.INFO,
                                                                    ResourceString.OKButtonText);
                        textbox.Focus();
                        textbox.Text = "40";
                        return;
                    }

                    if (!IsNumeric(str))
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(
                                                                    ResourceString.Information,
                                                                    ResourceString.EnterValidNumber,
                                                                    EDialogTheme.INFO,
                                                                    ResourceString.OKButtonText);
                        textbox.Focus();
                        textbox.Text = "40";
                        return;
                    }

                    if (!double.TryParse(str, out var parsed))
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(
                                                                    ResourceString.Information,
                                                                    ResourceString.EnterValidNumber,
                                                                    EDialogTheme.INFO,
                                                                    ResourceString.OKButtonText);
                        textbox.Focus();
                        textbox.Text = "40";
                        return;
                    }

                    // The parameter lookup, rounding and clamping from here on match tbLostFocus;
                    // only the fallback text above differs.
                    var index = System.Array.IndexOf(tbArr, textbox);
                    if (paraArr[index] == null)
                        return;
                    if (index != -1)
                    {
                        var formatStr = "";
                        switch (paraArr[index].DotDividedBits)
                        {
                            case 0:
                                formatStr = parsed.ToString("#0");
                                break;
                            case 1:
                                formatStr = parsed.ToString("#0.0");
                                break;
                            case 2:
                                formatStr = parsed.ToString("#0.00");
                                break;
                            case 3:
                                formatStr = parsed.ToString("#0.000");
                                break;
                        }

                        if (parsed > paraArr[index].MAX)
                        {
                            textbox.Text = paraArr[index].MAX.ToString();
                            paraArr[index].ParaValue = textbox.Text;
                            ModalDialogHandler.Instance.ShowModalWindow(
                                                                        ResourceString.Information,
                                                                        ResourceString.ErrorMaximum + textbox.Text,
                                                                        EDialogTheme.INFO,
                                                                        ResourceString.OKButtonText);
                            Focus();
                            controlWindow.UpdateStiffness();
                            textbox.SelectionStart = 0;
                            return;
                        }

                        if (parsed < paraArr[index].MIN)
                        {
                            textbox.Text = paraArr[index].MIN.ToString();
                            paraArr[index].ParaValue = textbox.Text;
                            ModalDialogHandler.Instance.ShowModalWindow(
                                                                        ResourceString.Information,
                                                                        ResourceString.ErrorMinimum + textbox.Text,
                                                                        EDialogTheme.INFO,
                                                                        ResourceString.OKButtonText);
                            Focus();
                            controlWindow.UpdateStiffness();
                            textbox.SelectionStart = 0;
                            return;
                        }

                        paraArr[index].ParaValue = formatStr;
                        controlWindow.UpdateStiffness();
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(
                                                                ResourceString.Information,
                                                                ResourceString.EnterValidNumber,
                                                                EDialogTheme.INFO,
                                                                ResourceString.OKButtonText);
                }
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(
                                                            ResourceString.Information,
                                                            ResourceString.EnterValidNumber,
                                                            EDialogTheme.INFO,
                                                            ResourceString.OKButtonText);
            }
        }

        /// <summary>
        ///     刷新按钮点击事件
        /// </summary>
        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only copies the parameter objects' current values into the boxes. Nothing else is
            // requested here.
            Refresh();
        }

        // 通过参数数组刷新文本框显示
        public void Refresh()
        {
            // Copies each parameter's stored string into its box and shows "0" for boxes with no
            // mapped parameter. Setting Text from code commits nothing back to the parameters.
            for (var i = 0; i < tbArr.Length; i++)
                if (paraArr[i] != null)
                    tbArr[i].Text = paraArr[i].ParaValue;
                else
                    tbArr[i].Text = "0";

            // The stiffness level is read from its own parameter because it is not one of the
            // eight mapped boxes.
            paraStiff.Text = App.ProtocolUpLayerMan1.paraCtrl.ParaStiff.ParaValue;
        }

        /// <summary>
        /// Rebuilds the box-to-parameter pairing from the current parameter list, as the
        /// constructor does, then copies the values into the boxes. Parameter objects placed in the
        /// list since construction are picked up this way. Slots with no match keep their previous
        /// parameter rather than being cleared.
        /// </summary>
        public void Reload()
        {
            // Any exception stops the reload without a message, leaving whatever boxes were
            // already updated.
            try
            {
                paraStiff.Text = App.ProtocolUpLayerMan1.paraCtrl.ParaStiff.ParaValue;
                
                // 遍历所有参数并直接映射到正确的数组位置
                foreach (var param in App.ProtocolUpLayerMan1.paraCtrl.ParaList)
                {
                    if (mapTbDict.TryGetValue((int)param.ParaIndex.paraInd, out var textbox))
                    {
                        paraArr[System.Array.IndexOf(tbArr, textbox)] = param;
                    }
                }
                
                for (var i = 0; i < tbArr.Length; i++)
                    if (paraArr[i] != null)
                        tbArr[i].Text = paraArr[i].ParaValue;
                    else
                        tbArr[i].Text = "0";
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Commits the stiffness level typed into paraStiff. The text must be an integer from 0 to
        /// 31; text outside that range is replaced with the nearer bound, a dialog is shown and
        /// nothing else changes. A level that also indexes xStiff fills all eight boxes from that
        /// preset and stores the level. ApplyChanges then commits the boxes, and the main window is
        /// notified.
        /// </summary>
        private void paraStiff_LostFocus(object sender, RoutedEventArgs e)
        {
            // Skipped while the host window closes, because the focus loss caused by closing would
            // otherwise open dialogs.
            if (closing)
                return;
            try
            {
                // int.Parse throws on empty, non-integer or too-large text, which lands in the
                // catch below and resets the box to "0".
                var parsed = int.Parse(paraStiff.Text);
                if (parsed < 0)
                {
                    paraStiff.Text = "0";
                    ModalDialogHandler.Instance.ShowModalWindow(
                                                                ResourceString.Information,
                                                                ResourceString.ErrorMinimum + paraStiff.Text,
                                                                EDialogTheme.INFO,
                                                                ResourceString.OKButtonText);
                    paraStiff.Focus();
                    return;
                }

                if (parsed > 31)
                {
                    paraStiff.Text = "31";
                    ModalDialogHandler.Instance.ShowModalWindow(
                                                                ResourceString.Information,
                                                                ResourceString.ErrorMaximum + paraStiff.Text,
                                                                EDialogTheme.INFO,
                                                                ResourceString.OKButtonText);
                    paraStiff.Focus();
                    return;
                }

                // A level inside 0–31 but beyond the end of the preset list leaves the boxes and
                // the stored level untouched, yet still runs ApplyChanges on whatever the boxes
                // hold.
                if (parsed < xStiff.Count() && parsed > -1)
                {
                    var xInfo = xStiff[parsed];
                    // Most preset fields are scaled by 0.1 for display, so a u16PosFreq of 480
                    // shows as "48". posKp2 and both filters are shown unscaled.
                    posKp1.Text = (xInfo.u16PosFreq * 0.1).ToString();
                    posKp2.Text = xInfo.u16PosFreq2.ToString();
                    velKp1.Text = (xInfo.u16SpdFreq * 0.1).ToString();
                    velTi1.Text = (xInfo.u16SpdTi * 0.1).ToString();
                    velKp2.Text = (xInfo.u16SpdFreq2 * 0.1).ToString();
                    velTi2.Text = (xInfo.u16SpdTi2 * 0.1).ToString();
                    filter1.Text = xInfo.u16Filter1.ToString();
                    filter2.Text = xInfo.u16Filter2.ToString();
                    // The level is stored only when a preset was found for it.
                    App.ProtocolUpLayerMan1.paraCtrl.ParaStiff.ParaValue = parsed.ToString();
                }

                // Writing Text from code does not raise LostFocus, so ApplyChanges is what puts
                // the new box values into the parameters. It also clamps any preset value that
                // falls outside its limits.
                ApplyChanges();
                controlWindow.UpdateStiffness();
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(
                                                            ResourceString.Information,
                                                            ResourceString.EnterValidNumber,
                                                            EDialogTheme.INFO,
                                                            ResourceString.OKButtonText);
                paraStiff.Text = "0";
                paraStiff.Focus();
            }
        }

        /// <summary>
        /// Hooks the host window's Closing event so that the closing flag can be set.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (parent != null)
                parent.Closing -= OnClose;
            parent = Window.GetWindow(this);
            parent.Closing += OnClose;
        }

        /// <summary>
        /// Only sets the flag; the close is never cancelled here.
        /// </summary>
        private void OnClose(object sender, CancelEventArgs e)
        {
            closing = true;
        }

        /// <summary>
        /// Must be called before any box is committed or the upload button is clicked, since those
        /// paths call into this window.
        /// </summary>
        public void BindControlWindow(MainWindow window)
        {
            controlWindow = window;
        }

        private void UploadBtn_Click(object sender, RoutedEventArgs e)
        {
            //防止写入非正常值
            if (filter1.Text == "filt1" && filter2.Text == "filt2")
            {
                filter2.Text = "0";
                filter1.Text = "0";
            }

            // The upload is handed to the main window as is; this handler commits no box values
            // first.
            controlWindow.UploadParameters();
        }

        /// <summary>
        /// Applies a stiffness level set from elsewhere, with the same preset fill, ApplyChanges
        /// and notify steps as paraStiff_LostFocus. It has no 0–31 check, no closing guard and no
        /// dialogs of its own. A level outside the preset list only updates paraStiff before the
        /// boxes are committed as they stand.
        /// </summary>
        public void RemoteSetStiff(int val)
        {
            paraStiff.Text = val.ToString();
            // Parsing the text just written gives back val, so index always equals val.
            var index = int.Parse(paraStiff.Text);

            if (index < xStiff.Count() && index > -1)
            {
                var xInfo = xStiff[index];
                posKp1.Text = (xInfo.u16PosFreq * 0.1).ToString();
                posKp2.Text = xInfo.u16PosFreq2.ToString();
                velKp1.Text = (xInfo.u16SpdFreq * 0.1).ToString();
                velTi1.Text = (xInfo.u16SpdTi * 0.1).ToString();
                velKp2.Text = (xInfo.u16SpdFreq2 * 0.1).ToString();
                velTi2.Text = (xInfo.u16SpdTi2 * 0.1).ToString();
                filter1.Text = xInfo.u16Filter1.ToString();
                filter2.Text = xInfo.u16Filter2.ToString();
                App.ProtocolUpLayerMan1.paraCtrl.ParaStiff.ParaValue = index.ToString();
            }

            // Commits the preset text in the boxes into the parameters, clamping as ApplyChanges
            // does.
            ApplyChanges();
            controlWindow.UpdateStiffness();
        }
    }
}
