/*
 * Decodes fault texts into a list of ErrorInfo entries. The payload, whose length is given at
 * bytes 1 and 2, is split at zero bytes, and empty pieces are dropped. In each piece, the first
 * character gives the fault number and the rest is the text. The list is cleared only after
 * CheckData accepts the frame.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：读取错误描述
    /// </summary>
    public class FbkReadErrorComment : ProtocolFeedback
    {
        public List<ErrorInfo> errorInfoList = new List<ErrorInfo>();
        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool Interpret(byte[] data)
        {
            try
            {
                if (!CheckData(data, 81))
                {
                    return false;
                }
                fucCode = data[0];

                Int32 chInfoLen = BitConverter.ToUInt16(data, 1);
                errorInfoList.Clear();
                // The system default code page is used to decode the payload. For example, a zero
                // byte between two entries separates them.
                string[] str = Encoding.Default.GetString(data, 3, chInfoLen).Split(new char[] {'\0'},StringSplitOptions.RemoveEmptyEntries);
                foreach (string strTemp in str)
                {
                    ErrorInfo errInfo = new ErrorInfo()
                    {
                        Index=strTemp[0],
                        Comment=strTemp.Substring(1)
                    };
                    errorInfoList.Add(errInfo);
                }

                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
