/*
 * Hosts a single GainAdjustTabCtrl, created with the page, centred inside the page's frame. The
 * page's public methods pass parameter refresh, general refresh and the periodic status tick
 * straight to that control, so callers drive the tuning controls only through this page.
 */
using System.Windows;
using System.Windows.Threading;

using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using GaldeVik.GeneralService;
using GaldeVik.GainAdjust;
using GaldeVik.ServoControls;
using GaldeVik.Properties;
using GaldeVik.Protocol;
using GaldeVik.Communication;
using GaldeVik.MenuTabFrame;
using ZedGraph;

namespace GaldeVik.GainAdjust
{
    /// <summary>
    /// GainAdjustMainPage.xaml 的交互逻辑
    /// </summary>
    public partial class GainAdjustMainPage : Page
    {

        /// <summary>
        /// Created once per page, so every forwarded call reaches the same control instance.
        /// </summary>
        GainAdjustTabCtrl gainAdjustPageCtrl = new GainAdjustTabCtrl();

        public GainAdjustMainPage()
        {
            InitializeComponent();

            prjFrame.Content = gainAdjustPageCtrl;
            gainAdjustPageCtrl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            gainAdjustPageCtrl.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        }

        public void RefreashParaList()
        {
            gainAdjustPageCtrl.RefreashParaList();
        }

        public void Refresh()
        {
            gainAdjustPageCtrl.Refresh();
        }

        internal void TimerTick(StatusRead statusreader)
        {
            gainAdjustPageCtrl.TimerTick(statusreader);
        }

    }
}
