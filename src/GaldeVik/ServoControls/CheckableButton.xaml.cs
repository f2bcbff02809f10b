/*
 * A button that keeps a checked state of its own. IsChecked is a plain bool that only the owner's
 * code sets; the button shows PressedImage while it is checked or held down and UnPressedImage
 * otherwise (paths from the application root, e.g. "Images/legacy/Run_On.png"). A button with no
 * images shows its Content, with a darker background while checked or held down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GaldeVik.ServoControls
{
    /// <summary>
    /// CheckableButton.xaml 的交互逻辑
    /// </summary>
    public partial class CheckableButton : Button
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(CheckableButton), new PropertyMetadata(false, OnImageChanged));

        public static readonly DependencyProperty PressedImageProperty =
            DependencyProperty.Register("PressedImage", typeof(string), typeof(CheckableButton), new PropertyMetadata(null, OnImageChanged));

        public static readonly DependencyProperty UnPressedImageProperty =
            DependencyProperty.Register("UnPressedImage", typeof(string), typeof(CheckableButton), new PropertyMetadata(null, OnImageChanged));

        /// <summary>
        /// The image the template shows now, chosen by UpdateStateImage.
        /// </summary>
        public static readonly DependencyProperty StateImageProperty =
            DependencyProperty.Register("StateImage", typeof(ImageSource), typeof(CheckableButton), new PropertyMetadata(null));

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public string PressedImage
        {
            get { return (string)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }

        public string UnPressedImage
        {
            get { return (string)GetValue(UnPressedImageProperty); }
            set { SetValue(UnPressedImageProperty, value); }
        }

        public ImageSource StateImage
        {
            get { return (ImageSource)GetValue(StateImageProperty); }
            set { SetValue(StateImageProperty, value); }
        }

        public CheckableButton()
        {
            InitializeComponent();
        }

        private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CheckableButton)d).UpdateStateImage();
        }

        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);
            UpdateStateImage();
        }

        private void UpdateStateImage()
        {
            string path = (IsChecked || IsPressed) ? PressedImage : UnPressedImage;
            StateImage = string.IsNullOrEmpty(path) ? null : new BitmapImage(new Uri("pack://application:,,,/" + path));
        }

        /// <summary>
        /// Button marks the left press and release as handled, which would keep the MouseDown and
        /// MouseUp handlers the owners attach (jog, emergency stop) from running. The button still
        /// presses, captures the mouse and raises Click; the events then go on to those handlers.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = false;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            e.Handled = false;
        }
    }
}
