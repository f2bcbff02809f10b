/*
 * Decodes the firmware version reply: a 32-bit number at bytes 3 to 6, followed by an ASCII text
 * that fills the rest of the frame. Both keep their previous values when CheckData rejects the
 * frame.
 */
using System;
using System.Text;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：读取版本信息
    /// </summary>
    public class FbkReadVerion : ProtocolFeedback
    {
        private string versionInfo = "";
        public string VersionInfo
        {
            get { return versionInfo; }
        }

        private uint version = 0;
        public uint Version
        {
            get { return version; }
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
                if (!CheckData(data, 0x61))
                {
                    return false;
                }
                fucCode = data[0];
                version = BitConverter.ToUInt32(data, 3);
                ASCIIEncoding ascii = new ASCIIEncoding();
                // The text is everything after the 3-byte header and the 4-byte number. For
                // example, a 20-byte frame leaves 13 bytes of text, and a frame of exactly 7 bytes
                // gives an empty text.
                int verLen = data.Length - 3 - 4;

                if (verLen <= 0)
                {
                    versionInfo = "";
                }
                else
                {
                    // ASCIIEncoding turns bytes above 0x7F into '?'. Whitespace and zero padding
                    // are then trimmed.
                    versionInfo = ascii.GetString(data, 3 + 4, verLen).Trim();
                    versionInfo =  versionInfo.Trim("\0".ToCharArray());
                    versionInfo = versionInfo.Trim();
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
