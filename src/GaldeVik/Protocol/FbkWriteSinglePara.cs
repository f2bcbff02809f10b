/*
 * Decodes the reply to a single parameter write. IsSuccess is true only when byte 3 is 0xFF, while
 * Interpret's own result only reports whether the frame decoded. IsSuccess is cleared first, so a
 * rejected frame reads as failed.
 */
using System;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：写入单个参数
    /// </summary>
    public class FbkWriteSinglePara : ProtocolFeedback
    {
        private bool isSuccess = false;
        public bool IsSuccess
        {
            get { return isSuccess; }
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
                isSuccess = false;
                if (!CheckData(data, 72))
                {
                    return false;
                }
                fucCode = data[0];
                isSuccess = (data[3] == 0xFF);
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }
    }
}
