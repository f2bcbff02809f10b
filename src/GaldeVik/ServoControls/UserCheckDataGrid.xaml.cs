/*
 * Shows ParaDef rows in dgData and lets the user search, edit and read about them. CellEditEnding
 * checks text cells: it parses the value, checks it against MIN and MAX, formats it by
 * DotDividedBits and sets isChanged by comparing with savedValue. Rows with pick lists are edited
 * through ComboBox1 instead: BeginningEdit fills it and places it over the cell, and its
 * SelectionChanged writes the choice back and raises this control's bubbling SelectionChanged
 * event. All these handlers act on the row in slcIndex, which SelectedCellsChanged sets, so a row
 * must be selected before it is edited. Tooltips come from a description list read from an Excel
 * file at construction, and from values formatted for a few parameter indices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using GaldeVik.GeneralService;
using GaldeVik.Properties;
using GaldeVik.Protocol.ParaCtrl;
using System.Windows.Controls.Primitives;
using GaldeVik.Communication;

namespace GaldeVik.ServoControls
{
    /// <summary>
    /// UserCheckDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class UserCheckDataGrid : UserControl
    {
        #region 成员变量
        /// <summary>
        /// 异常信息工具提示
        /// </summary>
        private ToolTipWrap toolTip = new ToolTipWrap();

        /// <summary>
        /// 参数描述集合
        /// </summary>
        private List<ParameterDiscription> paraDiscriptionList;

        /// <summary>
        /// 查找的位置索引
        /// </summary>
        private int searchIndex = 0;

        /// <summary>
        /// 开始编辑时单元格的内容
        /// </summary>
        private FrameworkElement frameWk;

        /// <summary>
        /// 初始状态下编辑单元格的内容
        /// </summary>
        private string initCellValue;

        //判断有没有在编辑状态
        private int slcIndex = -1;

        /// <summary>
        /// 是否在重置Combox
        /// </summary>
        private bool isResetCNewCombox = false;

        /// <summary>
        /// 当前电机选择索引值
        /// </summary>
        private ushort motorTypeCommentIndex = 0;

        /// <summary>
        /// 响应SelectionChanged事件
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(System.Windows.Controls.SelectionChangedEventHandler), typeof(UserCheckDataGrid));

        /// <summary>
        /// 设置控件监听SelectionChanged事件
        /// </summary>
        [Description("ComboBox1 Selection改变时发生")]
        public event System.Windows.Controls.SelectionChangedEventHandler SelectionChanged
        {
            // Subscribers are stored with the routed event, so they are called when
            // OnSelectionChanged raises it from this control.
            add { AddHandler(SelectionChangedEvent, value);}
            remove { RemoveHandler(SelectionChangedEvent, value);}
        }

        /// <summary>
        /// ComboBox1 SelectionChanged激活
        /// </summary>
        /// <param name="sender">dgData</param>
        /// <param name="e">参数</param>
        protected virtual void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception is swallowed and then no event is raised, for example while slcIndex
            // is still -1 or when GetCellContent returns null for a row that has not been
            // realized.
            try
            {
                ParaDef paraCmd = dgData.Items[slcIndex] as ParaDef;

                string c_str = ((dgData.Columns[1].GetCellContent(dgData.Items[slcIndex])) as TextBlock).Text;

                // isChanged compares the displayed text with savedValue, which was captured when
                // the row was first edited. For example, savedValue "3" with the cell now showing
                // "5" sets it true, and choosing "3" again clears it.
                if (paraCmd.savedValue != c_str)
                {
                    paraCmd.isChanged = true;
                }
                else
                {
                    paraCmd.isChanged = false;
                }

                // Setting ItemsSource to null and back makes the grid regenerate its rows, so the
                // cell bindings are evaluated again with the new isChanged value.
                var tmp = dgData.ItemsSource;
                dgData.ItemsSource = null;
                dgData.ItemsSource = tmp;
                // The combo box's removed and added items are wrapped again in this control's own
                // routed event, with this control as Source.
                var newEventArgs = new System.Windows.Controls.SelectionChangedEventArgs(SelectionChangedEvent, e.RemovedItems, e.AddedItems);    //响应事件
                newEventArgs.Source = this;
                RaiseEvent(newEventArgs);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 可以自动调整字号的Property
        /// </summary>
        public double AutoFontSize
        {
            get { return (double)GetValue(AutoFontSizeProperty); }
            set { SetValue(AutoFontSizeProperty, value); }
        }

        /// <summary>
        /// 用于自动改变字号的静态数据
        /// </summary>
        public static readonly DependencyProperty AutoFontSizeProperty = DependencyProperty.Register(
                       "AutoFontSize",
                       typeof(double),
                       typeof(UserCheckDataGrid), new FrameworkPropertyMetadata(OnUriChanged));

        /// <summary>
        /// 自动改变字号
        /// </summary>
        /// <param name="d">内容</param>
        /// <param name="e">参数</param>
        private static void OnUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Values of 2 or less are ignored. Otherwise the combo box gets a font 2 units smaller
            // than the grid: for example, 14 gives the grid 14 and ComboBox1 12.
            if ((double)e.NewValue > 2)
            {
                ((UserCheckDataGrid)d).dgData.FontSize = (double)e.NewValue;
                ((UserCheckDataGrid)d).ComboBox1.FontSize = (double)e.NewValue - 2;
            }
        }
        #endregion

        #region get set
        /// <summary>
        /// Exposes the list loaded in the constructor. It is not null, because
        /// ReadParaDiscriptionFromFile returns an empty list when reading fails.
        /// </summary>
        public List<ParameterDiscription> PDiscriptionList
        {
            get { return this.paraDiscriptionList; }
        }

        /// <summary>
        /// 当前的电机索引
        /// </summary>
        public ushort MotorTypeCommentIndex
        {
            // ComboBox1_SelectionChanged also sets this from the new integer value of parameter
            // 0x1001.
            get { return this.motorTypeCommentIndex; }
            set
            {
                motorTypeCommentIndex = value;
            }
        }
        #endregion
        #region method
        /// <summary>
        /// 组别参数显示页面初始化
        /// </summary>
        public UserCheckDataGrid()
        {
            InitializeComponent();
            // Rows are grouped by their parameter group; the grid keeps this across every
            // ItemsSource the page binds, and each group shows in the "exp" expander.
            dgData.Items.GroupDescriptions.Add(new PropertyGroupDescription("GroupCatogary"));
            // Every new instance reads the description file here because the field starts as null.
            // A read failure shows an error dialog during construction and leaves an empty list.
            if (paraDiscriptionList == null)
            {
                paraDiscriptionList = ReadParaDiscriptionFromFile();
            }
        }

        /// <summary>
        /// 绑定解析好的参数数据
        /// </summary>
        /// <param name="group">需要解析的组别</param>
        public void BindData(int group)
        {
        }

        /// <summary>
        /// 按输入的关键词查找，查到的话显示到最前面,待优化
        /// </summary>
        /// <param name="keyWord">关键词</param>
        /// <param name="isPrevious">查找到选择的上一个</param>
        /// <param name="isNext">查找到选择的下一个</param>
        /// <returns>true 查到匹配的关键字，false 没有找到匹配的关键字</returns>
        public bool SearchOperation(string keyWord, bool isPrevious, bool isNext)
        {
            // The key is trimmed and lower-cased. Matching is a case-insensitive substring test
            // against both the text of ParaIndex and ParaName.
            string key = keyWord.Trim();
            // A blank key shows an error dialog and returns false without moving the search
            // position.
            if (key == null || key == "")
            {
                string dlgTitle = (string)FindResource("UserCheckDataGrid_SearchResult");
                string dlgCont = (string)FindResource("UserCheckDataGrid_inputKey");
                ModalDialogHandler.Instance.ShowModalWindow(dlgTitle, dlgCont, EDialogTheme.ERROR,
                    "", "", false, false);
                return false;
            }
            key = key.ToLower();
            // A plain search starts at row 0. Previous and next start one row before or after the
            // last hit, so repeated calls step through the matches. For example, with hits at rows
            // 4 and 9, a search selects 4, then next starts at 5 and selects 9.
            int i = 0;
            if (isPrevious)
            {
                i = --searchIndex;
            }
            else if (isNext)
            {
                i = ++searchIndex;
            }
            else
            {
                searchIndex = 0;
            }
            // Plain and next searches scan toward the end and previous scans toward row 0. The
            // scan stops at either edge and does not wrap around.
            while (i < dgData.Items.Count && i > -1)
            {
                ParaDef tmp = dgData.Items[i] as ParaDef;
                if (tmp.ParaIndex.ToString().ToLower().Contains(key) ||
                    tmp.ParaName.ToLower().Contains(key))
                {
                    // Clearing the selection before setting it makes the selection change even
                    // when the hit is already the selected row. Making the first column current
                    // gives ScrollIntoView a cell to bring into view.
                    dgData.Focus();
                    dgData.SelectedItem = null;
                    dgData.SelectedItem = tmp;
                    dgData.CurrentColumn = dgData.Columns[0];
                    dgData.ScrollIntoView(dgData.SelectedItem, dgData.CurrentColumn);
                    // The hit becomes the starting point for the next previous or next call.
                    searchIndex = i;
                    return true;
                }
                if (isPrevious) --i;
                else ++i;
            }
            // When the scan reaches an edge without a match, a finish dialog is shown and
            // searchIndex keeps its stepped value. For example, after a last hit at 9, a failed
            // next leaves it at 10, so a following previous starts at 9 again.
            string strMessage = (string)FindResource("UserCheckDataGrid_SearchResult");
            string strEndSearchMegas = (string)FindResource("UserCheckDataGrid_FinishSearch");
            ModalDialogHandler.Instance.ShowModalWindow(strMessage, strEndSearchMegas, EDialogTheme.INFO,
                "", "", false, false);
            return false;
        }

        /// <summary>
        /// expander统一控制
        /// </summary>
        /// <param name="isExpanded">isExpanded 是否展开 / isExpanded 是否收起</param>
        public void DoExpandOrCollapsed(bool isExpanded)
        {
            // Only expanders in the grid's current visual tree are found, that is, those of rows
            // or groups that have been generated. ComboBox1 is hidden together with them.
            List<Expander> exps = GetTargetObjects<Expander>(dgData, "exp");
            ComboBox1.Visibility = Visibility.Hidden;
            for (int i = 0; i < exps.Count; i++)
            {
                exps[i].IsExpanded = isExpanded;
            }
        }

        /// <summary>
        /// 获取DataGrid中的所有Expander
        /// </summary>
        /// <typeparam name="ChildObj">Expander</typeparam>
        /// <param name="parent">dgData</param> 
        /// <param name="childName">exp</param>
        /// <returns>Expander List</returns>
        public List<ChildObj> GetTargetObjects<ChildObj>(DependencyObject parent,
            string childName) where ChildObj : FrameworkElement
        {
            // Searches the visual tree depth first. Each child of the requested type is collected,
            // then its descendants are searched. Every level filters its matches by Name before
            // returning, so a parent whose name does not match is still searched for named
            // descendants.
            if (parent == null) return null;
            DependencyObject child = null;
            List<ChildObj> targetList = new List<ChildObj>();
            List<ChildObj> children;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                child = VisualTreeHelper.GetChild(parent, i);
                if (child is ChildObj)
                {
                    targetList.Add((ChildObj)child);
                }
                targetList.AddRange(GetTargetObjects<ChildObj>(child, childName));
            }
            children = new List<ChildObj>();
            for (int i = 0; i < targetList.Count; i++)
            {
                FrameworkElement fe = (FrameworkElement)targetList[i];
                if (fe != null && fe.Name == childName)
                {
                    children.Add(targetList[i]);
                }
            }
            return children;
        }

        /// <summary>
        /// Handles the MouseLeftDown event of the toggleButton control.
        /// 监听左复选框MouseLeftDown事件
        /// </summary>
        /// <param name="sender">左复选框</param>
        /// <param name="e">参数</param>
        public void MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Handles the MouseRightDown event of the toggleButton control.
        /// 监听右复选框MouseRightDown事件
        /// </summary>
        /// <param name="sender">右复选框</param>
        /// <param name="e">参数</param>
        public void MouseRightDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Handles the MouseWheele event of the UserControl.
        /// 监听鼠标滑轮滚动事件
        /// </summary>
        /// <param name="sender">UserControl</param>
        /// <param name="e">参数</param>
        public void MouseWheele(object sender, EventArgs e)
        {
        }
        #endregion
        #region 事件处理

        /// <summary>
        /// 选择项改变
        /// 修改dgData为用户重新选择的值
        /// </summary>
        /// <param name="sender">ComboBox1</param>
        /// <param name="e">参数</param>
        private void ComboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While BeginningEdit rebuilds the list, Items.Clear and the preselection raise this
            // event synchronously. This early return keeps those calls from writing to the cell or
            // raising the control's event.
            if (isResetCNewCombox)
            {
                return;
            }

            // This block runs only when an item is chosen and a row has been selected. In every
            // case the method still goes on to OnSelectionChanged at the end.
            if (ComboBox1.SelectedIndex > -1 && slcIndex > -1)
            {
                // The chosen item's text is written straight into the TextBlock that column 1
                // shows for the selected row.
                ComboBoxItem cboItem = (ComboBoxItem)ComboBox1.Items[ComboBox1.SelectedIndex];
                ((dgData.Columns[1].GetCellContent(dgData.Items[slcIndex])) as TextBlock).Text = (string)cboItem.Content;
                ParaDef paraCmd = dgData.Items[slcIndex] as ParaDef;
                string c_str = ((dgData.Columns[1].GetCellContent(dgData.Items[slcIndex])) as TextBlock).Text;
                //更新电机类型参数
                if (paraCmd.ParaIndex.paraInd == 0x1001)
                {
                    // After a change to parameter 0x1001, the rows from the selected one onward
                    // are scanned for the first 0x1002 row. That row's displayed choice is then
                    // reset from the sub-list picked by the new value.
                    for (int i = slcIndex; i < dgData.Items.Count; i++)
                    {
                        ParaDef tmp = dgData.Items[i] as ParaDef;
                        if (tmp.ParaIndex.paraInd == 0x1002)
                        {
                            // The row's integer value is stored as motorTypeCommentIndex and used
                            // as the sub-list key. For example, value 2 shows the entry with key 0
                            // of SubItemsDic[2]. A value not below the number of sub-lists leaves
                            // that cell empty.
                            int paraValue = paraCmd.GetParaIntValue();
                            motorTypeCommentIndex = (ushort)paraValue;
                            string content = "";
                            if (paraValue < tmp.SubItemsDic.Count)
                            {
                                content = tmp.SubItemsDic[paraValue][0];
                            }
                            ((dgData.Columns[1].GetCellContent(dgData.Items[i])) as TextBlock).Text = content;
                            // UpdateMotorPara runs before the rows are regenerated, so the
                            // regenerated grid shows the state after that call.
                            App.ProtocolUpLayerMan1.paraCtrl.UpdateMotorPara();
                            //更新整个视图
                            var item_tmp = dgData.ItemsSource;
                            dgData.ItemsSource = null;
                            dgData.ItemsSource = item_tmp;
                            // Only the first matching 0x1002 row is updated.
                            break;
                        }
                    }
                }
                else if (paraCmd.ParaIndex.paraInd == 0x1002)
                {
                    //更新这个电机型号的参数
                    App.ProtocolUpLayerMan1.paraCtrl.UpdateMotorPara();
                    //更新整个视图
                    var item_tmp = dgData.ItemsSource;
                    // The same regeneration is done when the 0x1002 row itself was changed.
                    dgData.ItemsSource = null;
                    dgData.ItemsSource = item_tmp;
                }
            }
            // 监听SlectionChanged事件
            OnSelectionChanged(this, e);
        }

        //延迟发送
        private void DelayAccess()
        {
            // Runs on a worker thread started after the fault selection is written. It waits 100
            // ms, then uses ReadSingleParameter to read back the fault code and, when that
            // parameter exists, the fault time.
            Thread.Sleep(100);
            ParaDef faultReadCode = App.ProtocolUpLayerMan1.paraCtrl.ParaFaultCode;
            ParaDef faultReadTime = App.ProtocolUpLayerMan1.paraCtrl.ParaFaultTime;
            App.ProtocolUpLayerMan1.paraCtrl.ReadSingleParameter(ref faultReadCode);
            if (faultReadTime!=null)
                App.ProtocolUpLayerMan1.paraCtrl.ReadSingleParameter(ref faultReadTime);
            // ItemsSource belongs to the UI thread, so the rows are regenerated through
            // Dispatcher.Invoke. Invoke blocks this worker until the UI thread has finished the
            // regeneration.
            this.Dispatcher.Invoke(() =>
            {
                var item_tmp = dgData.ItemsSource;
                dgData.ItemsSource = null;
                dgData.ItemsSource = item_tmp;
            });
        }
        /// <summary>
        /// 选择单元格改变时更新信息。
        /// 选择单元格改变
        /// 获得选中项索引
        /// </summary>
        /// <param name="sender">datagrid</param>
        /// <param name="e">参数</param>
        private void dgData_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // slcIndex changes only when a row is selected and cells were added, so clearing the
            // selection keeps the last row. A new selection also hides a combo box left open over
            // the previous cell.
            if (dgData.SelectedIndex > -1 && e.AddedCells.Count > 0)
            {
                slcIndex = dgData.SelectedIndex;
                if (ComboBox1 != null)
                {
                    ComboBox1.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 根据表格属性点击后根据类型不同处理
        /// </summary>
        /// <param name="sender">dgData</param>
        /// <param name="e">参数</param>
        private void dgData_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Before the editing element is created, a text cell still shows a TextBlock. This
            // branch therefore keeps the starting text in initCellValue so it can be restored
            // later.
            frameWk = e.Column.GetCellContent(e.Row);
            //如果点击是数字框，则将初始值传出以备还原
            if (frameWk.GetType() == typeof(TextBlock))
            {
                TextBlock tmp = (TextBlock)e.Column.GetCellContent(e.Row);
                initCellValue = tmp.Text;
                // The row comes from slcIndex rather than e.Row, so this relies on
                // SelectedCellsChanged having already run for the row. Editing a read-only row is
                // cancelled.
                ParaDef dgRow = dgData.Items[slcIndex] as ParaDef;
                if (dgRow.ReadOnly)
                {
                    e.Cancel = true;
                }
                else
                {
                    // savedValue is captured only the first time a row is edited, so later edits
                    // are still compared with that first value.
                    if (dgRow.savedValue == null)
                    {
                        dgRow.savedValue = initCellValue;
                    }
                    // Rows without a usable pick list fall through to normal text editing: mode 0,
                    // no sub-lists, or a missing or empty first sub-list.
                    if (dgRow.subCommentMode == 0 || dgRow.SubItemsDic == null 
                        || dgRow.SubItemsDic.Count == 0 || dgRow.SubItemsDic[0] == null ||
                        dgRow.SubItemsDic[0].Count==0)
                    {
                        return;
                    }
                    int index = 0;
                    // The 0x1002 row takes its sub-list from the current MotorBrand value. All
                    // other rows use sub-list 0.
                    if (dgRow.ParaIndex.paraInd == 0x1002)
                    {
                        index = App.ProtocolUpLayerMan1.paraCtrl.MotorBrand.GetParaIntValue();
                    }
                    isResetCNewCombox = true;
                    ComboBox1.Items.Clear();
                    foreach (KeyValuePair<int,string> str in dgRow.SubItemsDic[index])
                    {
                        ComboBoxItem comItem = new ComboBoxItem();
                        comItem.Content = str.Value;
                        comItem.Background = Brushes.WhiteSmoke;
                        ComboBox1.Items.Add(comItem);
                        // The item whose text equals the cell text is preselected. If no item
                        // matches, nothing is selected.
                        if (tmp.Text == str.Value)
                        {
                            //选择dataoGrid当前显示的值为Combobox的初始显示
                            ComboBox1.SelectedItem = comItem;
                            isResetCNewCombox = false;
                        }
                    }
                    isResetCNewCombox = false;
                    //将ComboBox的宽和高设置为Cell的宽和高
                    ComboBox1.Width = tmp.ActualWidth + tmp.Margin.Left + tmp.Margin.Right;
                    ComboBox1.Height = tmp.ActualHeight;
                    //设置ComboBox的位置，使得ComboBox显示到Cell的位置
                    Point point = tmp.TranslatePoint(new Point(0, 0), this);
                    ComboBox1.Margin = new Thickness(point.X + dgData.Margin.Left - tmp.Margin.Left, point.Y + dgData.Margin.Top,
                        0, 0);
                    // The drop-down opens at once, and ComboBox1_DropDownClosed collapses the box
                    // when it closes.
                    ComboBox1.Visibility = Visibility.Visible;
                    ComboBox1.IsDropDownOpen = true;
                    //将显示放在视觉树的最前面
                    ComboBox1.BringIntoView();
                    // The cell does not enter text editing: column 1 keeps the TextBlock that
                    // ComboBox1_SelectionChanged writes the pick into.
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// 更新参数变化，是否与原来的值一致
        /// </summary>
        /// <param name="sender">dgData</param>
        /// <param name="e">参数</param>
        private void dgData_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // After editing, a text cell holds a TextBox. Other editing elements are not handled.
            FrameworkElement frameWk = e.Column.GetCellContent(e.Row);
            if (frameWk.GetType() == typeof(TextBox))
            {
                TextBox tmp = (TextBox)e.Column.GetCellContent(e.Row);
                ParaDef dgRow = dgData.Items[slcIndex] as ParaDef;
                // Rows with a pick list take their value from ComboBox1, so any text typed into
                // them is replaced by initCellValue. isChanged is not touched on this path.
                if (!(dgRow.subCommentMode == 0 || dgRow.SubItemsDic == null
                    || dgRow.SubItemsDic.Count == 0 || dgRow.SubItemsDic[0] == null ||
                    dgRow.SubItemsDic[0].Count == 0))
                {
                    //还原之前的数据
                    tmp.Text = initCellValue;
                    return;
                }
                else
                {
                    double dTmp;
                    try
                    {
                        dTmp = Convert.ToDouble(tmp.Text);
                        string ceStr = "";
                        // DotDividedBits sets the number of decimals shown. For example, input
                        // 12.345 gives "12.3" with 1 and "12" with 0.
                        switch (dgRow.DotDividedBits)
                        {
                            case 0:
                                ceStr = dTmp.ToString("#0");
                                break;
                            case 1:
                                ceStr = dTmp.ToString("#0.0");
                                break;
                            case 2:
                                ceStr = dTmp.ToString("#0.00");
                                break;
                            case 3:
                                ceStr = dTmp.ToString("#0.000");
                                break;
                        }
                        // Both bounds are inclusive and are checked on the parsed number, not the
                        // formatted one. For example, with MIN 0 and MAX 100, input 100.4 at 0
                        // decimals is rejected even though it would display as "100".
                        string noteStr = (string)tmp.FindResource("QuickSetting_InputValidRange") + "  [ " + dgRow.MIN + " , " + dgRow.MAX + " ]";
                        if (dTmp > dgRow.MAX)
                        {
                            ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, noteStr,
                                EDialogTheme.INFO, ResourceString.OKButtonText,
                                "", false, false);

                            tmp.Text = initCellValue;
                        }
                        else if (dTmp < dgRow.MIN)
                        {

                            ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, noteStr,
                                EDialogTheme.INFO, ResourceString.OKButtonText,
                                "", false, false);

                            tmp.Text = initCellValue;
                        }
                        else
                        {
                            // Only an in-range value is written back, and it is written in its
                            // formatted form.
                            tmp.Text = ceStr;
                            //若为故障码，则更新当前故障信息
                            if (dgRow.ParaIndex.paraInd == 0x9118)
                            {
                                // For row 0x9118, while connected, the fault selection parameter
                                // is written to the drive. DelayAccess then reads the fault code
                                // and time back on a new thread, off the UI thread.
                                if (App.CommLayer.IsConnect)
                                {
                                    ParaDef faultSelCode = App.ProtocolUpLayerMan1.paraCtrl.ParaFaultSel;
                                    if (faultSelCode != null)
                                    {
                                        App.ProtocolUpLayerMan1.paraCtrl.WriteSingleParameter(faultSelCode);
                                        Thread mythread = new Thread(DelayAccess);
                                        mythread.Start();
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception)
                    {

                        // A parse failure, or any other exception in the block, shows an
                        // invalid-data message and restores the starting text.
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                            FindResource("QuickSetting_InputValiData") as string, EDialogTheme.INFO,
                            ResourceString.OKButtonText, "", false, false);
                        tmp.Text = initCellValue;
                    }
                    // This runs for every outcome, so a restored value is compared with savedValue
                    // just like an accepted one. For example, with savedValue "10", accepting "12"
                    // marks the row changed and a restore to "10" clears it.
                    if (dgRow.savedValue != tmp.Text)
                    {
                        dgRow.isChanged = true;
                    }
                    else
                    {
                        dgRow.isChanged = false;
                    }

                }
            }

        }

        /// <summary>
        /// 鼠标滑入Cell时显示提示信息
        /// 鼠标滑入Cell
        /// </summary>
        /// <param name="sender">datagrid</param>
        /// <param name="e">参数</param>
        private void DataGridCellMouseEnterHandler(object sender, MouseEventArgs e)
        {
            // Each enter first closes the previous tooltip. It is reopened only when the cell has
            // something to show.
            toolTip.IsOpen = false;
            toolTip.Placement = PlacementMode.MousePoint;
            toolTip.Foreground = Brushes.Blue;
            toolTip.MaxWidth = 250;    //设置MaxWidth 才能自动换行
            if (!(sender is DataGridCell cell))
            {
                return;
            }
            // In column 0, the tooltip shows the description whose ParaDisplayName equals the
            // index text with its dots removed; for example, "10.03" matches "1003".
            ParaDef selectRowCmd = cell.DataContext as ParaDef;
            if (cell.Column.DisplayIndex == 0)
            {
                for (int i = 0; i < paraDiscriptionList.Count; i++)
                {
                    if (selectRowCmd.ParaIndex.ParaIndexStr.Replace(".", "") == paraDiscriptionList[i].ParaDisplayName)
                    {
                        toolTip.IsOpen = true;
                        toolTip.Content = paraDiscriptionList[i].ParameterMessage;
                        break;
                    }
                }
            }
            else if (cell.Column.DisplayIndex == 1)
            {
                // In column 1, rows 0xa00b and 0xa00c parse their value as an unsigned integer and
                // show ServoVersion.VersionStr. Text that does not parse gives no tooltip.
                if (selectRowCmd.ParaIndex.paraInd == 0xa00b || selectRowCmd.ParaIndex.paraInd == 0xa00c)
                {
                    ServoVersion wsVersion = new ServoVersion();
                    uint tmpValue;
                    if (uint.TryParse(selectRowCmd.ParaValue, out tmpValue))
                    {
                        wsVersion.InitFromServo(tmpValue);
                        toolTip.IsOpen = true;
                        toolTip.Content = wsVersion.VersionStr;
                    }
                }
                else if (selectRowCmd.ParaIndex.paraInd == 0x9119)
                {
                    // Row 0x9119 shows its integer value in uppercase hexadecimal; for example,
                    // 4660 shows "1234".
                    int tmpValue = selectRowCmd.GetParaIntValue();
                    toolTip.IsOpen = true;
                    toolTip.Content = tmpValue.ToString("X");
                }
            }

        }

        /// <summary>
        /// 鼠标滑出cell时提示框隐藏
        /// 鼠标滑出Cell
        /// </summary>
        /// <param name="sender">datagrid</param>
        /// <param name="e">参数</param>
        private void DataGridCellMouseLeaveHandler(object sender, MouseEventArgs e)
        {
            toolTip.IsOpen = false;
        }

        /// <summary>
        /// 从默认文件位置读取参数tip信息，其他方式
        /// </summary>
        /// <returns>参数提示列表</returns>
        public List<ParameterDiscription> ReadParaDiscriptionFromFile()
        {
            // The English file is used only when the configured language is exactly "en-US". Every
            // other language reads the default file from the same folder.
            string filePath = GlobalPara.MonitorDataPath + "\\ParameterDiscription.xlsx";
            if (GeneralService.ConfigurationProcess.ConfigurationSoftware.Language == "en-US")
            {
                filePath = GlobalPara.MonitorDataPath + "\\ParameterDiscription.en-US.xlsx";
            }
            List<ParameterDiscription> tmpList = new List<ParameterDiscription>();
            try
            {
                // Columns 0 to 3 of each row in ParameterDiscriptionSheet map in order to address,
                // display name, name and message.
                using (FileExcelHelper excelHelper = new FileExcelHelper(filePath))
                {
                    DataTable dtable = excelHelper.ExcelToDataTable("ParameterDiscriptionSheet", true);
                    foreach (DataRow drow in dtable.Rows)
                    {
                        tmpList.Add(new ParameterDiscription()
                        {
                            ParaAddress = drow[0].ToString(),
                            ParaDisplayName = drow[1].ToString(),
                            ParameterName = drow[2].ToString(),
                            ParameterMessage = drow[3].ToString(),
                        });
                    }
                }
               
            }
            catch (Exception ex)
            {
                // Any failure shows the exception message and returns the rows read so far,
                // possibly none, so the caller always gets a list.
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, ex.Message, EDialogTheme.ERROR,
                    ResourceString.OKButtonText, "", false, false);
            }
            return tmpList;
        }
        public void SetVirtualizing(bool on)
        {
           
        }
        #endregion

        /// <summary>
        /// Closing the drop-down collapses the box whether or not a value was chosen.
        /// </summary>
        private void ComboBox1_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox1.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// One row of the description workbook. The tooltip lookup matches on ParaDisplayName and shows
    /// ParameterMessage.
    /// </summary>
    public class ParameterDiscription
    {
        public string ParaAddress
        {
            get; set;
        }
        public string ParaDisplayName
        {
            get; set;
        }
        public string ParameterName
        {
            get; set;
        }
        public string ParameterMessage
        {
            get; set;
        }
    }

    #region 逻辑转换
    /// <summary>
    /// 值true与false转化为是与否
    /// </summary>
    public class BoolToStringConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// bool to string 与转换
        /// </summary>
        /// <param name="value">源数据</param>
        /// <param name="targetType">目标类型</param>
        /// <param name="parameter">参数</param>
        /// <param name="culture">UI参数包</param>
        /// <returns>转换之后的数据</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed as bool, so a null or non-bool source throws. True returns the
            // localized yes text and false the no text.
            bool value_bool = (bool)value;    //获取源数据值
            if (value_bool == true)
            {
                return ResourceString.ParaList_EffectAtr_Yes;
            }
            else
                return ResourceString.ParaList_EffectAtr_No;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// ComboBox与DataGridCell选择为不同颜色
    /// </summary>
    public class ColorConvert : IMultiValueConverter
    {
        /// <summary>
        /// 更改cell颜色 
        /// </summary>
        /// <param name="values">源数据</param>
        /// <param name="targetType">目标类型</param>
        /// <param name="parameter">参数</param>
        /// <param name="culture">UI参数包</param>
        /// <returns>转换之后的数据</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns true when the two bound values differ as text, so 5 and "5" count as equal.
            // Both values must be non-null.
            return values[0].ToString() != values[1].ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// 属性值为访问控制只读
    /// </summary>
    public class RowVisibleConverter : IValueConverter
    {
        /// <summary>
        /// 参数所需权限高于当前用户权限时不可见
        /// </summary>
        /// <param name="value">源数据</param>
        /// <param name="targetType">目标类型</param>
        /// <param name="parameter">参数</param>
        /// <param name="culture">UI参数包</param>
        /// <returns>转换之后的数据</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //若当前用户登录权限小于所需权限则不可见
            if ((int)value> (int)App.ProtocolUpLayerMan1.userLevelManage.CurUserLevel)
                return System.Windows.Visibility.Collapsed;
            else
                return System.Windows.Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    #endregion
}
