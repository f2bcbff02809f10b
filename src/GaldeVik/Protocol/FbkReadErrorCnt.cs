/*
 * Decodes the fault count reply into ErrorCnt and a list of one-byte fault codes. Both are cleared
 * before CheckData, so a rejected frame reads as having no faults.
 */
using System;
using System.Collections.Generic;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：获取错误数量
    /// </summary>
    public class FbkReadErrorCnt : ProtocolFeedback
    {
        private UInt16 errorCnt=0;
        public UInt16 ErrorCnt
        {
            get { return errorCnt; }
        }

        public List<byte> ErrorCode = new List<byte>();
        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool Interpret(byte[] data)
        {
            try
            {
                errorCnt = 0;
                ErrorCode.Clear();
 
                if (!CheckData(data, 80))
                {
                    return false;
                }
                fucCode = data[0];
                // The count is read as an unsigned word at bytes 3 and 4, and the codes are then
                // read one byte each from byte 5. A frame too short for the count throws, the
                // catch returns false, and the codes read so far are kept.
                errorCnt = BitConverter.ToUInt16(data,3);
                for (int i = 0; i < errorCnt; i++)
                {
                    ErrorCode.Add(data[5 + i]);
                }
                    return true;
            }
            catch (Exception )
            {
                return false;
            }
        }
    }
}
