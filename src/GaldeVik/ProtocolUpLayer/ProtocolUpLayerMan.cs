/*
 * Assembles the protocol layer that sits above the link. It creates one ProtocolManager, hands its
 * pack, unpack and reset handlers to CommLayerMan, and builds the parameter, channel, status,
 * command, error and self-learning controllers around it. Four controllers subscribe to UpdateHMI,
 * so the feedback IDs of each received frame reach them in subscription order. After a connection,
 * configuration is read in a fixed chain: self-learning, then alarm, then channel and parameter. A
 * failure at any step ends the chain and shows an error dialog. ReadConfigAndPara runs this chain
 * on a worker thread and then asks whether to restore the previous parameter values or read them
 * from the drive.
 */
using GaldeVik.GeneralService;
using static GaldeVik.GeneralService.ConfigurationProcess;
using GaldeVik.Protocol;
using GaldeVik.ServoControls;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace GaldeVik.ProtocolUpLayer
{
    class ProtocolUpLayerMan
    {
        public GaldeVik.Protocol.ProtocolManager protocolDataM;        
        private CommLayerMan commLayerMan;
        public ParaControl paraCtrl;
        public ChannelControl channelCtrl;//曲线量
        public CommandSend cmdSendCtrl;
        public StatusRead statReadCtrl;
        public ErrorControl errCtrl;
        public SelfLearningComCtrl selfLearnCtrl;//自适应量
        public UserLevelManager userLevelManage;

        private Thread readConfigAndParaThread;

        /// <summary>
        /// Set to true when a config read starts. Only ReadConfigAndPara clears it, once channel
        /// and parameter configuration both succeed.
        /// </summary>
        public bool ConfigError; //配置文件读错误

        public ProtocolUpLayerMan(CommLayerMan commLayerMan_)
        {
            userLevelManage = new UserLevelManager();
            ConfigError = false;
            protocolDataM = new GaldeVik.Protocol.ProtocolManager();

            // The handlers are registered here so they are in place before CommLayerMan.Start
            // attaches them to a new handler.
            this.commLayerMan = commLayerMan_;

            //链接通讯模块
            commLayerMan.ConnectCommHandler(new EventHandler(protocolDataM.PackDataHdl),new EventHandler(protocolDataM.UnPackDataHdl),
                                           new EventHandler(protocolDataM.ResetFirstConnect));

            paraCtrl = new GaldeVik.Protocol.ParaControl(protocolDataM);
            // The channel controller also gets the parameter controller.
            channelCtrl = new GaldeVik.Protocol.ChannelControl(protocolDataM, this.paraCtrl);
            statReadCtrl = new GaldeVik.Protocol.StatusRead(protocolDataM);
            cmdSendCtrl = new CommandSend(protocolDataM);
            errCtrl = new ErrorControl(protocolDataM);
            selfLearnCtrl = new SelfLearningComCtrl(protocolDataM);
            // Self-learning items are taken from the loaded configuration, not read from the
            // drive.
            selfLearnCtrl.slInfoList = GaldeVik.GeneralService.ConfigurationProcess.ConfigInfoInstance.SelfLearningItems;

            //连接数据监听处理流程
            protocolDataM.UpdateHMI += new EventHandler<SimpleEventArgs<List<byte>>>(paraCtrl.ParaDataReceived);
            // Subscribers run in the order they were added each time UpdateHMI is raised.
            protocolDataM.UpdateHMI += new EventHandler<SimpleEventArgs<List<byte>>>(channelCtrl.ChannelDataReceived);
            protocolDataM.UpdateHMI += new EventHandler<SimpleEventArgs<List<byte>>>(statReadCtrl.ReadStatus);
            protocolDataM.UpdateHMI += new EventHandler<SimpleEventArgs<List<byte>>>(errCtrl.ErrorDataReceived);

        }

        public void ReadConfigAndParaStart()
        {
            // Each call starts a new thread. The reads can block, since ReadChannelConfig alone
            // may wait up to 5 s.
            // When the chain ends, the main window refreshes the pages from the rebuilt list.
            readConfigAndParaThread = new Thread(() =>
            {
                ReadConfigAndPara();
                App.HMILayer.mainWindow.Dispatcher.BeginInvoke(new Action(App.HMILayer.mainWindow.UploadParameters));
            });
            readConfigAndParaThread.Name = "read config and para";
            readConfigAndParaThread.Start();
        }

        /// <summary>
        /// Runs the same chain as ReadConfigAndPara on the calling thread and returns the result,
        /// without the parameter-value prompt.
        /// </summary>
        public bool ReadConfigPromptPara()
        {
            ConfigError = true;

            bool rst = this.selfLearnCtrl.ReadSelfLearningConfig();

            bool rst2 = true;
            if (rst)
            {
                rst2 = this.errCtrl.errorComCtrl.ReadErrorConfig();
                if (rst2)
                {       
                    //按顺序读取通道的配置信息、和参数的配置信息
                    bool channelOk = this.channelCtrl.channelComCtrl.ReadChannelConfig();//曲线量
                    // The parameter config is read even when the channel read failed; both must
                    // succeed.
                    bool paraOk = paraCtrl.ReadParameterConfig();//参数量
                    if (channelOk & paraOk)
                    {
                        return true;
                    }
                    else
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Error, Properties.ResourceString.ReadChannelParameterError,
                EDialogTheme.ERROR, Properties.ResourceString.OKButtonText, "", false, false);
                        return false;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Error, Properties.ResourceString.ReadAlarmConfigurationError,
EDialogTheme.ERROR, Properties.ResourceString.OKButtonText, "", false, false);
                    return false;
                }
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Error, Properties.ResourceString.ReadSelflearningConfigurationError,
EDialogTheme.ERROR, Properties.ResourceString.OKButtonText, "", false, false);
                return false;
            }
        }
        public void ReadConfigAndPara()
        {
            ConfigError = true;

            bool rst = this.selfLearnCtrl.ReadSelfLearningConfig();

            bool rst2 = true;
            if (rst)
            {
                rst2 = this.errCtrl.errorComCtrl.ReadErrorConfig();
                if (rst2)
                {
                    //按顺序读取通道的配置信息、和参数的配置信息
                    bool channelOk = channelCtrl.channelComCtrl.ReadChannelConfig();//曲线量
                    bool paraOk = paraCtrl.ReadParameterConfig();//参数量
                    if (channelOk & paraOk)
                    {
                        ConfigError = false;
                        // A false result from the Yes/No dialog restores the previous parameter
                        // values; a true one reads all values from the drive.
                        if (!ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Warning,
                Properties.ResourceString.WhetherToReadParaValue,
                EDialogTheme.WARNING,
                Properties.ResourceString.Yes,
                Properties.ResourceString.No, false, false))
                        {
                            paraCtrl.RestoreParaValue();//还原上次参数值
                        }
                        else
                        {
                            //读取新的参数值
                            if (paraCtrl.ReadMultiParameters(true, null))
                            {
                                // Runs only after a successful read of the parameter values.
                                paraCtrl.VersionSetSame();
                            }
                        }
                    }
                    else
                    {
                        ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Error, Properties.ResourceString.ReadChannelParameterError,
    EDialogTheme.ERROR, Properties.ResourceString.OKButtonText, "", false, false);
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Error, Properties.ResourceString.ReadAlarmConfigurationError,
    EDialogTheme.ERROR, Properties.ResourceString.OKButtonText, "", false, false);
                }
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Error, Properties.ResourceString.ReadSelflearningConfigurationError,
EDialogTheme.ERROR, Properties.ResourceString.OKButtonText, "", false, false);
            }
        }

        public void SetCommandMode(CMDSendingMode mode)
        {
            // CONTINOUS and FAST turn the communicator's fast cycle on, while ONCE and any other
            // value turn it off. The mode is passed to the protocol manager in every case.
            switch (mode)
            {
                case CMDSendingMode.CONTINOUS:
                case CMDSendingMode.FAST:
                    commLayerMan.SetFastCycle(true);
                    protocolDataM.SetCommandSendingMode(mode);
                    break;

                case CMDSendingMode.ONCE:
                default:
                    commLayerMan.SetFastCycle(false);
                    protocolDataM.SetCommandSendingMode(mode);
                    break;
            }
        }

        /// <summary>
        /// 断开通讯，停止协议层
        /// </summary>
        internal void StopComm()
        {
            // Closes only the parameter controller; it does not call CommLayerMan.StopComm.
            this.paraCtrl.Close();
        }
    }
}
