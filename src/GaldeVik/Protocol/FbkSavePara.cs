/*
 * Decodes the reply to a parameter save command. IsSuccess is true only when byte 3 is 0xFF, and
 * it is cleared before CheckData, so a rejected frame reads as failed. Interpret's return value
 * only reports whether the frame decoded.
 */
using System;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：参数保存
    /// </summary>
    public class FbkSavePara : ProtocolFeedback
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
                if (!CheckData(data, 75))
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
