/*
 * Decodes the self-learning option texts into slInfoList, in the layout of the fault texts: the
 * payload is split at zero bytes, empty pieces are dropped, and in each piece the first character
 * gives the option number and the rest is the text. A new list is made for each accepted frame, so
 * a list handed out earlier keeps its entries.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：读取自学习描述
    /// </summary>
    public class FbkReadSelfLearnComment : ProtocolFeedback
    {
        public List<SelfLearningInfo> slInfoList = new List<SelfLearningInfo>();

        public override bool Interpret(byte[] data)
        {
            try
            {
                if (!CheckData(data, CommandManual.id_readSelfLearnComment))
                {
                    return false;
                }
                fucCode = data[0];

                int len = BitConverter.ToUInt16(data, 1);
                List<SelfLearningInfo> list = new List<SelfLearningInfo>();
                string[] str = Encoding.Default.GetString(data, 3, len).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string strTemp in str)
                {
                    list.Add(new SelfLearningInfo()
                    {
                        Index = strTemp[0],
                        Comment = strTemp.Substring(1)
                    });
                }
                slInfoList = list;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
