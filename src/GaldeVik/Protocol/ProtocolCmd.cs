/*
 * Commands the PC queues in ProtocolCmdFactory. Each one packs itself as one item,
 * [id][data length, u16 low byte first][data], the same layout the replies use. All numbers are
 * little-endian. The data layouts below are fixed by nothing else in the program (the fields come
 * from what the callers set); they are to be checked against a drive.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GaldeVik.Protocol
{
    public abstract class ProtocolCmd
    {
        protected byte id;

        protected ProtocolCmd(byte id_)
        {
            id = id_;
        }

        /// <summary>
        /// The item's data; commands that only ask for something send none.
        /// </summary>
        protected virtual List<byte> Payload()
        {
            return new List<byte>();
        }

        public byte[] Convert2Bytes()
        {
            List<byte> data = Payload();
            List<byte> item = new List<byte> { id, (byte)data.Count, (byte)(data.Count >> 8) };
            item.AddRange(data);
            return item.ToArray();
        }
    }

    public class CmdReadSelfLearnComment : ProtocolCmd { public CmdReadSelfLearnComment() : base(CommandManual.id_readSelfLearnComment) { } }
    public class CmdReadStatus : ProtocolCmd { public CmdReadStatus() : base(CommandManual.id_readStatus) { } }
    public class CmdReadSignalComment : ProtocolCmd { public CmdReadSignalComment() : base(CommandManual.id_readSignalInfo) { } }
    public class CmdReadParaCnt : ProtocolCmd { public CmdReadParaCnt() : base(CommandManual.id_readParaCnt) { } }
    public class CmdParaReset : ProtocolCmd { public CmdParaReset() : base(CommandManual.id_paraReset) { } }
    public class CmdUpdatePara : ProtocolCmd { public CmdUpdatePara() : base(CommandManual.id_updatePara) { } }
    public class CmdSavePara : ProtocolCmd { public CmdSavePara() : base(CommandManual.id_savePara) { } }
    public class CmdReadErrorCnt : ProtocolCmd { public CmdReadErrorCnt() : base(CommandManual.id_readErrorCnt) { } }
    public class CmdReadErrorComment : ProtocolCmd { public CmdReadErrorComment() : base(CommandManual.id_readErrorComment) { } }
    public class CmdReadErrorOccur : ProtocolCmd { public CmdReadErrorOccur() : base(CommandManual.id_readErrorOccur) { } }
    public class CmdReadVerion : ProtocolCmd { public CmdReadVerion() : base(CommandManual.id_readVerion) { } }
    public class CmdReadCPUId : ProtocolCmd { public CmdReadCPUId() : base(CommandManual.id_readCPUId) { } }
    public class CmdEditCOM : ProtocolCmd { public CmdEditCOM() : base(CommandManual.id_editCOM) { } }

    /// <summary>
    /// Data: u32 control word (bit n is ControlCommand n), then velocity (% of rated speed), position
    /// (revolutions) and torque, each a 32-bit float.
    /// </summary>
    public class CmdWriteControl : ProtocolCmd
    {
        public uint ControlWord;
        public float Velocity;
        public float Position;
        public float Torque;
        public CmdWriteControl() : base(CommandManual.id_writeControl) { }
        protected override List<byte> Payload()
        {
            List<byte> data = new List<byte>(BitConverter.GetBytes(ControlWord));
            data.AddRange(BitConverter.GetBytes(Velocity));
            data.AddRange(BitConverter.GetBytes(Position));
            data.AddRange(BitConverter.GetBytes(Torque));
            return data;
        }
    }

    /// <summary>
    /// Data: i32 self-learning option (0 stops).
    /// </summary>
    public class CmdWriteSelfLearningOpt : ProtocolCmd
    {
        public int Option;
        public CmdWriteSelfLearningOpt() : base(CommandManual.id_writeSelfLearningCMD) { }
        protected override List<byte> Payload()
        {
            return new List<byte>(BitConverter.GetBytes(Option));
        }
    }

    /// <summary>
    /// Data: u8 channel count, u8 sample interval, then the data index of each channel added, in slot
    /// order; the drive answers the samples in that order.
    /// </summary>
    public class CmdReadSignal : ProtocolCmd
    {
        public byte SampleInterval;
        private byte channelCnt;
        private SortedDictionary<int, byte> channels = new SortedDictionary<int, byte>();
        public CmdReadSignal() : base(CommandManual.id_readSignal) { }
        public void ClearChannel()
        {
            channels.Clear();
            channelCnt = 0;
        }
        public void AddChannel(int slot, int dataIndex)
        {
            channels[slot] = (byte)dataIndex;
        }
        public void SetChannelCount(int cnt)
        {
            channelCnt = (byte)cnt;
        }
        protected override List<byte> Payload()
        {
            List<byte> data = new List<byte> { channelCnt, SampleInterval };
            data.AddRange(channels.Values);
            return data;
        }
    }

    /// <summary>
    /// Data: u16 position of the parameter in the drive's table.
    /// </summary>
    public class CmdReadParaInfo : ProtocolCmd
    {
        public ushort ParaInd;
        public CmdReadParaInfo() : base(CommandManual.id_readParaInfo) { }
        protected override List<byte> Payload()
        {
            return new List<byte>(BitConverter.GetBytes(ParaInd));
        }
    }

    /// <summary>
    /// Data: u16 position of the parameter in the drive's table, u16 option table wanted.
    /// </summary>
    public class CmdReadParaComment : ProtocolCmd
    {
        public ushort ParaInd;
        public ushort CommentMotorBrandInd;
        public CmdReadParaComment() : base(CommandManual.id_readParaComment) { }
        protected override List<byte> Payload()
        {
            List<byte> data = new List<byte>(BitConverter.GetBytes(ParaInd));
            data.AddRange(BitConverter.GetBytes(CommentMotorBrandInd));
            return data;
        }
    }

    /// <summary>
    /// Data: u16 count, u16 table size, then the u16 parameter numbers when a list is given (no list:
    /// the first count parameters in table order).
    /// </summary>
    public class CmdReadMultPara : ProtocolCmd
    {
        public List<ushort> paraInd;
        private ushort paraCnt;
        private ushort paraTotal;
        public CmdReadMultPara() : base(CommandManual.id_readMultPara) { }
        public void ParaCnt(ushort cnt, ushort total)
        {
            paraCnt = cnt;
            paraTotal = total;
        }
        protected override List<byte> Payload()
        {
            List<byte> data = new List<byte>(BitConverter.GetBytes(paraCnt));
            data.AddRange(BitConverter.GetBytes(paraTotal));
            if (paraInd != null)
                foreach (ushort ind in paraInd)
                    data.AddRange(BitConverter.GetBytes(ind));
            return data;
        }
    }

    /// <summary>
    /// Data: u8 count, then per parameter its u16 map index and its i32 raw value.
    /// </summary>
    public class CmdWriteMultPara : ProtocolCmd
    {
        public byte ParaCnt;
        public List<ushort> paraInd;
        public List<int> para;
        public CmdWriteMultPara() : base(CommandManual.id_writeMultPara) { }
        protected override List<byte> Payload()
        {
            List<byte> data = new List<byte> { ParaCnt };
            for (int i = 0; i < ParaCnt; i++)
            {
                data.AddRange(BitConverter.GetBytes(paraInd[i]));
                data.AddRange(BitConverter.GetBytes(para[i]));
            }
            return data;
        }
    }

    /// <summary>
    /// Data: u16 parameter number.
    /// </summary>
    public class CmdReadSinglePara : ProtocolCmd
    {
        public ushort ParaInd;
        public CmdReadSinglePara() : base(CommandManual.id_readSinglePara) { }
        protected override List<byte> Payload()
        {
            return new List<byte>(BitConverter.GetBytes(ParaInd));
        }
    }

    /// <summary>
    /// Data: u16 parameter number, i32 raw value.
    /// </summary>
    public class CmdWriteSinglePara : ProtocolCmd
    {
        public ushort ParaInd;
        public int Para;
        public CmdWriteSinglePara() : base(CommandManual.id_writeSinglePara) { }
        protected override List<byte> Payload()
        {
            List<byte> data = new List<byte>(BitConverter.GetBytes(ParaInd));
            data.AddRange(BitConverter.GetBytes(Para));
            return data;
        }
    }

    /// <summary>
    /// Data: the password's ASCII bytes.
    /// </summary>
    public class CmdLogin : ProtocolCmd
    {
        public string Password = "";
        public CmdLogin() : base(CommandManual.id_login) { }
        protected override List<byte> Payload()
        {
            return new List<byte>(Encoding.ASCII.GetBytes(Password));
        }
    }
}
