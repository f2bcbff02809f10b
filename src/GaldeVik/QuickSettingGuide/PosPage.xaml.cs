/*
 * Shows the position loop parameters. ParaLink walks the parameter list and binds each parameter
 * whose index it recognizes to its ParaItem, then hides every ParaItem whose isInit is false.
 */
using GaldeVik.Protocol.ParaCtrl;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GaldeVik.QuickSettingGuide
{
  /// <summary>
  /// PosPage.xaml 的交互逻辑
  /// </summary>
  public partial class PosPage : UserControl
  {
    public PosPage()
    {
      InitializeComponent();
    }

    public void ParaLink(List<ParaDef> paraList)
    {
      // Each entry is matched only by its index, so the list order does not decide which control
      // gets which parameter, and indices with no branch here are skipped.
      foreach (var para in paraList)
      {
        if (para.ParaIndex.paraInd == 0x6002)
        {
          this.paraPosKpre.ParaLink(para);
        }
        else if (para.ParaIndex.paraInd == 0x6001)
        {
          this.paraPoKp.ParaLink(para);
        }
        else if (para.ParaIndex.paraInd == 0x600B)
        {
          this.paraPosLagEn.cbValue.Width = 120;
          this.paraPosLagEn.ParaLink(para);
        }
        else if (para.ParaIndex.paraInd == 0x600C)
        {
          this.paraPosLagError.ParaLink(para);
        }
        else if (para.ParaIndex.paraInd == 0x600D)
        {
        }
        else if (para.ParaIndex.paraInd == 0x600E)
        {
        }
        else if (para.ParaIndex.paraInd == 0x600F)
        {
        }
        else if (para.ParaIndex.paraInd == 0x6003)
        {
          this.paraPosTime.ParaLink(para);
        }
        else if (para.ParaIndex.paraInd == 0x6013)
        {
          this.paraPosOtherTime.ParaLink(para);
        }
        else if (para.ParaIndex.paraInd == 0x6004)
        {
          this.paraPoKp2.ParaLink(para);
        }
      }

      //重新初始化窗体位置
      Panel myPanel = (Panel)this.Content;
      UIElementCollection children = myPanel.Children;
      var list = children.Cast<FrameworkElement>().ToList<FrameworkElement>();
      IEnumerable<Control> liControl = list.OfType<Control>();
      foreach (var control in liControl.OfType<ServoControls.ParaItem>())
      {
        if (control.isInit)
          control.Visibility = System.Windows.Visibility.Visible;
        else
          control.Visibility = System.Windows.Visibility.Hidden;        
      }
    }
  }
}
