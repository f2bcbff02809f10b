/*
 * Handles the alarm panel's two actions: Clear asks for confirmation and then has the bound error
 * page empty its history list, and Reset sends the alarm-reset command only when the drive takes
 * commands from the PC monitor channel. The Reset button is enabled only while logged in; its
 * state is set from the stored login flag on load and afterwards follows login and
 * connection-close events, which the control subscribes to on Loaded and unsubscribes from on
 * Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GaldeVik.Protocol;
using GaldeVik.MenuTabFrame;
using GaldeVik.GeneralService;
using GaldeVik.Properties;
using GaldeVik.ServoControls;
using static GaldeVik.GeneralService.ConfigurationProcess;

namespace GaldeVik.MenuTabControl
{
    /// <summary>
    /// ErrorInfoTabCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorInfoTabCtrl : UserControl, BasePageInterface
    {
        ErrorInfoPage errInfoPage;
        /// <summary>
        /// Shared command sender, taken from the protocol layer once in the constructor.
        /// </summary>
        CommandSend cmdSendCtrl;       
        public ErrorInfoTabCtrl()
        {
            InitializeComponent();
            cmdSendCtrl = App.ProtocolUpLayerMan1.cmdSendCtrl;
        }
        public void BindControlPage(Page page)
        {
            errInfoPage = page as ErrorInfoPage;
        }
        //Exit Page
        public bool IsCanExitPage()
        {
            // IsDataChanged always returns false, so leaving this page never asks for
            // confirmation.
            if (IsDataChanged())
            {
                bool isTime = ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.AreYouSureToExitThisPage, EDialogTheme.INFO, ResourceString.Yes, ResourceString.No, false, false);
                if (!isTime)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
        public bool IsDataChanged()
        {
            return false;
        }
        public bool DoShowAxisCombo()
        {
            return false;
        }
        public void AxisChanged(string axis)
        {
        }
        public void ConnectedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
            }));
        }
        public void DisconnectedEvent(object sender, EventArgs e)
        {
            try
            {
                // Invoke runs the change on the UI thread; a TaskCanceledException, raised when
                // the dispatcher shuts down during exit, is ignored.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // A closed connection disables Reset until a later login event enables it
                    // again.
                    this.ResetErrBtn.IsEnabled = false;
                }));
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
            }
        }
        public void LoginEvent(object sender, SimpleEventArgs<byte> e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // A non-zero argument means logged in and enables Reset; zero disables it.
                if (e.Arg != 0)
                {
                    this.ResetErrBtn.IsEnabled = true;
                }
                else
                {
                    this.ResetErrBtn.IsEnabled = false;
                }
            }));
        }

        //Clear all
        private void ClearErrBtn_Click(object sender, RoutedEventArgs e)
        {
            bool isClear = false;
            // Only the OK answer clears the list; cancelling leaves the history untouched.
            bool result = ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.WhetherClearAllList
                , EDialogTheme.INFO, ResourceString.OKButtonText, ResourceString.Cancel, false, false);
            if (result)
            {
                isClear = true;
            }
            if (isClear)
            {
                errInfoPage.ClearHistoryErrorList();
            }
        }
        //Reset alarm
        private void ResetErrBtn_Click(object sender, RoutedEventArgs e)
        {
            // The reset command is sent only on the PC monitor channel; on any other channel the
            // user gets the ControlAtHost error and nothing is sent.
            ParaCtrl.CMDChannel ch = App.ProtocolUpLayerMan1.paraCtrl.paraSingleCtrl.GetServoCMDChannel();
            if (ch == ParaCtrl.CMDChannel.PCMonitorCH)
                cmdSendCtrl.WriteCommand(ControlCommand.ResetAlarmWaring, true);
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error, ResourceString.ControlAtHost, EDialogTheme.ERROR, ResourceString.OKButtonText, "", false, false);
            }
                
        }
        //AlarmSource
        private void CurErrBtn_Click(object sender, RoutedEventArgs e)
        {

        }
        //WarringSource
        private void AllErrBtn_Click(object sender, RoutedEventArgs e)
        {

        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The login event only reports later changes, so the starting state comes from the
            // stored login flag.
            if (GlobalPara.HasLogin)
            {
                this.ResetErrBtn.IsEnabled = true;
            }
            else
            {
                this.ResetErrBtn.IsEnabled = false;
            }
            // Subscribed on every Loaded and removed on every Unloaded so repeated tab switches do
            // not stack duplicate handlers on the shared application objects.
            App.CommLayer.ComLayerCloseEventHdl += this.DisconnectedEvent;
            App.HMILayer.mainWindow.LoginEvent += this.LoginEvent;
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            App.CommLayer.ComLayerCloseEventHdl -= this.DisconnectedEvent;
            App.HMILayer.mainWindow.LoginEvent -= this.LoginEvent;
        }        
    }
}
