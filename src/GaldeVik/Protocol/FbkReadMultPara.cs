/*
 * Decodes a batch read of signed 32-bit parameter values into ParaValue, in frame order. The count
 * and the list are reset first, so a rejected frame leaves them empty.
 */
using System;
using System.Collections.Generic;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：批量读取参数
    /// </summary>
    public class FbkReadMultPara : ProtocolFeedback
    {
        private UInt16 paraCnt = 0;
        public UInt16 ParaCnt
        {
            get { return paraCnt; }
        }

        private List<Int32> paraValue = new List<int>();
        public List<Int32> ParaValue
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
                paraCnt = 0;
                paraValue.Clear();

                if (!CheckData(data, 68))
                {
                    return false;
                }
                fucCode = data[0];
                // The length word at bytes 1 and 2 is built low byte first and counts payload
                // bytes. Each value takes 4 bytes, so shifting right by 2 gives the count. For
                // example, length 12 gives 3 values read from bytes 3, 7 and 11. A short frame
                // makes ToInt32 throw, and the values read before that stay in the list.
                paraCnt = (UInt16)((data[1] + (data[2] << 8)) >> 2);
                for (int i = 0; i < paraCnt; i++)
                {
                    Int32 value = BitConverter.ToInt32(data, 0 + 3 + (i * 4));
                    paraValue.Add(value);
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
