/*
 * Decodes the reply to a self-learning option write. IsSuccess is true only when byte 3 is 0xFF, as with
 * the other write replies; it is cleared first, so a rejected frame reads as failed.
 */
using System;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：写入自学习选项
    /// </summary>
    public class FbkWriteSelfLearnCMD : ProtocolFeedback
    {
        private bool isSuccess = false;
        public bool IsSuccess
        {
            get { return isSuccess; }
        }
        public override bool Interpret(byte[] data)
        {
            try
            {
                isSuccess = false;
                if (!CheckData(data, CommandManual.id_writeSelfLearningCMD))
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
