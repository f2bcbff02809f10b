/*
 * One scope channel row: a check box that shows or hides the channel's curve, a colour choice for
 * the curve, and either a combo box of the signals the channel can carry or a fixed label with the
 * signal's name. Every change, whether the user's or the owner's code's, is reported through
 * ChannelHasSet with the row's ChannelIndex and what changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GaldeVik.ServoControls
{
    public enum ChannenEvntType
    {
        None,
        DisplayChanged,
        ColorChanged,
        SwitchChanged,
        DataTypeChanged,
        DataValueChanged
    }

    public class ChannelSetEvent_EventArgs : EventArgs
    {
        public int ChannelIndex;
        public ChannenEvntType EventType;

        public ChannelSetEvent_EventArgs(int channelIndex, ChannenEvntType eventType)
        {
            ChannelIndex = channelIndex;
            EventType = eventType;
        }
    }

    public delegate void ChannelSetEvent(object sender, ChannelSetEvent_EventArgs e);

    /// <summary>
    /// CheckCombox.xaml 的交互逻辑
    /// </summary>
    public partial class CheckCombox : UserControl
    {
        /// <summary>
        /// Set by the owner to the row's position; it is handed back in every ChannelHasSet.
        /// </summary>
        public int ChannelIndex = 0;

        public event ChannelSetEvent ChannelHasSet;

        public CheckCombox()
        {
            InitializeComponent();
        }

        private void RaiseChannelHasSet(ChannenEvntType eventType)
        {
            if (ChannelHasSet != null)
            {
                ChannelHasSet(this, new ChannelSetEvent_EventArgs(ChannelIndex, eventType));
            }
        }

        private void BulletCheckBox1_CheckedChanged(object sender, RoutedEventArgs e)
        {
            RaiseChannelHasSet(ChannenEvntType.DisplayChanged);
        }

        private void ColorCombo_SelectedColorChanged(object sender, EventArgs e)
        {
            RaiseChannelHasSet(ChannenEvntType.ColorChanged);
        }

        /// <summary>
        /// Public so that an owner can detach it while it replaces the combo box's items and attach
        /// it again afterwards.
        /// </summary>
        public void ComboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RaiseChannelHasSet(ChannenEvntType.DataTypeChanged);
        }
    }

    /// <summary>
    /// A combo box of curve colours. SelectedColor follows the chosen item; setting it selects the
    /// matching item, adding the colour to the list when it is not there yet.
    /// </summary>
    public class ColorComboBox : ComboBox
    {
        private static readonly Color[] palette = new Color[]
        {
            Colors.Red, Colors.Blue, Colors.Green, Colors.Orange, Colors.Magenta, Colors.DarkCyan,
            Colors.Brown, Colors.Purple, Colors.Gold, Colors.Gray, Colors.Black
        };

        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorComboBox), new PropertyMetadata(Colors.Black, OnSelectedColorChanged));

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event EventHandler SelectedColorChanged;

        public ColorComboBox()
        {
            foreach (Color c in palette)
            {
                Items.Add(c);
            }
            SelectedItem = SelectedColor;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorComboBox box = (ColorComboBox)d;
            Color newColor = (Color)e.NewValue;
            if (!box.Items.Contains(newColor))
            {
                box.Items.Add(newColor);
            }
            box.SelectedItem = newColor;

            if (box.SelectedColorChanged != null)
            {
                box.SelectedColorChanged(box, EventArgs.Empty);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is Color)
            {
                SelectedColor = (Color)SelectedItem;
            }
        }
    }
}
