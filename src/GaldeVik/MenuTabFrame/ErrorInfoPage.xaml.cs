/*
 * The alarm page: one grid shows the alarms the drive reports now and one the alarm history, both
 * bound to the alarm controller's own collections, which it fills on the UI thread.
 * ClearHistoryErrorList empties the history through that controller; ErrorInfoTabCtrl calls it.
 */
using System.Windows.Controls;

namespace GaldeVik.MenuTabFrame
{
    /// <summary>
    /// ErrorInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorInfoPage : Page
    {
        public ErrorInfoPage()
        {
            InitializeComponent();
            dgCurError.ItemsSource = App.ProtocolUpLayerMan1.errCtrl.errorComCtrl.errorMemberCollection;
            dgHistoryError.ItemsSource = App.ProtocolUpLayerMan1.errCtrl.errorComCtrl.historyErrorCollection;
        }

        public void ClearHistoryErrorList()
        {
            App.ProtocolUpLayerMan1.errCtrl.errorComCtrl.ClearErrorHistory();
        }
    }
}
