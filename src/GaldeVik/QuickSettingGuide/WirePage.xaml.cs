/*
 * Code-behind for the wiring page of the quick setup guide; it only loads the layout defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace GaldeVik.QuickSettingGuide
{
    /// <summary>
    /// WirePage.xaml 的交互逻辑
    /// </summary>
    public partial class WirePage : Page
    {
        public WirePage()
        {
            InitializeComponent();
        }
    }
}
