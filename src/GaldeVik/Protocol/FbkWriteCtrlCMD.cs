/*
 * Decodes the reply to a control write. IsSuccess is true only when byte 3 is 0xFF, as with
 * the other write replies; it is cleared first, so a rejected frame reads as failed.
 */
using System;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：写入控制指令
    /// </summary>
    public class FbkWriteCtrlCMD : ProtocolFeedback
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
                if (!CheckData(data, CommandManual.id_writeControl))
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
