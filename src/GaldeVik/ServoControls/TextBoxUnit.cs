/*
 * A text box for a bounded number with a unit label. InitValue sets the range, decimal places,
 * initial text and unit. The unit is copied into a TextBlock named TitleTextBlock, which the
 * control's template must supply. When keyboard focus leaves, the entry is either reformatted to
 * the set number of decimals or clamped to the nearest bound with a warning, and in that case
 * focus is pulled back into the box.
 */
using GaldeVik.GeneralService;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GaldeVik.ServoControls
{
    [TemplatePart(Name = TextBlockName, Type = typeof(TextBlock))]
    public class TextBoxUnit : TextBox
    {
        #region fileds
        const string TextBlockName = "TitleTextBlock";
        TextBlock tb_TitleName;

        public string Unit
        {
            set { SetValue(UnitProperty, value); }
            get { return (string)GetValue(UnitProperty); }
        }
        public double MaxValue
        {
            get { return (double)this.GetValue(MaxValueProperty); }
            set { this.SetValue(MaxValueProperty, value); }
        }
        public double MinValue
        {
            get { return (double)this.GetValue(MinValueProperty); }
            set { this.SetValue(MinValueProperty, value); }
        }
        public int Digits
        {
            get { return (int)this.GetValue(DigitsProperty); }
            set { this.SetValue(DigitsProperty, value); }
        }

        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(string),
               typeof(TextBoxUnit), new UIPropertyMetadata(TitlePropertyChangedCallback));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double),
           typeof(TextBoxUnit), new PropertyMetadata(null));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double),
          typeof(TextBoxUnit), new PropertyMetadata(null));
        public static readonly DependencyProperty DigitsProperty = DependencyProperty.Register("Digits", typeof(int),
          typeof(TextBoxUnit), new PropertyMetadata(null));
        #endregion

        /// <summary>
        /// Set while a lost-focus check runs, so focus changes caused by the dialog or by Focus()
        /// do not start a second, nested check.
        /// </summary>
        bool continuousLostFocus = false;

        public TextBoxUnit() : base()
        {
            FontWeight = FontWeights.Normal;
            LostKeyboardFocus += TextBoxUnit_LostFocus;
        }

        static TextBoxUnit()
        {
            // Makes WPF look up a default style keyed to TextBoxUnit, which is where the template
            // holding TitleTextBlock comes from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxUnit), new FrameworkPropertyMetadata(typeof(TextBoxUnit)));
        }

        private static void TitlePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBoxUnit lsc = d as TextBoxUnit;
            // Unit can change before the template is applied. The TextBlock is then still null,
            // and OnApplyTemplate copies the value later.
            if (lsc.tb_TitleName != null)
            {
                lsc.tb_TitleName.Text = (string)e.NewValue;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            tb_TitleName = Template.FindName(TextBlockName, this) as TextBlock;
            tb_TitleName.Text = Unit;
        }

        public void TextBoxUnit_LostFocus(object sender, RoutedEventArgs e)
        {
            if (continuousLostFocus)
                return;

            continuousLostFocus = true;
            HandLostFocus();

            continuousLostFocus = false;
        }

        private void HandLostFocus()
        {
            try
            {
                // An empty box only gets a message; the text stays empty and focus is not taken
                // back.
                if (Text == "")
                {
                    ModalDialogHandler.Instance.ShowModalWindow( GaldeVik.Properties.ResourceString.Information, (string)FindResource("QuickSetting_InputValidRange"), EDialogTheme.INFO, GaldeVik.Properties.ResourceString.OKButtonText, "", false, false);
                }
                else
                {
                    // Parsing uses the current culture. Text that is not a number throws and lands
                    // in the catch below.
                    double inputValue = Convert.ToDouble(Text);
                    string displayVer = "";
                    // In-range input is rounded to Digits decimals: with Digits 2, 3.14159 becomes
                    // 3.14 and 7 becomes 7.00.
                    switch (Digits)
                    {
                        case 0:
                            displayVer = inputValue.ToString("#0");
                            break;
                        case 1:
                            displayVer = inputValue.ToString("#0.0");
                            break;
                        case 2:
                            displayVer = inputValue.ToString("#0.00");
                            break;
                        case 3:
                            displayVer = inputValue.ToString("#0.000");
                            break;
                        default:
                            if (Digits > 3)
                                displayVer = inputValue.ToString("#0." + new string('0', Digits));
                            break;
                    }

                    string warrning = (string)FindResource("QuickSetting_InputValidRange") + "  [ " + MinValue.ToString() + " , " + MaxValue.ToString() + " ]";

                    // Out-of-range input is replaced by the bound itself, written without the
                    // Digits format: 150 with range [0, 100] becomes 100. The caret then moves to
                    // the end once focus returns.
                    if (inputValue > MaxValue)
                    {
                        Text = this.MaxValue.ToString();

                        ModalDialogHandler.Instance.ShowModalWindow( GaldeVik.Properties.ResourceString.Information, warrning  , EDialogTheme.INFO, GaldeVik.Properties.ResourceString.OKButtonText, "", false, false);
                        Focus();
                        SelectionStart = Text.Length;
                    }
                    else if (inputValue < MinValue)
                    {
                        Text = this.MinValue.ToString();

                        ModalDialogHandler.Instance.ShowModalWindow( GaldeVik.Properties.ResourceString.Information, warrning , EDialogTheme.INFO, GaldeVik.Properties.ResourceString.OKButtonText, "", false, false);
                        Focus();
                        SelectionStart = Text.Length;
                    }
                    else
                    {
                        Text = displayVer;
                    }
                }
            }
            catch
            {
                // An entry that cannot be parsed, such as abc, is reset to MinValue with a
                // separate invalid-data message.
                Text = MinValue.ToString();
                ModalDialogHandler.Instance.ShowModalWindow( GaldeVik.Properties.ResourceString.Information, (string)FindResource("QuickSetting_InputValiData"), EDialogTheme.INFO, GaldeVik.Properties.ResourceString.OKButtonText, "", false, false);
                Focus();
                SelectionStart = Text.Length;
            }
        }

        /// <summary>
        /// Sets Text without the range check, which runs only on lost focus. The tooltip is the
        /// range resource followed by min~max, for example 0~100.
        /// </summary>
        public void InitValue(double maxValue, double minValue, int digits, string text, string unit)
        {
            this.MaxValue = maxValue;
            this.MinValue = minValue;
            this.Digits = digits;
            this.Text = text;
            Unit = unit;  //修改TextBoxUnit控件的显示异常

            string rangString = (string)FindResource("QuickSetting_Range");
            this.ToolTip = rangString + minValue.ToString() + "~" + maxValue.ToString();
        }
    }
}
