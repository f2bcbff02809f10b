/*
 * Provides one row that edits a single servo parameter, with a name label, a value editor and a
 * unit label. ParaLink binds a ParaDef and picks one of two editors. One is a free text box whose
 * entry is checked against the parameter's MIN and MAX when it loses focus. The other is a combo
 * box of fixed choices taken from SubItemsDic for the row's comment index. Accepted or chosen
 * values are written straight back into the bound ParaDef's ParaValue. SetCommentInd must
 * therefore come before ParaLink, and ParaLink(ParaDef) before any other member that uses the
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GaldeVik.Protocol.ParaCtrl;
using GaldeVik.Properties;

namespace GaldeVik.ServoControls
{
    /// <summary>
    /// ParaItem.xaml 的交互逻辑
    /// </summary>
    
    
    public partial class ParaItem : UserControl
    {        
        /// <summary>
        /// Null until ParaLink(ParaDef) is called. The focus handler returns early while it is
        /// null.
        /// </summary>
        private ParaDef curPara = null;
        /// <summary>
        /// Set by both ParaLink overloads. Nothing here clears it.
        /// </summary>
        public bool isInit = false;
       
        private int commentInd = 0;  //每一个paraitem对应每个位的值的不同,指定输出哪位的注释信息

        /// <summary>
        /// Loaded for each instance from the culture dictionary whose file name is built from the
        /// configured language.
        /// </summary>
        private System.Windows.ResourceDictionary resourceManager = Application.LoadComponent(new Uri("Cultures\\Culture_" + GaldeVik.GeneralService.ConfigurationProcess.ConfigurationSoftware.Language + ".xaml", UriKind.Relative)) as System.Windows.ResourceDictionary;
        
        private bool continuousLostFocus = false; //防止连续触发lostFocus引发while死循环
        /// <summary>
        /// True only after a LostFocus check has run to the end. It is reset to false at the start
        /// of every check, so it stays false after an empty or rejected entry.
        /// </summary>
        public bool CheckOk = false;

        private bool usedFloat = false;

        public ParaItem() 
        {
            InitializeComponent(); 
        }

        /// <summary>
        /// The row settings the Run page's markup gives this row as it gives its ParaItemSimple
        /// rows. AllowUserInput (true unless set) lets the user edit the value; while the mouse is
        /// over the row, its background and border take MouseOverBackColor and
        /// MouseOverBorderColor. ParaItem has no set button and no rounded border of its own, so
        /// EnableSetButton and CornerRadius only hold what the markup sets.
        /// </summary>
        public static readonly DependencyProperty AllowUserInputProperty =
            DependencyProperty.Register("AllowUserInput", typeof(bool), typeof(ParaItem), new PropertyMetadata(true, OnAllowUserInputChanged));
        public static readonly DependencyProperty EnableSetButtonProperty =
            DependencyProperty.Register("EnableSetButton", typeof(bool), typeof(ParaItem), new PropertyMetadata(false));
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ParaItem), new PropertyMetadata(new CornerRadius(0)));
        public static readonly DependencyProperty MouseOverBackColorProperty =
            DependencyProperty.Register("MouseOverBackColor", typeof(Brush), typeof(ParaItem), new PropertyMetadata(null));
        public static readonly DependencyProperty MouseOverBorderColorProperty =
            DependencyProperty.Register("MouseOverBorderColor", typeof(Brush), typeof(ParaItem), new PropertyMetadata(null));

        public bool AllowUserInput { get { return (bool)GetValue(AllowUserInputProperty); } set { SetValue(AllowUserInputProperty, value); } }
        public bool EnableSetButton { get { return (bool)GetValue(EnableSetButtonProperty); } set { SetValue(EnableSetButtonProperty, value); } }
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
        public Brush MouseOverBackColor { get { return (Brush)GetValue(MouseOverBackColorProperty); } set { SetValue(MouseOverBackColorProperty, value); } }
        public Brush MouseOverBorderColor { get { return (Brush)GetValue(MouseOverBorderColorProperty); } set { SetValue(MouseOverBorderColorProperty, value); } }

        private Brush backBeforeMouseOver;
        private Brush borderBeforeMouseOver;

        private static void OnAllowUserInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParaItem item = (ParaItem)d;
            item.tbValue.IsReadOnly = !(bool)e.NewValue;
            item.cbValue.IsEnabled = (bool)e.NewValue;
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            backBeforeMouseOver = this.Background;
            borderBeforeMouseOver = this.BorderBrush;
            if (MouseOverBackColor != null) this.Background = MouseOverBackColor;
            if (MouseOverBorderColor != null) this.BorderBrush = MouseOverBorderColor;
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (MouseOverBackColor != null) this.Background = backBeforeMouseOver;
            if (MouseOverBorderColor != null) this.BorderBrush = borderBeforeMouseOver;
        }

        public void SetCommentInd(ushort ind)
        {
            this.commentInd = ind;
        }
        
        /// <summary>
        /// subCommentMode 0 selects the text box and shows its range as a tooltip. Any other value
        /// selects the combo box, filled from the choices for commentInd, with the choice whose
        /// text equals the current ParaValue preselected. Every call adds another LostFocus or
        /// SelectionChanged subscription.
        /// </summary>
        public void ParaLink(ParaDef inPara)
        {
            isInit = true;
            curPara = inPara;
            this.lbName.Content = curPara.ParaName;
            if (curPara.Unit != null && curPara.Unit != "")
                this.lbUnit.Content = "[" + curPara.Unit + "]";
            else
                this.lbUnit.Content = "";
            if (curPara.subCommentMode == 0)
            {
                this.tbValue.Visibility = Visibility.Visible;
                this.cbValue.Visibility = Visibility.Hidden;
                this.tbValue.Text = curPara.ParaValue;
                this.tbValue.LostFocus += tbValue_LostFocus;
                this.tbValue.ToolTip = string.Format(ResourceString.Range + "[{0},{1}]", curPara.MIN.ToString(), curPara.MAX.ToString());
            }
            else
            {
                this.tbValue.Visibility = Visibility.Hidden;
                this.cbValue.Visibility = Visibility.Visible;
              
                cbValue.Items.Clear();
                // Indexing throws KeyNotFoundException when SubItemsDic has no entry for
                // commentInd.
                foreach (var it in curPara.SubItemsDic[this.commentInd])
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = it.Value;
                    cbi.Background = System.Windows.Media.Brushes.WhiteSmoke;
                    cbValue.Items.Add(cbi);

                    if (curPara.ParaValue == it.Value)
                    {
                        cbValue.SelectedItem = cbi;
                    }
                }
                this.cbValue.SelectionChanged += this.cbValue_SelectionChanged;
               
            }
            // With the fixed widths from the markup, this is 150 + 60 + 100 = 310.
            this.Width = lbName.Width + lbUnit.Width + tbValue.Width;
        }

        /// <summary>
        /// Refills the combo box for the current commentInd and selects the first choice. Once the
        /// SelectionChanged handler is attached, that selection overwrites ParaValue. Needs an
        /// earlier call to ParaLink(ParaDef).
        /// </summary>
        public void ParaLink()
        {
            isInit = true;
           
            cbValue.Items.Clear();
            foreach (var it in curPara.SubItemsDic[this.commentInd])
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = it.Value;
                cbi.Background = System.Windows.Media.Brushes.WhiteSmoke;
                cbValue.Items.Add(cbi);
            }
           
            cbValue.SelectedIndex = 0;

        }

        /// <summary>
        /// Returns false when the text holds an ASCII comma or a full-width comma, and true
        /// otherwise.
        /// </summary>
        private bool ifhasdived(string text)
        {
            string str = text;
            foreach (char ch in str)
            {
                //遍历后续字符串中的各个字符
                if (ch == ',' || ch == '，')
                {
                    //判断是否是逗号

                    return false;
                }
            }

            return true;
        }

        private void tbValue_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckOk = false;

            // Guards against reentry. The modal dialogs shown below move focus away and can raise
            // LostFocus again while this check is still running.
            if (continuousLostFocus || curPara == null) return;
            continuousLostFocus = true;
            String inputStr = this.tbValue.Text.Trim();
            
            // Needed because double.TryParse accepts group separators. Without this check, "1,000"
            // would be read as 1000 under a culture that groups digits with commas.
            var ifdived = ifhasdived(inputStr);
            if (String.IsNullOrEmpty(inputStr))
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText);
                tbValue.Text = curPara.ParaValue;
                continuousLostFocus = false;
                return;
            }
            double dule;    
            if(double.TryParse(tbValue.Text, out dule) == false)
            {
                // When parsing fails but every character is a digit, no message is shown.
                // ParaValue is left unchanged, and the check still ends with CheckOk set to true.
                bool flag = false;
                foreach (char ch in inputStr)
                {
                    //遍历后续字符串中的各个字符
                    if (char.IsDigit(ch) == false)
                    {
                        //判断是否是数字型
                        flag = true;
                        break;
                    }
                }

                if (flag == true)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText);
                    tbValue.Text = curPara.ParaValue;
                    continuousLostFocus = false;
                    return;
                }
            }
            else
            {
                if (ifdived == false)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText);
                    tbValue.Text = curPara.ParaValue;
                    continuousLostFocus = false;
                    return;
                }
                // Out-of-range values are clamped, and the bound is stored. With MIN 0 and MAX
                // 100, typing "150" puts "100" in the box and in ParaValue and reports the maximum.
                if (dule > curPara.MAX)
                {
                    tbValue.Text = curPara.MAX.ToString();
                    curPara.ParaValue = tbValue.Text;
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + tbValue.Text, EDialogTheme.INFO, ResourceString.OKButtonText);
                    this.Focus();
                    tbValue.SelectionStart = 0;
                }
                else if (dule < curPara.MIN)
                {
                    tbValue.Text = curPara.MIN.ToString();
                    curPara.ParaValue = tbValue.Text;
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + tbValue.Text, EDialogTheme.INFO, ResourceString.OKButtonText);
                    this.Focus();
                    tbValue.SelectionStart = 0;
                }
                else
                {
                    // Stored as the parsed number's default string, so "007" becomes "7" and
                    // "1.50" becomes "1.5".
                    curPara.ParaValue = dule.ToString();
                    this.tbValue.Text = curPara.ParaValue;

                    this.usedFloat = true;
                }              
            }
            continuousLostFocus = false;
            CheckOk = true;
        }

        public void DeleteTextBoxEvent()
        {
            this.tbValue.LostFocus -= tbValue_LostFocus;
        }

        /// <summary>
        /// The conversion of ParaValue to an integer is done by ParaDef.
        /// </summary>
        public int GetIntValue()
        {
            return this.curPara.GetParaIntValue();
        }
        /// <summary>
        /// Copies the chosen item's text into ParaValue and mirrors it into the hidden text box. A
        /// cleared selection, such as the one Items.Clear causes, is ignored.
        /// </summary>
        private void cbValue_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.cbValue.SelectedItem == null) return;
            this.curPara.ParaValue = ((ComboBoxItem)this.cbValue.SelectedItem).Content.ToString();
            this.tbValue.Text = this.curPara.ParaValue;
            
        }

        internal void SetAdditionList(List<int> bitNumList)
        {   
        }
    }
}
