/*
 * One digit of a multi-digit value (notch frequency, width, depth, suppression frequency or
 * gain), shown in the read-only box value between an up and a down button. The buttons change
 * nothing themselves: they raise IncreaseClick and DecreaseClick, and the owner works out the new
 * value from all its digits, checks it, writes it and puts the digits back into the boxes.
 */
using System.Windows;
using System.Windows.Controls;

namespace GaldeVik.ServoControls
{
    /// <summary>
    /// VibrationTextboxButtonItem.xaml 的交互逻辑
    /// </summary>
    public partial class VibrationTextboxButtonItem : UserControl
    {
        public static readonly RoutedEvent IncreaseClickEvent =
            EventManager.RegisterRoutedEvent("IncreaseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VibrationTextboxButtonItem));

        public static readonly RoutedEvent DecreaseClickEvent =
            EventManager.RegisterRoutedEvent("DecreaseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VibrationTextboxButtonItem));

        public event RoutedEventHandler IncreaseClick
        {
            add { AddHandler(IncreaseClickEvent, value); }
            remove { RemoveHandler(IncreaseClickEvent, value); }
        }

        public event RoutedEventHandler DecreaseClick
        {
            add { AddHandler(DecreaseClickEvent, value); }
            remove { RemoveHandler(DecreaseClickEvent, value); }
        }

        public VibrationTextboxButtonItem()
        {
            InitializeComponent();
        }

        private void btnIncrease_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(IncreaseClickEvent, this));
        }

        private void btnDecrease_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(DecreaseClickEvent, this));
        }
    }
}
