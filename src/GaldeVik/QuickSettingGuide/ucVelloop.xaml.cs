/*
 * Binds the speed-loop ParaItems for speed limits, lag and overflow checks, reference and feedback
 * filters and inertia to their parameters, then collapses the ones no parameter reached. Each
 * entry of the list is matched on its parameter index against a fixed set of items. Paralink
 * should run once the list is loaded, because items without a matching entry stay hidden
 * afterwards.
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
    /// ucVelloop.xaml 的交互逻辑
    /// </summary>
    public partial class ucVelloop : UserControl
    {
        public ucVelloop()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The list is walked once and its order does not matter, since every index maps to a
        /// separate item; entries with any other index are ignored.
        /// </summary>
        public void Paralink(List<ParaDef> paraList)
        {
            foreach (var item in paraList)
            {
                if (item.ParaIndex.paraInd == (int) eParaIndex.VelCtrl_VFF_SpeedMax)
                {
                    paraSpeedMax.ParaLink(item);
                }else if (item.ParaIndex.paraInd == (int) eParaIndex.VelCtrl_VFF_SpeedMin)
                {
                    paraSpeedMin.ParaLink(item);
                }else if(item.ParaIndex.paraInd == (int) eParaIndex.VelCtrl_ABS_MotSpeed)
                {
                    paraMotorMax.ParaLink(item);
                }else if(item.ParaIndex.paraInd == (int) eParaIndex.VC_VelLag_Threshold)
                {
                    paraVelLagThresh.ParaLink(item);
                }else if(item.ParaIndex.paraInd == (int) eParaIndex.VC_VelLag_ErrorFilterTime)
                {
                    paraVelLagErrorFilterTime.ParaLink(item);
                }else if(item.ParaIndex.paraInd == (int) eParaIndex.VC_VelLag_Enable)
                {
                    // The combo box of this item is widened before binding, unlike the other items
                    // on the page.
                    paraVelFlowCheck.cbValue.Width = 120;
                    paraVelFlowCheck.ParaLink(item);
                }else if(item.ParaIndex.paraInd == (int) eParaIndex.VC_VelOver_Threshold)
                {
                    paraVelOverflowThresh.ParaLink(item);
                }else if(item.ParaIndex.paraInd == (int) eParaIndex.VC_VelOver_FilterTime)
                {
                    paraVelOverflowFilter.ParaLink(item);
                }else if(item.ParaIndex.paraInd == (int) eParaIndex.VC_Fil_SpeedFF)
                {
                    paraRefFilter1.ParaLink(item);
                }else if(item.ParaIndex.paraInd == (int) eParaIndex.VC_Fil_FC_SpeedFF)
                {
                    paraCutFreq1.ParaLink(item);
                }else if(item.ParaIndex.paraInd == (int) eParaIndex.VC_FIL_SpeedFB)
                {
                    paraRefFilter2.ParaLink(item);
                }else if(item.ParaIndex.paraInd == (int) eParaIndex.VC_Fil_FC_SpeedFB)
                {
                    paraCutFreq2.ParaLink(item);
                }else if(item.ParaIndex.paraInd == (int) eParaIndex.VC_PosLag_Enable)
                {
                    paraPosLagEn.ParaLink(item);
                }else if(item.ParaIndex.paraInd == (int) eParaIndex.VC_PosLag_ErrorFilter)
                {
                    paraPosLagError.ParaLink(item);
                }else if(item.ParaIndex.paraInd == (int) eParaIndex.VC_InertiaIDRatio)
                {
                    paraInertia.ParaLink(item);
                }
            }
            // Same hiding pass as the torque page: each direct child ParaItem whose isInit is
            // still false is collapsed; the cast throws if the content is not a Panel or a child
            // is not a FrameworkElement.
            var panel = (Panel)this.Content;
            var children = panel.Children;
            var childList = children.Cast<FrameworkElement>().ToList();
            var controls = childList.OfType<Control>();

            foreach (var item in controls.OfType<ParaItem>())
            {
                if (item.isInit == false)
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
