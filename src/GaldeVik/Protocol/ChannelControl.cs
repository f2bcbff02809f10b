/*
 * Keeps the drive's sampling-channel setup and starts and stops sampling. Each slot in
 * channelArray holds a switch, a display flag, a colour and a dataIndex into
 * channelComCtrl.chInfoList, whose entries come from configuration and give each data item's byte
 * width. GetMinCycle reads the drive frequency into currentFrq and uses the byte widths of the
 * switched-on channels to compute the shortest cycle. StartSampleCmd then divides currentFrq by
 * the chosen cycle, so GetMinCycle must run first. The slots can be saved to and read back from an
 * XML file.
 */
using GaldeVik.GeneralService;
using GaldeVik.Protocol.ChannelCtrl;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Media;

namespace GaldeVik.Protocol
{
    public class ChannelControl
    {
        
        private  string fileName0 = GlobalPara.ProjectPath + "\\ConfigureFiles\\ChannelConfig.xml";
        private string fileName2 = GlobalPara.MonitorDataPath + "\\ChannelConfig.xml";
          
        
        string fileName = GlobalPara.ProjectPath + "\\ConfigureFiles\\ChannelConfig.xml";              
        /// <summary>
        /// One colour per slot; it needs at least MaxChannelCnt entries, because the constructor
        /// and ReadXmlFile index it by slot.
        /// </summary>
        private Color[] colorArray = { Colors.SteelBlue, Colors.Red, Colors.Lime, Colors.Coral, Colors.Gold, Colors.BlueViolet, Colors.Brown, Colors.Magenta };
        bool isSampling = false;
        /// <summary>
        /// Set only by GetMinCycle, which reads it from the drive or falls back to 10000 and may
        /// double it; StartSampleCmd uses that value.
        /// </summary>
        int currentFrq = 0;                                   //当前驱动器通道频率

        public bool IsSampling
        {
            get
            {
                return isSampling;
            }
        }
        public Channels[] channelArray;
        public ChannelComCtrl channelComCtrl;
        private ParaControl paraControl;

        /// <summary>
        /// 构造函数
        /// </summary>
        public ChannelControl(ProtocolManager ptclMng, ParaControl paraCtrl)
        {
            // The array has exactly MaxChannelCnt slots here, but ReadXmlFile may replace it with
            // an array of whatever length, at least MaxChannelCnt, the file holds.
            channelArray = new Channels[(int)FbkReadSignal.MaxChannelCnt];
            channelComCtrl = new ChannelComCtrl(ptclMng);
            paraControl = paraCtrl;

            for (int i = 0; i < (int)FbkReadSignal.MaxChannelCnt; i++)
            {
                channelArray[i] = new Channels(colorArray[i]);
            }

            // The order of the configured items fixes the dataIndex values that the slots refer
            // to.
            for (int i = 0; i < GeneralService.ConfigurationProcess.ConfigInfoInstance.ChannelCfgItems_en.Count; i++) {
                channelComCtrl.chInfoList.Add(new ChannelInfo()
                {
                    byteWidth = GeneralService.ConfigurationProcess.ConfigInfoInstance.ChannelCfgItems_en[i].byteWidth,
                    Comment = GeneralService.ConfigurationProcess.ConfigInfoInstance.ChannelCfgItems_en[i].Comment,
                    DotCnt = GeneralService.ConfigurationProcess.ConfigInfoInstance.ChannelCfgItems_en[i].DotCnt,
                    Index = GeneralService.ConfigurationProcess.ConfigInfoInstance.ChannelCfgItems_en[i].Index,
                    DotDive = GeneralService.ConfigurationProcess.ConfigInfoInstance.ChannelCfgItems_en[i].DotDive,
                });
            }
        }

        /// <summary>
        /// 设定通道的当前开关
        /// </summary>
        /// <param name="ind">设定的通道</param>
        /// <param name="on">开关标志</param>
        /// <returns>打开或关闭成功返回true, 否则返回false</returns>
        public bool SetChannelSwitchOn(int ind, bool on)
        {
            if (ind < 0 || ind >= (int)FbkReadSignal.MaxChannelCnt)
            {
                return false;
            }
            else
            {
                channelArray[ind].switchOn = on;

                // Switching a channel on also shows it; switching it off leaves isDisplay
                // unchanged.
                if (on == true) //通道打开的同时显示通道
                {
                    channelArray[ind].isDisplay = true;
                }
                return true;
            }
        }

        /// <summary>
        /// 设定通道是否显示
        /// </summary>
        /// <param name="ind"></param>
        /// <param name="display"></param>
        /// <returns>返回执行动作是否成功</returns>
        public bool SetChannelDisplay(int ind, bool display)
        {
            if (ind < 0 || ind >= (int)FbkReadSignal.MaxChannelCnt)
            {
                return false;
            }
            else
            {
                channelArray[ind].isDisplay = display;
                return true;
            }
        }
        /// <summary>
        /// 设定通道显示颜色
        /// </summary>
        /// <param name="ind"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public bool SetChannelColor(int ind, Color color)
        {
            if (ind < 0 || ind >= (int)FbkReadSignal.MaxChannelCnt)
            {
                return false;
            }
            else
            {
                channelArray[ind].lineColor = color;
                return true;
            }
        }
        /// <summary>
        /// 设定通道数据
        /// </summary>
        /// <param name="ind"></param>
        /// <param name="dataInd"></param>
        /// <returns></returns>
        public bool SetChannelData(int ind, int dataInd)
        {
            // dataInd must fall inside chInfoList, because GetMinCycle and SaveXmlFile index
            // chInfoList with it.
            if (ind < 0 || ind >= (int)FbkReadSignal.MaxChannelCnt || dataInd < 0 || dataInd >= channelComCtrl.chInfoList.Count)
            {
                return false;
            }
            else
            {
                channelArray[ind].dataIndex = dataInd;
                return true;
            }
        }

        public int CurrentFrq
        {
            get
            {
                return currentFrq;
            }
        }

        /// <summary>
        /// 设置通道采样指令
        /// </summary>
        /// <returns>是否设置成功</returns>
        public int StartSampleCmd(int cycleT)
        {
            // The cycle is cast to byte for the command, so only values from 0 to 255 reach it
            // unchanged; if the command succeeds with a cycle of 0, the division below throws.
            if (channelComCtrl.SetSampleChannel(channelArray, (byte)cycleT))
            {               
                //设置采样频率
                int cycleF = currentFrq / cycleT;
                channelComCtrl.SetSampleFrequency(cycleF);

                // Switches the upper protocol layer into sampling mode until StopSampleCmd
                // restores normal mode. Returns 0 on success and -4 when the channel command
                // fails.
                App.ProtocolUpLayerMan1.SetCommandMode(CMDSendingMode.Ptclar_ISampling);

                isSampling = true;
                return 0;
            }
            else
            {
                return -4;
            }
        }

        /// <summary>
        /// 获取最小的采样周期
        /// </summary>
        /// <returns></returns>
        public int GetMinCycle()
        {
            int mode = 0;
            int offset = 0;
            // The value of parameter 12558 becomes mode, and parameter 12557 is read into
            // currentFrq only if that first read succeeds. If the first read fails, mode 0 and a
            // frequency of 10000 are used.
            if (paraControl.ReadSingleParameter(12558, out mode,out offset))
            {
                paraControl.ReadSingleParameter(12557, out currentFrq, out offset);
            }
            else
            {
                mode = 0;
                currentFrq = 10000;
            }
            // With an empty chInfoList nothing is computed and -1 is returned.
            if(channelComCtrl.chInfoList.Count>0)
            {
                if (mode == 0)
                {
                     // Mode 0 doubles the frequency, which affects both this calculation and the
                     // rate StartSampleCmd later derives from it.
                     currentFrq *= 2;
                }

                // latencyTime totals 35 ms and also sets the upper bound for the result: the cycle
                // must be below 10 times that value, which is 350.
                double temPcTime = 5.0;
                double latencyTime = 30 +temPcTime;       //最大延时计算值

                //计算所有通道的数据总字节数
                int widByte = 0;
                // Sums the byte widths of the switched-on slots; the loop runs to MaxChannelCnt,
                // so channelArray needs at least that many slots.
                for (int i = 0; i < (int)FbkReadSignal.MaxChannelCnt; i++)
                {
                    if (channelArray[i].switchOn)
                    {
                        widByte += channelComCtrl.chInfoList[channelArray[i].dataIndex].byteWidth;
                    }
                }

                //返回一个周期发送的通道数据占用字节数
                //公式： 数据长度（Byte）/接收最大数据量（serverReadSize）*IO处理周期
                double TorBufTime = latencyTime * widByte / App.CommLayer.ServoBuffLen;

                //用数据字节数计算出发送准备时间,波特率单位是bps，波特率/8转换为Bps, *1000将单位转换为ms
                double PortSendTime = App.CommLayer.GetBaudrate() / 8.0;
                // At 115200 bps, PortSendTime is 14400 bytes per second, so 8 bytes take 8 / 14400
                // * 1000, about 0.56 ms.
                double CmdSendTime = widByte / PortSendTime * 1000.0;

                //取时间大的,用时间乘上采样频率,计算出最小采样周期
                double maxTime = Math.Max(TorBufTime, CmdSendTime);           
                // The larger time, 4.375 ms, at a currentFrq of 20000 gives 4.375 * 20000 / 1000 =
                // 87.5, which rounds up to 88 and is returned after the check below.
                int minCycle = (int)Math.Ceiling(maxTime * currentFrq / 1000.0);

                // A cycle of 0, as when no channel is switched on, gives -1.
                if ((minCycle > 0) && (minCycle < 10.0 * latencyTime) && (minCycle <= byte.MaxValue))
                {
                    return minCycle;
                }
            }
          
            return -1;
        }

        /// <summary>
        /// 停止通道采样指令
        /// </summary>
        public void StopSampleCmd()
        {
            // The flag is cleared first; then normal command mode is restored and the channel
            // setup is cleared through ClearSampleChannel.
            isSampling = false;
            //恢复通讯模式，停止发送指令中状态
            App.ProtocolUpLayerMan1.SetCommandMode(CMDSendingMode.Ptclar_Normal);
            channelComCtrl.ClearSampleChannel();

        }

        /// <summary>
        /// 保存采样数据: the file CurveLoadControl loads. Per switched-on channel a "PointPair" line
        /// and its "x,y" points, a blank line, the XML of those channels, all gzip-compressed.
        /// </summary>
        public void SaveSampleDataCmd(string file)
        {
            List<Channels> onChannels = new List<Channels>();
            using (MemoryStream text = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(text, new UTF8Encoding(false), 4096, true))
                {
                    int dataInd = 0;
                    for (int i = 0; i < channelArray.Length; i++)
                    {
                        if (!channelArray[i].switchOn)
                            continue;
                        onChannels.Add(channelArray[i]);
                        writer.WriteLine("PointPair");
                        if (dataInd < channelComCtrl.sampleData.Count)
                        {
                            ZedGraph.RollingPointPairList points = channelComCtrl.sampleData[dataInd];
                            for (int j = 0; j < points.Count; j++)
                                writer.WriteLine(points[j].X.ToString() + "," + points[j].Y.ToString());
                        }
                        dataInd++;
                    }
                    writer.WriteLine();
                    writer.Flush();
                    new XmlSerializer(typeof(List<Channels>)).Serialize(writer, onChannels);
                }
                using (FileStream outFile = new FileStream(file, FileMode.Create, FileAccess.Write))
                using (GZipStream zip = new GZipStream(outFile, CompressionMode.Compress))
                {
                    text.WriteTo(zip);
                }
            }
        }

        public void ChannelDataReceived(object sender, SimpleEventArgs<List<byte>> e)
        {
            // Missing or empty packets stop here and are not forwarded to channelComCtrl.
            if (e.Arg == null || e.Arg.Count == 0)
            {
                return;
            }

            channelComCtrl.ParaDataReceived(sender,e);
        }

        /// <summary>
        /// 读存储在本地的通道配置文件
        /// </summary>
        /// <returns></returns>
        public bool ReadXmlFile()
        {
            // The file under the project's ConfigureFiles folder is preferred, with
            // ChannelConfig.xml in the monitor data folder as the fallback.
            fileName = GlobalPara.ProjectPath + "\\ConfigureFiles\\ChannelConfig.xml";
            if(!System.IO.File.Exists(fileName))
            {
                fileName = GlobalPara.MonitorDataPath + "\\ChannelConfig.xml";
            }

            if (System.IO.File.Exists(fileName))
            {
                try
                {
                    // The whole array is replaced with the file's content, so the slot count
                    // follows the file. Stored colours are overwritten by slot position, so a file
                    // with more slots than colorArray throws, and the exception is logged.
                    Channels[] readArray = XmlHelper.XmlDeserializeFromFile<Channels[]>(fileName, Encoding.UTF8);
                    if (readArray.Length < (int)FbkReadSignal.MaxChannelCnt
                        || readArray.Any(c => c.dataIndex < 0 || c.dataIndex >= channelComCtrl.chInfoList.Count))
                    {
                        GeneralService.Log4NetWrapper.Instance.LogWarn("ChannelControl", "ReadXmlFile()", "通道配置无效");
                        return false;
                    }
                    channelArray = readArray;

                    for (int i = 0; i < channelArray.Count(); i++)
                    {
                        channelArray[i].lineColor = colorArray[i];
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    GeneralService.Log4NetWrapper.Instance.LogWarn("ChannelControl", "ReadXmlFile()", ex.Message);
                    return false;
                }
            }
            else
            {
                GeneralService.Log4NetWrapper.Instance.LogWarn("ChannelControl", "ReadXmlFile()", "文件不存在");
                return false;
            }
        }


        /// <summary>
        /// 保存本地通道配置文件
        /// </summary>
        public void SaveXmlFile()
        {
            // Always writes to the ConfigureFiles path, even when the slots were read from the
            // fallback. Each slot's dataComment is refreshed from chInfoList first, so a dataIndex
            // outside chInfoList throws here.
            fileName = GlobalPara.ProjectPath + "\\ConfigureFiles\\ChannelConfig.xml";
            for (int i = 0; i < channelArray.Length; i++)
            {
                channelArray[i].dataComment = channelComCtrl.chInfoList[channelArray[i].dataIndex].Comment;
            }
            XmlHelper.XmlSerializeToFile(channelArray, fileName, Encoding.UTF8);
        }

    }

    /// <summary>
    /// 单个通道配置参数
    /// </summary>
    public class Channels
    {
        /// <summary>
        /// 通道选择开关
        /// </summary>
        public bool switchOn;
        /// <summary>
        /// 通道是否显示
        /// </summary>
        public bool isDisplay;
        /// <summary>
        /// 通道颜色
        /// </summary>
        public Color lineColor;
        /// <summary>
        /// 通道绑定的数据标号
        /// </summary>
        public int dataIndex;
        /// <summary>
        /// 通道数据名称
        /// </summary>
        public string dataComment;
        /// <summary>
        /// 通道编号
        /// </summary>
        public string channelNum;


        /// <summary>
        /// Creates a white, switched-off, hidden slot bound to data index 0.
        /// </summary>
        public Channels()
        {
            switchOn = false;
            isDisplay = false;
            lineColor = Colors.White;
            dataIndex = 0;
            dataComment = "";
            channelNum = "";
        }

        public Channels(Color defColor)
        {
            switchOn = false;
            isDisplay = false;
            lineColor = defColor;
            dataIndex = 0;
            dataComment = "";
            channelNum = "";
        }
    }

    /// <summary>
    /// 采样数据
    /// </summary>
    public class SampleDataForSave
    {
        public List<ZedGraph.RollingPointPairList> sampleData;
        public List<Channels> sampleChannels;

        public SampleDataForSave()
        {
            sampleData = new List<ZedGraph.RollingPointPairList>();
            sampleChannels = new List<Channels>();
        }

        /// <summary>
        /// 保存检测的数据和已经配置完的通道
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="data"></param>
        public SampleDataForSave(ref List<Channels> ch, ref List<ZedGraph.RollingPointPairList> data)
        {
            // The ref parameters store the caller's own list objects rather than copies, so
            // changes to those lists are visible on both sides.
            sampleChannels = ch;
            sampleData = data;
        }

    }
}
