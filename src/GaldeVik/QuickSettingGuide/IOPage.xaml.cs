/*
 * Connects the digital input, digital output and emergency parameter items to entries in the
 * controller's parameter list. ParaLink walks the list once and matches by index: 0x7001 to 0x7005
 * go to inputs 1 to 5, 0x7006 goes to the emergency item, and 0x7101 to 0x7104 go to outputs 1 to
 * 4. The page has no view logic of its own.
 */
using System.Windows.Controls;
using GaldeVik.Protocol;

namespace GaldeVik.QuickSettingGuide
{
    /// <summary>
    /// IOPage.xaml 的交互逻辑
    /// </summary>
    public partial class IOPage : Page
    {
        /// <summary>
        /// Controller given to ParaLink; null before the first call.
        /// </summary>
        private ParaControl paraCtrlCp = null;

        public IOPage()
        {
            InitializeComponent();
        }

        public void ParaLink(ParaControl paraCtrl)
        {
            paraCtrlCp = paraCtrl;

            // Entries with any other index are skipped. An item whose index never appears in the
            // list stays unlinked.
            foreach (var paraDef in paraCtrl.ParaList)
            {
                if (paraDef.ParaIndex.paraInd == 0x7001)
                {
                    paraDI1.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x7002)
                {
                    paraDI2.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x7003)
                {
                    paraDI3.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x7004)
                {
                    paraDI4.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x7005)
                {
                    paraDI5.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x7006)
                {
                    paraEmergency.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x7101)
                {
                    paraDO1.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x7102)
                {
                    paraDO2.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x7103)
                {
                    paraDO3.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x7104)
                {
                    paraDO4.ParaLink(paraDef);
                }
            }
        }

    }
}
