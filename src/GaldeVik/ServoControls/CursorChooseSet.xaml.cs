/*
 * The panel that picks the channel the two Y cursors measure, one radio button per scope channel.
 * The constructor collects the buttons into rbtn_CursorChSet, indexed by channel. Checking a
 * button invokes CursorChooseSetEvent with that channel's index; the owner enables the buttons of
 * the channels on show and opens and closes the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GaldeVik.ServoControls
{
    /// <summary>
    /// CursorChooseSet.xaml 的交互逻辑
    /// </summary>
    public partial class CursorChooseSet : UserControl
    {
        /// <summary>
        /// Index 0 to 7 is channel CH1 to CH8.
        /// </summary>
        public RadioButton[] rbtn_CursorChSet;

        public delegate void CursorChooseSetHandler(int whichCursorChoose);
        /// <summary>
        /// A public delegate field, as YAxisSet's YAxisSetEvent: the owner attaches with += and
        /// tests it for null.
        /// </summary>
        public CursorChooseSetHandler CursorChooseSetEvent;

        public CursorChooseSet()
        {
            InitializeComponent();

            rbtn_CursorChSet = new RadioButton[] { rbtn_CursorCh0, rbtn_CursorCh1, rbtn_CursorCh2, rbtn_CursorCh3, rbtn_CursorCh4, rbtn_CursorCh5, rbtn_CursorCh6, rbtn_CursorCh7 };
        }

        private void rbtn_CursorCh_Checked(object sender, RoutedEventArgs e)
        {
            int whichCursorChoose = Array.IndexOf(rbtn_CursorChSet, sender);
            if (whichCursorChoose >= 0 && CursorChooseSetEvent != null)
            {
                CursorChooseSetEvent(whichCursorChoose);
            }
        }
    }
}
