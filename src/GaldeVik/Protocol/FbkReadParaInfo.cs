/*
 * Decodes one parameter's description. It yields the parameter number, the storage index, the
 * limits, the default, the decimal places, a level byte, the read-only and immediate-effect flags,
 * and a unit and comment text. The limits are scaled by the decimal count, but the default stays
 * raw. Fields are not cleared first, so a frame that fails partway keeps some of the previous
 * parameter's values.
 */
using System;
using System.Text;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：读取参数信息
    /// </summary>
    public class FbkReadParaInfo : ProtocolFeedback
    {
        private byte hasComment = 0;
        public byte HasComment
        {
            get { return hasComment; }
        }

        private GroupParaIndex hmiInd;
        public GroupParaIndex HmiInd
        {
            get { return hmiInd; }
        }

        private UInt16 ramEEPInd;
        public UInt16 RamEEPInd
        {
            get { return ramEEPInd; }
        }

        private double maxValue = 0;
        public double MaxValue
        {
            get { return maxValue; }
        }

        private double minValue = 0;
        public double MinValue
        {
            get { return minValue; }
        }

        private Int32 defaultValue = 0;
        public Int32 DefaultValue
        {
            get { return defaultValue; }
        }

        private byte dotCnt = 0;
        public byte DotCnt
        {
            get { return dotCnt; }
        }

        private byte saftyLevel = 0;
        public byte SaftyLevel
        {
            get { return saftyLevel; }
        }

        private bool readOnly = false;
        public bool ReadOnly
        {
            get { return readOnly; }
        }

        private bool effectImmediate = false;
        public bool EffectImmediate
        {
            get { return effectImmediate; }
        }

		 private bool needUpdate = false;
        public bool NeedUpdate
        {
            get { return needUpdate; }
        }
        private bool editOnline = false;
        public bool EditOnline
        {
            get { return editOnline; }
        }

        
        
        private string unit = "";
        public string Unit
        {
            get { return unit; }
        }

        private string comment = "";
        public string Comment
        {
            get { return comment; }
        }

        /// <summary>
        /// This is the parameter number taken from HmiInd. It is used only to decide needUpdate.
        /// </summary>
        private UInt16 index = 0;

        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool Interpret(byte[] data)
        {
            try
            {
                if (!CheckData(data, 67))
                {
                    return false;
                }
                fucCode = data[0];

                // The length word counts the payload from byte 3 onward. The fixed fields fill
                // bytes 3 to 23, which is 21 bytes, so len - 21 is the length of the text.
                UInt16 len = BitConverter.ToUInt16(data, 1);
                // Bytes 3 and 4 give the parameter number, and the group is its high byte.
                hmiInd = new GroupParaIndex(data, 3);
                index = hmiInd.paraInd;
                ramEEPInd = BitConverter.ToUInt16(data, 5);
                // dotCnt is read before the limits because both limits are divided by it.
                dotCnt = data[19];
                // The signed limits are divided by 10^dotCnt. For example, raw 12345 with dotCnt 2
                // gives 123.45.
                maxValue = (Int32)BitConverter.ToInt32(data, 7) / Math.Pow(10.0, (double)dotCnt);
                minValue = (Int32)BitConverter.ToInt32(data, 11) / Math.Pow(10.0, (double)dotCnt);
                // The default is kept as the raw integer, without decimal scaling.
                defaultValue = (Int32)BitConverter.ToInt32(data, 15);
                saftyLevel = data[20];
                // Only the exact byte value 1 counts as true. Any other value reads as false.
                readOnly = (data[21] == 1);
                effectImmediate = (data[22] == 1);
                hasComment = data[23];

                // Only parameter numbers 0x1001 and 0x1002 set needUpdate. editOnline is always
                // false after a decode.
                if (this.index == 0x1001|| this.index == 0x1002)
                    needUpdate =true; 
                else
				    needUpdate =false; 
                editOnline = false;

                // The text is decoded with the system default code page and split on spaces and
                // tabs. The first token becomes the unit and the second the comment, and any
                // further tokens are dropped. For example, "rpm Speed" gives unit "rpm" and
                // comment "Speed". A single token becomes the comment with an empty unit. If there
                // are no tokens, both keep their old values.
                if (len > 21)
                {
                    string[] str = Encoding.Default.GetString(data, 24, len - 21).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (str.Length >= 2)
                    {
                        unit = str[0];
                        comment = str[1];
                    }
                    else if (str.Length == 1)
                    {
                        unit = "";
                        comment = str[0];
                    }
                }
                else
                {
                    // When there is no text, only the comment is cleared; the unit keeps its
                    // previous value.
                    comment = "";
                }
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("FbkReadParaInfo Interpret Error,"+e.Message);
                return false;
            }
        }
    }
}
