/*
 * Shows the tuning result as a parameter list in its own frame and lets the user read parameters
 * back from the drive (upload) or save them through the list page (downloadSave). At construction
 * it takes its parameter, command and status helpers from App.ProtocolUpLayerMan1. Both buttons
 * follow login and connection on each TimerTick. After a read it raises startRefreshEvent so the
 * owner can refresh other views.
 */
using GaldeVik.GeneralService;
using GaldeVik.PageEvent;
using GaldeVik.Properties;
using GaldeVik.QuickSettingGuide;
using GaldeVik.ServoControls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GaldeVik.Protocol;
using log4net;
using GaldeVik.MenuTabFrame;

namespace GaldeVik.GainAdjust
{
    /// <summary>
    /// ResultConfirm.xaml 的交互逻辑
    /// </summary>
    public partial class ResultConfirm : Page
    {
        public int modeIndex;
        private ParaControl myparaControl = null;
        private CommandSend mycmdSendCtrl = null;
        private StatusRead mystatReadCtrl = null;
        ParaCtrl.ParaDef curPara;
        public ParaListPage listpage = new ParaListPage();
        List<StiffnessInfo> xStiff;
        private bool forwardFlag = false;
        private bool backFlag = false;
        private bool repeatFlag = false;
        public bool switchFlag = false;
        private bool repeatPos = true;
        MainWindow mycontrolWindow;

        public event TuneUpLoadRefreshRunEventHaneler startRefreshEvent;
        Summary mySummary = null;

        private ParameterPage paraPage;
        private bool waitToSaveEEP = false;

        /// <summary>
        /// Both buttons start disabled. They only become usable once a TimerTick sees the user
        /// logged in and the link connected.
        /// </summary>
        public ResultConfirm()
        {
            InitializeComponent();
            myparaControl = App.ProtocolUpLayerMan1.paraCtrl;
            mycmdSendCtrl = App.ProtocolUpLayerMan1.cmdSendCtrl;
            mystatReadCtrl = App.ProtocolUpLayerMan1.statReadCtrl;
           
            prjFrame.Content = listpage;
            listpage.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            listpage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            listpage.Margin = new Thickness(7);
            downloadSave.IsEnabled = false;
            upload.IsEnabled = false;
            TipValue();
        }

        /// <summary>
        /// tip控件值
        /// </summary>
        public void TipValue()
        {
        }
        
        public void TimerTick(StatusRead shStat)
        {
            // The list page saves a download to EEPROM on its own tick.
            listpage.TimerTick();
            // Re-evaluated on every tick, so a logout or disconnect disables both buttons by the
            // next tick.
            if ((GlobalPara.HasLogin == true) && (App.CommLayer.IsConnect))
            {
                downloadSave.IsEnabled =  true;
                upload.IsEnabled = true;
            }
            else
            {
                downloadSave.IsEnabled = false;
                upload.IsEnabled = false;
            }
            
        }

        // 刷新
        public void Refresh()
        {

        }

        public void RefreashParaList()
        {
            listpage.RefreashParaList();
        }

        // 绑定参数列表
        // 已没用
        public void ParaLink2(List<ParaCtrl.ParaDef> paraList)
        {
            foreach (ParaCtrl.ParaDef curPara in paraList)
            {
            }
        }

        // 绑定作用:更新显示内容
        internal void ParaLink(ParaControl paraCtrl_)
        {
            listpage.RefreashParaList();
        }

        /// <summary>
        /// Saving is handled entirely by the list page's own handler, which gets the same sender
        /// and event args.
        /// </summary>
        private void downloadSave_Click(object sender, RoutedEventArgs e)
        {
            listpage.downloadSave_Click(sender, e);
        }

        /// <summary>
        /// Also called from the wizard with null event args, so it must not rely on e. Reading is
        /// refused while channel sampling runs. Otherwise the list is refreshed and
        /// startRefreshEvent raised whatever ReadMultiParameters returns.
        /// </summary>
        public void upload_Click(object sender, RoutedEventArgs e)
        {
            if (App.ProtocolUpLayerMan1.channelCtrl.IsSampling == true)
            {
                ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Information,
                 GaldeVik.Properties.ResourceString.StopSamplingThenUploadPara,
                 EDialogTheme.INFO, GaldeVik.Properties.ResourceString.OKButtonText, "", false, false);
            }
            else
            {
                bool rtn = true;
                rtn = myparaControl.ReadMultiParameters(true);
                listpage.RefreashParaList();
                TuneToRunActionEventArgs arg = new TuneToRunActionEventArgs();
                startRefreshEvent(this, arg);
            }
        }

        public void uploadname()
        {
            bool rtn = true;
            rtn = myparaControl.ReadMultiParameters(true);
        }
        /// <summary>
        /// Sends VelStop_01_Force, DecEnable_00_Force, ContinueClrAlm_03_Force and
        /// BaseParaLoad_09_Force in that order, each with false as the second argument.
        /// </summary>
        private void VelStopBtn_Click(object sender, RoutedEventArgs e)
        {
            mycmdSendCtrl.WriteCommand(ControlCommand.VelStop_01_Force, false);
            mycmdSendCtrl.WriteCommand(ControlCommand.DecEnable_00_Force, false);
            mycmdSendCtrl.WriteCommand(ControlCommand.ContinueClrAlm_03_Force, false);
            mycmdSendCtrl.WriteCommand(ControlCommand.BaseParaLoad_09_Force, false);
        }
    }
}
