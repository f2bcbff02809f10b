/*
 * Decodes the reply to a batch parameter write. Interpret's result only says whether the frame was
 * accepted. IsSuccess holds the drive's answer and is true only when byte 3 is 0xFF. IsSuccess is
 * cleared before the check, so a rejected frame reads as failed.
 */
using System;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：批量写入参数
    /// </summary>
    public class FbkWriteMultPara : ProtocolFeedback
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
                if (!CheckData(data, 69))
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
