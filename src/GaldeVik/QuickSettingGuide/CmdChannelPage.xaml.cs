/*
 * Binds the command channel, control mode, bus, node ID and frame-loss ParaItems to their
 * parameters and switches between the control-mode and bus rows as the channel changes. ParaLink
 * must run first, because it is what hooks the channel's selection handler; until a selection
 * change fires, both rows keep whatever visibility they already had.
 */
using System.Windows.Controls;
using GaldeVik.ServoControls;
using GaldeVik.Protocol;
using GaldeVik.Protocol.ParaCtrl;
using System.Windows;

namespace GaldeVik.QuickSettingGuide
{
    /// <summary>
    /// CmdChannelPage.xaml 的交互逻辑
    /// </summary>
    public partial class CmdChannelPage : Page
    {
        public CmdChannelPage()
        {
            InitializeComponent();
        }

        public void ParaLink(ParaControl paraCtrl)
        {
            foreach (var item in paraCtrl.ParaList)
            {
                if (item.ParaIndex.paraInd == (int)eParaIndex.CmdChannel)
                {
                    paraCmdChannel.ParaLink(item);
                    // Hooked after linking, so the row toggle runs on every later change of the
                    // channel combo.
                    paraCmdChannel.cbValue.SelectionChanged += cbCmdChannel_SelectionChanged;
                }
                else if (item.ParaIndex.paraInd == (int)eParaIndex.CtrlMode)
                {
                    paraCtrlMode.ParaLink(item);
                }
                else if (item.ParaIndex.paraInd == (int)eParaIndex.SelBus)
                {
                    paraSelBus.ParaLink(item);
                    paraSelBus.cbValue.SelectionChanged += cbSelBus_SelectionChanged;
                }
                else if (item.ParaIndex.paraInd == (int)eParaIndex.IDNum)
                {
                    paraNodeID.ParaLink(item);
                }
                else if (item.ParaIndex.paraInd == (int)eParaIndex.FrameLostEn)
                {
                    paraFrameLostEn.ParaLink(item);
                }
            }
        }

        private void cbSelBus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Index 1 shows the bus selector, hides the control mode and then runs the bus handler;
        /// any other index, including -1 when nothing is selected, does the reverse.
        /// </summary>
        private void cbCmdChannel_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if(paraCmdChannel.cbValue.SelectedIndex == 1) // selected index is 1 --> bus communication mode
            {
                paraSelBus.Visibility = Visibility.Visible;
                paraCtrlMode.Visibility = Visibility.Collapsed;
                cbSelBus_SelectionChanged(sender, args);
            } else // control mode visible
            {
                paraSelBus.Visibility = Visibility.Collapsed;
                paraCtrlMode.Visibility = Visibility.Visible;
            }
        }
    }
}
