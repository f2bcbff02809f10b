/*
 * Second wizard page: the user picks offline or online mode and, for online, a node number and
 * serial port. Choosing a mode sets the parameter source in the shared ProjectConfig and relabels
 * the wizard's Next button through the parent window passed in. When the wizard leaves this page
 * in online mode, it calls ConnectToServo, which checks the node text, starts the link from
 * ProjectConfig.ConnCfg and polls until the link is up. ComCheckConverter reports whether
 * connection data is of the COM type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GaldeVik.GeneralService;
using GaldeVik.Properties;
using System.Resources;
using ModalDialogHandler = GaldeVik.ServoControls.ModalDialogHandler;
using EDialogTheme = GaldeVik.ServoControls.EDialogTheme;
using System.IO.Ports;
using GaldeVik.Communication;
using GaldeVik.ProtocolUpLayer;

namespace GaldeVik.ProjectForms
{
    /// <summary>
    /// PortSetPage.xaml 的交互逻辑
    /// </summary>
    public partial class PortSetPage : Page, NewPrjInterface
    {        
        /// <summary>
        /// The wizard that owns this page; used to relabel its Next button.
        /// </summary>
        NewProject parentWin;
        public PortSetPage(NewProject parentWindow)
        {         
            InitializeComponent();
            parentWin = parentWindow;
            // Setting offline here runs offlineRBTN_Checked before the wizard assigns DataContext.
            // Its null check then skips setting the source, so ProjectConfig keeps its own
            // default.
            offlineRBTN.IsChecked = true;
        }
        
        /// <summary>
        /// Always passes. The online link is checked separately by the wizard through
        /// ConnectToServo.
        /// </summary>
        public bool HasFinished()
        {
            return true;
        }



       
        /// <summary>
        /// Rebuilds the port list each time the page is shown. If online is selected, it restores
        /// the Connect label, because moving on to the next page reset it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SearchAndUpdateCOMportInfo();
            if( onlineRBTN.IsChecked == true)
            {
                parentWin.NextBTN.Content = this.FindResource("ConnectionCfg_Connect");
            }
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// On Enter, the node text is kept only if it parses as a positive int, and it is written
        /// back normalised, for example 007 becomes 7. Anything else, such as 0 or abc, shows a
        /// prompt and resets the text to 1. Marking the key handled stops it from reaching other
        /// handlers.
        /// </summary>
        private void NodeSet_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                try
                {
                    int inputID;
                    if (!int.TryParse(NodeIndexTxt.Text, out inputID) || inputID <= 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt,
                                                                    ResourceString.EnterValidNodeNum,
                                                                    EDialogTheme.INFO, ResourceString.OKButtonText);
                        NodeIndexTxt.Text = "1";    //状态：默认：NodeID = 1 
                    }
                    else
                    {
                        NodeIndexTxt.Text = inputID.ToString();
                    }
                }
                catch
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt,
                                                                    ResourceString.EnterValidNodeNum,
                                                                    EDialogTheme.INFO, ResourceString.OKButtonText);
                    NodeIndexTxt.Text = "1";    //状态：默认：NodeID = 1 
  
                    NodeIndexTxt.Focus();
                    NodeIndexTxt.SelectionStart = NodeIndexTxt.Text.Length;

                }

            }
        }
        /// <summary>
        /// Refreshing the port list also resets the node to 1.
        /// </summary>
        private void UpdateComBTN_Click(object sender, RoutedEventArgs e)
        {
            SearchAndUpdateCOMportInfo();
            NodeIndexTxt.Text = "1";
        }

        /// <summary>
        /// Names are passed through a HashSet so that each port appears only once. The first port
        /// is preselected when any exist; otherwise nothing is selected.
        /// </summary>
        private void SearchAndUpdateCOMportInfo()
        {
            string[] ports = SerialPort.GetPortNames();
            HashSet<string> set = new HashSet<string>(ports);
            ports = set.ToArray();  //串口去重复

            CBOX_RSCom.Items.Clear();
            foreach (string comName in ports)
            {
                CBOX_RSCom.Items.Add(comName);
            }
            //默认选择首个
            if (CBOX_RSCom.Items.Count != 0)
            {
                CBOX_RSCom.SelectedIndex = 0;
            }
        }

        //创建连接
        public bool ConnectToServo()
        {
            try
            {
                //节点检查
                if (NodeIndexTxt.Text != null)
                {
                    int inputID;
                    // An invalid node is replaced by 1 after a prompt, and the connection attempt
                    // still continues.
                    if (!int.TryParse(NodeIndexTxt.Text, out inputID) || inputID <= 0)
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt,
                                                                    ResourceString.EnterValidNodeNum,
                                                                    EDialogTheme.INFO, ResourceString.OKButtonText);
                        NodeIndexTxt.Text = "1";    //状态：默认：NodeID = 1 
                    }
                    else
                    {
                        NodeIndexTxt.Text = inputID.ToString();                        
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Prompt,
                                                                    ResourceString.EnterValidNodeNum,
                                                                    EDialogTheme.INFO, ResourceString.OKButtonText);
                    NodeIndexTxt.Text = "1";    //状态：默认：NodeID = 1 
                }

                // Fails when no port is selected or a link is already open. Going back onto this
                // page closes the link, so a later attempt can pass this check.
                if (CBOX_RSCom.SelectedIndex == -1 || App.CommLayer.IsConnect)
                    return false;

                ProjectConfig prjCfg = (ProjectConfig)this.DataContext;
                // The link is started from ProjectConfig.ConnCfg, which the node box and the port
                // list are bound to.
                App.CommLayer.Start(prjCfg.ConnCfg);
                int waitReceiventime = 0;  //等待连接响应时间控制
                // Polls up to 100 times with 1 ms sleeps on the UI thread, so the wait lasts at
                // least about 100 ms and blocks the window meanwhile. IsConnect after the loop is
                // the result.
                while (!App.CommLayer.IsConnect && waitReceiventime < 100)
                {
                    Thread.Sleep(1);
                    waitReceiventime++;
                }
                return (App.CommLayer.IsConnect) ;

            }
            catch (Exception ex)
            {
                // Any exception during the attempt counts as a failed connection.
                return false;
            }

        }
        /// <summary>
        /// Online makes the drive the parameter source and turns Next into a Connect label. Offline
        /// makes the file the source and restores the Next label. Both handlers skip the config
        /// while DataContext is not yet set.
        /// </summary>
        private void onlineRBTN_Checked(object sender, RoutedEventArgs e)
        {
            OnLineEnablePanel.IsEnabled = true;
            parentWin.NextBTN.Content = this.FindResource("ConnectionCfg_Connect");
            ProjectConfig prjcfg =  (ProjectConfig)this.DataContext;
            if(prjcfg != null)
                prjcfg.SetParaSource(ParaSource.fromServo);
        }

        private void offlineRBTN_Checked(object sender, RoutedEventArgs e)
        {
            OnLineEnablePanel.IsEnabled = false;
            parentWin.NextBTN.Content = this.FindResource("NextBtn");
            ProjectConfig prjcfg = (ProjectConfig)this.DataContext;
            if (prjcfg != null)
                prjcfg.SetParaSource(ParaSource.fromTheFile);
        }
    }
    /// <summary>
    /// Returns true only when the bound ConnData has ConnectType.COM; the value must be a ConnData.
    /// ConvertBack always returns a new COMConnData.
    /// </summary>
    public class ComCheckConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ConnData connType = value as ConnData;
            int isCheckCom = (connType.ConnType == ConnectType.COM) ? 1 : 0;
            return isCheckCom == 1;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new COMConnData();
        }
    }
}
