/*
 * Decodes the scope channel list reply into ChannelInfo records. Each 23-byte record after the
 * length word becomes one entry. The list is cleared and refilled, so it holds only the channels
 * of the last frame that CheckData accepted.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：读取波形数据
    /// </summary>
    public class FbkReadSignalInfo : ProtocolFeedback
    {
        private const int CMMT_CNT = 20;
        private List<ChannelInfo> chInfoList = new List<ChannelInfo>();
        public List<ChannelInfo> ChInfoList
        {
            get { return chInfoList; }
            set { chInfoList = value; }
        }
        
        public override bool Interpret(byte[] data)
        {
            if (!CheckData(data, 49))
            {
                return false;
            }
            chInfoList.Clear();
            fucCode = data[0];
            int ln = BitConverter.ToUInt16(data, 1);
            // The length word at bytes 1 and 2 bounds the loop. A record holds the index, then a
            // packed byte, then the decimal count, then a 20-byte text padded with zeros. In the
            // packed byte, the low nibble is the byte width and the high nibble plus one is
            // DotDive. For example, 0x32 gives width 2 and DotDive 4.
            for (int i = 0; i < ln; i += 23)
            {
                ChannelInfo ch = new ChannelInfo()
                {
                    Index = data[3 + i],
                    byteWidth=(byte)(data[3 + i + 1] & 0x0f),
                    DotDive=(byte)(((data[3 + i + 1]&0xf0)>>4)+1),
                    DotCnt = data[3 + i + 2],
                    Comment = data[3 + i].ToString()+":"+Encoding.Default.GetString(data, 3 + i + 3, CMMT_CNT).Trim('\0'),
                };
                chInfoList.Add(ch);
            }
            return true;
        }
    }
}
