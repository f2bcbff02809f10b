/*
 * Lets a logged-in technician read and change a servo drive's tuning settings from one page:
 * tuning mode, inertia ratio, stiffness, two notch filters, mid- and low-frequency assist, and
 * vibration detection. Values arrive as a parameter list from the shared protocol layer, and
 * ParaLink spreads each one across radio buttons, check boxes, text boxes or rows of single-digit
 * controls. The digit handlers rebuild a number from those digits, step it by the digit's place
 * value, check its range, write it through paraSingleCtrl and only then redraw the digits. Three
 * places write the same IsEnabled flags: the link start and close events, and TimerTick, which
 * re-applies the login and connection rule each time it is called. The original* fields hold the
 * last valid text of the free-entry boxes so that a rejected entry can be put back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using GaldeVik.GainAdjust;
using GaldeVik.Protocol.ParaCtrl;
using GaldeVik.Protocol;
using GaldeVik.GeneralService;
using GaldeVik.ServoControls;
using GaldeVik.QuickSettingGuide;
using GaldeVik.MenuTabFrame;
using System.Windows.Input;
using GaldeVik.Properties;

namespace GaldeVik.GainAdjust
{
    /// <summary>
    /// GainAdjustTabCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class GainAdjustTabCtrl : Page
    {
        private bool forwardFlag = false;
        private bool backFlag = false;
        private bool repeatFlag = false;
        /// <summary>
        /// Mode number 0 to 5 that ModeSetting last sent to the drive. It is public and is only
        /// overwritten when one of rbt0 to rbt5 is checked, so it keeps its old value otherwise.
        /// </summary>
        public int modeIndex;
        public bool switchFlag = false;

        /// <summary>
        /// Parameter service shared by the whole application, taken from App.ProtocolUpLayerMan1 in
        /// the constructor. Every single-parameter write on this page goes through its
        /// paraSingleCtrl, and bulk reads go through ReadMultiParameters.
        /// </summary>
        private ParaControl myparaControl;
        private CommandSend mycmdSendCtrl;
        /// <summary>
        /// Status reader whose Enable flag TimerTick checks to decide whether the notch frequency
        /// digits may be edited.
        /// </summary>
        private StatusRead mystatReadCtrl;             
        private ParaCtrl.ParaDef curPara;
        private List<StiffnessInfo> xStiff;
        private MainWindow mycontrolWindow;
        /// <summary>
        /// The gain dialog last opened; its deferred EEPROM save runs on this page's tick.
        /// </summary>
        private SetDialog dialog1;

        private bool repeatPos = true;
        private List<string> lists = new List<string>();

        public Action<ParaCtrl.ParaDef> ValueChangeSucess;

        private Summary mySummary;
        private ParameterPage parameterPage;

        /// <summary>
        /// Last adjust text seen as an integer from 0 to 5000 while the mouse moved over the box.
        /// The inertia handlers put it back when they reject an entry, and it stays null until
        /// adjust_MouseMove first records a value.
        /// </summary>
        private string originalText3;
        /// <summary>
        /// Last bx4_1 text seen as an integer from 0 to 31; the stiffness handlers restore it on
        /// rejection.
        /// </summary>
        private string originalText1;
        /// <summary>
        /// Last deThreshold text seen as a number from 0.2 to 100; the threshold handlers restore
        /// it on rejection.
        /// </summary>
        private string originalText2;

        /// <summary>
        /// Digit strings ParaLink built from the last parameter list, already padded so that each
        /// character maps to one digit control. The width strings hold two integer digits followed
        /// by two hundredths digits.
        /// </summary>
        private string FirstNotochFreValue = "";
        private string FirstNotochWidthValue = "";
        private string FirstNotochDepthValue = "";
        private string SecondNotochFreValue = "";
        private string SecondNotochWidthValue = "";
        private string SecondNotochDepthValue = "";
        /// <summary>
        /// Low-frequency value from index 25109 as four characters, three integer digits and one
        /// tenths digit, one for each of lowvb1 to lowvb4.
        /// </summary>
        private string LowFrequency = "";

        private bool closing = false;

        private bool canWrite = false;

        /// <summary>
        /// Picks up the shared parameter, command and status services before anything else.
        /// ParaLink below sets IsChecked on radio buttons and check boxes, and their Checked
        /// handlers from the XAML call myparaControl straight away, so it must already be assigned.
        /// </summary>
        public GainAdjustTabCtrl()
        {
            InitializeComponent();
            myparaControl = App.ProtocolUpLayerMan1.paraCtrl;
            mycmdSendCtrl = App.ProtocolUpLayerMan1.cmdSendCtrl;
            mystatReadCtrl = App.ProtocolUpLayerMan1.statReadCtrl;

            // A null or empty list is skipped, leaving the controls with their XAML defaults until
            // a later RefreashParaList call fills them.
            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null && App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
            {
                ParaLink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
            }

            // All editing controls start disabled whatever the link state is; ConnectedEvent turns
            // them on when the link starts, and TimerTick does so when the user is logged in and
            // the link is up.
            writeIntertia.IsEnabled = false;
            jian.IsEnabled = false;
            plus.IsEnabled = false;
            btn_4.IsEnabled = false;
            adjust.IsEnabled = false;
            write.IsEnabled = false;
            rbt0.IsEnabled = false;
            rbt1.IsEnabled = false;
            rbt2.IsEnabled = false;
            rbt3.IsEnabled = false;
            rbt4.IsEnabled = false;
            rbt5.IsEnabled = false;
            rad3.IsEnabled = false;
            bx3_1.IsEnabled = false;
            bx3_2.IsEnabled = false;
            bx4_1.IsEnabled = false;
            lowswitch.IsEnabled = false;
            lowvb1.IsEnabled = false;
            lowvb2.IsEnabled = false;
            lowvb3.IsEnabled = false;
            lowvb4.IsEnabled = false;
            importFre1.IsEnabled = false;
            importFre2.IsEnabled = false;
            importFre3.IsEnabled = false;
            FirstFre1.IsEnabled = false;
            FirstFre2.IsEnabled = false;
            FirstFre3.IsEnabled = false;
            FirstFre4.IsEnabled = false;
            FirstWidth1.IsEnabled = false;
            FirstWidth2.IsEnabled = false;
            FirstWidth3.IsEnabled = false;
            FirstWidth4.IsEnabled = false;
            FirstDepth1.IsEnabled = false;
            FirstDepth2.IsEnabled = false;
            FirstDepth3.IsEnabled = false;
            SecondFre1.IsEnabled = false;
            SecondFre2.IsEnabled = false;
            SecondFre3.IsEnabled = false;
            SecondFre4.IsEnabled = false;
            SecondWidth1.IsEnabled = false;
            SecondWidth2.IsEnabled = false;
            SecondWidth3.IsEnabled = false;
            SecondWidth4.IsEnabled = false;
            SecondDepth1.IsEnabled = false;
            SecondDepth2.IsEnabled = false;
            SecondDepth3.IsEnabled = false;
            mediumswitch.IsEnabled = false;
            MediumFre1.IsEnabled = false;
            MediumFre2.IsEnabled = false;
            MediumFre3.IsEnabled = false;
            MediumFre4.IsEnabled = false;
            MediumGain1.IsEnabled = false;
            MediumGain2.IsEnabled = false;
            MediumGain3.IsEnabled = false;
            MediumGain4.IsEnabled = false;
            deThreshold.IsEnabled = false;
            test_de.IsEnabled = false;
            test_in.IsEnabled = false;
            vbtest.IsEnabled = false;
            upload.IsEnabled = false;
            refreshpara.IsEnabled = false;

            TipValue();
        }

        public void TipValue()
        {
        }

        /// <summary>
        /// Re-applies whatever parameter list the protocol layer currently holds. upload_Click
        /// calls it after ReadMultiParameters so that the page shows the freshly read values; a
        /// null or empty list changes nothing.
        /// </summary>
        public void RefreashParaList()
        {
            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null && App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
            {
                ParaLink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);
            }               
        }

        /// <summary>
        /// Walks the list once and routes each entry by its numeric index to the controls that show
        /// it. Entries with other indices are ignored, and a later entry with the same index
        /// overwrites an earlier one. Numbers are padded to the count of digit controls and split
        /// into single characters, and switch values are matched on the text before the first ':'.
        /// </summary>
        public void ParaLink(List<ParaCtrl.ParaDef> paraList)
        {                   
            foreach (var item in paraList)
            {
                //mondeAdjust
                if (item.ParaIndex.paraInd == 25601)
                {
                    // Only the text before the first ':' is compared, so a value of the form
                    // '3:...' selects rbt3. Without a ':' the prefix stays empty and no radio
                    // button changes.
                    int pos = item.ParaValue.IndexOf(':');
                    string mondeValue = "";
                    if (pos == -1) { }
                    else
                    {
                        mondeValue = item.ParaValue.Substring(0, pos);
                    }

                    // Setting IsChecked raises the button's Checked event, which runs ModeSetting
                    // and sends the mode to the drive. WPF raises it only when the button was not
                    // already checked, so reloading an unchanged mode sends nothing.
                    if (mondeValue == "0")
                    {
                        rbt0.IsChecked = true;
                    }
                    else if (mondeValue == "1")
                    {
                        rbt1.IsChecked = true;
                    }
                    else if (mondeValue == "2")
                    {
                        rbt2.IsChecked = true;
                    }
                    else if (mondeValue == "3")
                    {
                        rbt3.IsChecked = true;
                    }
                    else if (mondeValue == "4")
                    {
                        rbt4.IsChecked = true;
                    }
                    else if (mondeValue == "5")
                    {
                        rbt5.IsChecked = true;
                    }
                }
                else if (item.ParaIndex.paraInd == 25348)
                {
                    // The value must be exactly '1' to check rad3; any other text clears it. A
                    // change of state runs rad3_Checked or rad3_Unchecked, which write the inertia
                    // switch to the drive.
                    if (item.ParaValue == "1")
                    {
                        rad3.IsChecked = true;
                    }
                    else
                    {
                        rad3.IsChecked = false;
                    }
                }
                else if (item.ParaIndex.paraInd == 25351)
                    bx3_1.Text = item.ParaValue;
                else if (item.ParaIndex.paraInd == 25345)
                {
                    // Index 25345 fills both the read-back box bx3_2 and the editable adjust box,
                    // so after a load the two show the same value.
                    bx3_2.Text = item.ParaValue;
                    adjust.Text = item.ParaValue;
                }
                else if (item.ParaIndex.paraInd == 25346)
                    bx4_1.Text = item.ParaValue;
                else if (item.ParaIndex.paraInd == 16644)
                {
                    // Vibration detection counts as on only when the prefix before ':' is '3', the
                    // same value vbtest_Checked writes. Any other prefix, including none, clears
                    // vbtest and runs vbtest_UnChecked if it was checked.
                    int pos = item.ParaValue.IndexOf(':');
                    string mextype = "";
                    if (pos == -1) { }
                    else
                    {
                        mextype = item.ParaValue.Substring(0, pos);
                    }

                    if (mextype == "3")
                        vbtest.IsChecked = true;
                    else
                        vbtest.IsChecked = false;
                }
                else if (item.ParaIndex.paraInd == 16643)
                    deThreshold.Text = item.ParaValue;
                else if(item.ParaIndex.paraInd == 16647)
                {
                    // Left-padding to four characters gives one digit per control: a value of
                    // '800' becomes '0800' and shows 0, 8, 0, 0. A value longer than four
                    // characters keeps its length, and only its first four characters are shown.
                    FirstNotochFreValue = item.ParaValue;

                    if (FirstNotochFreValue.Length != 4)
                    {
                        FirstNotochFreValue = FirstNotochFreValue.PadLeft(4, '0');
                    }

                    FirstFre1.value.Text = FirstNotochFreValue[0].ToString();
                    FirstFre2.value.Text = FirstNotochFreValue[1].ToString();
                    FirstFre3.value.Text = FirstNotochFreValue[2].ToString();
                    FirstFre4.value.Text = FirstNotochFreValue[3].ToString();
                }
                else if(item.ParaIndex.paraInd == 16648)
                {
                    // The width goes through a double and back to two decimals so that the integer
                    // and fraction parts can be split at '.'. For example '2.5' becomes '2.50',
                    // part1 '2' is padded to '02', part2 stays '50', and the digits show 0, 2, 5,
                    // 0.
                    FirstNotochWidthValue = Convert.ToDouble(item.ParaValue).ToString("F2");
                    if (FirstNotochWidthValue.Contains('.'))
                    {
                        string[] parts = FirstNotochWidthValue.Split('.');
                        string part1 = parts[0];
                        string part2 = parts[1];

                        // 如果不足两位整数部分，左侧补零
                        if (part1.Length != 2)
                        {
                            part1 = part1.PadLeft(2, '0');
                        }

                        // 如果不足两位小数部分，右侧补零
                        if (part2.Length != 2)
                        {
                            part2 = part2.PadRight(2, '0');
                        }

                        // 返回格式化后的四位数
                        FirstNotochWidthValue = part1 + part2;

                        FirstWidth1.value.Text = FirstNotochWidthValue[0].ToString();
                        FirstWidth2.value.Text = FirstNotochWidthValue[1].ToString();
                        FirstWidth3.value.Text = FirstNotochWidthValue[2].ToString();
                        FirstWidth4.value.Text = FirstNotochWidthValue[3].ToString();
                    }
                    else
                    {
                        // Reached when the formatted text has no '.'. If the integer text is not
                        // already two characters, it is padded to two, and the two fraction digits
                        // are shown as 0.
                        if (FirstNotochWidthValue.Length != 2)
                        {
                            FirstNotochWidthValue = FirstNotochWidthValue.PadLeft(2, '0');

                            FirstWidth1.value.Text = FirstNotochWidthValue[0].ToString();
                            FirstWidth2.value.Text = FirstNotochWidthValue[1].ToString();
                            FirstWidth3.value.Text = "0";
                            FirstWidth4.value.Text = "0";
                        }
                    }
                }
                else if(item.ParaIndex.paraInd == 16649)
                {
                    // Depth uses three digit controls, so '5' is padded to '005' and shows 0, 0,
                    // 5.
                    FirstNotochDepthValue = item.ParaValue;

                    if (FirstNotochDepthValue.Length != 3)
                    {
                        FirstNotochDepthValue = FirstNotochDepthValue.PadLeft(3, '0');
                    }

                    FirstDepth1.value.Text = FirstNotochDepthValue[0].ToString();
                    FirstDepth2.value.Text = FirstNotochDepthValue[1].ToString();
                    FirstDepth3.value.Text = FirstNotochDepthValue[2].ToString();
                }
                else if (item.ParaIndex.paraInd == 16650)
                {
                    SecondNotochFreValue = item.ParaValue;

                    if (SecondNotochFreValue.Length != 4)
                    {
                        SecondNotochFreValue = SecondNotochFreValue.PadLeft(4, '0');
                    }

                    SecondFre1.value.Text = SecondNotochFreValue[0].ToString();
                    SecondFre2.value.Text = SecondNotochFreValue[1].ToString();
                    SecondFre3.value.Text = SecondNotochFreValue[2].ToString();
                    SecondFre4.value.Text = SecondNotochFreValue[3].ToString();
                }
                else if (item.ParaIndex.paraInd == 16651)
                {
                    // Same split as the first notch width: '12.3' becomes '12.30', part1 '12' and
                    // part2 '30', and the digits show 1, 2, 3, 0.
                    SecondNotochWidthValue = Convert.ToDouble(item.ParaValue).ToString("F2");

                    if (SecondNotochWidthValue.Contains('.'))
                    {
                        string[] parts = SecondNotochWidthValue.Split('.');
                        string part1 = parts[0];
                        string part2 = parts[1];

                        // 如果不足两位整数部分，左侧补零
                        if (part1.Length != 2)
                        {
                            part1 = part1.PadLeft(2, '0');
                        }

                        // 如果不足两位小数部分，右侧补零
                        if (part2.Length != 2)
                        {
                            part2 = part2.PadRight(2, '0');
                        }

                        // 返回格式化后的四位数
                        SecondNotochWidthValue = part1 + part2;
                    }
                    else
                    {
                        // Without a '.', the whole text is padded to four characters and all four
                        // digits are taken from it, so every path here ends at the same four
                        // assignments below.
                        if (SecondNotochWidthValue.Length != 4)
                        {
                            SecondNotochWidthValue = SecondNotochWidthValue.PadLeft(4, '0');
                        }
                    }

                    SecondWidth1.value.Text = SecondNotochWidthValue[0].ToString();
                    SecondWidth2.value.Text = SecondNotochWidthValue[1].ToString();
                    SecondWidth3.value.Text = SecondNotochWidthValue[2].ToString();
                    SecondWidth4.value.Text = SecondNotochWidthValue[3].ToString();
                }
                else if (item.ParaIndex.paraInd == 16652)
                {
                    // Three-character padding as for the first notch depth: '40' shows as 0, 4, 0.
                    SecondNotochDepthValue = item.ParaValue;

                    if (SecondNotochDepthValue.Length != 3)
                    {
                        SecondNotochDepthValue = SecondNotochDepthValue.PadLeft(3, '0');
                    }

                    SecondDepth1.value.Text = SecondNotochDepthValue[0].ToString();
                    SecondDepth2.value.Text = SecondNotochDepthValue[1].ToString();
                    SecondDepth3.value.Text = SecondNotochDepthValue[2].ToString();
                }
                else if (item.ParaIndex.paraInd == 20745)
                {
                    // Mid-frequency assist counts as on only for the prefix '2', the value
                    // mediumswitch_Checked writes. Changing mediumswitch here runs its Checked or
                    // Unchecked handler, which writes the switch back.
                    int pos = item.ParaValue.IndexOf(':');
                    string midType = "";
                    if (pos == -1) { }
                    else
                    {
                        midType = item.ParaValue.Substring(0, pos);
                    }

                    if (midType == "2")
                        mediumswitch.IsChecked = true;
                    else
                        mediumswitch.IsChecked = false;
                }
                else if (item.ParaIndex.paraInd == 20746)
                {
                    // Padded to four digits for MediumFre1 to MediumFre4: '150' shows as 0, 1, 5,
                    // 0.
                    string midFreValue = item.ParaValue;

                    if (midFreValue.Length != 4)
                    {
                        midFreValue = midFreValue.PadLeft(4, '0');
                    }

                    MediumFre1.value.Text = midFreValue[0].ToString();
                    MediumFre2.value.Text = midFreValue[1].ToString();
                    MediumFre3.value.Text = midFreValue[2].ToString();
                    MediumFre4.value.Text = midFreValue[3].ToString();
                }
                else if (item.ParaIndex.paraInd == 20748)
                {
                    // Gain digits follow the same rule: '80' shows as 0, 0, 8, 0.
                    string midGainValue = item.ParaValue;

                    if (midGainValue.Length != 4)
                    {
                        midGainValue = midGainValue.PadLeft(4, '0');
                    }

                    MediumGain1.value.Text = midGainValue[0].ToString();
                    MediumGain2.value.Text = midGainValue[1].ToString();
                    MediumGain3.value.Text = midGainValue[2].ToString();
                    MediumGain4.value.Text = midGainValue[3].ToString();
                }
                else if (item.ParaIndex.paraInd == 25109)
                {
                    // Formatted to one decimal so that the tenths can be split off: '12.5' gives
                    // part1 '12', padded to '012', and part2 '5', so lowvb1 to lowvb4 show 0, 1,
                    // 2, 5. A value of 250 gives '250.0' and shows 2, 5, 0, 0.
                    LowFrequency = Convert.ToDouble(item.ParaValue).ToString("F1");
                    if (LowFrequency.Contains('.'))
                    {
                        string[] parts = LowFrequency.Split('.');
                        string part1 = parts[0];
                        string part2 = parts[1];

                        // 如果不足三位整数部分，左侧补零
                        if (part1.Length != 3)
                        {
                            part1 = part1.PadLeft(3, '0');
                        }

                        // 返回格式化后的四位数
                        LowFrequency = part1 + part2;
                    }
                    else
                    {
                        // Without a '.', the text is padded to four characters and its last
                        // character lands in the tenths control.
                        if (LowFrequency.Length != 4)
                        {
                            LowFrequency = LowFrequency.PadLeft(4, '0');
                        }
                    }           

                    lowvb1.value.Text = LowFrequency[0].ToString();
                    lowvb2.value.Text = LowFrequency[1].ToString();
                    lowvb3.value.Text = LowFrequency[2].ToString();
                    lowvb4.value.Text = LowFrequency[3].ToString();                 
                }
                else if (item.ParaIndex.paraInd == 25104)
                {
                    // Low-frequency assist is on only for the prefix '2', matching what
                    // lowswitch_Checked writes; changing lowswitch here runs that handler.
                    int pos = item.ParaValue.IndexOf(':');
                    string lowSwitch = "";
                    if (pos == -1)
                    { }
                    else
                    {
                        lowSwitch = item.ParaValue.Substring(0, pos);
                    }

                    if (lowSwitch == "2")
                        lowswitch.IsChecked = true;
                    else
                        lowswitch.IsChecked = false;
                }
            }
        }

       

        public void Refresh()
        {

        }

        #region 参数读取相关
        private void JogSettingPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ModalDialog1 notification = new ModalDialog1();
            notification.ShowDialog();
        }

        /// <summary>
        /// Subscribes to the communication layer's start and close events each time the page is
        /// loaded, so the enabled state follows the link while the page is shown.
        /// </summary>
        private void GainAdjustTabCtrl_loaded(object sender, RoutedEventArgs e)
        {
            App.CommLayer.ComLayerStartEventHdl += new EventHandler(ConnectedEvent);
            App.CommLayer.ComLayerCloseEventHdl += new EventHandler(DisconnectedEvent);
            mycontrolWindow = App.HMILayer.mainWindow;
        }

        // Do something when disconnected to the target
        private void DisconnectedEvent(object sender, EventArgs e)
        {
            // BeginInvoke queues the changes onto the page's dispatcher thread, so the event may
            // be raised on any thread without touching controls from it. The list matches the one
            // in the constructor: every editing control is disabled.
            this.Dispatcher.BeginInvoke(new Action(() => {
                writeIntertia.IsEnabled = false;
                jian.IsEnabled = false;
                plus.IsEnabled = false;
                btn_4.IsEnabled = false;
                adjust.IsEnabled = false;
                write.IsEnabled = false;
                rbt0.IsEnabled = false;
                rbt1.IsEnabled = false;
                rbt2.IsEnabled = false;
                rbt3.IsEnabled = false;
                rbt4.IsEnabled = false;
                rbt5.IsEnabled = false;
                rad3.IsEnabled = false;
                bx3_1.IsEnabled = false;
                bx3_2.IsEnabled = false;
                bx4_1.IsEnabled = false;
                lowswitch.IsEnabled = false;
                lowvb1.IsEnabled = false;
                lowvb2.IsEnabled = false;
                lowvb3.IsEnabled = false;
                lowvb4.IsEnabled = false;
                importFre1.IsEnabled = false;
                importFre2.IsEnabled = false;
                importFre3.IsEnabled = false;
                FirstFre1.IsEnabled = false;
                FirstFre2.IsEnabled = false;
                FirstFre3.IsEnabled = false;
                FirstFre4.IsEnabled = false;
                FirstWidth1.IsEnabled = false;
                FirstWidth2.IsEnabled = false;
                FirstWidth3.IsEnabled = false;
                FirstWidth4.IsEnabled = false;
                FirstDepth1.IsEnabled = false;
                FirstDepth2.IsEnabled = false;
                FirstDepth3.IsEnabled = false;
                SecondFre1.IsEnabled = false;
                SecondFre2.IsEnabled = false;
                SecondFre3.IsEnabled = false;
                SecondFre4.IsEnabled = false;
                SecondWidth1.IsEnabled = false;
                SecondWidth2.IsEnabled = false;
                SecondWidth3.IsEnabled = false;
                SecondWidth4.IsEnabled = false;
                SecondDepth1.IsEnabled = false;
                SecondDepth2.IsEnabled = false;
                SecondDepth3.IsEnabled = false;
                mediumswitch.IsEnabled = false;
                MediumFre1.IsEnabled = false;
                MediumFre2.IsEnabled = false;
                MediumFre3.IsEnabled = false;
                MediumFre4.IsEnabled = false;
                MediumGain1.IsEnabled = false;
                MediumGain2.IsEnabled = false;
                MediumGain3.IsEnabled = false;
                MediumGain4.IsEnabled = false;
                deThreshold.IsEnabled = false;
                test_de.IsEnabled = false;
                test_in.IsEnabled = false;
                vbtest.IsEnabled = false;
                upload.IsEnabled = false;
                refreshpara.IsEnabled = false;
            }));
        }

        private void ConnectedEvent(object sender, EventArgs e)
        {
            // Queued onto the dispatcher for the same reason as in DisconnectedEvent. It enables
            // the editing controls when the link starts without looking at the login state;
            // TimerTick applies the login rule on its next call.
            this.Dispatcher.BeginInvoke(new Action(() => {
                writeIntertia.IsEnabled = true;
                jian.IsEnabled = true;
                plus.IsEnabled = true;
                btn_4.IsEnabled = true;
                adjust.IsEnabled = true;
                write.IsEnabled = true;
                rbt0.IsEnabled = true;
                rbt1.IsEnabled = true;
                rbt2.IsEnabled = true;
                rbt3.IsEnabled = true;
                rbt4.IsEnabled = true;
                rbt5.IsEnabled = true;
                rad3.IsEnabled = true;
                bx3_1.IsEnabled = true;
                bx3_1.IsEnabled = true;
                bx4_1.IsEnabled = true;
                lowswitch.IsEnabled = true;
                lowvb1.IsEnabled = true;
                lowvb2.IsEnabled = true;
                lowvb3.IsEnabled = true;
                lowvb4.IsEnabled = true;
                importFre1.IsEnabled = true;
                importFre2.IsEnabled = true;
                importFre3.IsEnabled = true;
                FirstFre1.IsEnabled = true;
                FirstFre2.IsEnabled = true;
                FirstFre3.IsEnabled = true;
                FirstFre4.IsEnabled = true;
                FirstWidth1.IsEnabled = true;
                FirstWidth2.IsEnabled = true;
                FirstWidth3.IsEnabled = true;
                FirstWidth4.IsEnabled = true;
                FirstDepth1.IsEnabled = true;
                FirstDepth2.IsEnabled = true;
                FirstDepth3.IsEnabled = true;
                SecondFre1.IsEnabled = true;
                SecondFre2.IsEnabled = true;
                SecondFre3.IsEnabled = true;
                SecondFre4.IsEnabled = true;
                SecondWidth1.IsEnabled = true;
                SecondWidth2.IsEnabled = true;
                SecondWidth3.IsEnabled = true;
                SecondWidth4.IsEnabled = true;
                SecondDepth1.IsEnabled = true;
                SecondDepth2.IsEnabled = true;
                SecondDepth3.IsEnabled = true;
                mediumswitch.IsEnabled = true;
                MediumFre1.IsEnabled = true;
                MediumFre2.IsEnabled = true;
                MediumFre3.IsEnabled = true;
                MediumFre4.IsEnabled = true;
                MediumGain1.IsEnabled = true;
                MediumGain2.IsEnabled = true;
                MediumGain3.IsEnabled = true;
                MediumGain4.IsEnabled = true;
                deThreshold.IsEnabled = true;
                test_de.IsEnabled = true;
                test_in.IsEnabled = true;
                vbtest.IsEnabled = true;
                upload.IsEnabled = true;
                refreshpara.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Bulk-reads the parameters from the drive unless the sampling channel is running, then
        /// opens SetDialog. Any exception, from the read or from the dialog, is caught and dropped
        /// without a message.
        /// </summary>
        private void btn_4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (App.ProtocolUpLayerMan1.channelCtrl.IsSampling)
                {
                    // A bulk read is not started while sampling runs; the user is told to stop
                    // sampling first.
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.FirstStopAndThenUpload, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                }
                else
                {
                    bool paraFlag = true;
                    // The read is requested with true and null, and its result is kept in
                    // paraFlag; the dialog below opens whichever way the read went.
                    paraFlag = myparaControl.ReadMultiParameters(true, null);
                }

                //读参数
                dialog1 = new SetDialog();
                // The dialog opens in both branches, including when sampling blocked the read, and
                // ShowDialog blocks until it is closed.
                dialog1.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region 状态读取
        /// <summary>
        /// Runs for every radio button's Checked event, including those raised by ParaLink. The
        /// buttons share one parent, so at most one is checked at a time and the chain of ifs
        /// leaves modeIndex at that button's number, which is then sent to the drive.
        /// </summary>
        private void ModeSetting(object sender, RoutedEventArgs e)
        {
            try
            {
                //设置增益调整模式
                if ((bool)rbt0.IsChecked)
                {
                    modeIndex = 0;
                }
                if ((bool)rbt1.IsChecked)
                {
                    modeIndex = 1;
                }
                if ((bool)rbt2.IsChecked)
                {
                    modeIndex = 2;
                }
                if ((bool)rbt3.IsChecked)
                {
                    modeIndex = 3;
                }
                if ((bool)rbt4.IsChecked)
                {
                    modeIndex = 4;
                }
                if ((bool)rbt5.IsChecked)
                {
                    modeIndex = 5;
                }

                // Example: checking rbt4 leaves modeIndex at 4 and sends 4.
                myparaControl.paraSingleCtrl.SetServoTuneMode(modeIndex);
            }
            catch (Exception)
            {
                // The cast of IsChecked to bool throws if it is null, and any exception from the
                // write lands here too; the handler then ends silently, and modeIndex may already
                // hold the new number.
                return;//don't process anything
            }
        }

        /// <summary>
        /// Called with a fresh status snapshot and applies two rules in order. First the drive's
        /// Enable flag locks or unlocks the notch digits; then login and connection turn the other
        /// controls on or off, and the not-logged-in or disconnected branch also disables the notch
        /// digits, overriding the first rule.
        /// </summary>
        public void TimerTick(StatusRead shStat)
        {
            if (dialog1 != null)
                dialog1.TimerTick();
            // With Enable set, only the frequency digits of both notches are disabled; the width
            // and depth digits keep whatever state they had.
            if (mystatReadCtrl.Enable)//can not move
            {
                FirstFre1.IsEnabled = false;
                FirstFre2.IsEnabled = false;
                FirstFre3.IsEnabled = false;
                FirstFre4.IsEnabled = false;
                SecondFre1.IsEnabled = false;
                SecondFre2.IsEnabled = false;
                SecondFre3.IsEnabled = false;
                SecondFre4.IsEnabled = false;
            }
            else
            {
                // With Enable clear, the frequency, width and depth digits of both notches are all
                // enabled; the login check below can still turn them off.
                FirstFre1.IsEnabled = true;
                FirstFre2.IsEnabled = true;
                FirstFre3.IsEnabled = true;
                FirstFre4.IsEnabled = true;
                FirstWidth1.IsEnabled = true;
                FirstWidth2.IsEnabled = true;
                FirstWidth3.IsEnabled = true;
                FirstWidth4.IsEnabled = true;
                FirstDepth1.IsEnabled = true;
                FirstDepth2.IsEnabled = true;
                FirstDepth3.IsEnabled = true;
                SecondFre1.IsEnabled = true;
                SecondFre2.IsEnabled = true;
                SecondFre3.IsEnabled = true;
                SecondFre4.IsEnabled = true;
                SecondWidth1.IsEnabled = true;
                SecondWidth2.IsEnabled = true;
                SecondWidth3.IsEnabled = true;
                SecondWidth4.IsEnabled = true;
                SecondDepth1.IsEnabled = true;
                SecondDepth2.IsEnabled = true;
                SecondDepth3.IsEnabled = true;
            }

            // if has login to our device and has connected to our driver, can adjust them
            if (GlobalPara.HasLogin == true && App.CommLayer.IsConnect)
            {
                // This branch does not touch the notch digits, so their state comes from the
                // Enable rule above.
                writeIntertia.IsEnabled = true;
                jian.IsEnabled = true;
                plus.IsEnabled = true;
                btn_4.IsEnabled = true;
                adjust.IsEnabled = true;
                write.IsEnabled = true;
                rbt0.IsEnabled = true;
                rbt1.IsEnabled = true;
                rbt2.IsEnabled = true;
                rbt3.IsEnabled = true;
                rbt4.IsEnabled = true;
                rbt5.IsEnabled = true;
                rad3.IsEnabled = true;
                bx3_1.IsEnabled = true;
                bx3_1.IsEnabled = true;
                bx4_1.IsEnabled = true;

                // bx3_1 is overwritten with the drive's inertia ratio on every call, so a value
                // typed there lasts only until the next call; WriteIntertia_Click reads it at
                // click time. vibFre1 and vibFre2 show the two detected vibration frequencies, and
                // importFre1_Click and importFre3_Click read vibFre1.
                bx3_1.Text = shStat.ShowInteriaRatio.ToString();
                vibFre1.Text = shStat.ShowFrequency1.ToString();
                vibFre2.Text = shStat.ShowFrequency2.ToString();

                lowswitch.IsEnabled = true;
                lowvb1.IsEnabled = true;
                lowvb2.IsEnabled = true;
                lowvb3.IsEnabled = true;
                lowvb4.IsEnabled = true;
                importFre1.IsEnabled = true;
                importFre2.IsEnabled = true;
                importFre3.IsEnabled = true;
                mediumswitch.IsEnabled = true;
                MediumFre1.IsEnabled = true;
                MediumFre2.IsEnabled = true;
                MediumFre3.IsEnabled = true;
                MediumFre4.IsEnabled = true;
                MediumGain1.IsEnabled = true;
                MediumGain2.IsEnabled = true;
                MediumGain3.IsEnabled = true;
                MediumGain4.IsEnabled = true;
                deThreshold.IsEnabled = true;
                test_de.IsEnabled = true;
                test_in.IsEnabled = true;
                vbtest.IsEnabled = true;
                upload.IsEnabled = true;
                refreshpara.IsEnabled = true;
            }
            else if (GlobalPara.HasLogin == false || !App.CommLayer.IsConnect)
            {
                // Reached when the user is not logged in or the link is down; every control,
                // including all notch digits and bx3_2, is disabled.
                writeIntertia.IsEnabled = false;
                jian.IsEnabled = false;
                plus.IsEnabled = false;
                btn_4.IsEnabled = false;
                adjust.IsEnabled = false;
                write.IsEnabled = false;
                rbt0.IsEnabled = false;
                rbt1.IsEnabled = false;
                rbt2.IsEnabled = false;
                rbt3.IsEnabled = false;
                rbt4.IsEnabled = false;
                rbt5.IsEnabled = false;
                rad3.IsEnabled = false;
                bx3_1.IsEnabled = false;
                bx3_2.IsEnabled = false;
                bx4_1.IsEnabled = false;
                lowswitch.IsEnabled = false;
                lowvb1.IsEnabled = false;
                lowvb2.IsEnabled = false;
                lowvb3.IsEnabled = false;
                lowvb4.IsEnabled = false;
                importFre1.IsEnabled = false;
                importFre2.IsEnabled = false;
                importFre3.IsEnabled = false;
                FirstFre1.IsEnabled = false;
                FirstFre2.IsEnabled = false;
                FirstFre3.IsEnabled = false;
                FirstFre4.IsEnabled = false;
                FirstWidth1.IsEnabled = false;
                FirstWidth2.IsEnabled = false;
                FirstWidth3.IsEnabled = false;
                FirstWidth4.IsEnabled = false;
                FirstDepth1.IsEnabled = false;
                FirstDepth2.IsEnabled = false;
                FirstDepth3.IsEnabled = false;
                SecondFre1.IsEnabled = false;
                SecondFre2.IsEnabled = false;
                SecondFre3.IsEnabled = false;
                SecondFre4.IsEnabled = false;
                SecondWidth1.IsEnabled = false;
                SecondWidth2.IsEnabled = false;
                SecondWidth3.IsEnabled = false;
                SecondWidth4.IsEnabled = false;
                SecondDepth1.IsEnabled = false;
                SecondDepth2.IsEnabled = false;
                SecondDepth3.IsEnabled = false;
                mediumswitch.IsEnabled = false;
                MediumFre1.IsEnabled = false;
                MediumFre2.IsEnabled = false;
                MediumFre3.IsEnabled = false;
                MediumFre4.IsEnabled = false;
                MediumGain1.IsEnabled = false;
                MediumGain2.IsEnabled = false;
                MediumGain3.IsEnabled = false;
                MediumGain4.IsEnabled = false;
                deThreshold.IsEnabled = false;
                test_de.IsEnabled = false;
                test_in.IsEnabled = false;
                vbtest.IsEnabled = false;
                upload.IsEnabled = false;
                refreshpara.IsEnabled = false;
            }
        }
        #endregion

        #region 惯量的修改
        /// <summary>
        /// Sends 1 to the inertia switch when rad3 becomes checked, whether by the user or by
        /// ParaLink. An exception is shown in a plain message box rather than in the modal dialog
        /// used elsewhere on the page.
        /// </summary>
        private void rad3_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                int wholeInertiaSwitch = 1;
                Boolean flag = true;
                string strInertiaValue = "";
                bool IsTrue = true;
                if (rad3.IsChecked == true)
                {
                    IsTrue = myparaControl.paraSingleCtrl.SetServoInteriaSwitch(wholeInertiaSwitch);
                }
            }

            catch (Exception error)
            {
                System.Windows.MessageBox.Show(error.Message, "Error");
            }
        }

        /// <summary>
        /// Sends 0 to the inertia switch when rad3 is cleared, again also when ParaLink clears it.
        /// </summary>
        private void rad3_Unchecked(object sender, RoutedEventArgs e)
        {
            int wholeInertiaSwitch = 0;

            if (rad3.IsChecked == false)
            {
                myparaControl.paraSingleCtrl.SetServoInteriaSwitch(wholeInertiaSwitch);
            }
        }

        /// <summary>
        /// Records the last acceptable adjust text while the mouse moves over the box, an integer
        /// from 0 to 5000. The inertia handlers restore this value when they reject an entry.
        /// </summary>
        private void adjust_MouseMove(object sender, MouseEventArgs e)
        {
            int result;
            bool Isnumerica;

            Isnumerica = int.TryParse(adjust.Text, out result);

            // TryParse is checked first, so the Convert.ToInt32 calls only see text that already
            // parsed; '5001', '-1' or '12.5' leave the stored value as it was.
            if (Isnumerica && Convert.ToInt32(adjust.Text) <= 5000 && Convert.ToInt32(adjust.Text) >= 0)
                originalText3 = adjust.Text;
        }

        /// <summary>
        /// Writes the inertia ratio typed in bx3_1, reads the ratio back and reports the result in
        /// a dialog.
        /// </summary>
        private void WriteIntertia_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UInt16 paraIndex1 = 25351;
                UInt16 paraIndex2 = 25345;
                int paraValue1, paraValue2;
                bool IsTrue = true;

                // write inertia
                IsTrue = myparaControl.paraSingleCtrl.SetServoInteriaRatio(Convert.ToInt32(bx3_1.Text));

                // After the write, index 25345 is read from the drive and bx3_2 is filled from
                // GetInteriaRatio, so the box shows what the parameter service reports rather than
                // the typed text.
                myparaControl.ReadSingleParameter(paraIndex2, out paraValue1, out paraValue2);

                bx3_2.Text = myparaControl.paraSingleCtrl.GetInteriaRatio();

                // The success or failure dialog depends only on the result of the write call.
                if (IsTrue)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.WriteInertiaSuccess, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.FailToWriteInertia, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                }

            }
            catch (Exception)//your input number is not a valid number, catch the exception
            {
                // Non-integer text in bx3_1 makes Convert.ToInt32 throw before the write, so
                // nothing is sent in that case and a plain error dialog is shown.
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, "Error", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                return;
            }
        }

        private void adjust_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UInt16 paraIndex1 = 25351;
                UInt16 paraIndex2 = 25345;
                int paraValue1, paraValue2;
                bool IsTrue = true;

                //value error
                try
                {
                    // Example: '6000' exceeds 5000 and '-3' is below 0; both show the limit and
                    // restore the last value recorded by adjust_MouseMove. Text that is not an
                    // integer, such as '12.5', throws into the catch below.
                    if (Convert.ToInt32(adjust.Text) > 5000)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "5000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                        adjust.Text = originalText3;
                        return;
                    }
                    if (Convert.ToInt32(adjust.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                        adjust.Text = originalText3;
                        return;
                    }
                }
                catch (Exception)//your input number is not a valid number, show the error
                {
                    // Focus returns to the box with the caret at the start so that the user can
                    // retype at once.
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    adjust.Text = originalText3;
                    adjust.Focus();
                    adjust.SelectionStart = 0;
                    return;
                }

                //write inertia
                IsTrue = myparaControl.paraSingleCtrl.SetServoInteriaRatio(Convert.ToInt32(adjust.Text));

                // Same read-back sequence as WriteIntertia_Click: index 25345 is read, then bx3_2
                // is refilled from GetInteriaRatio.
                myparaControl.ReadSingleParameter(paraIndex2, out paraValue1, out paraValue2);

                bx3_2.Text = myparaControl.paraSingleCtrl.GetInteriaRatio();

                if (IsTrue)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.WriteInertiaSuccess, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.FailToWriteInertia, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                }

            }
        }

        /// <summary>
        /// Button form of adjust_KeyDown. It first requires an integer through int.TryParse, so
        /// '12.5' is rejected here before the range test, then checks 0 to 5000, writes, reads back
        /// and reports.
        /// </summary>
        private void write_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UInt16 paraIndex1 = 25351;
                UInt16 paraIndex2 = 25345;
                int paraValue1, paraValue2;
                bool IsTrue = true;
                int result;

                //value error
                bool Isnumerica1;
                Isnumerica1 = int.TryParse(adjust.Text, out result);
                if (Isnumerica1 == false)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    adjust.Text = originalText3;
                    adjust.Focus();
                    return;
                }

                // Range test on text that already parsed: '5000' passes, while '5001' is rejected
                // and the box reverts to originalText3.
                if (Convert.ToDouble(adjust.Text) > 5000)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "5000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    adjust.Text = originalText3;
                    return;
                }
                if (Convert.ToDouble(adjust.Text) < 0)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    adjust.Text = originalText3;
                    return;
                }
                //write inertia
                IsTrue = myparaControl.paraSingleCtrl.SetServoInteriaRatio(Convert.ToInt32(adjust.Text));

                myparaControl.ReadSingleParameter(paraIndex2, out paraValue1, out paraValue2);

                bx3_2.Text = myparaControl.paraSingleCtrl.GetInteriaRatio();

                if (IsTrue)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.WriteInertiaSuccess, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.FailToWriteInertia, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                }

            }
            catch (Exception)//your input number is not a valid number, catch the exception
            {
                // Catches anything thrown by the write, the read-back or the dialogs and shows a
                // plain error dialog.
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, "Error", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                return;
            }

        }
        #endregion

        #region 刚性的修改
        /// <summary>
        /// Lowers the stiffness in bx4_1 by one and writes it at once. Limits are 0 to 31; a step
        /// that would leave them, or text that is not an integer, shows a message and restores
        /// originalText1 without writing.
        /// </summary>
        private void jian_Click(object sender, RoutedEventArgs e)
        {
            int value1 = 0;
            string value = bx4_1.Text;
            int result;

            bool flag = int.TryParse(bx4_1.Text, out result);

            if (flag)
            {
                // Example: '0' becomes -1 and is rejected with the minimum message; '12' becomes
                // 11, is shown and sent. The maximum can only trip here if the box already held
                // more than 32.
                result = result - 1;

                if (result > 31)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxStiffSetError + "31", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    // originalText1 is null until bx4_1_MouseMove first sees a valid value, so
                    // before that a rejection empties the box.
                    bx4_1.Text = originalText1;
                }
                else if (result < 0)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinStiffSetError + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);

                    bx4_1.Text = originalText1;
                }
                else
                {
                    // The box is updated before the write, and the write converts the box text
                    // again, so the value sent is the one just shown.
                    bx4_1.Text = result.ToString();
                    myparaControl.paraSingleCtrl.SetServoStiffness(Convert.ToInt32(bx4_1.Text));
                }
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.StiffSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                bx4_1.Text = originalText1;
            }
        }

        /// <summary>
        /// Raises the stiffness by one with the same 0 to 31 limits and restore rule as jian_Click.
        /// </summary>
        private void plus_Click(object sender, RoutedEventArgs e)
        {
            int value1 = 0;
            string value = bx4_1.Text;
            int result;

            bool flag = int.TryParse(bx4_1.Text, out result);

            if (flag)
            {
                // Example: '31' becomes 32 and is rejected with the maximum message; '30' becomes
                // 31 and is written.
                result = result + 1;

                if (result > 31)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxStiffSetError + "31", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    bx4_1.Text = originalText1;
                }
                else if (result < 0)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinStiffSetError + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    bx4_1.Text = originalText1;
                }
                else
                {
                    bx4_1.Text = result.ToString();
                    myparaControl.paraSingleCtrl.SetServoStiffness(Convert.ToInt32(bx4_1.Text));
                }
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.StiffSetError, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                bx4_1.Text = originalText1;
            }
        }

        private void paraStiff_LostFocus(object sender, RoutedEventArgs e)
        {
            if (closing) return;
            try
            {
                int stiff = int.Parse(bx4_1.Text);
                if (stiff < 0)
                {
                    bx4_1.Text = "0";
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + bx4_1.Text, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    bx4_1.Focus();
                    return;
                }
                if (stiff > 31)
                {
                    bx4_1.Text = "31";
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,ResourceString.ErrorMaximum + bx4_1.Text, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    bx4_1.Focus();
                    return;
                }
                mycontrolWindow.UpdateStiffness();
                mycontrolWindow.UploadParameters();
            }
            catch
            {
                 ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                bx4_1.Text = "0";
                bx4_1.Focus();
            }
        }

        /// <summary>
        /// Records the bx4_1 text as the restore value only when it is an integer from 0 to 31, so
        /// rejected steps and entries return to the last valid stiffness seen.
        /// </summary>
        private void bx4_1_MouseMove(object sender, MouseEventArgs e)
        {
            int result;
            bool flag = int.TryParse(bx4_1.Text, out result);

            if (flag && Convert.ToInt32(bx4_1.Text) <= 31 && Convert.ToInt32(bx4_1.Text) >= 0)
                originalText1 = bx4_1.Text;
        }

        /// <summary>
        /// Writes the stiffness typed in bx4_1 when Return is pressed. Convert.ToInt32 throws for
        /// text like '3.5' or 'abc', which lands in the catch; out-of-range integers restore
        /// originalText1.
        /// </summary>
        private void stfset_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                //value error
                try
                {
                    if (Convert.ToInt32(bx4_1.Text) > 31)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "31", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                        bx4_1.Text = originalText1;
                        return;
                    }
                    if (Convert.ToInt32(bx4_1.Text) < 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                        bx4_1.Text = originalText1;
                        return;
                    }
                }
                catch (Exception)//your input number is not a valid number, show the error
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    bx4_1.Text = originalText1;
                    bx4_1.Focus();
                    bx4_1.SelectionStart = 0;
                    return;
                }

                // Reached only after both range tests passed, so the value sent lies from 0 to 31.
                myparaControl.paraSingleCtrl.SetServoStiffness(Convert.ToInt32(bx4_1.Text));
            }
        }
        #endregion

        //停止
        private void VelStopBtn_Click(object sender, RoutedEventArgs e)
        {
            mycmdSendCtrl.WriteCommand(ControlCommand.SVONStatus, false);
            mycmdSendCtrl.WriteCommand(ControlCommand.EnableOpenLoopStatus, false);
            mycmdSendCtrl.WriteCommand(ControlCommand.ClearPushOffSpeed, false);
            mycmdSendCtrl.WriteCommand(ControlCommand.HomePosCreate, true);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        #region 陷波器相关
        /// <summary>
        /// Reads the first notch's width and depth back from the drive and redraws their digits
        /// with the same padding rules as ParaLink. importFre1_Click calls it after a new frequency
        /// is accepted.
        /// </summary>
        public void SetFirstWidthDepth()
        {
            // first notch width
            double firstWidth = myparaControl.paraSingleCtrl.GetFirstNotchWidth();

            // first notch depth
            int firstDepth = myparaControl.paraSingleCtrl.GetFirstNotchDepth();

            // Example: a width of 3.2 formats as '3.20', splits into '3' and '20', pads to '03',
            // and shows 0, 3, 2, 0. F2 always gives two decimals, so part2 is padded only if the
            // format produced fewer.
            string FirstWidthValue = firstWidth.ToString("F2");
            if (FirstWidthValue.Contains('.'))
            {
                string[] parts = FirstWidthValue.Split('.');
                string part1 = parts[0];
                string part2 = parts[1];

                // 如果不足两位整数部分，左侧补零
                if (part1.Length != 2)
                {
                    part1 = part1.PadLeft(2, '0');
                }

                // 如果不足两位小数部分，右侧补零
                if (part2.Length != 2)
                {
                    part2 = part2.PadRight(2, '0');
                }

                // 返回格式化后的四位数
                FirstWidthValue = part1 + part2;

                FirstWidth1.value.Text = FirstWidthValue[0].ToString();
                FirstWidth2.value.Text = FirstWidthValue[1].ToString();
                FirstWidth3.value.Text = FirstWidthValue[2].ToString();
                FirstWidth4.value.Text = FirstWidthValue[3].ToString();
            }
            else
            {
                if (FirstWidthValue.Length != 2)
                {
                    FirstWidthValue = FirstWidthValue.PadLeft(2, '0');

                    FirstWidth1.value.Text = FirstWidthValue[0].ToString();
                    FirstWidth2.value.Text = FirstWidthValue[1].ToString();
                    FirstWidth3.value.Text = "0";
                    FirstWidth4.value.Text = "0";
                }
            }

            // Depth is an integer shown in three digits: 60 becomes '060'.
            string FirstDepthValue = firstDepth.ToString();
            if (FirstDepthValue.Length != 3)
            {
                FirstDepthValue = FirstDepthValue.PadLeft(3, '0');
            }

            FirstDepth1.value.Text = FirstDepthValue[0].ToString();
            FirstDepth2.value.Text = FirstDepthValue[1].ToString();
            FirstDepth3.value.Text = FirstDepthValue[2].ToString();
        }       

        /// <summary>
        /// Second-notch counterpart of SetFirstWidthDepth, using the second notch getters and digit
        /// controls; importFre2_Click calls it after its write succeeds.
        /// </summary>
        public void SetSecondWidthDepth()
        {
            // second notch width
            double secondWidth = myparaControl.paraSingleCtrl.GetSecondtNotchWidth();

            // second notch depth
            int secondDepth = myparaControl.paraSingleCtrl.GetSecondNotchDepth();

            string SecondWidthValue = secondWidth.ToString("F2");
            if (SecondWidthValue.Contains('.'))
            {
                string[] parts = SecondWidthValue.Split('.');
                string part1 = parts[0];
                string part2 = parts[1];

                // 如果不足两位整数部分，左侧补零
                if (part1.Length != 2)
                {
                    part1 = part1.PadLeft(2, '0');
                }

                // 如果不足两位小数部分，右侧补零
                if (part2.Length != 2)
                {
                    part2 = part2.PadRight(2, '0');
                }

                // 返回格式化后的四位数
                SecondWidthValue = part1 + part2;

                SecondWidth1.value.Text = SecondWidthValue[0].ToString();
                SecondWidth2.value.Text = SecondWidthValue[1].ToString();
                SecondWidth3.value.Text = SecondWidthValue[2].ToString();
                SecondWidth4.value.Text = SecondWidthValue[3].ToString();
            }
            else
            {
                if (SecondWidthValue.Length != 2)
                {
                    SecondWidthValue = SecondWidthValue.PadLeft(2, '0');

                    SecondWidth1.value.Text = SecondWidthValue[0].ToString();
                    SecondWidth2.value.Text = SecondWidthValue[1].ToString();
                    SecondWidth3.value.Text = "0";
                    SecondWidth4.value.Text = "0";
                }
            }

            string SecondDepthValue = secondDepth.ToString();
            if (SecondDepthValue.Length != 3)
            {
                SecondDepthValue = SecondDepthValue.PadLeft(3, '0');
            }

            SecondDepth1.value.Text = SecondDepthValue[0].ToString();
            SecondDepth2.value.Text = SecondDepthValue[1].ToString();
            SecondDepth3.value.Text = SecondDepthValue[2].ToString();
        }
        
        /// <summary>
        /// Accepts notch frequencies from 50 to 5000 inclusive; outside that it shows the limit and
        /// returns false, so the caller neither writes nor redraws.
        /// </summary>
        public bool NotchFreLimitCheck(int value)
        {
            if (value > 5000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxNotochFre + "5000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                return false;
            }

            if (value < 50)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinNotochFre + "50", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Redraws the first notch frequency digits from an integer: 50 becomes '0050' and 5000
        /// stays '5000'. Values accepted by NotchFreLimitCheck always fit in four digits.
        /// </summary>
        public void RefreshFirstNotchFreValue(int value)
        {
            string FreValue = value.ToString();

            if (FreValue.Length != 4)
            {
                FreValue = FreValue.PadLeft(4, '0');
            }

            FirstFre1.value.Text = FreValue[0].ToString();
            FirstFre2.value.Text = FreValue[1].ToString();
            FirstFre3.value.Text = FreValue[2].ToString();
            FirstFre4.value.Text = FreValue[3].ToString();
        }

        /// <summary>
        /// Same four-digit split as RefreshFirstNotchFreValue, for the second notch controls.
        /// </summary>
        public void RefreshSecondNotchFreValue(int value)
        {
            string FreValue = value.ToString();

            if (FreValue.Length != 4)
            {
                FreValue = FreValue.PadLeft(4, '0');
            }

            SecondFre1.value.Text = FreValue[0].ToString();
            SecondFre2.value.Text = FreValue[1].ToString();
            SecondFre3.value.Text = FreValue[2].ToString();
            SecondFre4.value.Text = FreValue[3].ToString();
        }

        /// <summary>
        /// Accepts widths from 0.5 to 16 inclusive; a rejected value shows its limit and returns
        /// false.
        /// </summary>
        public bool NotchWidthLimitCheck(double value)
        {
            if (value > 16)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxNotochWidth + "16", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                return false;
            }

            if (value < 0.5)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinNotochWidth + "0.5", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Redraws the first notch width digits as two integer and two hundredths digits: 16
        /// becomes '16.00' and then '1600'. Only a formatted value containing '.' is drawn;
        /// otherwise the digits keep their old text.
        /// </summary>
        public void RefreshFirstNotchWidthValue(double value)
        {
            string WidthValue = value.ToString("F2");
            if (WidthValue.Contains('.'))
            {
                string[] parts = WidthValue.Split('.');
                string part1 = parts[0];
                string part2 = parts[1];

                // 如果不足两位整数部分，左侧补零
                if (part1.Length != 2)
                {
                    part1 = part1.PadLeft(2, '0');
                }

                // 如果不足两位小数部分，右侧补零
                if (part2.Length != 2)
                {
                    part2 = part2.PadRight(2, '0');
                }

                // 返回格式化后的四位数
                WidthValue = part1 + part2;

                FirstWidth1.value.Text = WidthValue[0].ToString();
                FirstWidth2.value.Text = WidthValue[1].ToString();
                FirstWidth3.value.Text = WidthValue[2].ToString();
                FirstWidth4.value.Text = WidthValue[3].ToString();
            }
        }

        /// <summary>
        /// Second-notch counterpart of RefreshFirstNotchWidthValue with the same rule; 0.5 becomes
        /// '0.50' and then '0050'.
        /// </summary>
        public void RefreshSecondNotchWidthValue(double value)
        {
            string WidthValue = value.ToString("F2");
            if (WidthValue.Contains('.'))
            {
                string[] parts = WidthValue.Split('.');
                string part1 = parts[0];
                string part2 = parts[1];

                // 如果不足两位整数部分，左侧补零
                if (part1.Length != 2)
                {
                    part1 = part1.PadLeft(2, '0');
                }

                // 如果不足两位小数部分，右侧补零
                if (part2.Length != 2)
                {
                    part2 = part2.PadRight(2, '0');
                }

                // 返回格式化后的四位数
                WidthValue = part1 + part2;

                SecondWidth1.value.Text = WidthValue[0].ToString();
                SecondWidth2.value.Text = WidthValue[1].ToString();
                SecondWidth3.value.Text = WidthValue[2].ToString();
                SecondWidth4.value.Text = WidthValue[3].ToString();
            }
        }
        
        /// <summary>
        /// Accepts depths from 0 to 100 inclusive; outside that it shows the limit and returns
        /// false.
        /// </summary>
        public bool NotchDepthLimitCheck(int value)
        {
            if (value > 100)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxNotochDepth + "100", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                return false;
            }

            if (value < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinNotochDepth + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Redraws the first notch depth digits: 100 stays '100' and 7 becomes '007'.
        /// </summary>
        public void RefreshFirstNotchDepthValue(int value)
        {
            string DepthValue = value.ToString();

            if (DepthValue.Length != 3)
            {
                DepthValue = DepthValue.PadLeft(3, '0');
            }

            FirstDepth1.value.Text = DepthValue[0].ToString();
            FirstDepth2.value.Text = DepthValue[1].ToString();
            FirstDepth3.value.Text = DepthValue[2].ToString();
        }

        /// <summary>
        /// Three-digit redraw for the second notch depth, with the same padding as the first.
        /// </summary>
        public void RefreshSecondNotchDepthValue(int value)
        {
            string DepthValue = value.ToString();

            if (DepthValue.Length != 3)
            {
                DepthValue = DepthValue.PadLeft(3, '0');
            }

            SecondDepth1.value.Text = DepthValue[0].ToString();
            SecondDepth2.value.Text = DepthValue[1].ToString();
            SecondDepth3.value.Text = DepthValue[2].ToString();
        }

        /// <summary>
        /// Each frequency digit has an increase and a decrease handler that differ only in the
        /// step, the thousands, hundreds, tens or units place value. All rebuild the value from the
        /// four displayed digits, check it, write it to the drive and only then redraw, so a
        /// rejected step changes nothing.
        /// </summary>
        private void FirstFre1_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            // Concatenating the digit texts gives the number: '0', '8', '0', '0' read as 800.
            // Adding 1000 gives 1800; from 4500 it gives 5500, which NotchFreLimitCheck rejects.
            int firstFre = Convert.ToInt32(FirstFre1.value.Text + FirstFre2.value.Text + FirstFre3.value.Text + FirstFre4.value.Text);
            int newValue = firstFre + 1000;
            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchFre((int)newValue);
                RefreshFirstNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Thousands step down: 1800 becomes 800, while 800 becomes -200 and is rejected at the 50
        /// minimum.
        /// </summary>
        private void FirstFre1_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int firstFre = Convert.ToInt32(FirstFre1.value.Text + FirstFre2.value.Text + FirstFre3.value.Text + FirstFre4.value.Text);

            int newValue = firstFre - 1000;
            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchFre((int)newValue);
                RefreshFirstNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Hundreds step up: 850 becomes 950, and 990 becomes 1090, which carries into the
        /// thousands digit when redrawn.
        /// </summary>
        private void FirstFre2_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int firstFre = Convert.ToInt32(FirstFre1.value.Text + FirstFre2.value.Text + FirstFre3.value.Text + FirstFre4.value.Text);

            int newValue = firstFre + 100;
            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchFre((int)newValue);
                RefreshFirstNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Tens step up: 4995 becomes 5005 and is rejected; 4990 becomes 5000 and is accepted.
        /// </summary>
        private void FirstFre3_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int firstFre = Convert.ToInt32(FirstFre1.value.Text + FirstFre2.value.Text + FirstFre3.value.Text + FirstFre4.value.Text);

            int newValue = firstFre + 10;
            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchFre((int)newValue);
                RefreshFirstNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Units step up by one; 5000 is the largest result it accepts.
        /// </summary>
        private void FirstFre4_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int firstFre = Convert.ToInt32(FirstFre1.value.Text + FirstFre2.value.Text + FirstFre3.value.Text + FirstFre4.value.Text);

            int newValue = firstFre + 1;
            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchFre((int)newValue);
                RefreshFirstNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Hundreds step down: 120 becomes 20, which is below 50 and rejected.
        /// </summary>
        private void FirstFre2_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int firstFre = Convert.ToInt32(FirstFre1.value.Text + FirstFre2.value.Text + FirstFre3.value.Text + FirstFre4.value.Text);

            int newValue = firstFre - 100;
            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchFre((int)newValue);
                RefreshFirstNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Tens step down: 60 becomes 50, the smallest accepted frequency.
        /// </summary>
        private void FirstFre3_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int firstFre = Convert.ToInt32(FirstFre1.value.Text + FirstFre2.value.Text + FirstFre3.value.Text + FirstFre4.value.Text);

            int newValue = firstFre - 10;
            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchFre((int)newValue);
                RefreshFirstNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Units step down: from 50 the result 49 is rejected.
        /// </summary>
        private void FirstFre4_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int firstFre = Convert.ToInt32(FirstFre1.value.Text + FirstFre2.value.Text + FirstFre3.value.Text + FirstFre4.value.Text);

            int newValue = firstFre - 1;
            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchFre((int)newValue);
                RefreshFirstNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Rebuilds the width from the digits as two integer digits plus hundredths: '0', '2', '5',
        /// '0' gives 2 + 0.01 times 50 = 2.5. The tens step takes it to 12.5, within 16; from 7.0
        /// it would give 17.0 and be rejected.
        /// </summary>
        private void FirstWidth1_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double firstWidth = Convert.ToInt32(FirstWidth1.value.Text + FirstWidth2.value.Text) + (0.01 * Convert.ToInt32(FirstWidth3.value.Text + FirstWidth4.value.Text));

            double newValue = firstWidth + 10;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchWidth(newValue);
                RefreshFirstNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Tens step down: 12.5 becomes 2.5, while 9.0 becomes -1.0 and is rejected at the 0.5
        /// minimum.
        /// </summary>
        private void FirstWidth1_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double firstWidth = Convert.ToInt32(FirstWidth1.value.Text + FirstWidth2.value.Text) + (0.01 * Convert.ToInt32(FirstWidth3.value.Text + FirstWidth4.value.Text));

            double newValue = firstWidth - 10;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchWidth(newValue);
                RefreshFirstNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Units step down: 1.2 becomes 0.2 and is rejected; 1.5 becomes 0.5 and is accepted.
        /// </summary>
        private void FirstWidth2_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double firstWidth = Convert.ToInt32(FirstWidth1.value.Text + FirstWidth2.value.Text) + (0.01 * Convert.ToInt32(FirstWidth3.value.Text + FirstWidth4.value.Text));

            double newValue = firstWidth - 1;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchWidth(newValue);
                RefreshFirstNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Units step up: 15.5 becomes 16.5 and is rejected at the 16 maximum.
        /// </summary>
        private void FirstWidth2_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double firstWidth = Convert.ToInt32(FirstWidth1.value.Text + FirstWidth2.value.Text) + (0.01 * Convert.ToInt32(FirstWidth3.value.Text + FirstWidth4.value.Text));

            double newValue = firstWidth + 1;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchWidth(newValue);
                RefreshFirstNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Tenths step up. Double arithmetic with 0.1 steps is not exact, so a sum may sit just
        /// beside the intended value; the F2 format in the redraw rounds it, and 2.5 + 0.1 shows as
        /// 0, 2, 6, 0.
        /// </summary>
        private void FirstWidth3_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double firstWidth = Convert.ToInt32(FirstWidth1.value.Text + FirstWidth2.value.Text) + (0.01 * Convert.ToInt32(FirstWidth3.value.Text + FirstWidth4.value.Text));

            double newValue = firstWidth + 0.1;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchWidth(newValue);
                RefreshFirstNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Tenths step down: 0.55 becomes 0.45 and is rejected at 0.5.
        /// </summary>
        private void FirstWidth3_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double firstWidth = Convert.ToInt32(FirstWidth1.value.Text + FirstWidth2.value.Text) + (0.01 * Convert.ToInt32(FirstWidth3.value.Text + FirstWidth4.value.Text));

            double newValue = firstWidth - 0.1;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchWidth(newValue);
                RefreshFirstNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Hundredths step up, the finest width step: 2.50 becomes 2.51.
        /// </summary>
        private void FirstWidth4_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double firstWidth = Convert.ToInt32(FirstWidth1.value.Text + FirstWidth2.value.Text) + (0.01 * Convert.ToInt32(FirstWidth3.value.Text + FirstWidth4.value.Text));

            double newValue = firstWidth + 0.01;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchWidth(newValue);
                RefreshFirstNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Hundredths step down: 3.20 becomes 3.19. The value sent to the drive is the unrounded
        /// double; only the display is rounded.
        /// </summary>
        private void FirstWidth4_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double firstWidth = Convert.ToInt32(FirstWidth1.value.Text + FirstWidth2.value.Text) + (0.01 * Convert.ToInt32(FirstWidth3.value.Text + FirstWidth4.value.Text));

            double newValue = firstWidth - 0.01;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchWidth(newValue);
                RefreshFirstNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Depth digits are hundreds, tens and units with limits 0 to 100. The hundreds step up
        /// only succeeds from 000, giving 100; any higher depth exceeds the maximum.
        /// </summary>
        private void FirstDepth1_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int firstDepth = Convert.ToInt32(FirstDepth1.value.Text + FirstDepth2.value.Text + FirstDepth3.value.Text);

            int newValue = firstDepth + 100;

            bool flag = NotchDepthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchDepth((int)newValue);
                RefreshFirstNotchDepthValue((int)newValue);
            }
        }

        /// <summary>
        /// Tens step up: 095 becomes 105 and is rejected; 090 becomes 100.
        /// </summary>
        private void FirstDepth2_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int firstDepth = Convert.ToInt32(FirstDepth1.value.Text + FirstDepth2.value.Text + FirstDepth3.value.Text);

            int newValue = firstDepth + 10;

            bool flag = NotchDepthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchDepth((int)newValue);
                RefreshFirstNotchDepthValue((int)newValue);
            }
        }

        /// <summary>
        /// Units step up: 099 becomes 100, the largest accepted depth.
        /// </summary>
        private void FirstDepth3_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int firstDepth = Convert.ToInt32(FirstDepth1.value.Text + FirstDepth2.value.Text + FirstDepth3.value.Text);

            int newValue = firstDepth + 1;

            bool flag = NotchDepthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchDepth((int)newValue);
                RefreshFirstNotchDepthValue((int)newValue);
            }
        }

        /// <summary>
        /// Hundreds step down: only 100 can drop to 000; lower depths go negative and are rejected.
        /// </summary>
        private void FirstDepth1_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int firstDepth = Convert.ToInt32(FirstDepth1.value.Text + FirstDepth2.value.Text + FirstDepth3.value.Text);

            int newValue = firstDepth - 100;

            bool flag = NotchDepthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchDepth((int)newValue);
                RefreshFirstNotchDepthValue((int)newValue);
            }
        }

        /// <summary>
        /// Tens step down: 005 becomes -5 and is rejected at the 0 minimum.
        /// </summary>
        private void FirstDepth2_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int firstDepth = Convert.ToInt32(FirstDepth1.value.Text + FirstDepth2.value.Text + FirstDepth3.value.Text);

            int newValue = firstDepth - 10;

            bool flag = NotchDepthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchDepth((int)newValue);
                RefreshFirstNotchDepthValue((int)newValue);
            }
        }

        /// <summary>
        /// Units step down: 001 becomes 000, the smallest accepted depth.
        /// </summary>
        private void FirstDepth3_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int firstDepth = Convert.ToInt32(FirstDepth1.value.Text + FirstDepth2.value.Text + FirstDepth3.value.Text);

            int newValue = firstDepth - 1;

            bool flag = NotchDepthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetFirstNotchDepth((int)newValue);
                RefreshFirstNotchDepthValue((int)newValue);
            }
        }

        /// <summary>
        /// The second notch frequency handlers follow the first notch pattern with the same 50 to
        /// 5000 limit, but write through SetSecondNotchFre and redraw the Second digits. Thousands
        /// step up: 3000 becomes 4000.
        /// </summary>
        private void SecondFre1_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondFre = Convert.ToInt32(SecondFre1.value.Text + SecondFre2.value.Text + SecondFre3.value.Text + SecondFre4.value.Text);

            int newValue = secondFre + 1000;
            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchFre((int)newValue);
                RefreshSecondNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Hundreds step up: 4950 becomes 5050 and is rejected.
        /// </summary>
        private void SecondFre2_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondFre = Convert.ToInt32(SecondFre1.value.Text + SecondFre2.value.Text + SecondFre3.value.Text + SecondFre4.value.Text);

            int newValue = secondFre + 100;

            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchFre((int)newValue);
                RefreshSecondNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Tens step up: a loaded 0045 becomes 55, now within range, and is written.
        /// </summary>
        private void SecondFre3_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondFre = Convert.ToInt32(SecondFre1.value.Text + SecondFre2.value.Text + SecondFre3.value.Text + SecondFre4.value.Text);

            int newValue = secondFre + 10;

            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchFre((int)newValue);
                RefreshSecondNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Units step up: 4999 becomes 5000 and is accepted.
        /// </summary>
        private void SecondFre4_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondFre = Convert.ToInt32(SecondFre1.value.Text + SecondFre2.value.Text + SecondFre3.value.Text + SecondFre4.value.Text);

            int newValue = secondFre + 1;

            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchFre((int)newValue);
                RefreshSecondNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Thousands step down: 1040 becomes 40 and is rejected.
        /// </summary>
        private void SecondFre1_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondFre = Convert.ToInt32(SecondFre1.value.Text + SecondFre2.value.Text + SecondFre3.value.Text + SecondFre4.value.Text);

            int newValue = secondFre - 1000;
            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchFre((int)newValue);
                RefreshSecondNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Hundreds step down: 250 becomes 150.
        /// </summary>
        private void SecondFre2_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondFre = Convert.ToInt32(SecondFre1.value.Text + SecondFre2.value.Text + SecondFre3.value.Text + SecondFre4.value.Text);

            int newValue = secondFre - 100;

            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchFre((int)newValue);
                RefreshSecondNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Tens step down: 55 becomes 45 and is rejected.
        /// </summary>
        private void SecondFre3_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondFre = Convert.ToInt32(SecondFre1.value.Text + SecondFre2.value.Text + SecondFre3.value.Text + SecondFre4.value.Text);

            int newValue = secondFre - 10;

            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchFre((int)newValue);
                RefreshSecondNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// Units step down: 51 becomes 50, the smallest accepted value.
        /// </summary>
        private void SecondFre4_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondFre = Convert.ToInt32(SecondFre1.value.Text + SecondFre2.value.Text + SecondFre3.value.Text + SecondFre4.value.Text);

            int newValue = secondFre - 1;

            bool flag = NotchFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchFre((int)newValue);
                RefreshSecondNotchFreValue((int)newValue);
            }
        }

        /// <summary>
        /// The second notch width handlers mirror the first notch ones with the same 0.5 to 16
        /// limits. Tens step up: 5.25 becomes 15.25.
        /// </summary>
        private void SecondWidth1_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double secondWidth = Convert.ToInt32(SecondWidth1.value.Text + SecondWidth2.value.Text) + (0.01 * Convert.ToInt32(SecondWidth3.value.Text + SecondWidth4.value.Text));

            double newValue = secondWidth + 10;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchWidth(newValue);
                RefreshSecondNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Units step up: 15.25 becomes 16.25 and is rejected.
        /// </summary>
        private void SecondWidth2_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double secondWidth = Convert.ToInt32(SecondWidth1.value.Text + SecondWidth2.value.Text) + (0.01 * Convert.ToInt32(SecondWidth3.value.Text + SecondWidth4.value.Text));

            double newValue = secondWidth + 1;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchWidth(newValue);
                RefreshSecondNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Tenths step up: 1.00 becomes 1.10, shown as 0, 1, 1, 0.
        /// </summary>
        private void SecondWidth3_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double secondWidth = Convert.ToInt32(SecondWidth1.value.Text + SecondWidth2.value.Text) + (0.01 * Convert.ToInt32(SecondWidth3.value.Text + SecondWidth4.value.Text));

            double newValue = secondWidth + 0.1;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchWidth(newValue);
                RefreshSecondNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Hundredths step up: 1.05 becomes 1.06.
        /// </summary>
        private void SecondWidth4_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double secondWidth = Convert.ToInt32(SecondWidth1.value.Text + SecondWidth2.value.Text) + (0.01 * Convert.ToInt32(SecondWidth3.value.Text + SecondWidth4.value.Text));

            double newValue = secondWidth + 0.01;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchWidth(newValue);
                RefreshSecondNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Tens step down: 15.25 becomes 5.25.
        /// </summary>
        private void SecondWidth1_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double secondWidth = Convert.ToInt32(SecondWidth1.value.Text + SecondWidth2.value.Text) + (0.01 * Convert.ToInt32(SecondWidth3.value.Text + SecondWidth4.value.Text));

            double newValue = secondWidth - 10;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchWidth(newValue);
                RefreshSecondNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Units step down: 1.40 becomes about 0.40 and is rejected.
        /// </summary>
        private void SecondWidth2_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double secondWidth = Convert.ToInt32(SecondWidth1.value.Text + SecondWidth2.value.Text) + (0.01 * Convert.ToInt32(SecondWidth3.value.Text + SecondWidth4.value.Text));

            double newValue = secondWidth - 1;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchWidth(newValue);
                RefreshSecondNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Tenths step down: 2.60 becomes 2.50.
        /// </summary>
        private void SecondWidth3_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double secondWidth = Convert.ToInt32(SecondWidth1.value.Text + SecondWidth2.value.Text) + (0.01 * Convert.ToInt32(SecondWidth3.value.Text + SecondWidth4.value.Text));

            double newValue = secondWidth - 0.1;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchWidth(newValue);
                RefreshSecondNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// Hundredths step down: 0.50 becomes 0.49 and is rejected.
        /// </summary>
        private void SecondWidth4_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double secondWidth = Convert.ToInt32(SecondWidth1.value.Text + SecondWidth2.value.Text) + (0.01 * Convert.ToInt32(SecondWidth3.value.Text + SecondWidth4.value.Text));

            double newValue = secondWidth - 0.01;
            bool flag = NotchWidthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchWidth(newValue);
                RefreshSecondNotchWidthValue((double)newValue);
            }
        }

        /// <summary>
        /// The second notch depth handlers use the 0 to 100 limit and the second notch setter. The
        /// hundreds step up succeeds only from 000.
        /// </summary>
        private void SecondDepth1_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondDepth = Convert.ToInt32(SecondDepth1.value.Text + SecondDepth2.value.Text + SecondDepth3.value.Text);

            int newValue = secondDepth + 100;

            bool flag = NotchDepthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchDepth((int)newValue);
                RefreshSecondNotchDepthValue((int)newValue);
            }
        }

        /// <summary>
        /// Tens step up: 080 becomes 090.
        /// </summary>
        private void SecondDepth2_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondDepth = Convert.ToInt32(SecondDepth1.value.Text + SecondDepth2.value.Text + SecondDepth3.value.Text);

            int newValue = secondDepth + 10;

            bool flag = NotchDepthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchDepth((int)newValue);
                RefreshSecondNotchDepthValue((int)newValue);
            }
        }

        /// <summary>
        /// Units step up: 100 becomes 101 and is rejected.
        /// </summary>
        private void SecondDepth3_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondDepth = Convert.ToInt32(SecondDepth1.value.Text + SecondDepth2.value.Text + SecondDepth3.value.Text);

            int newValue = secondDepth + 1;

            bool flag = NotchDepthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchDepth((int)newValue);
                RefreshSecondNotchDepthValue((int)newValue);
            }
        }

        /// <summary>
        /// Hundreds step down: 100 becomes 000.
        /// </summary>
        private void SecondDepth1_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondDepth = Convert.ToInt32(SecondDepth1.value.Text + SecondDepth2.value.Text + SecondDepth3.value.Text);

            int newValue = secondDepth - 100;

            bool flag = NotchDepthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchDepth((int)newValue);
                RefreshSecondNotchDepthValue((int)newValue);
            }
        }

        /// <summary>
        /// Tens step down: 030 becomes 020.
        /// </summary>
        private void SecondDepth2_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondDepth = Convert.ToInt32(SecondDepth1.value.Text + SecondDepth2.value.Text + SecondDepth3.value.Text);

            int newValue = secondDepth - 10;

            bool flag = NotchDepthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchDepth((int)newValue);
                RefreshSecondNotchDepthValue((int)newValue);
            }
        }

        /// <summary>
        /// Units step down: 000 becomes -1 and is rejected.
        /// </summary>
        private void SecondDepth3_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int secondDepth = Convert.ToInt32(SecondDepth1.value.Text + SecondDepth2.value.Text + SecondDepth3.value.Text);

            int newValue = secondDepth - 1;

            bool flag = NotchDepthLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetSecondNotchDepth((int)newValue);
                RefreshSecondNotchDepthValue((int)newValue);
            }
        }

        /// <summary>
        /// Copies the detected vibration frequency shown in vibFre1 into the first notch. The
        /// setter's result decides whether the page reads the notch back; on success the frequency,
        /// width and depth rows all show the drive's values.
        /// </summary>
        private void importFre1_Click(object sender, RoutedEventArgs e)
        {
            bool flag = myparaControl.paraSingleCtrl.SetFirstNotchFre(Convert.ToInt32(vibFre1.Text));

            if (flag == true)
            {
                // The frequency is read back through GetFirstNotchFre rather than reusing the sent
                // value, so the digits show the drive's result; 320 shows as 0, 3, 2, 0.
                string FreValue = myparaControl.paraSingleCtrl.GetFirstNotchFre().ToString();
                if (FreValue.Length != 4)
                {
                    FreValue = FreValue.PadLeft(4, '0');
                }

                FirstFre1.value.Text = FreValue[0].ToString();
                FirstFre2.value.Text = FreValue[1].ToString();
                FirstFre3.value.Text = FreValue[2].ToString();
                FirstFre4.value.Text = FreValue[3].ToString();

                // Width and depth are refreshed after the frequency, so all three rows of the
                // first notch reflect the same read-back.
                SetFirstWidthDepth();
            }
        }     

        /// <summary>
        /// Second-notch version of importFre1_Click: a frequency is written with SetSecondNotchFre,
        /// read back with GetSecondNotchFre, and SetSecondWidthDepth refreshes width and depth when
        /// the write succeeds.
        /// </summary>
        private void importFre2_Click(object sender, RoutedEventArgs e)
        {
            bool flag = myparaControl.paraSingleCtrl.SetSecondNotchFre(Convert.ToInt32(vibFre2.Text));

            if (flag == true)
            {
                string FreValue = myparaControl.paraSingleCtrl.GetSecondNotchFre().ToString();
                if (FreValue.Length != 4)
                {
                    FreValue = FreValue.PadLeft(4, '0');
                }

                SecondFre1.value.Text = FreValue[0].ToString();
                SecondFre2.value.Text = FreValue[1].ToString();
                SecondFre3.value.Text = FreValue[2].ToString();
                SecondFre4.value.Text = FreValue[3].ToString();

                SetSecondWidthDepth();
            }
        }

        /// <summary>
        /// Puts both notches back to fixed values, frequency 5000, width 1 and depth 0, writing all
        /// six first and then drawing them.
        /// </summary>
        private void refreshpara_Click(object sender, RoutedEventArgs e)
        {
            myparaControl.paraSingleCtrl.SetFirstNotchFre(5000);
            myparaControl.paraSingleCtrl.SetFirstNotchWidth(1);
            myparaControl.paraSingleCtrl.SetFirstNotchDepth(0);
            myparaControl.paraSingleCtrl.SetSecondNotchFre(5000);
            myparaControl.paraSingleCtrl.SetSecondNotchWidth(1);
            myparaControl.paraSingleCtrl.SetSecondNotchDepth(0);

            // RefreshFirstNotchWidthValue(1) draws '1.00' as 0, 1, 0, 0, and a depth of 0 is drawn
            // as 0, 0, 0.
            RefreshFirstNotchFreValue(5000);
            RefreshFirstNotchWidthValue(1);
            RefreshFirstNotchDepthValue(0);
            RefreshSecondNotchFreValue(5000);
            RefreshSecondNotchWidthValue(1);
            RefreshSecondNotchDepthValue(0);
        }
        #endregion

        #region 中频辅助增益相关
        /// <summary>
        /// Four-digit redraw for the mid-frequency assist frequency: 600 shows as 0, 6, 0, 0.
        /// </summary>
        public void RefreshMediumFre1Value(int value)
        {
            string FreValue = value.ToString();

            if (FreValue.Length != 4)
            {
                FreValue = FreValue.PadLeft(4, '0');
            }

            MediumFre1.value.Text = FreValue[0].ToString();
            MediumFre2.value.Text = FreValue[1].ToString();
            MediumFre3.value.Text = FreValue[2].ToString();
            MediumFre4.value.Text = FreValue[3].ToString();
        }

        /// <summary>
        /// Four-digit redraw for the mid-frequency assist gain: 1000 shows as 1, 0, 0, 0.
        /// </summary>
        public void RefreshMediumGainValue(int value)
        {
            string GainValue = value.ToString();

            if (GainValue.Length != 4)
            {
                GainValue = GainValue.PadLeft(4, '0');
            }

            MediumGain1.value.Text = GainValue[0].ToString();
            MediumGain2.value.Text = GainValue[1].ToString();
            MediumGain3.value.Text = GainValue[2].ToString();
            MediumGain4.value.Text = GainValue[3].ToString();
        }

        /// <summary>
        /// The mid-frequency handlers rebuild the value from four digits, step it by the digit's
        /// place value and check 0 to 2000 inline instead of through a shared check method. Only an
        /// accepted value is written and redrawn.
        /// </summary>
        private void MediumFre1_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            // Example: '0', '6', '0', '0' reads as 600, and adding 1000 gives 1600, which is
            // accepted; from 1200 the result 2200 is rejected.
            int midFre = Convert.ToInt32(MediumFre1.value.Text + MediumFre2.value.Text + MediumFre3.value.Text + MediumFre4.value.Text);
            int newValue = midFre + 1000;

            //值超过最大限制
            if (newValue > 2000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupFre + "2000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);               
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupFre + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumFre((int)newValue);
                RefreshMediumFre1Value((int)newValue);
            }
        }

        /// <summary>
        /// Hundreds step up: 1950 becomes 2050 and is rejected.
        /// </summary>
        private void MediumFre2_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midFre = Convert.ToInt32(MediumFre1.value.Text + MediumFre2.value.Text + MediumFre3.value.Text + MediumFre4.value.Text);
            int newValue = midFre + 100;

            //值超过最大限制
            if (newValue > 2000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupFre + "2000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);              
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupFre + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumFre((int)newValue);
                RefreshMediumFre1Value((int)newValue);
            }
        }

        /// <summary>
        /// Tens step up: 1990 becomes 2000, the largest accepted value.
        /// </summary>
        private void MediumFre3_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midFre = Convert.ToInt32(MediumFre1.value.Text + MediumFre2.value.Text + MediumFre3.value.Text + MediumFre4.value.Text);
            int newValue = midFre + 10;

            //值超过最大限制
            if (newValue > 2000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupFre + "2000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);               
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupFre + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumFre((int)newValue);
                RefreshMediumFre1Value((int)newValue);
            }
        }

        /// <summary>
        /// Units step up: 2000 becomes 2001 and is rejected.
        /// </summary>
        private void MediumFre4_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midFre = Convert.ToInt32(MediumFre1.value.Text + MediumFre2.value.Text + MediumFre3.value.Text + MediumFre4.value.Text);
            int newValue = midFre + 1;

            //值超过最大限制
            if (newValue > 2000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupFre + "2000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);                
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupFre + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumFre((int)newValue);
                RefreshMediumFre1Value((int)newValue);
            }
        }

        /// <summary>
        /// Thousands step down: 1600 becomes 600, while 600 becomes -400 and is rejected. From a
        /// value already at most 2000 a decrease never reaches the upper-limit branch.
        /// </summary>
        private void MediumFre1_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midFre = Convert.ToInt32(MediumFre1.value.Text + MediumFre2.value.Text + MediumFre3.value.Text + MediumFre4.value.Text);
            int newValue = midFre - 1000;

            //值超过最大限制
            if (newValue > 2000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupFre + "2000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupFre + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumFre((int)newValue);
                RefreshMediumFre1Value((int)newValue);
            }
        }

        /// <summary>
        /// Hundreds step down: 50 becomes -50 and is rejected.
        /// </summary>
        private void MediumFre2_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midFre = Convert.ToInt32(MediumFre1.value.Text + MediumFre2.value.Text + MediumFre3.value.Text + MediumFre4.value.Text);
            int newValue = midFre - 100;

            //值超过最大限制
            if (newValue > 2000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupFre + "2000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);              
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupFre + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumFre((int)newValue);
                RefreshMediumFre1Value((int)newValue);
            }
        }

        /// <summary>
        /// Tens step down: 10 becomes 0, the smallest accepted value.
        /// </summary>
        private void MediumFre3_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midFre = Convert.ToInt32(MediumFre1.value.Text + MediumFre2.value.Text + MediumFre3.value.Text + MediumFre4.value.Text);
            int newValue = midFre - 10;

            //值超过最大限制
            if (newValue > 2000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupFre + "2000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);               
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupFre + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumFre((int)newValue);
                RefreshMediumFre1Value((int)newValue);
            }
        }

        /// <summary>
        /// Units step down: 0 becomes -1 and is rejected.
        /// </summary>
        private void MediumFre4_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midFre = Convert.ToInt32(MediumFre1.value.Text + MediumFre2.value.Text + MediumFre3.value.Text + MediumFre4.value.Text);
            int newValue = midFre - 1;

            //值超过最大限制
            if (newValue > 2000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupFre + "2000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupFre + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumFre((int)newValue);
                RefreshMediumFre1Value((int)newValue);
            }
        }

        /// <summary>
        /// The gain handlers use the same pattern with limits 0 to 1000. The thousands step up only
        /// succeeds from 0000, which becomes 1000.
        /// </summary>
        private void MediumGain1_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midGain = Convert.ToInt32(MediumGain1.value.Text + MediumGain2.value.Text + MediumGain3.value.Text + MediumGain4.value.Text);
            int newValue = midGain + 1000;

            //值超过最大限制
            if (newValue > 1000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupGain + "1000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);                
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupGain + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumGain((int)newValue);
                RefreshMediumGainValue((int)newValue);
            }
        }

        /// <summary>
        /// Hundreds step up: 950 becomes 1050 and is rejected; 900 becomes 1000.
        /// </summary>
        private void MediumGain2_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midGain = Convert.ToInt32(MediumGain1.value.Text + MediumGain2.value.Text + MediumGain3.value.Text + MediumGain4.value.Text);
            int newValue = midGain + 100;

            //值超过最大限制
            if (newValue > 1000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupGain + "1000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);                
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupGain + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumGain((int)newValue);
                RefreshMediumGainValue((int)newValue);
            }
        }

        /// <summary>
        /// Tens step up: 995 becomes 1005 and is rejected.
        /// </summary>
        private void MediumGain3_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midGain = Convert.ToInt32(MediumGain1.value.Text + MediumGain2.value.Text + MediumGain3.value.Text + MediumGain4.value.Text);
            int newValue = midGain + 10;

            //值超过最大限制
            if (newValue > 1000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupGain + "1000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);                
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupGain + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumGain((int)newValue);
                RefreshMediumGainValue((int)newValue);
            }
        }

        /// <summary>
        /// Units step up: 999 becomes 1000, the largest accepted gain.
        /// </summary>
        private void MediumGain4_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midGain = Convert.ToInt32(MediumGain1.value.Text + MediumGain2.value.Text + MediumGain3.value.Text + MediumGain4.value.Text);
            int newValue = midGain + 1;

            //值超过最大限制
            if (newValue > 1000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupGain + "1000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);                
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupGain + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumGain((int)newValue);
                RefreshMediumGainValue((int)newValue);
            }
        }

        /// <summary>
        /// Thousands step down: only 1000 can drop to 0; any lower gain goes negative and is
        /// rejected.
        /// </summary>
        private void MediumGain1_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midGain = Convert.ToInt32(MediumGain1.value.Text + MediumGain2.value.Text + MediumGain3.value.Text + MediumGain4.value.Text);
            int newValue = midGain - 1000;

            //值超过最大限制
            if (newValue > 1000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupGain + "1000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupGain + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumGain((int)newValue);
                RefreshMediumGainValue((int)newValue);
            }
        }

        /// <summary>
        /// Hundreds step down: 250 becomes 150.
        /// </summary>
        private void MediumGain2_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midGain = Convert.ToInt32(MediumGain1.value.Text + MediumGain2.value.Text + MediumGain3.value.Text + MediumGain4.value.Text);
            int newValue = midGain - 100;

            //值超过最大限制
            if (newValue > 1000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupGain + "1000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);                
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupGain + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumGain((int)newValue);
                RefreshMediumGainValue((int)newValue);
            }
        }

        /// <summary>
        /// Tens step down: 5 becomes -5 and is rejected.
        /// </summary>
        private void MediumGain3_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midGain = Convert.ToInt32(MediumGain1.value.Text + MediumGain2.value.Text + MediumGain3.value.Text + MediumGain4.value.Text);
            int newValue = midGain - 10;

            //值超过最大限制
            if (newValue > 1000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupGain + "1000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);                
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupGain + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumGain((int)newValue);
                RefreshMediumGainValue((int)newValue);
            }
        }

        /// <summary>
        /// Units step down: 1 becomes 0.
        /// </summary>
        private void MediumGain4_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            int midGain = Convert.ToInt32(MediumGain1.value.Text + MediumGain2.value.Text + MediumGain3.value.Text + MediumGain4.value.Text);
            int newValue = midGain - 1;

            //值超过最大限制
            if (newValue > 1000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxMediumSupGain + "1000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //值低于最小限制
            else if (newValue < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinMediumSupGain + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //新值合法
            else
            {
                myparaControl.paraSingleCtrl.SetMediumGain((int)newValue);
                RefreshMediumGainValue((int)newValue);
            }
        }

        /// <summary>
        /// Writes 2 to turn mid-frequency assist on; ParaLink treats the prefix '2' as on, so a
        /// reload keeps the box checked. It also runs when ParaLink checks the box.
        /// </summary>
        private void mediumswitch_Checked(object sender, RoutedEventArgs e)
        {
            myparaControl.paraSingleCtrl.SetMediumSupSwitch(2);
        }

        /// <summary>
        /// Writes 0 to turn mid-frequency assist off, including when ParaLink clears the box.
        /// </summary>
        private void mediumswitch_Unchecked(object sender, RoutedEventArgs e)
        {
            myparaControl.paraSingleCtrl.SetMediumSupSwitch(0);
        }

        /// <summary>
        /// Copies the detected frequency from vibFre1 into the mid-frequency assist after checking
        /// it lies from 1 to 2000, a lower bound of 1 where the digit handlers allow 0. On success
        /// the value is read back through GetMediumFre and drawn as four digits.
        /// </summary>
        private void importFre3_Click(object sender, RoutedEventArgs e)
        {
            //非法数据
            if (Convert.ToInt32(vibFre1.Text) > 2000)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "2000", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);                
            }
            else if (Convert.ToInt32(vibFre1.Text) < 1)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "1", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
            }
            //合法数据
            else
            {
                // Example: a detected 850 passes, is written and, if the setter reports success,
                // shows as 0, 8, 5, 0; 2500 shows the maximum message and writes nothing.
                bool flag = myparaControl.paraSingleCtrl.SetMediumFre(Convert.ToInt32(vibFre1.Text));

                if (flag == true)
                {
                    string FreValue = myparaControl.paraSingleCtrl.GetMediumFre().ToString();
                    if (FreValue.Length != 4)
                    {
                        FreValue = FreValue.PadLeft(4, '0');
                    }

                    MediumFre1.value.Text = FreValue[0].ToString();
                    MediumFre2.value.Text = FreValue[1].ToString();
                    MediumFre3.value.Text = FreValue[2].ToString();
                    MediumFre4.value.Text = FreValue[3].ToString();
                }
            }
        }
        #endregion

        #region 振动检测相关
        /// <summary>
        /// Writes 3 to turn vibration detection on, the prefix ParaLink looks for; it also runs
        /// when ParaLink checks the box.
        /// </summary>
        private void vbtest_Checked(object sender, RoutedEventArgs e)
        {
            myparaControl.paraSingleCtrl.SetVibrationDetectionSwitch(3);
        }

        /// <summary>
        /// Writes 0 to turn vibration detection off, including when ParaLink clears the box.
        /// </summary>
        private void vbtest_UnChecked(object sender, RoutedEventArgs e)
        {
            myparaControl.paraSingleCtrl.SetVibrationDetectionSwitch(0);
        }

        /// <summary>
        /// Lowers the detection threshold by one and writes it when the result stays from 0.2 to
        /// 100. Text that will not parse lands in the catch, and every rejection restores
        /// originalText2.
        /// </summary>
        private void test_de_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Example: '3.5' becomes 2.5, is written and shown as '2.5'; '1.0' becomes 0.0,
                // below 0.2, and is rejected.
                double value = double.Parse(deThreshold.Text) - 1;

                if (value > 100)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxDeThreshold + "100", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    deThreshold.Text = originalText2;
                    return;
                }

                if (value < 0.2)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinDeThreshold + "0.2", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    deThreshold.Text = originalText2;
                    return;
                }

                myparaControl.paraSingleCtrl.SetDetectThreshold((double)value);
                deThreshold.Text = value.ToString();
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorDeThreshold, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                deThreshold.Text = originalText2;
            }
        }

        /// <summary>
        /// Raises the threshold by one under the same limits and restore rule as test_de_Click.
        /// </summary>
        private void test_in_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Example: '99.5' becomes 100.5 and is rejected; '0.2' becomes 1.2 and is written.
                double value = double.Parse(deThreshold.Text) + 1;

                if (value > 100)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxDeThreshold + "100", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    deThreshold.Text = originalText2;
                    return;
                }

                if (value < 0.2)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinDeThreshold + "0.2", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    deThreshold.Text = originalText2;
                    return;
                }

                myparaControl.paraSingleCtrl.SetDetectThreshold((double)value);
                deThreshold.Text = value.ToString();
            }
            catch
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorDeThreshold, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                deThreshold.Text = originalText2;
            }
        }

        /// <summary>
        /// Stores the deThreshold text as the restore value only when it parses as a number from
        /// 0.2 to 100.
        /// </summary>
        private void deThreshold_MouseMove(object sender, MouseEventArgs e)
        {
            double result;
            bool flag = double.TryParse(deThreshold.Text, out result);

            if (flag && Convert.ToDouble(deThreshold.Text) <= 100 && Convert.ToDouble(deThreshold.Text) >= 0.2)
                originalText2 = deThreshold.Text;
        }

        private void deThreshold_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                //value error
                try
                {
                    if (Convert.ToDouble(deThreshold.Text) > 100)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "100", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                        deThreshold.Text = originalText2;
                        return;
                    }
                    if (Convert.ToDouble(deThreshold.Text) < 0.2)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0.2", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                        deThreshold.Text = originalText2;
                        return;
                    }
                }
                catch (Exception)//your input number is not a valid number, show the error
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    deThreshold.Text = originalText2;
                    deThreshold.Focus();
                    deThreshold.SelectionStart = 0;
                    return;
                }

                // The text is rounded to one decimal first, and the rounded text is what gets
                // written: '12.34' is shown and sent as 12.3, and '0.24' passes the range test and
                // is sent as 0.2.
                deThreshold.Text = Convert.ToDouble(deThreshold.Text).ToString("F1");
                myparaControl.paraSingleCtrl.SetDetectThreshold(Convert.ToDouble(deThreshold.Text));
            }
        }
        #endregion

        #region 低频辅助增益相关
        /// <summary>
        /// Writes 2 to turn low-frequency assist on, matching the prefix ParaLink reads back; it
        /// also runs when ParaLink checks the box.
        /// </summary>
        private void lowswitch_Checked(object sender, RoutedEventArgs e)
        {
            myparaControl.paraSingleCtrl.SetLowSwitch(2);
        }

        /// <summary>
        /// Writes 0 to turn low-frequency assist off, including when ParaLink clears the box.
        /// </summary>
        private void lowswitch_UnChecked(object sender, RoutedEventArgs e)
        {
            myparaControl.paraSingleCtrl.SetLowSwitch(0);
        }

        /// <summary>
        /// Draws a low-frequency value as three integer digits and one tenths digit for lowvb1 to
        /// lowvb4. If the formatted text has no '.', its first four characters are used unchanged.
        /// </summary>
        public void RefreshLowFreValue(double value)
        {
            // Example: 112.5 formats as '112.5', part1 '112' needs no padding, and the digits show
            // 1, 1, 2, 5; 7.3 gives part1 '7', padded to '007', and shows 0, 0, 7, 3.
            string FreValue = value.ToString("F1");
            if (FreValue.Contains('.'))
            {
                string[] parts = FreValue.Split('.');
                string part1 = parts[0];
                string part2 = parts[1];

                // 如果不足三位整数部分，左侧补零
                if (part1.Length != 3)
                {
                    part1 = part1.PadLeft(3, '0');
                }

                // 返回格式化后的四位数
                FreValue = part1  + part2;
            }

            lowvb1.value.Text = FreValue[0].ToString();
            lowvb2.value.Text = FreValue[1].ToString();
            lowvb3.value.Text = FreValue[2].ToString();
            lowvb4.value.Text = FreValue[3].ToString();
        }

        /// <summary>
        /// Accepts low frequencies from 0 to 250 inclusive; a rejected value shows its limit and
        /// returns false, so nothing is written or redrawn.
        /// </summary>
        public bool LowFreLimitCheck(double value)
        {
            if (value > 250)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxLowSupFre + "250", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                return false;
            }

            if (value < 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinLowSupFre + "0", EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                return false;
            }
            return true;            
        }

        /// <summary>
        /// The low-frequency handlers rebuild the value as three integer digits plus a tenths digit
        /// and step it by the chosen place value. Example: '0', '1', '2', '5' reads as 12 + 0.1
        /// times 5 = 12.5; adding 100 gives 112.5, accepted, while from 160.0 it gives 260.0,
        /// rejected.
        /// </summary>
        private void lowvb1_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            //低频直流辅助增益
            double lowFre = Convert.ToDouble(lowvb1.value.Text + lowvb2.value.Text + lowvb3.value.Text) + (0.1 * Convert.ToDouble(lowvb4.value.Text));

            double newValue = lowFre + 100;
            bool flag = LowFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetLowFre((double)newValue);
                RefreshLowFreValue((double)newValue);
            }
        }

        /// <summary>
        /// Hundreds step down: 112.5 becomes 12.5, while 50.0 becomes -50.0 and is rejected.
        /// </summary>
        private void lowvb1_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double lowFre = Convert.ToDouble(lowvb1.value.Text + lowvb2.value.Text + lowvb3.value.Text) + (0.1 * Convert.ToDouble(lowvb4.value.Text));

            double newValue = lowFre - 100;
            bool flag = LowFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetLowFre((double)newValue);
                RefreshLowFreValue((double)newValue);
            }
        }

        /// <summary>
        /// Tens step up: 245.0 becomes 255.0 and is rejected; 240.0 becomes 250.0 and is accepted.
        /// </summary>
        private void lowvb2_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double lowFre = Convert.ToDouble(lowvb1.value.Text + lowvb2.value.Text + lowvb3.value.Text) + (0.1 * Convert.ToDouble(lowvb4.value.Text));

            double newValue = lowFre + 10;
            bool flag = LowFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetLowFre((double)newValue);
                RefreshLowFreValue((double)newValue);
            }
        }

        /// <summary>
        /// Tens step down: 12.5 becomes 2.5.
        /// </summary>
        private void lowvb2_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double lowFre = Convert.ToDouble(lowvb1.value.Text + lowvb2.value.Text + lowvb3.value.Text) + (0.1 * Convert.ToDouble(lowvb4.value.Text));

            double newValue = lowFre - 10;
            bool flag = LowFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetLowFre((double)newValue);
                RefreshLowFreValue((double)newValue);
            }
        }

        /// <summary>
        /// Units step up: 249.5 becomes 250.5 and is rejected.
        /// </summary>
        private void lowvb3_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double lowFre = Convert.ToDouble(lowvb1.value.Text + lowvb2.value.Text + lowvb3.value.Text) + (0.1 * Convert.ToDouble(lowvb4.value.Text));

            double newValue = lowFre + 1;
            bool flag = LowFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetLowFre((double)newValue);
                RefreshLowFreValue((double)newValue);
            }
        }

        /// <summary>
        /// Units step down: 0.5 becomes -0.5 and is rejected.
        /// </summary>
        private void lowvb3_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double lowFre = Convert.ToDouble(lowvb1.value.Text + lowvb2.value.Text + lowvb3.value.Text) + (0.1 * Convert.ToDouble(lowvb4.value.Text));

            double newValue = lowFre - 1;
            bool flag = LowFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetLowFre((double)newValue);
                RefreshLowFreValue((double)newValue);
            }
        }

        /// <summary>
        /// Tenths step up. A sum such as 12.5 + 0.1 may not be exact in double arithmetic; the F1
        /// format in RefreshLowFreValue rounds it to '12.6' for display, while SetLowFre receives
        /// the unrounded double.
        /// </summary>
        private void lowvb4_IncreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double lowFre = Convert.ToDouble(lowvb1.value.Text + lowvb2.value.Text + lowvb3.value.Text) + (0.1 * Convert.ToDouble(lowvb4.value.Text));

            double newValue = lowFre + 0.1;
            bool flag = LowFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetLowFre((double)newValue);
                RefreshLowFreValue((double)newValue);
            }
        }

        /// <summary>
        /// Tenths step down: 0.1 becomes 0.0, the smallest accepted value.
        /// </summary>
        private void lowvb4_DecreaseClickEvent(object sender, RoutedEventArgs e)
        {
            double lowFre = Convert.ToDouble(lowvb1.value.Text + lowvb2.value.Text + lowvb3.value.Text) + (0.1 * Convert.ToDouble(lowvb4.value.Text));

            double newValue = lowFre - 0.1;
            bool flag = LowFreLimitCheck(newValue);

            if (flag == true)
            {
                myparaControl.paraSingleCtrl.SetLowFre((double)newValue);
                RefreshLowFreValue((double)newValue);
            }
        }
        #endregion

        #region 参数上传相关
        /// <summary>
        /// Reads all parameters from the drive again and redraws the page from the result. While
        /// the sampling channel runs, it only shows a message and returns.
        /// </summary>
        private void upload_Click(object sender, RoutedEventArgs e)
        {
            if (App.ProtocolUpLayerMan1.channelCtrl.IsSampling)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.StopSamplingThenUploadPara, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                return;
            }

            bool paraFlag = true;
            // RefreashParaList runs whatever the read returned, so the page redraws from the
            // protocol layer's list as it stands after the read.
            paraFlag = myparaControl.ReadMultiParameters(true, null);
            RefreashParaList();
        }
        #endregion
    }
}
