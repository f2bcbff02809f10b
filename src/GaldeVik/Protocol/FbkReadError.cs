/*
 * Decodes the fault list reply: byte 3 holds the count, and the codes follow one byte each from
 * byte 4. The count and list are reset only after CheckData accepts the frame, so a rejected frame
 * keeps the previous faults.
 */
using System;
using System.Collections.Generic;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：读取错误
    /// </summary>
    public class FbkReadError : ProtocolFeedback
    {
        private int errorCnt=0;
        public int ErrorCnt
        {
            get { return errorCnt; }
        }
        public List<byte> ErrorList = new List<byte>();
        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool Interpret(byte[] data)
        {
            try
            {
                if (!CheckData(data, 82))
                {
                    return false;
                }
                errorCnt = 0;
                fucCode = data[0];
                errorCnt = data[3];
                ErrorList.Clear();
                for (int i = 0; i < errorCnt; i++)
                {
                    // The index 3 + (i + 1) is byte 4 + i. For example, two faults are read from
                    // bytes 4 and 5. A frame too short for the count throws, and the catch returns
                    // false.
                    ErrorList.Add(data[3+ (i+1)]);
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
