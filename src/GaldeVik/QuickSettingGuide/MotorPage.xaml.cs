/*
 * Binds motor, brake and direction parameters from the controller's named members to the page's
 * items and keeps dependent parts of the page in step with selections. ParaLink links every item
 * through InitValue, attaches four SelectionChanged handlers and then calls three of them once, so
 * the diagrams and optional groups match the loaded values. A brand change updates the comment
 * index that the motor-type list uses and relinks that list. A new motor type makes the controller
 * update the motor parameters, and then every item is relinked. Which brake diagram is shown
 * depends on both the timing choice and the UI language.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GaldeVik.Protocol;

using static GaldeVik.GeneralService.ConfigurationProcess;
using System.Diagnostics;

namespace GaldeVik.QuickSettingGuide
{
    /// <summary>
    /// MotorPage.xaml 的交互逻辑
    /// </summary>
    public partial class MotorPage : Page
    {
        private ParaControl paraCtrlCp = null;
        /// <summary>
        /// Last motor-type index acted on. It starts at -1, so the first selection at 0 or above
        /// always counts as a change.
        /// </summary>
        private Int32 oldSelectInd = -1;

        public MotorPage()
        {
            InitializeComponent();
        }

        public void ParaLink(ParaControl paraCtrl)
        {
            paraCtrlCp = paraCtrl;
            List<ParaCtrl.ParaDef> paraDefs = paraCtrl.ParaList;
            paraMotorBrand.cbValue.Width = 150;
            paraMotorTypeID.cbValue.Width = 150;
            // Linking runs before any handler is attached, so selection changes raised while
            // linking are not handled. The explicit calls below set the initial state instead.
            InitValue();
            paraMotorBrand.cbValue.SelectionChanged += cb_MotorBrand_SelectionChanged;
            paraMotorTypeID.cbValue.SelectionChanged += cb_MotorType_SelectionChanged;
            paraBrakeSeqT.cbValue.SelectionChanged += cbValue_BrakeSeqTChanged; ;
            paraMotorDir.cbValue.SelectionChanged += cbValueMotorDir_SelectionChanged;
            // The motor-type handler is not called here, so oldSelectInd stays -1 until the first
            // type selection event.
            cb_MotorBrand_SelectionChanged(this, null);
            cbValue_BrakeSeqTChanged(this, null);
            cbValueMotorDir_SelectionChanged(this, null);
        }

        /// <summary>
        /// The brand is linked first because its integer value becomes the comment index. That
        /// index must be passed to paraMotorTypeID before the type item itself is linked.
        /// </summary>
        private void InitValue()
        {
            paraMotorBrand.ParaLink(paraCtrlCp.MotorBrand);

            UInt16 commentInd = (UInt16)paraMotorBrand.GetIntValue();
            paraMotorTypeID.SetCommentInd(commentInd);
            paraMotorTypeID.ParaLink(paraCtrlCp.motorType);
            paraBrakeODelay.ParaLink(paraCtrlCp.ParaBrakeODelay);
            paraBrakeNDelay.ParaLink(paraCtrlCp.ParaBrakeNDelay);
            paraBrakeSeqT.ParaLink(paraCtrlCp.ParaBreakTiming);
            paraMotorRPM.ParaLink(paraCtrlCp.MotorRSpeed);
            paraMotorRPMMax.ParaLink(paraCtrlCp.MotorMaxSpeed);
            paraMotorKW.ParaLink(paraCtrlCp.MotorRP);
            paraMotorTorq.ParaLink(paraCtrlCp.MotorTn);
            paraMotorCrrnt.ParaLink(paraCtrlCp.MotorRC);
            paraMotorStaticCrrnt.ParaLink(paraCtrlCp.MotorStaticCurr);
            paraDInCrrnt.ParaLink(paraCtrlCp.MotorDI);
            paraQInCrrnt.ParaLink(paraCtrlCp.MotorQI);
            paraInertia.ParaLink(paraCtrlCp.MotorInertia);
            paraMotorKe.ParaLink(paraCtrlCp.MotorKe);
            paraPolarCnt.ParaLink(paraCtrlCp.MotorPolePairs);
            paraMotorDir.ParaLink(paraCtrlCp.MotorDir);
            paraMotorResistor.ParaLink(paraCtrlCp.MotorResistorS);
        }


        /// <summary>
        /// Shows exactly one of four brake-sequence images. The test is whether the selected item's
        /// text starts with "0", and en-US picks the images whose names end in 1. For example, text
        /// starting with "0" under en-US shows only ImgBrakePosSeq1. The cast requires the combo's
        /// items to be ComboBoxItem objects.
        /// </summary>
        private void cbValue_BrakeSeqTChanged(object sender, SelectionChangedEventArgs e)
        {
            if (paraBrakeSeqT.cbValue.SelectedValue == null) return;
            if (((ComboBoxItem)paraBrakeSeqT.cbValue.SelectedValue).Content.ToString().StartsWith("0"))
            {
                //先断开刹车，再使能驱动器
                if (ConfigurationSoftware.Language == "en-US")
                {
                    this.ImgBrakePosSeq.Visibility = System.Windows.Visibility.Collapsed;
                    this.ImgBrakeNedSeq.Visibility = System.Windows.Visibility.Collapsed;
                    this.ImgBrakePosSeq1.Visibility = System.Windows.Visibility.Visible;
                    this.ImgBrakeNedSeq1.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.ImgBrakePosSeq.Visibility = System.Windows.Visibility.Visible;
                    this.ImgBrakeNedSeq.Visibility = System.Windows.Visibility.Collapsed;
                    this.ImgBrakePosSeq1.Visibility = System.Windows.Visibility.Collapsed;
                    this.ImgBrakeNedSeq1.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                //先断开驱动器，再断开刹车
                if (ConfigurationSoftware.Language == "en-US")
                {
                    this.ImgBrakePosSeq.Visibility = System.Windows.Visibility.Collapsed;
                    this.ImgBrakeNedSeq.Visibility = System.Windows.Visibility.Collapsed;
                    this.ImgBrakePosSeq1.Visibility = System.Windows.Visibility.Collapsed;
                    this.ImgBrakeNedSeq1.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.ImgBrakePosSeq.Visibility = System.Windows.Visibility.Collapsed;
                    this.ImgBrakeNedSeq.Visibility = System.Windows.Visibility.Visible;
                    this.ImgBrakePosSeq1.Visibility = System.Windows.Visibility.Collapsed;
                    this.ImgBrakeNedSeq1.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Index 0 shows ImgMotorDir and any higher index shows ImgMotorDirAnti. Both images share
        /// one grid cell and use Hidden, so the space stays reserved. With no selection, the images
        /// keep their previous state.
        /// </summary>
        private void cbValueMotorDir_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (paraMotorDir.cbValue.SelectedIndex < 0) return;

            if (paraMotorDir.cbValue.SelectedIndex == 0)
            {
                ImgMotorDir.Visibility = Visibility.Visible;
                ImgMotorDirAnti.Visibility = Visibility.Hidden;
            }
            else
            {
                ImgMotorDir.Visibility = Visibility.Hidden;
                ImgMotorDirAnti.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// Any brand index above 0 collapses the extra current, DQ and polarity groups, which
        /// removes their space. Index 0 and -1 show them. The type list is rebuilt only when the
        /// brand's value differs from the controller's stored index. For example, a stored 1 and a
        /// new value of 3 store 3 and relink; choosing 3 again does nothing.
        /// </summary>
        private void cb_MotorBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (paraMotorBrand.cbValue.SelectedIndex > 0)
            {
                spExtCrrnt.Visibility = Visibility.Collapsed;
                spExtDQ.Visibility = Visibility.Collapsed;
                spExtPolar.Visibility = Visibility.Collapsed;
            }
            else
            {
                spExtCrrnt.Visibility = Visibility.Visible;
                spExtDQ.Visibility = Visibility.Visible;
                spExtPolar.Visibility = Visibility.Visible;
            }

            UInt16 commentInd = (UInt16)paraMotorBrand.GetIntValue();
            if (commentInd != paraCtrlCp.MotorTypeCommentIndex)
            {
                paraCtrlCp.MotorTypeCommentIndex = commentInd;
                paraMotorTypeID.SetCommentInd(commentInd);
                // Relinks with the new comment index already set, so the motor-type choices follow
                // the brand.
                paraMotorTypeID.ParaLink();
            }
        }

        private void cb_MotorType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the -1 that a combo reports while it has no selection.
            if (paraMotorTypeID.cbValue.SelectedIndex <= -1) return;
            if (paraMotorTypeID.cbValue.SelectedIndex != oldSelectInd)
            {
                // Recorded before UpdateMotorPara and InitValue run. InitValue relinks
                // paraMotorTypeID, and if that raises this event again with the same index,
                // nothing is repeated.
                oldSelectInd = paraMotorTypeID.cbValue.SelectedIndex;
                // The controller updates the motor parameters first. InitValue then relinks every
                // item, so each shows the updated values.
                paraCtrlCp.UpdateMotorPara();
                InitValue();
                Debug.WriteLine(paraMotorTypeID.cbValue.SelectedIndex.ToString() + " ");
            }
        }

    }
}
