/*
 * Holds the loop pages in a TabControl. The stiffness page is linked once at construction, when
 * parameters exist. The other three pages are linked again to the shared parameter list each time
 * the user leaves the first tab.
 */
using GaldeVik.GeneralService;
using System.Windows;
using System.Windows.Controls;

namespace GaldeVik.QuickSettingGuide
{
    /// <summary>
    /// LoopCtrlWin.xaml 的交互逻辑
    /// </summary>
    public partial class LoopCtrlWin : Window
    {
        //是否正在处理页面切换
        bool isInit = false;
        int oldSelectInd = -1;

        public LoopCtrlWin()
        {
            InitializeComponent();
            ucStiffPara.bindWindowControl(App.HMILayer.mainWindow);
            if(App.ProtocolUpLayerMan1.paraCtrl.ParaList!=null && App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count >0)
            {
                ucStiffPara.ParaLink();

            }
           
        }


        private void MenuCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged from selectors inside the pages also bubbles here, and comparing
            // indices ignores those events.
            if (isInit)
                return;
            isInit = true;
            if (oldSelectInd != MenuCtrl.SelectedIndex)
            {
                // The pages are linked again only when leaving tab 0. For example, going from tab
                // 0 to tab 2 links them, but going from 2 to 1 does not, and neither does the
                // first change from -1.
                if (oldSelectInd == 0)
                {
                    ucPosPara.ParaLink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
                    ucVelPara.Paralink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
                    ucTorqPara.Paralink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
                }
                oldSelectInd = MenuCtrl.SelectedIndex;
            }
            isInit = false;
        }
    }

   
}
