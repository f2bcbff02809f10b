/*
 * The text-only sibling of ParaItem: a name label, a free text box tb_Para and a unit label for one
 * servo parameter. ParaLink binds a ParaDef and shows its name, value and unit; SetLabelText
 * replaces the name. When the text box loses focus, a number within the parameter's MIN and MAX
 * is written back into the bound ParaDef's ParaValue; other text stays in the box for the owner
 * to check and the ParaValue keeps its old value. AllowUserInput makes the box editable, and the
 * row takes MouseOverBackColor and MouseOverBorderColor while the mouse is over it. EnableSetButton
 * only holds the value the markup sets, as on ParaItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GaldeVik.Protocol.ParaCtrl;
using GaldeVik.Properties;

namespace GaldeVik.ServoControls
{
    /// <summary>
    /// ParaItemSimple.xaml 的交互逻辑
    /// </summary>
    public partial class ParaItemSimple : UserControl
    {
        public static readonly DependencyProperty AllowUserInputProperty =
            DependencyProperty.Register("AllowUserInput", typeof(bool), typeof(ParaItemSimple), new PropertyMetadata(false, OnAllowUserInputChanged));

        public static readonly DependencyProperty EnableSetButtonProperty =
            DependencyProperty.Register("EnableSetButton", typeof(bool), typeof(ParaItemSimple), new PropertyMetadata(false));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ParaItemSimple), new PropertyMetadata(new CornerRadius(0)));

        public static readonly DependencyProperty MouseOverBackColorProperty =
            DependencyProperty.Register("MouseOverBackColor", typeof(Brush), typeof(ParaItemSimple), new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty MouseOverBorderColorProperty =
            DependencyProperty.Register("MouseOverBorderColor", typeof(Brush), typeof(ParaItemSimple), new PropertyMetadata(Brushes.Transparent));

        public bool AllowUserInput
        {
            get { return (bool)GetValue(AllowUserInputProperty); }
            set { SetValue(AllowUserInputProperty, value); }
        }

        public bool EnableSetButton
        {
            get { return (bool)GetValue(EnableSetButtonProperty); }
            set { SetValue(EnableSetButtonProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public Brush MouseOverBackColor
        {
            get { return (Brush)GetValue(MouseOverBackColorProperty); }
            set { SetValue(MouseOverBackColorProperty, value); }
        }

        public Brush MouseOverBorderColor
        {
            get { return (Brush)GetValue(MouseOverBorderColorProperty); }
            set { SetValue(MouseOverBorderColorProperty, value); }
        }

        /// <summary>
        /// Null until ParaLink is called; nothing is written back while it is null.
        /// </summary>
        private ParaDef curPara = null;

        public ParaItemSimple()
        {
            InitializeComponent();
        }

        public void ParaLink(ParaDef inPara)
        {
            curPara = inPara;
            this.lbName.Content = curPara.ParaName;
            if (curPara.Unit != null && curPara.Unit != "")
                this.lbUnit.Content = "[" + curPara.Unit + "]";
            else
                this.lbUnit.Content = "";
            this.tb_Para.Text = curPara.ParaValue;
            this.tb_Para.ToolTip = string.Format(ResourceString.Range + "[{0},{1}]", curPara.MIN.ToString(), curPara.MAX.ToString());
        }

        public void SetLabelText(string text)
        {
            this.lbName.Content = text;
        }

        private static void OnAllowUserInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ParaItemSimple)d).tb_Para.IsReadOnly = !(bool)e.NewValue;
        }

        /// <summary>
        /// Writes the box's number into ParaValue and returns true when it lies within the
        /// parameter's MIN and MAX; returns false and changes nothing otherwise.
        /// </summary>
        private bool StoreValue()
        {
            if (curPara == null) return false;
            double value;
            if (double.TryParse(this.tb_Para.Text.Trim(), out value) == false) return false;
            if (value < curPara.MIN || value > curPara.MAX) return false;
            curPara.ParaValue = value.ToString();
            return true;
        }

        private void tb_Para_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.tb_Para.IsReadOnly) return;
            StoreValue();
        }

        private void paraItemSimpleIns_MouseEnter(object sender, MouseEventArgs e)
        {
            this.bdPara.Background = MouseOverBackColor;
            this.bdPara.BorderBrush = MouseOverBorderColor;
        }

        private void paraItemSimpleIns_MouseLeave(object sender, MouseEventArgs e)
        {
            this.bdPara.Background = Brushes.Transparent;
            this.bdPara.BorderBrush = Brushes.Transparent;
        }
    }
}
