/*
 * Decodes the reply to a parameter update command. The drive's answer is byte 3, and only 0xFF
 * makes IsSuccess true. Interpret returning true means only that the frame decoded. IsSuccess is
 * cleared first, so a rejected frame reads as failed.
 */
using System;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：参数更新
    /// </summary>
    public class FbkUpdatePara : ProtocolFeedback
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
                if (!CheckData(data, 74))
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
