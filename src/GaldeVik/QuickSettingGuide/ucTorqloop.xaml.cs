/*
 * Binds the torque-loop ParaItems to the matching parameters in a list and hides those left
 * unbound. Each list entry is matched on its parameter index; after the loop, any ParaItem still
 * reporting isInit false is collapsed, so the page shows only linked parameters.
 */
using GaldeVik.Protocol.ParaCtrl;
using GaldeVik.ServoControls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GaldeVik.QuickSettingGuide
{
    /// <summary>
    /// ucTorqloop.xaml 的交互逻辑
    /// </summary>
    public partial class ucTorqloop : UserControl
    {
        public ucTorqloop()
        {
            InitializeComponent();
        }
        public void Paralink(List<ParaDef> paraList)
        {
            foreach(var item in paraList)
            {
                // The TorqCtrl entry is passed over without binding anything.
                if (item.ParaIndex.paraInd == (int) eParaIndex.TorqCtrl)
                {
                    continue;
                } else if (item.ParaIndex.paraInd == (int) eParaIndex.TC_Gn13_ItVelFreq)
                {
                    paraTorqKp.ParaLink(item);
                } else if (item.ParaIndex.paraInd == (int) eParaIndex.TC_Gn14_ItVelTi)
                {
                    paraTorqTi.ParaLink(item);
                } else if (item.ParaIndex.paraInd == (int)eParaIndex.TC_IncLim_Max)
                {
                    paraTorqSetMax.ParaLink(item);
                }
                else if (item.ParaIndex.paraInd == (int)eParaIndex.TC_IncLim_Min)
                {
                    paraTorqSetMin.ParaLink(item);
                }
                else if (item.ParaIndex.paraInd == (int)eParaIndex.TC_IncLim_Max)
                {
                    paraTime1.ParaLink(item);
                }
                else if (item.ParaIndex.paraInd == (int)eParaIndex.TC_IncLim_Min)
                {
                    paraTime2.ParaLink(item);
                }
            }

            // Assumes the content is a Panel whose children are all FrameworkElements; only its
            // direct children are checked, so a ParaItem nested deeper would never be hidden.
            var panel = (Panel)this.Content;
            var children = panel.Children;
            var childList = children.Cast<FrameworkElement>().ToList();
            var controls = childList.OfType<Control>();

            foreach (var item in controls.OfType<ParaItem>())
            {
                if(item.isInit == false)
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
