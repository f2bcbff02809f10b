/*
 * Decodes the reply to the command checked with 0x70. IsSuccess is true only when byte 3 is 0xFF.
 * It is set only after CheckData accepts the frame, so a rejected frame leaves the previous
 * result.
 */
using System;

namespace GaldeVik.Protocol
{
    public class FbkEditCom:ProtocolFeedback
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
                if (!CheckData(data, 0x70))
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
