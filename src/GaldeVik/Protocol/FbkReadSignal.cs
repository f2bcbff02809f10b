/*
 * Decodes scope sample frames into per-channel lists of scaled values in dataFb. The layout comes
 * from CurChnlList, which the caller must fill from a channel info reply before the first call.
 * Samples are interleaved one channel after another, and each sample's width and scaling come from
 * its ChannelInfo. packId and firstPack persist across calls so that skipped packets can be
 * spotted. dataFb and hasPackError are reset on every call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈：读取波形数据
    /// </summary>
    public class FbkReadSignal : ProtocolFeedback
    {
        /// <summary>
        /// These codes are OR-ed into hasPackError and written to the debug output. Decoding
        /// continues when any of them is set.
        /// </summary>
        private const int ERR_PK_LOST = 1;
        private const int ERR_NEAR_OFL = 2;
        private const int ERR_DATA_LOST = 4;
        /// <summary>
        /// The maximum channel count is static, so it is shared by every instance. Frames that
        /// report more channels are rejected.
        /// </summary>
        public static byte MaxChannelCnt = 8;
        int hasPackError = 0;
        public int HasPackError { get { return hasPackError; } }

        private byte channelCnt = 8;
        public byte ChannelCnt { get { return channelCnt; } }

        private UInt16 dataLen = 0;
        private byte packId = 0;
        private bool firstPack = true;
        public List<ChannelInfo> CurChnlList = new List<ChannelInfo>();
        public List<List<double>> dataFb = new List<List<double>>(); //存放通道数据


        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool Interpret(byte[] data)
        {
            try
            {
                dataFb.Clear();
                hasPackError = 0;
                if (!CheckData(data, 50))
                {
                    return false;
                }
                fucCode = data[0];
                dataLen = BitConverter.ToUInt16(data, 1);
                // The length word also counts the channel count and packet id at bytes 3 and 4.
                // Subtracting 2 leaves the number of sample bytes.
                dataLen -= 2;
                channelCnt = data[3];
                byte rxPackID = data[4];
                // The first frame only records its id. A later frame flags a lost packet when its
                // id is more than one above the last. For example, last 7 and new 9 gives a gap of
                // 2.
                if (firstPack)
                    firstPack = false;
                else
                    if ((byte)(rxPackID - packId) > 1)
                {
                    hasPackError |= ERR_PK_LOST;
                    Debug.WriteLine("rxId{0},lclId{1}", rxPackID, packId);
                }
                packId = rxPackID;
                //确保解析范围
                //计算该完整包的长度
                int singleDataLen = 0;
                // This sums the bytes in one sample row. For example, widths 2, 2 and 4 give 8.
                // CurChnlList is indexed here before the count check below, so a list shorter than
                // channelCnt throws, and the catch returns false.
                for (int i = 0; i < channelCnt; i++)
                {
                    singleDataLen += CurChnlList[i].byteWidth;
                }
                // A length that is not a whole number of rows flags data loss. Otherwise, a length
                // over 255 * 8 = 2040 bytes flags near-overflow.
                if ((dataLen % singleDataLen) != 0)
                    hasPackError |= ERR_DATA_LOST;
                else if (dataLen > 255 * 8)
                    hasPackError |= ERR_NEAR_OFL;

                // A frame whose channel count exceeds MaxChannelCnt or differs from the configured
                // list is rejected, and dataFb is left empty.
                if (channelCnt > MaxChannelCnt || CurChnlList.Count != channelCnt)
                {
                    return false;
                }

                // A frame with no sample bytes returns true with dataFb empty.
                if (dataLen > 0)
                {
                    for (int i = 0; i < channelCnt; i++)
                    {
                        dataFb.Add(new List<double>());
                    }
                    int id = 0;
                    // Samples are read from byte 5, and id moves through the channels in turn. For
                    // example, with widths 2 and 4, bytes 5-6 go to channel 0, bytes 7-10 to
                    // channel 1, then bytes 11-12 back to channel 0.
                    for (int i = 0; i < dataLen; )
                    {
                        byte width = CurChnlList[id].byteWidth;
                        byte DotCnt = CurChnlList[id].DotCnt;
                        int DotDive = CurChnlList[id].DotDive;
                        // A DotDive of 0 is treated as 1, so the multiplier never zeroes the
                        // sample.
                        if (DotDive == 0)
                            DotDive = 1;
                        switch (width)
                        {
                            case 1:
                                // Each value is raw * DotDive / 10^DotCnt. Width 1 is read
                                // unsigned, while widths 2 and 4 are read signed. For example,
                                // Int16 -250 with DotDive 2 and DotCnt 2 gives -500 / 100 = -5.0.
                                double d1 = (double)(data[5 + i]*DotDive) / Math.Pow(10, DotCnt);
                                dataFb[id].Add(d1);
                                break;
                            case 2:
                                double d2 = (double)(BitConverter.ToInt16(data, 5 + i)*DotDive) / Math.Pow(10, DotCnt);
                                dataFb[id].Add(d2);
                                break;
                            case 4:
                                double d4 = ((double)BitConverter.ToInt32(data, 5 + i)*DotDive) / Math.Pow(10, DotCnt);
                                dataFb[id].Add(d4);
                                break;
                            // Any width other than 1, 2 or 4 aborts with false, and the samples
                            // decoded so far stay in dataFb.
                            default:
                                return false;
                            
                        }
                        i += width;
                        id++;
                        if (id >= channelCnt)
                            id = 0;
                    }
                    // As a debug check, the first two channels should hold the same number of
                    // samples.
                    if (dataFb[0].Count > 1)
                    {
                        if (dataFb.Count > 1)
                        if (dataFb[0].Count != dataFb[1].Count)
                            Debug.WriteLine("Err Smpl Cnt");
                    }
                    if (hasPackError != 0)
                    {
                        Debug.WriteLine("SmpE " + hasPackError.ToString() + ",ln " + dataLen.ToString());
                    }


                }
                return true;
            }
            catch (Exception e)
            {
                // When this catch is reached, dataFb may hold part of the frame.
                Debug.WriteLine("Smpl err!" + e.Message);
                return false;
            }
        }
    }
}
