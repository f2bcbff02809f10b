/*
 * Requests the drive's self-learning comment table and waits up to five seconds for the reply. The
 * constructor hooks the receive handler to the protocol manager's UpdateHMI event. Any reply
 * carrying the byte 0x11 copies the parsed list from the feedback factory and signals the waiting
 * call.
 */
using System;
using System.Collections.Generic;
using GaldeVik.Protocol;
using System.Threading;
namespace GaldeVik.Protocol
{
    public class SelfLearningComCtrl
    {
        public List<SelfLearningInfo> slInfoList;
        const int WaitEventTime = 5000;
        ProtocolManager ptclManager;
        ProtocolCmdFactory prtCMD;
        ProtocolFeedbackFactory prtFeedback;
        /// <summary>
        /// Clearing it before each request keeps a signal from an earlier reply from ending the new
        /// wait.
        /// </summary>
        private AutoResetEvent m_ConnectEvent = new AutoResetEvent(false);
        public bool Changed = false;
        
        public SelfLearningComCtrl(ProtocolManager ptclMng)
        {
            ptclManager = ptclMng;
            prtCMD = ptclManager.cmdData;
            prtFeedback = ptclManager.feedbackData;
            ptclMng.UpdateHMI += SelfLearningDataReceived;
        }

        /// <summary>
        /// Succeeds only if a reply arrives within WaitEventTime ms and yields a non-empty list.
        /// </summary>
        public bool ReadSelfLearningConfig()
        {
            bool flag = m_ConnectEvent.Reset();
            ReadSelfLearningComm();
            bool flag2 = m_ConnectEvent.WaitOne(WaitEventTime);
            if (flag2)
            {
                if (slInfoList != null && slInfoList.Count > 0) return true;
                else return false;
            }
            else return false;
        }

        //receiving data from serial port
        public void SelfLearningDataReceived(object sender, SimpleEventArgs<List<byte>> e)
        {
            if (e.Arg == null || e.Arg.Count == 0)
            {
                return;
            }
            Boolean healthyData = false;
            // Every 0x11 byte re-copies the list and sets Changed, which stays true until someone
            // clears it.
            for (int i = 0; i < e.Arg.Count; i++)
            {
                switch (e.Arg[i])
                {
                    case 0x11:
                        ReadSelfLearningCommBack();
                        healthyData = true;
                        break;
                    default:
                        break;
                }
            }
            if (healthyData)
            {
                m_ConnectEvent.Set();
            }
        }

        private void ReadSelfLearningCount()
        {

        }

        private void ReadSelfLearningComm()
        {
            prtCMD.Add(prtCMD.cmdReadSelfLearnComment);
        }

        private void ReadSelfLearningCommBack()
        {
            slInfoList = prtFeedback.fb_ReadSelfLearnComment.slInfoList;
            Changed = true;
            
        }
    }
}
