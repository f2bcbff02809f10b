/*
 * Binds encoder parameters from the controller's list to the page's items by matching each
 * definition's index, then keeps the visible fields in step with the encoder-type choice. ParaLink
 * must run after construction: it links the items, attaches the type combo's SelectionChanged
 * handler and calls that handler once, so the first layout matches the current selection. The
 * handler picks one of three layouts. One shows the polarity count with the single/multi-turn
 * group, one shows the angle with the ABZ group, and the default shows the angle with the
 * single/multi-turn group.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using GaldeVik.Protocol;
using GaldeVik.ServoControls;


namespace GaldeVik.QuickSettingGuide
{
    /// <summary>
    /// EncoderPage.xaml 的交互逻辑
    /// </summary>
    public partial class EncoderPage : Page
    {
        /// <summary>
        /// Controller given to ParaLink; null until the first call.
        /// </summary>
        private ParaControl paraCtrlCp = null;

        public EncoderPage()
        {
            InitializeComponent();
        }

        public void ParaLink(ParaControl paraCtrl)
        {
            paraCtrlCp = paraCtrl;

            // Each definition is tested against fixed indices, and any definition whose index is
            // not listed is ignored. Items are linked in list order, not in page order.
            foreach (var paraDef in paraCtrl.ParaList)
            {
                if (paraDef.ParaIndex.paraInd == 0x2001)
                {
                    paraEncType.ParaLink(paraDef);

                    // The handler is attached only after the type item is linked to its
                    // definition.
                    paraEncType.cbValue.SelectionChanged += cbEncBrand_SelectionChanged;
                    // The handler reads neither sender nor e, so passing null is enough to apply
                    // the layout for the current selection.
                    cbEncBrand_SelectionChanged(this, null);
                }
                else if (paraDef.ParaIndex.paraInd == 0x2101)
                {
                    paraEncErrEn.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x2002)
                {
                    paraEncSnglPls.ParaLink(paraDef);  
                    // Builds the values 11 to 30: the loop stops before 31, so there are 20
                    // entries.
                    List<int> countList = new List<int>();
                    for (int i = 11; i < 31; i++)
                    {
                        countList.Add(i);
                    }

                    this.paraEncSnglPls.SetAdditionList(countList);
                }
                else if (paraDef.ParaIndex.paraInd == 0x2003)
                {
                    paraEncMultPls.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x2004)
                {
                    paraABZEncPls.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x2005)
                {
                    paraFreqDiv.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x2007)
                {
                    paraEncAngle.ParaLink(paraDef);
                }
                else if (paraDef.ParaIndex.paraInd == 0x2008)
                {
                    paraRevlPolarCnt.ParaLink(paraDef);
                }
            }
        }


        /// <summary>
        /// SelectedIndex 4 and 5 have their own layouts, and every other index, including -1 for no
        /// selection, gets the default. For example, index 5 shows paraEncAngle and spABZEnc and
        /// hides the other two. The two groups share one grid cell, and Hidden keeps their space,
        /// so switching does not move the rows around them.
        /// </summary>
        private void cbEncBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (paraEncType.cbValue.SelectedIndex == 4)
            {
                paraRevlPolarCnt.Visibility = System.Windows.Visibility.Visible;
                paraEncAngle.Visibility = System.Windows.Visibility.Hidden;
                spNormalEnc.Visibility = System.Windows.Visibility.Visible;
                spABZEnc.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (paraEncType.cbValue.SelectedIndex == 5)
            {
                paraRevlPolarCnt.Visibility = System.Windows.Visibility.Hidden;
                paraEncAngle.Visibility = System.Windows.Visibility.Visible;
                spNormalEnc.Visibility = System.Windows.Visibility.Hidden;
                spABZEnc.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                paraRevlPolarCnt.Visibility = System.Windows.Visibility.Hidden;
                paraEncAngle.Visibility = System.Windows.Visibility.Visible;
                spNormalEnc.Visibility = System.Windows.Visibility.Visible;
                spABZEnc.Visibility = System.Windows.Visibility.Hidden;
            }
        }
    }
}
