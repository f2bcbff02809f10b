/*
 * Decodes a batch of fixed 17-byte text entries into commentList, keyed by number. An entry that
 * starts with a number and a colon is keyed by that number. An entry without one gets a fixed key
 * for two set phrases, or its position in the frame otherwise, and is given a matching prefix. The
 * dictionary is cleared at the start of every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：读取参数描述
    /// </summary>
    public class FbkReadParaComment : ProtocolFeedback
    {
        private const int commentLen = 17;
        private UInt16 commentCnt = 0;
        /// <summary>
        /// 反馈参数描述数量
        /// </summary>
        public UInt16 CommentCnt
        {
            get { return commentCnt; }
        }

        public Dictionary<int,string> commentList = new Dictionary<int,string>();

        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool Interpret(byte[] data)
        {
            try
            {
                commentList.Clear();
                if (!CheckData(data, 70))
                {
                    return false;
                }
                fucCode = data[0];
                commentCnt = data[3];
                // Byte 3 gives the entry count, and the frame must hold 4 + count * 17 bytes. For
                // example, 3 entries need 55 bytes.
                if (data.Length < (4 + commentCnt * commentLen))
                {
                    return false;
                }

                for (int i = 0; i < commentCnt; i++)
                {
                    // Each entry is decoded with the system default code page. Whitespace and zero
                    // padding are then trimmed alternately, so padding on either side of spaces is
                    // removed.
                    string s = Encoding.Default.GetString(data, 4 + (i * commentLen), commentLen).Trim();
                    s= s.Trim("\0".ToCharArray());
                    s = s.Trim();
                    if (s != null && s != "")
                    {
                        #region 此部分是对添加下标以及常开常闭进行的修改并制定不同方案添加到信息列表中
                        string tempstr = s;
                        // The text before the first colon is parsed as a decimal key, and the full
                        // text is stored under it. For example, "12: Fault" goes in at key 12.
                        int ind = tempstr.IndexOf(":");
                        if (ind > -1)
                        {
                            tempstr = tempstr.Substring(0, ind).Trim();
                            try
                            {
                                int tempInd = Convert.ToInt32(tempstr);
                                commentList.Add(tempInd, s);
                            }
                            catch (Exception)
                            {
                                // A prefix that is not a number throws FormatException. It is
                                // rethrown to the outer catch, so the whole frame returns false
                                // and only the entries added so far are kept.
                                throw;
                            }
                        }
                        else
                        {
                            // The normally-open and normally-closed logic texts are keyed 6 and
                            // 106, and any other text gets its position i. A "key:  " prefix is
                            // added so that these entries display like numbered ones. A key that
                            // is already present makes Add throw, and the frame then returns
                            // false.
                            if(s.Contains("常开逻辑"))
                            {
                                s="6"+":  " +s;
                                commentList.Add(6,s);
                            }
                            else if(s.Contains("常闭逻辑"))
                            {
                                s="106"+":  " +s;
                                commentList.Add(106,s);
                            }
                            else
                            {
                                s = i.ToString()+":  "  +s;
                                commentList.Add(i,s);
                            }
                        }
                        #endregion
                    }
                    
                }
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return false;
            }
        }
    }
}
