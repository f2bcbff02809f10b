/*
 * These are plain value types shared by the reply decoders: a scope channel layout, index/text
 * pairs, and a parameter number. GroupParaIndex keeps the full 16-bit number in paraInd and its
 * high byte in groupInd. It can be built from frame bytes or from "Pgg.pp" text, and prints back
 * in that hex form.
 */
using System;

namespace GaldeVik.Protocol
{
    public struct ChannelInfo
    {
        public UInt16 Index { get; set; }
        /// <summary>
        /// This is the number of bytes per sample; only 1, 2 and 4 are decoded. Each sample is
        /// multiplied by DotDive and divided by 10^DotCnt.
        /// </summary>
        public byte byteWidth { get; set; }
        public byte DotCnt { get; set; }
        public byte DotDive { get; set; }
        public string Comment { get; set; }
    }

    public struct SelfLearningInfo
    {
        public UInt16 Index { get; set; }
        public string Comment { get; set; }
    }

    public struct ErrorInfo
    {
        public UInt16 Index { get; set; }
        public string Comment { get; set; }
    }

    public struct GroupParaIndex
    {
        /// <summary>
        /// 组号
        /// </summary>
        public UInt16 groupInd;
        /// <summary>
        /// 参数序号从0开始
        /// </summary>
        public UInt16 paraInd;
        public string ParaIndexStr
        {
            get { return ToString(); }
            set
            {
                // The value is parsed as hex from the two characters after the first, plus
                // everything from the fifth character on. For example, "P01.0A" gives "01" + "0A",
                // which is 0x010A.
                string str = value;
                string strTmp = str.Substring(1, 2) + str.Substring(4);
                paraInd = Convert.ToUInt16(strTmp, 16);
                groupInd = (UInt16)(paraInd / 256);
            }
        }
        /// <summary>
        /// Two values are equal when both numbers match. A null or any object that is not a
        /// GroupParaIndex fails the cast and returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                GroupParaIndex t = (GroupParaIndex)obj;
                if ((t.groupInd == groupInd) && (t.paraInd == paraInd))
                    return true;
                else return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This orders by group first and then by number. For values built by the constructors, the
        /// group is the high byte of paraInd, so the order matches plain numeric order.
        /// </summary>
        public int Compare(GroupParaIndex target)
        {
            if (groupInd > target.groupInd)
                return 1;
            else if (groupInd < target.groupInd)
                return -1;

            if (paraInd > target.paraInd)
                return 1;
            else if (paraInd < target.paraInd)
                return -1;

            return 0;
        }
        public GroupParaIndex(byte[] data, int  startInd)
        {
            paraInd=BitConverter.ToUInt16(data,startInd);
            // The group is the high byte of the number. For example, 0x0305 / 256 gives group 3.
            groupInd=(UInt16)(paraInd/256);
        }
        public GroupParaIndex(string str)
        {
            // "P" and "." are removed before the rest is parsed as hex. For example, "P03.05"
            // gives 0x0305, which is group 3.
            string strTmp = str.Replace("P","");
            strTmp = strTmp.Replace(".", "");
            paraInd = Convert.ToUInt16(strTmp,16);
            groupInd = (UInt16)(paraInd / 256);
        }
        public override string ToString()
        {
            // Prints the group and the low byte as two hex digits each. For example, 0x0305 prints
            // as "P03.05", which the string constructor reads back to the same value.
            return "P" + groupInd.ToString("X2") + "." + (paraInd & 0xff).ToString("X2");
        }
    }
}
