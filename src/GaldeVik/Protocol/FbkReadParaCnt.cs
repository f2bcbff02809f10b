/*
 * Decodes the parameter count reply; the count is the unsigned word at bytes 3 and 4. Both fields
 * are reset before CheckData, so a rejected or failed frame reads as count 0. The version text is
 * never taken from the frame and always reads "V1.0".
 */
using System;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：获取参数数量
    /// </summary>
    public class FbkReadParaCnt : ProtocolFeedback
    {
        private UInt16 paraCnt = 0;
        public UInt16 ParaCn
        {
            get { return paraCnt; }
        }

        private string paraVersion = "V1.0";
        public string ParaVersion
        {
            get { return paraVersion; }
        }

        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool Interpret(byte[] data)
        {
            try
            {
                paraCnt = 0;
                paraVersion = "V1.0";
 
                if (!CheckData(data, 64))
                {
                    return false;
                }
                fucCode = data[0];
                paraCnt = BitConverter.ToUInt16(data, 3);
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }
    }
}
