/*
 * Reads the drive's auto-tuning, position range, stiffness, inertia, gravity torque and detection
 * threshold parameters into the page's controls, and writes the user's choices back through the
 * shared parameter controller. ParaLink decodes the combined auto-tuning value into three radio
 * groups. The groups' Checked handlers store the matching addends in StiffLevel, StartSet and
 * LearnModeSet, and write_Click adds those addends back into one value before sending it.
 * TimerTick is called periodically from outside and switches the controls on only while the user
 * is logged in and the drive is connected. The KeyDown handlers only give range feedback when
 * Enter is pressed, and write_Click repeats every check before anything is sent.
 */
using GaldeVik.Properties;
using GaldeVik.Protocol;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace GaldeVik.GainAdjust
{
    /// <summary>
    /// ParameterSetting.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterSetting : Page
    {
        /// <summary>
        /// Builds the page and fills it from any parameter list that has already been read. It then
        /// leaves every input disabled until TimerTick sees a logged-in, connected state.
        /// </summary>
        public ParameterSetting()
        {
            InitializeComponent();

            // Caches the shared controllers from App.ProtocolUpLayerMan1; write_Click sends all of
            // its writes through myparaControl.paraSingleCtrl.
            myparaControl = App.ProtocolUpLayerMan1.paraCtrl;
            mycmdSendCtrl = App.ProtocolUpLayerMan1.cmdSendCtrl;
            mystatReadCtrl = App.ProtocolUpLayerMan1.statReadCtrl;

            // ParaLink runs only when parameters have already been read. Otherwise the radio
            // buttons keep their defaults and the addend fields stay at zero until
            // RefreashParaList is called.
            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null && App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)
               
            {
                ParaLink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);    //判断是否连接伺服
                  
            }
           
            // These lines must come after ParaLink, because the start and load-mode Checked
            // handlers that ParaLink triggers can enable stiff_value, interio_value and
            // gravity_value. Disabling afterwards makes every control start disabled.
            mode_0.IsEnabled = false;
            mode_1.IsEnabled = false;
            // Checking mode_1 raises mode_1_Checked, so the shared GlobalVar.ModeSet becomes 2
            // each time a page is constructed.
            mode_1.IsChecked = true;
            mode_2.IsEnabled = false;
            level_1.IsEnabled = false;
            level_2.IsEnabled = false;
            level_3.IsEnabled = false;
            start_1.IsEnabled = false;
            start_2.IsEnabled = false;
            learnmode_0.IsEnabled = false;
            learnmode_1.IsEnabled = false;
            learnmode_2.IsEnabled = false;
            range_1.IsEnabled = false;
            write.IsEnabled = false;
            stiff_value.IsEnabled = false; 
            interio_value.IsEnabled = false;
            gravity_value.IsEnabled = false;
            vbtest_1.IsEnabled = false;
            // Tooltips are set once, since the bounds are constants.
            TipValue();
        }

        #region tips
        //提示参数范围
        public void TipValue()
        {
            // Each tooltip is the ResourceString.Range text followed by the bounds, for example
            // "[0,5000]" for inertia. These bounds repeat the checks in the KeyDown handlers and
            // in write_Click, so a range change has to be made in all three places.
            range_1.ToolTip = string.Format(ResourceString.Range + "[{0},{1}]", "0", int.MaxValue.ToString());
            stiff_value.ToolTip = string.Format(ResourceString.Range + "[{0},{1}]", "0", "31");//32级刚性
            interio_value.ToolTip = string.Format(ResourceString.Range + "[{0},{1}]", "0", "5000");
            gravity_value.ToolTip = string.Format(ResourceString.Range + "[{0},{1}]", "-100", "100");
            vbtest_1.ToolTip = string.Format(ResourceString.Range + "[{0},{1}]", "0.2", "100");
        }
        #endregion

        /// <summary>
        /// Stiffness-level addend of the auto-tuning value: 0, 1 or 2 from level_1 to level_3.
        /// </summary>
        int StiffLevel;
        /// <summary>
        /// Preset-stiffness addend: 0 for start_1, 16 for start_2. When it is 16, write_Click also
        /// sends stiff_value.
        /// </summary>
        int StartSet;
        /// <summary>
        /// Load-mode addend: 0, 4 or 8 from learnmode_0 to learnmode_2. Only 0 makes write_Click
        /// send the inertia ratio and gravity torque.
        /// </summary>
        int LearnModeSet;
        /// <summary>
        /// Static, so every instance of this page shares the selected adjustment mode (1, 2 or 3
        /// from mode_0 to mode_2, 0 after resetMode), and code outside the page can read it. It is
        /// not part of the auto-tuning value that write_Click sends.
        /// </summary>
        public static class GlobalVar
        {
            public static int ModeSet;
        }
        int buffer = 0;
        bool res_write = false;
        int RunDirectionSet;
        /// <summary>
        /// Parameter controller shared with the rest of the application; write_Click sends all
        /// writes through its paraSingleCtrl.
        /// </summary>
        ParaControl myparaControl;
        CommandSend mycmdSendCtrl;
        StatusRead mystatReadCtrl;
        MenuTabControl.RunningTabCtrl m_RunningTabCtrl;
        ParasSettingTabCtrl m_parasettingtabctrl;
        //伺服状态定时刷新函数
        public void TimerTick(StatusRead shStat)
        {
            //只有连接上伺服，该界面的所有功能才起作用
            if (GeneralService.GlobalPara.HasLogin && App.CommLayer.IsConnect)
            {

                // In the connected branch stiff_value, interio_value and gravity_value follow the
                // current start and load-mode selections.
                stiff_value.IsEnabled = start_2.IsChecked == true;
                interio_value.IsEnabled = learnmode_0.IsChecked == true;
                gravity_value.IsEnabled = learnmode_0.IsChecked == true;
                mode_0.IsEnabled = true;
                mode_1.IsEnabled = true;
                mode_2.IsEnabled = true;
                level_1.IsEnabled = true;
                level_2.IsEnabled = true;
                level_3.IsEnabled = true;
                start_1.IsEnabled = true;
                start_2.IsEnabled = true;
                learnmode_0.IsEnabled = true;
                learnmode_1.IsEnabled = true;
                learnmode_2.IsEnabled = true;
                range_1.IsEnabled = true;
                write.IsEnabled = true;
                vbtest_1.IsEnabled = true;
            }
            else
            {
                // Unlike the connected branch, this branch also disables the three value boxes, so
                // nothing can be edited while logged out or disconnected.
                mode_0.IsEnabled = false;
                mode_1.IsEnabled = false;
                mode_2.IsEnabled = false;
                level_1.IsEnabled = false;
                level_2.IsEnabled = false;
                level_3.IsEnabled = false;
                start_1.IsEnabled = false;
                start_2.IsEnabled = false;
                learnmode_0.IsEnabled = false;
                learnmode_1.IsEnabled = false;
                learnmode_2.IsEnabled = false;
                range_1.IsEnabled = false;
                write.IsEnabled = false;
                stiff_value.IsEnabled = false;
                interio_value.IsEnabled = false;
                gravity_value.IsEnabled = false;
                vbtest_1.IsEnabled = false;
               
            }
        }


        /// <summary>
        /// Called from outside once parameters are available; an empty or null list leaves the
        /// controls as they are.
        /// </summary>
        public void RefreashParaList()
        {
            if (App.ProtocolUpLayerMan1.paraCtrl.ParaList != null && App.ProtocolUpLayerMan1.paraCtrl.ParaList.Count > 0)

            {
                ParaLink(App.ProtocolUpLayerMan1.paraCtrl.ParaList);    //判断是否连接伺服

            }
        }

        #region 界面功能实现
        //参数关联函数
        public void ParaLink(List<ParaCtrl.ParaDef> paraList)
        {
            // Each parameter is matched by its paraInd against the EParaInd members and copied
            // into one control. Parameters that match none of them are skipped.
            foreach (var cmd in paraList)
            {
                // The auto-tuning value is decoded as level (0 to 2) plus load mode (0, 4 or 8)
                // plus preset (0 or 16). For example, "21" is 1 + 4 + 16, which gives level_2,
                // learnmode_1 and start_2. Values outside the listed cases, such as "3" or "7",
                // leave all three groups unchanged.
                if (cmd.ParaIndex.paraInd == (int)ParaCtrl.EParaInd.AutotuneLevel)
                {
                    switch (cmd.ParaValue)
                    {
                        // Setting IsChecked raises the button's Checked handler only when the
                        // button was not already checked, and that handler keeps the matching
                        // addend field and the box enabled states in step with the decoded value.
                        case "0":
                            level_1.IsChecked = true;
                            start_1.IsChecked = true;
                            learnmode_0.IsChecked = true;
                            break;
                        case "1":
                            level_2.IsChecked = true;
                            start_1.IsChecked = true;
                            learnmode_0.IsChecked = true;
                            break;
                        case "2":
                            level_3.IsChecked = true;
                            start_1.IsChecked = true;
                            learnmode_0.IsChecked = true;
                            break;
                        case "4":
                            level_1.IsChecked = true;
                            learnmode_1.IsChecked = true;
                            start_1.IsChecked = true;
                            break;
                        case "5":
                            level_2.IsChecked = true;
                            learnmode_1.IsChecked = true;
                            start_1.IsChecked = true;
                            break;
                        case "6":
                            level_3.IsChecked = true;
                            learnmode_1.IsChecked = true;
                            start_1.IsChecked = true;
                            break;
                        case "8":  //工作台模式
                            level_1.IsChecked = true;
                            learnmode_2.IsChecked = true;
                            start_1.IsChecked = true;
                            break;
                        case "9":  //工作台模式
                            level_2.IsChecked = true;
                            learnmode_2.IsChecked = true;
                            start_1.IsChecked = true;
                            break;
                        case "10":  //工作台模式
                            level_3.IsChecked = true;
                            learnmode_2.IsChecked = true;
                            start_1.IsChecked = true;
                            break;
                            /*加入使用预设刚性的选项*/
                        case "16":
                            // Cases 16 to 26 are the same level and load-mode pairs as 0 to 10,
                            // plus 16, and they select start_2, which enables stiff_value for the
                            // preset stiffness.
                            level_1.IsChecked = true;
                            learnmode_0.IsChecked = true;
                            start_2.IsChecked = true;
                            break;
                        case "17":
                            level_2.IsChecked = true;
                            learnmode_0.IsChecked = true;
                            start_2.IsChecked = true;
                            break;
                        case "18":
                            level_3.IsChecked = true;
                            learnmode_0.IsChecked = true;
                            start_2.IsChecked = true;
                            break;
                        case "20":
                            level_1.IsChecked = true;
                            learnmode_1.IsChecked = true;
                            start_2.IsChecked = true;
                            break;
                        case "21":
                            level_2.IsChecked = true;
                            learnmode_1.IsChecked = true;
                            start_2.IsChecked = true;
                            break;
                        case "22":
                            level_3.IsChecked = true;
                            learnmode_1.IsChecked = true;
                            start_2.IsChecked = true;
                            break;
                        case "24":  //工作台模式
                            level_1.IsChecked = true;
                            learnmode_2.IsChecked = true;
                            start_2.IsChecked = true;
                            break;
                        case "25":  //工作台模式
                            level_2.IsChecked = true;
                            learnmode_2.IsChecked = true;
                            start_2.IsChecked = true;
                            break;
                        case "26":  //工作台模式
                            level_3.IsChecked = true;
                            learnmode_2.IsChecked = true;
                            start_2.IsChecked = true;
                            break;
                    }
                    // The continue statements end handling of this entry once it has been
                    // consumed, because each parameter feeds exactly one control.
                    continue;

                }
                // The raw parameter string goes straight into the text box. It is only checked
                // when the user presses Enter or clicks write.
                if (cmd.ParaIndex.paraInd == (int)ParaCtrl.EParaInd.PositionRange)
                {
                    range_1.Text = cmd.ParaValue;
                    continue;
                }
                if (cmd.ParaIndex.paraInd == (int)ParaCtrl.EParaInd.StiffnessRatio)
                {
                    stiff_value.Text = cmd.ParaValue;
                    continue;
                }
                if (cmd.ParaIndex.paraInd == (int)ParaCtrl.EParaInd.InteriaRatio)
                {
                    interio_value.Text = cmd.ParaValue;
                    continue;
                }
                if (cmd.ParaIndex.paraInd == (int)ParaCtrl.EParaInd.GravityTorque)
                {
                    gravity_value.Text = cmd.ParaValue;
                    continue;
                }
                if (cmd.ParaIndex.paraInd == (int)ParaCtrl.EParaInd.DetectThreshold)
                {
                    vbtest_1.Text = cmd.ParaValue;
                    continue;
                }



                
            }
        }

        //模式管理
        //选择手动调整
        private void mode_0_Checked(object sender, RoutedEventArgs e)
        {
            // Only the static mode is recorded. This value is not written to the drive anywhere in
            // this page.
            GlobalVar.ModeSet = 1;
        }
        //选择单参数调整
        private void mode_1_Checked(object sender, RoutedEventArgs e)
        {
            GlobalVar.ModeSet = 2;
        }
        /// <summary>
        /// Because Checked fires only on a change, ModeSet stays 0 if mode_1 was already checked.
        /// write_Click then turns that 0 back into 2 by calling mode_1_Checked directly.
        /// </summary>
        public void resetMode()
        {
            GlobalVar.ModeSet = 0;
            mode_1.IsChecked = true;
        }
        //选择多参数调整
        private void mode_2_Checked(object sender, RoutedEventArgs e)
        {
            GlobalVar.ModeSet = 3;
        }
        //选择培训模式状态
        private void mode_3_Checked(object sender, RoutedEventArgs e)
        {
            GlobalVar.ModeSet = 0;
        }

        //刚度选择，可扩展到0~31的32级
        //运行刚性等级1
        private void level_1_Checked(object sender, RoutedEventArgs e)
        {
            // The level addend occupies the low values 0 to 2, so adding 4, 8 or 16 for the other
            // groups never collides with it.
            StiffLevel = 0;
        }
        //运行刚性等级2
        private void level_2_Checked(object sender, RoutedEventArgs e)
        {
            StiffLevel = 1;
        }
        //运行刚性等级3
        private void level_3_Checked(object sender, RoutedEventArgs e)
        {
            StiffLevel = 2;
        }
        // 刚性预设
        private void start_1_Checked(object sender, RoutedEventArgs e)
        {
            // Without a preset stiffness the stiffness box is locked, and write_Click does not
            // send it.
            StartSet = 0;
            stiff_value.IsEnabled = false;
        }

        private void start_2_Checked(object sender, RoutedEventArgs e)
        {
            // Adding 16 marks the preset-stiffness variants; for example, level_1 with learnmode_0
            // gives 0 + 0 + 16 = 16.
            StartSet = 16;
            stiff_value.IsEnabled = true;
        }

        /// <summary>
        /// 负载模式状态
        private void learnmode_0_Checked(object sender, RoutedEventArgs e)
        {
            // Only this load mode enables the inertia and gravity inputs, and write_Click
            // validates and sends them only when this button is checked.
            LearnModeSet = 0;
            interio_value.IsEnabled = true;
            gravity_value.IsEnabled = true;
        }

        private void learnmode_1_Checked(object sender, RoutedEventArgs e)
        {
            // Modes 4 and 8 lock the inertia and gravity boxes, and their current values are not
            // sent.
            LearnModeSet = 4;
            interio_value.IsEnabled = false;
            gravity_value.IsEnabled = false;
        }

        private void learnmode_2_Checked(object sender, RoutedEventArgs e)
        {
            LearnModeSet = 8;
            interio_value.IsEnabled = false;
            gravity_value.IsEnabled = false;
        }
        //不允许输入非数字
        private void range_1_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Other keys pass through untouched. The range check runs only on Enter and gives
                // feedback without changing the text.
                if (e.Key == Key.Enter)
                {
                    // Convert.ToInt32 throws on empty or non-numeric text and on values outside
                    // the int range, for example "3000000000". All of these go to the catch below,
                    // which resets the box to "0".
                    if (Convert.ToInt32(range_1.Text) > int.MaxValue)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + int.MaxValue.ToString(), ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                    if (Convert.ToInt32(range_1.Text) < 0)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                }
            }

            catch (Exception)
            {
                
                // The box is reset to "0" and refocused with the caret at the start, so the user
                // can type a new value straight away.
                ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidIntegerNumber, ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                range_1.Text = "0";
                range_1.Focus();
                range_1.SelectionStart = 0;
            }

        }

        /// <summary>
        /// Validates the position range and the detection threshold first; any failure shows a
        /// dialog and returns before anything is written. It then sends the auto-tuning value, the
        /// optional preset stiffness, the optional inertia and gravity pair, the threshold and the
        /// position range. The success dialog depends only on the result of the final SetPosRange
        /// call.
        /// </summary>
        private void write_Click(object sender, RoutedEventArgs e)
        {
           
            try
            {
                #region 输入判断
                int range;
                // TryParse sends text that cannot be parsed to the RangeSetError dialog instead of
                // an exception. The later Convert.ToInt32 calls parse the same, already accepted
                // text.
                bool isval1 = Int32.TryParse(range_1.Text, out range);
                if (isval1)
                {
                    if (Convert.ToInt32(range_1.Text) > int.MaxValue)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxRangeSetError + int.MaxValue.ToString(), ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                    if (Convert.ToInt32(range_1.Text) < 0)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinRangeSetError + "0", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                }
                else
                {
                    ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.RangeSetError, ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                    return;
                }

                double Vth;
                // The threshold accepts decimals in the range 0.2 to 100, matching its tooltip and
                // vbtest_1_KeyDown.
                bool isval4 = double.TryParse(vbtest_1.Text, out Vth);
                if (isval4)
                {
                    if (Convert.ToDouble(vbtest_1.Text) > 100)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxDeThreshold + "100", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                    if (Convert.ToDouble(vbtest_1.Text) < 0.2)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinDeThreshold + "0.2", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                }
                else
                {
                    ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorDeThreshold, ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                    return;
                }

                #endregion
                //模式管理
                if (GlobalVar.ModeSet > 0)
                {
                    // Re-checking the radio button that matches ModeSet has no effect when that
                    // button is already checked, so ModeSet keeps its value here.
                    switch (GlobalVar.ModeSet)
                    {
                        case 1:  //手动模式
                            mode_0.IsChecked = true;
                            break;
                        case 2: //单参数模式
                            mode_1.IsChecked = true;

                            break;
                        case 3: //多参数模式
                            mode_2.IsChecked = true;
                            break;
                    }
                }
                else
                {
                    // ModeSet is 0 only after resetMode or mode_3_Checked; calling the handler
                    // directly restores 2 without touching the radio buttons.
                    mode_1_Checked(this, null);
                }
                // Rebuilds the value that ParaLink decodes. For example, level_3 (2) with
                // learnmode_2 (8) and start_1 (0) gives 10.
                int Mode = StiffLevel + LearnModeSet + StartSet;
                // The auto-tuning value is sent only after the stiffness, inertia and gravity
                // fields below are checked.


                // The preset stiffness is only checked and sent when start_2 is selected; its
                // accepted range is 0 to 31.
                if (start_2.IsChecked == true)
                {
                    int stiff;
                    bool isval3 = Int32.TryParse(stiff_value.Text, out stiff);
                    if (isval3)
                    {
                        if (Convert.ToInt32(stiff_value.Text) > 31) //允许设置为32级
                        {
                            ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxStiffSetError + "31", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                            return;
                        }
                        if (Convert.ToInt32(stiff_value.Text) < 0)
                        {
                            ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinStiffSetError + "0", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                            return;
                        }
                    }
                    else
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.StiffSetError, ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                }

                // Inertia (integer 0 to 5000) and gravity torque (decimal -100 to 100) are both
                // checked before either is sent, so a bad gravity value also keeps the inertia
                // value from being written.
                if (learnmode_0.IsChecked == true)
                {
                    int interia;
                    bool isval6 = Int32.TryParse(interio_value.Text, out interia);
                    if (isval6)
                    {
                        if (Convert.ToInt32(interio_value.Text) > 5000)
                        {
                            ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxInterioSetError + "5000", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                            return;

                        }
                        if (Convert.ToInt32(interio_value.Text) < 0)
                        {
                            ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinInterioSetError + "0", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                            return;
                        }
                    }
                    else
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.InterioSetError, ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }

                    double gravity;
                    bool isval7 = double.TryParse(gravity_value.Text, out gravity);
                    if (isval7)
                    {
                        if (Convert.ToDouble(gravity_value.Text) > 100)
                        {
                            ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MaxGravitySetError + "100", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);//输入最大负载比上限100
                            return;

                        }
                        if (Convert.ToDouble(gravity_value.Text) < -100)
                        {
                            ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.MinGravitySetError + "-100", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                            return;

                        }
                    }
                    else
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.GravitySetError, ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }

                }
                myparaControl.paraSingleCtrl.SetAutoAdjust(Mode);
                if (start_2.IsChecked == true)
                {
                    // The stiffness text has passed TryParse and the range checks, so this
                    // conversion cannot throw.
                    myparaControl.paraSingleCtrl.SetServoStiffness(Convert.ToInt32(stiff_value.Text));
                }
                if (learnmode_0.IsChecked == true)
                {
                    // Inertia is sent as an int and gravity torque as a double, matching how each
                    // was parsed above.
                    myparaControl.paraSingleCtrl.SetServoInteriaRatio(Convert.ToInt32(interio_value.Text));
                    myparaControl.paraSingleCtrl.SetServoGravityTorque(Convert.ToDouble(gravity_value.Text));
                }
                // The threshold is rounded to one decimal and written back to the box before it is
                // sent, so the box shows the value the drive receives; for example, 12.34 is sent
                // as 12.3.
                vbtest_1.Text = Convert.ToDouble(vbtest_1.Text).ToString("F1");
                myparaControl.paraSingleCtrl.SetDetectThreshold(Convert.ToDouble(vbtest_1.Text));
                // Only the result of SetPosRange decides whether success is reported; the earlier
                // Set calls return nothing that is checked here.
                res_write = myparaControl.paraSingleCtrl.SetPosRange(Convert.ToInt32(range_1.Text));
                // A false result shows no dialog, and Write2 is not set.
                if (res_write)
                {
                    ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ParameterDownloadSucceeded, ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                    // Sets a flag on ParasSettingTabCtrl that records a successful write from this
                    // page.
                    ParasSettingTabCtrl.GlobalVarWriteFlag.Write2 = true;
                }


            }
            catch (Exception)
            {
                // Any exception raised while sending ends up here. The writes already made before
                // the exception are not undone.
                ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidIntegerNumber, ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                //连接前的写入操作的异常
            }
        }


        /// <summary>
        /// On Enter, checks the preset stiffness against 0 to 31. Out-of-range text is left as
        /// typed, and unparseable text is reset to "0".
        /// </summary>
        private void stiff_value_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter triggers the check, so typing digits never opens a dialog.
                if (e.Key == Key.Enter)
                {
                    if (Convert.ToInt32(stiff_value.Text) > 31)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "31", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;//允许32级刚性
                    }
                    if (Convert.ToInt32(stiff_value.Text) < 0)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                }
            }

            catch (Exception)
            {
                // Empty or non-integer text such as "3.5" makes Convert.ToInt32 throw, so the box
                // is reset to "0".
                ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidIntegerNumber, ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                stiff_value.Text = "0";
                stiff_value.Focus();
                stiff_value.SelectionStart = 0;
            }
        }

        /// <summary>
        /// On Enter, checks the inertia ratio as an integer from 0 to 5000, following the same
        /// pattern as the stiffness box.
        /// </summary>
        private void interio_value_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    if (Convert.ToInt32(interio_value.Text) > 5000)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "5000", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                    if (Convert.ToInt32(interio_value.Text) < 0)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                }
            }

            catch (Exception)
            {
                ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidIntegerNumber, ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                interio_value.Text = "0";
                interio_value.Focus();
                interio_value.SelectionStart = 0;
            }
        }

        /// <summary>
        /// On Enter, checks the gravity torque as a decimal from -100 to 100, so values such as
        /// "-12.5" pass.
        /// </summary>
        private void gravity_value_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    if (Convert.ToDouble(gravity_value.Text) > 100)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "100", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                    if (Convert.ToDouble(gravity_value.Text) < -100)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "-100", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                }
            }

            catch (Exception)
            {
                ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidIntegerNumber, ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                gravity_value.Text = "0";
                gravity_value.Focus();
                gravity_value.SelectionStart = 0;
            }
        }
        /// <summary>
        /// On Enter, checks the detection threshold against 0.2 to 100. A value that passes is
        /// reformatted to one decimal, the same way write_Click formats it.
        /// </summary>
        private void vbtest_1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Unlike the other handlers, the try sits inside the Enter test, because the
                // reformatting step below has to be skipped after a failure.
                try
                {
                    if (Convert.ToDouble(vbtest_1.Text) > 100)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMaximum + "100", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                    if (Convert.ToDouble(vbtest_1.Text) < 0.2)
                    {
                        ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ErrorMinimum + "0.2", ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                        return;
                    }
                }
                catch (Exception)
                {
                    // This return skips the reformatting step, leaving "0" in the box. That value
                    // is below 0.2, so write_Click will still reject it.
                    ServoControls.ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt, ResourceString.EnterValidNumber, ServoControls.EDialogTheme.INFO, ResourceString.OKButtonText);
                    vbtest_1.Text = "0";
                    vbtest_1.Focus();
                    vbtest_1.SelectionStart = 0;
                    return;
                }
                // Reached only when the value is in range; for example, "5" becomes "5.0" and
                // "12.34" becomes "12.3".
                vbtest_1.Text = Convert.ToDouble(vbtest_1.Text).ToString("F1");

            }




        }
        #endregion

    }
}
