/*
 * Groups the loop control tabs and keeps them current: each tab switch relinks the stiffness,
 * position, velocity and torque controls to the shared parameter list. Leaving the Quick Setup tab
 * (index 4) with unapplied changes needs the user's consent. BindQuickGuide must run before that
 * tab is left, and oldSelectInd holds the last accepted tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GaldeVik.QuickSettingGuide
{
  /// <summary>
  /// LoopCtrPage.xaml 的交互逻辑
  /// </summary>
  public partial class LoopCtrPage : Page
  {
    private QuickGuid myQuickGuide;
    private int oldSelectInd = -1;
    private bool isInit = false;
    public LoopCtrPage()
    {
      InitializeComponent();

      // At construction only the stiffness tab is linked, and only if parameters are already
      // loaded; the other tabs wait for the first tab change.
      if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null && App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
      {
        ucStiffPara.ParaLink();
      }
    }

    private void MenuCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // SelectionChanged bubbles up from selectors inside the tabs, so only changes of the tab
      // control itself get past this check.
      if (e.OriginalSource == MenuCtrl)
      {
        isInit = true;

        ucStiffPara.ParaLink();

        DateTime start = DateTime.Now;
        ucPosPara.ParaLink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
        DateTime end = DateTime.Now;
        ucVelPara.Paralink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
        DateTime end1 = DateTime.Now;
        ucTorqPara.Paralink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
        if (MenuCtrl.SelectedIndex == 4)
          myQuickGuide.ParaLink(App.ProtocolUpLayerMan1.paraCtrl);

        if (oldSelectInd == 4 && MenuCtrl.SelectedIndex != 4)
        {
          if (!myQuickGuide.checkApplied())
          {
            var res = ServoControls.ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Warning, Properties.ResourceString.AreYouCloseQuickSetup,ServoControls.EDialogTheme.WARNING, Properties.ResourceString.Yes, Properties.ResourceString.No);

            if (res)
            {
              oldSelectInd = MenuCtrl.SelectedIndex;
              myQuickGuide.ClearAppliedFlag();
            }
            else
              MenuCtrl.SelectedIndex = 4;
          }
        }
        else
          oldSelectInd = MenuCtrl.SelectedIndex;
      }
    }

    //绑定quickGuide
    public void BindQuickGuide(QuickGuid guid)
    {
      myQuickGuide = guid;
      qsFrame.Content = myQuickGuide;
    }

    public void destroyQuickGuide()
    {
      myQuickGuide = null;
    }

    public void refresh()
    {
      ucStiffPara.refresh();
    }

    //绑定刚性调整的窗口
    public void BindStiffnessWindow(MainWindow window)
    {
      ucStiffPara.bindWindowControl(window);
    }
  }
}
