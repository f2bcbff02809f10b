/*
 * Reads the drive's signal-channel descriptions and then collects sampled values for the chosen
 * channels. ReadChannelConfig queues a read command and blocks on an AutoResetEvent.
 * ParaDataReceived sets that event when a READ_SIGNAL_INFORMATION feedback ID arrives, and by then
 * chInfoList has been replaced from the feedback object. SetSampleChannel only works after a
 * successful config read; it rebuilds one staging list, one rolling list and one point counter per
 * enabled channel, all in the same order. READ_SIGNAL feedback appends points to the staging
 * lists, and UpdateSamplePoints moves them into the rolling lists; both steps lock on this
 * instance. Each point's x value is its count times timeUnit.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace GaldeVik.Protocol.ChannelCtrl
{
    public class ChannelComCtrl
    {
        private ProtocolManager ptclManager;
        private ProtocolCmdFactory prtCMD;
        private ProtocolFeedbackFactory prtFeedback;
        /// <summary>
        /// Set by ParaDataReceived when channel info arrives; being auto-reset, each Set releases a
        /// single wait.
        /// </summary>
        private AutoResetEvent m_ConnectEvent = new AutoResetEvent(false);
        /// <summary>
        /// Milliseconds ReadChannelConfig waits for the channel info reply.
        /// </summary>
        private const int WaitEventTime = 5000;
        private const int ServoBuffLength = 2000;
        /// <summary>
        /// Each rolling list is created with room for SampleDataBuffLen * 6 = 600000 points.
        /// </summary>
        private const int SampleDataBuffLen = 100000;

        /// <summary>
        /// 通道信息列表
        /// </summary>
        public List<ChannelInfo> chInfoList = new List<ChannelInfo>();

        // 通道数据队列缓冲区
        private List<ZedGraph.PointPairList> sampleQueueBuffer = new List<ZedGraph.PointPairList>();

        /// <summary>
        /// 通道数据列表
        /// </summary>
        public List<ZedGraph.RollingPointPairList> sampleData = new List<ZedGraph.RollingPointPairList>();
        /// <summary>
        /// Per-channel count of points received since the last SetSampleChannel; index i matches
        /// sampleQueueBuffer[i] and sampleData[i].
        /// </summary>
        private List<int> sampleDataCntList = new List<int>();
        
        // 采样率
        private int sampleFrq = 0;
        /// <summary>
        /// Seconds per sample once SetSampleFrequency gets a non-zero rate; until then the x value
        /// equals the sample index.
        /// </summary>
        private double timeUnit = 1;//默认以每点为单位

        /// <summary>
        /// 采样率
        /// </summary>
        public int SampleFrequency
        {
            get { return sampleFrq; }
        }

        public ChannelComCtrl(ProtocolManager ptclMng)
        {
            ptclManager = ptclMng;
            prtCMD = ptclManager.cmdData;
            prtFeedback = ptclManager.feedbackData;
        }

        /// <summary>
        /// 读取所有通道配置信息
        /// </summary>
        public bool ReadChannelConfig()
        {
            try
            {
                // Clears any signal left from an earlier reply, so the wait below ends only on a
                // reply to this request.
                bool temp = m_ConnectEvent.Reset();
                ReadChannelInformation();
                DateTime dt1 = DateTime.Now;
                    // WaitOne returns false if no channel info reply arrives within 5000 ms.
                    bool rst = m_ConnectEvent.WaitOne(WaitEventTime); // 等待反馈
                DateTime dt2 = DateTime.Now;
                // A reply that leaves chInfoList empty still counts as a failure.
                if (rst)
                {
                    //读取数据成功                    
                    if (chInfoList.Count > 0)
                    {
                        // 获取通道信息成功                        
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("ReadChannelConfig:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 页面更新的参数数据
        /// </summary>
        public void ParaDataReceived(object sender, SimpleEventArgs<List<byte>> e)
        {
            // e.Arg holds the feedback IDs of one received frame, so one call can handle several
            // of them.
            if ((e.Arg == null) || (e.Arg.Count == 0))
                return;

            // The event is set once after the loop, even if the channel info ID appears more than
            // once.
            bool bEvent_ReadChannelInfo = false;
            int cnt = e.Arg.Count;
            for (int i = 0; i < cnt; i++)
            {
                switch (e.Arg[i])
                {
                    case (byte)(ProtocolFeedbackFactory.FbID.READ_SIGNAL_INFORMATION):
                        ReadChannelInfoBack();
                        bEvent_ReadChannelInfo = true;
                        break;
                    case (byte)(ProtocolFeedbackFactory.FbID.READ_SIGNAL):
                        NewDataReceived(prtFeedback.fb_ReadSignal.dataFb);
                        break;
                }
            }

            if (bEvent_ReadChannelInfo)
            {
                // Releases the wait in ReadChannelConfig; chInfoList was already replaced inside
                // the loop.
                m_ConnectEvent.Set();  // 设置事件为信号状态                
            }
        }

        /// <summary>
        /// 数据读取错误
        /// </summary>
        public bool DataRxErr()
        {
            // Any non-zero pack error value on the signal-read feedback counts as an error.
            return (prtFeedback.fb_ReadSignal.HasPackError != 0) ? true : false;
        }        

        /// <summary>
        /// 成功接收数据
        /// </summary>
        private bool NewDataReceived(List<List<double>> newData)
        {
            // newData[i] holds the new samples of channel i. Data with fewer columns than
            // configured channels is dropped whole; extra columns are ignored.
            lock (this)
            {
                if ((newData.Count < this.sampleQueueBuffer.Count) || newData.Count == 0)
                    return false;

                List<int> cntList = this.sampleDataCntList;
                for (int i = 0; i < sampleQueueBuffer.Count && i < newData.Count; i++)
                {
                    for (int j = 0; j < newData[i].Count; j++)
                    {
                        // Example: with sampleFrq 1000, timeUnit is 0.001, so the point with count
                        // 1500 gets x = 1.5. Rounding to 4 places trims floating-point noise.
                        double x = cntList[i] * timeUnit;
                        x = Math.Round(x, 4);
                        sampleQueueBuffer[i].Add(x, newData[i][j]);
                        cntList[i]++;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// 将queueBuffer数据填入滚动列表中
        /// </summary>
        public bool UpdateSamplePoints()
        {
            // Only the first staging list is checked for new points before all of them are moved.
            if (
                (sampleQueueBuffer.Count == 0) ||
                sampleQueueBuffer[0].Count == 0)
                return false;

            for (int i = 0; i < sampleQueueBuffer.Count && i < sampleData.Count; i++)
            {
                lock (this)
                {
                    // Appends the staged points to the rolling list, which drops its oldest points
                    // once full. The staging list is then cleared so each point is moved once. The
                    // lock pairs with the one in NewDataReceived.
                    sampleData[i].Add(sampleQueueBuffer[i]);
                    sampleQueueBuffer[i].Clear();
                }
            }
            return true;
        }

        /// <summary>
        /// 设置采集通道
        /// </summary>
        public bool SetSampleChannel(Channels[] channelArray, byte T)
        {
            //第1个初始化完成前不执行此操作
            if (chInfoList.Count <= 0)
                return false;

            lock (this)
            {
                //从第2次零始执行
                sampleData.Clear();
                // The buffers and counters are reset together, so index i names the same channel in
                // all three lists.
                sampleQueueBuffer.Clear();
                this.sampleDataCntList.Clear();

                //重新设置采样通道
                prtCMD.cmdReadSignal.ClearChannel();

                List<ChannelInfo> chList = new List<ChannelInfo>();
                int channelCnt = 0;
                // channelArray needs at least FbkReadSignal.MaxChannelCnt entries. Slot i is the
                // command's channel position, and dataIndex picks the chInfoList entry shown in that
                // slot.
                for (int i = 0; i < FbkReadSignal.MaxChannelCnt; i++)
                {
                    if (!channelArray[i].switchOn)
                        continue;

                    // Example: if slot 2 is on with dataIndex 5, this calls AddChannel(2,
                    // chInfoList[5].Index), and that channel becomes the next entry in every buffer
                    // list.
                    prtCMD.cmdReadSignal.AddChannel(i, (int)chInfoList[channelArray[i].dataIndex].Index);
                    chList.Add(chInfoList[channelArray[i].dataIndex]);

                    sampleData.Add(new ZedGraph.RollingPointPairList(SampleDataBuffLen * 6));
                    sampleQueueBuffer.Add(new ZedGraph.PointPairList());
                    channelCnt++;
                }
                // If no slot is switched on, the method returns false with the buffers and command
                // channels already cleared.
                if (channelCnt > 0)
                {
                    for (int i = 0; i < channelCnt; i++)
                    {
                        this.sampleDataCntList.Add(0);
                    }

                    // T is passed to the command unchanged as the sample interval.
                    prtCMD.cmdReadSignal.SampleInterval = T;
                    prtCMD.cmdReadSignal.SetChannelCount(channelCnt);
                    // Gives the feedback parser the chosen channels in the same order as the buffers.
                    prtFeedback.fb_ReadSignal.CurChnlList = chList;
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// 清除采样通道
        /// </summary>
        public void ClearSampleChannel()
        {
            prtCMD.cmdReadSignal.ClearChannel();
        }

        //设置采样频率
        public void SetSampleFrequency(int frq)
        {
            this.sampleFrq = frq;
            if (this.sampleFrq != 0)
            {
                // Example: a rate of 2000 gives timeUnit 0.0005. A rate of 0 keeps the previous
                // timeUnit.
                timeUnit = (double)1 / (double)this.sampleFrq;
            }
        }

        /// <summary>
        /// 读取通道信息
        /// </summary>
        private void ReadChannelInformation()
        {
            // Only queues the request; the reply comes back later through ParaDataReceived.
            prtCMD.Add(prtCMD.cmdReadSignalComment);
        }

        /// <summary>
        /// 读取指令返回处理
        /// </summary>
        private void ReadChannelInfoBack()
        {
            // Takes the channel list that the feedback parser built from the latest reply.
            chInfoList = prtFeedback.fb_ReadSignalInfo.ChInfoList;
        }
        
    }
}
