/*
 * Decodes a single parameter read: the value is the signed 32-bit word at bytes 3 to 6, kept raw
 * with no decimal scaling. paraValue is not reset, so a rejected or short frame leaves the
 * previous value in place.
 */
using System;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：读取单个参数
    /// </summary>
    public class FbkReadSinglePara : ProtocolFeedback
    {
        private Int32 paraValue = 0;
        public Int32 ParaValue
        {
            get { return paraValue; }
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
                if (!CheckData(data, 71))
                {
                    return false;
                }
                fucCode = data[0];

                paraValue = BitConverter.ToInt32(data, 0 + 3);
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

    }
}
