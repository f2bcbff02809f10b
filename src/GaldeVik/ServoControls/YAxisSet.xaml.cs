/*
 * Keeps an eight-by-four grid of check boxes, where each row is one plotted signal and each column
 * is one Y-axis group, and lets at most one box per row stay checked. The constructor collects the
 * boxes into four column arrays indexed by row, and each Checked handler writes one row across all
 * four arrays. Loaded subscribes to the main window's preview left click and Unloaded removes it.
 * A click outside the visible panel calls SetYAxisGroup, which invokes YAxisSetEvent so the owner
 * can read the arrays, and then hides the panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GaldeVik.ServoControls
{
    // YAxisSet.xaml에 대한 상호 작용 논리
    public partial class YAxisSet : UserControl
    {
        /// <summary>
        /// Each array is one group column and holds eight boxes, index 0 to 7 matching grid rows 0
        /// to 7. A signal's group is the array whose box at that signal's index is checked. The
        /// arrays are public, so code outside this class can read or replace them, and the Checked
        /// handlers always index into whatever these fields hold.
        /// </summary>
        public CheckBox[] yAxis_Group1;
        public CheckBox[] yAxis_Group2;
        public CheckBox[] yAxis_Group3;
        public CheckBox[] yAxis_Group4;
        /// <summary>
        /// The delegate takes no arguments, so a receiver gets no grouping data from the call
        /// itself and must read the public check box arrays.
        /// </summary>
        public delegate void YAxisSetHandler();
        /// <summary>
        /// This is a public delegate field, not an event, so any holder can invoke it directly.
        /// Assigning it with = replaces every handler already attached, while += keeps them.
        /// </summary>
        public YAxisSetHandler YAxisSetEvent;

        public YAxisSet()
        {
            InitializeComponent();

            // This must come after InitializeComponent, since the named check box fields are only
            // set there and would be null before it. The second digit of each name is the row, so
            // cb_UnfiyYAxis13 lands at yAxis_Group2[3].
            yAxis_Group1 = new CheckBox[] { cb_UnfiyYAxis00, cb_UnfiyYAxis01, cb_UnfiyYAxis02, cb_UnfiyYAxis03, cb_UnfiyYAxis04, cb_UnfiyYAxis05, cb_UnfiyYAxis06, cb_UnfiyYAxis07 };
            yAxis_Group2 = new CheckBox[] { cb_UnfiyYAxis10, cb_UnfiyYAxis11, cb_UnfiyYAxis12, cb_UnfiyYAxis13, cb_UnfiyYAxis14, cb_UnfiyYAxis15, cb_UnfiyYAxis16, cb_UnfiyYAxis17 };
            yAxis_Group3 = new CheckBox[] { cb_UnfiyYAxis20, cb_UnfiyYAxis21, cb_UnfiyYAxis22, cb_UnfiyYAxis23, cb_UnfiyYAxis24, cb_UnfiyYAxis25, cb_UnfiyYAxis26, cb_UnfiyYAxis27 };
            yAxis_Group4 = new CheckBox[] { cb_UnfiyYAxis30, cb_UnfiyYAxis31, cb_UnfiyYAxis32, cb_UnfiyYAxis33, cb_UnfiyYAxis34, cb_UnfiyYAxis35, cb_UnfiyYAxis36, cb_UnfiyYAxis37 };
        }

        /// <summary>
        /// The click hook sits on the main window rather than on this control because clicks
        /// outside the panel never reach the panel's own handlers. If App.HMILayer is null, no hook
        /// is added and outside clicks will not close the panel.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.HMILayer != null)
            {
                App.HMILayer.mainWindow.MainWin_PreviewMouseLeftButtonDown += OutsideMouseLeftButtonDown;
            }
        }
        /// <summary>
        /// Removing the handler here matters because the main window's event keeps a reference to
        /// this control while it is subscribed. Without this step, the handler would keep running
        /// after the panel leaves the tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (App.HMILayer != null)
            {
                App.HMILayer.mainWindow.MainWin_PreviewMouseLeftButtonDown -= OutsideMouseLeftButtonDown;
            }
        }
        /// <summary>
        /// Runs for every left press anywhere in the main window, including presses on the panel
        /// itself, because it is a preview handler on the window.
        /// </summary>
        private void OutsideMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // IsMouseOver is true while the pointer is over this control or any of its children,
            // so clicks on the check boxes return here and leave the panel open.
            if (IsMouseOver)
            {
                return;
            }

            // Hiding does not raise Unloaded, so the hook stays attached while the panel is
            // hidden. This check stops every later click in the main window from raising
            // YAxisSetEvent again.
            if (Visibility == Visibility.Visible)
            {
                SetYAxisGroup();
            }

            // Hidden still reserves the panel's layout space, unlike Collapsed, and the control
            // stays loaded and keeps its check states for the next time it is shown.
            Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Public, so the owner can also raise the notification directly without an outside click.
        /// </summary>
        public void SetYAxisGroup()
        {
            // When no handler is attached, the call does nothing.
            if(YAxisSetEvent != null)
            {
                YAxisSetEvent();
            }
        }

        /// Group1
        private void cb_UnfiyYAxis00_Checked(object sender, RoutedEventArgs e)
        {
            // Checking box (row 0, group 1) re-sets that same box to true, which is already its
            // value and so raises nothing. It then clears row 0 in the other three groups, which
            // raises Unchecked rather than Checked, so these handlers never call each other. Only
            // Checked is wired, so unchecking a box leaves its row with no group.
            yAxis_Group1[0].IsChecked = true;
            yAxis_Group2[0].IsChecked = false;
            yAxis_Group3[0].IsChecked = false;
            yAxis_Group4[0].IsChecked = false;
        }
        private void cb_UnfiyYAxis01_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[1].IsChecked = true;
            yAxis_Group2[1].IsChecked = false;
            yAxis_Group3[1].IsChecked = false;
            yAxis_Group4[1].IsChecked = false;
        }
        private void cb_UnfiyYAxis02_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[2].IsChecked = true;
            yAxis_Group2[2].IsChecked = false;
            yAxis_Group3[2].IsChecked = false;
            yAxis_Group4[2].IsChecked = false;
        }
        private void cb_UnfiyYAxis03_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[3].IsChecked = true;
            yAxis_Group2[3].IsChecked = false;
            yAxis_Group3[3].IsChecked = false;
            yAxis_Group4[3].IsChecked = false;
        }
        private void cb_UnfiyYAxis04_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[4].IsChecked = true;
            yAxis_Group2[4].IsChecked = false;
            yAxis_Group3[4].IsChecked = false;
            yAxis_Group4[4].IsChecked = false;
        }
        private void cb_UnfiyYAxis05_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[5].IsChecked = true;
            yAxis_Group2[5].IsChecked = false;
            yAxis_Group3[5].IsChecked = false;
            yAxis_Group4[5].IsChecked = false;
        }
        private void cb_UnfiyYAxis06_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[6].IsChecked = true;
            yAxis_Group2[6].IsChecked = false;
            yAxis_Group3[6].IsChecked = false;
            yAxis_Group4[6].IsChecked = false;
        }
        private void cb_UnfiyYAxis07_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[7].IsChecked = true;
            yAxis_Group2[7].IsChecked = false;
            yAxis_Group3[7].IsChecked = false;
            yAxis_Group4[7].IsChecked = false;
        }

        /// Group2
        private void cb_UnfiyYAxis10_Checked(object sender, RoutedEventArgs e)
        {
            // Same pattern for group 2. For example, checking cb_UnfiyYAxis10 sets yAxis_Group2[0]
            // and clears index 0 in groups 1, 3 and 4.
            yAxis_Group1[0].IsChecked = false;
            yAxis_Group2[0].IsChecked = true;
            yAxis_Group3[0].IsChecked = false;
            yAxis_Group4[0].IsChecked = false;
        }
        private void cb_UnfiyYAxis11_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[1].IsChecked = false;
            yAxis_Group2[1].IsChecked = true;
            yAxis_Group3[1].IsChecked = false;
            yAxis_Group4[1].IsChecked = false;
        }
        private void cb_UnfiyYAxis12_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[2].IsChecked = false;
            yAxis_Group2[2].IsChecked = true;
            yAxis_Group3[2].IsChecked = false;
            yAxis_Group4[2].IsChecked = false;
        }
        private void cb_UnfiyYAxis13_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[3].IsChecked = false;
            yAxis_Group2[3].IsChecked = true;
            yAxis_Group3[3].IsChecked = false;
            yAxis_Group4[3].IsChecked = false;
        }
        private void cb_UnfiyYAxis14_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[4].IsChecked = false;
            yAxis_Group2[4].IsChecked = true;
            yAxis_Group3[4].IsChecked = false;
            yAxis_Group4[4].IsChecked = false;
        }
        private void cb_UnfiyYAxis15_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[5].IsChecked = false;
            yAxis_Group2[5].IsChecked = true;
            yAxis_Group3[5].IsChecked = false;
            yAxis_Group4[5].IsChecked = false;
        }
        private void cb_UnfiyYAxis16_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[6].IsChecked = false;
            yAxis_Group2[6].IsChecked = true;
            yAxis_Group3[6].IsChecked = false;
            yAxis_Group4[6].IsChecked = false;
        }
        private void cb_UnfiyYAxis17_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[7].IsChecked = false;
            yAxis_Group2[7].IsChecked = true;
            yAxis_Group3[7].IsChecked = false;
            yAxis_Group4[7].IsChecked = false;
        }

        /// Group3
        private void cb_UnfiyYAxis20_Checked(object sender, RoutedEventArgs e)
        {
            // Group 3 version. For example, checking cb_UnfiyYAxis21 sets yAxis_Group3[1] and
            // clears yAxis_Group1[1], yAxis_Group2[1] and yAxis_Group4[1].
            yAxis_Group1[0].IsChecked = false;
            yAxis_Group2[0].IsChecked = false;
            yAxis_Group3[0].IsChecked = true;
            yAxis_Group4[0].IsChecked = false;
        }
        private void cb_UnfiyYAxis21_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[1].IsChecked = false;
            yAxis_Group2[1].IsChecked = false;
            yAxis_Group3[1].IsChecked = true;
            yAxis_Group4[1].IsChecked = false;
        }
        private void cb_UnfiyYAxis22_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[2].IsChecked = false;
            yAxis_Group2[2].IsChecked = false;
            yAxis_Group3[2].IsChecked = true;
            yAxis_Group4[2].IsChecked = false;
        }
        private void cb_UnfiyYAxis23_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[3].IsChecked = false;
            yAxis_Group2[3].IsChecked = false;
            yAxis_Group3[3].IsChecked = true;
            yAxis_Group4[3].IsChecked = false;
        }
        private void cb_UnfiyYAxis24_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[4].IsChecked = false;
            yAxis_Group2[4].IsChecked = false;
            yAxis_Group3[4].IsChecked = true;
            yAxis_Group4[4].IsChecked = false;
        }
        private void cb_UnfiyYAxis25_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[5].IsChecked = false;
            yAxis_Group2[5].IsChecked = false;
            yAxis_Group3[5].IsChecked = true;
            yAxis_Group4[5].IsChecked = false;
        }
        private void cb_UnfiyYAxis26_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[6].IsChecked = false;
            yAxis_Group2[6].IsChecked = false;
            yAxis_Group3[6].IsChecked = true;
            yAxis_Group4[6].IsChecked = false;
        }
        private void cb_UnfiyYAxis27_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[7].IsChecked = false;
            yAxis_Group2[7].IsChecked = false;
            yAxis_Group3[7].IsChecked = true;
            yAxis_Group4[7].IsChecked = false;
        }

        /// Group4
        private void cb_UnfiyYAxis30_Checked(object sender, RoutedEventArgs e)
        {
            // Group 4 version. Each handler hardcodes its own row index, so adding a signal row
            // needs a new box in each array and a new handler for each group.
            yAxis_Group1[0].IsChecked = false;
            yAxis_Group2[0].IsChecked = false;
            yAxis_Group3[0].IsChecked = false;
            yAxis_Group4[0].IsChecked = true;
        }
        private void cb_UnfiyYAxis31_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[1].IsChecked = false;
            yAxis_Group2[1].IsChecked = false;
            yAxis_Group3[1].IsChecked = false;
            yAxis_Group4[1].IsChecked = true;
        }
        private void cb_UnfiyYAxis32_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[2].IsChecked = false;
            yAxis_Group2[2].IsChecked = false;
            yAxis_Group3[2].IsChecked = false;
            yAxis_Group4[2].IsChecked = true;
        }
        private void cb_UnfiyYAxis33_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[3].IsChecked = false;
            yAxis_Group2[3].IsChecked = false;
            yAxis_Group3[3].IsChecked = false;
            yAxis_Group4[3].IsChecked = true;
        }
        private void cb_UnfiyYAxis34_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[4].IsChecked = false;
            yAxis_Group2[4].IsChecked = false;
            yAxis_Group3[4].IsChecked = false;
            yAxis_Group4[4].IsChecked = true;
        }
        private void cb_UnfiyYAxis35_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[5].IsChecked = false;
            yAxis_Group2[5].IsChecked = false;
            yAxis_Group3[5].IsChecked = false;
            yAxis_Group4[5].IsChecked = true;
        }
        private void cb_UnfiyYAxis36_Checked(object sender, RoutedEventArgs e)
        {
            yAxis_Group1[6].IsChecked = false;
            yAxis_Group2[6].IsChecked = false;
            yAxis_Group3[6].IsChecked = false;
            yAxis_Group4[6].IsChecked = true;
        }
        private void cb_UnfiyYAxis37_Checked(object sender, RoutedEventArgs e)
        {
            // Last row: index 7 is the highest valid index in the eight-element arrays.
            yAxis_Group1[7].IsChecked = false;
            yAxis_Group2[7].IsChecked = false;
            yAxis_Group3[7].IsChecked = false;
            yAxis_Group4[7].IsChecked = true;
        }

    }
}
