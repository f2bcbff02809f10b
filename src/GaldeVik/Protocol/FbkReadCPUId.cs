/*
 * Decodes the CPU id reply: the id is the unsigned 32-bit word at bytes 3 to 6, read in host byte
 * order. The id keeps its previous value when CheckData rejects the frame. A frame shorter than 7
 * bytes throws, and the catch returns false.
 */
using System;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：读取本机ID
    /// </summary>
    public class FbkReadCPUId : ProtocolFeedback
    {
        private uint cpuId = 0;
        public uint CpuId
        {
            get { return cpuId; }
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
                if (!CheckData(data, 0x62))
                {
                    return false;
                }
                fucCode = data[0];
                cpuId = BitConverter.ToUInt32(data, 3);
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }
    }
}
