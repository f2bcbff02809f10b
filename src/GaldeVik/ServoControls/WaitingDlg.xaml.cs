/*
 * A window whose code only loads its markup, twelve gray bars and a prompt line.
 */
using System.Windows;
using System.Windows.Controls;

namespace GaldeVik.ServoControls
{
    /// <summary>
    /// Interaction logic for WaitingDlg.xaml
    /// </summary>
    public partial class WaitingDlg : Window
    {

        public WaitingDlg()
        {
            InitializeComponent();
        }
    }
}
