/*
 * Builds outgoing packets from a queue of command objects and parses incoming packets into
 * per-command feedback objects for a servo drive link. PackDataHdl and UnPackDataHdl have the
 * EventHandler shape and read and write a Communication.PackageDataEvent, so they can serve as
 * handlers for a communication layer's pack and unpack events. Before each packet it tops up the
 * queue in ProtocolCmdFactory with periodic reads chosen by the sending mode, packs every queued
 * command, then empties the queue. Replies are checked for length and CRC and split into items.
 * Each item goes to the matching object in ProtocolFeedbackFactory, and the list of item IDs is
 * then raised through UpdateHMI.
 */
using System;
using System.Collections.Generic;


namespace GaldeVik.Protocol
{

    /// <summary>
    /// Holds the protocol state for one connection: node ID, sending mode, first-run flag and cycle
    /// counter, plus the shared command and feedback factories that callers fill and read.
    /// </summary>
    public class ProtocolManager
    {
        /// <summary>
        /// Header bytes before the first command: node ID, then the 16-bit packet length low byte
        /// first.
        /// </summary>
        public const int PackHeadLen = 3;
        /// <summary>
        /// Header plus the two CRC bytes at the end; packing stops taking commands once the write
        /// index passes the buffer length minus this.
        /// </summary>
        public const int PackHeadTailLen = 5;

        /// <summary>
        /// Queue of commands for the next packet; callers add to it from outside and PackDataHdl
        /// drains it each cycle.
        /// </summary>
        public ProtocolCmdFactory cmdData;
        /// <summary>
        /// Holds the last interpreted reply for each command type; UnPackDataHdl overwrites the
        /// matching entry as items arrive.
        /// </summary>
        public ProtocolFeedbackFactory feedbackData = new ProtocolFeedbackFactory();

        //int cycleData to define signal sampling time
        private int cycleCnt = 0;
        /// <summary>
        /// Chooses which periodic reads CommandAddExtra queues; changed only through
        /// SetCommandSendingMode, so the cycle counter restarts with it.
        /// </summary>
        private CMDSendingMode curCmdSendingMode = CMDSendingMode.Normal;

        /// <summary>
        /// True until the first packet is built, and set again by ResetFirstConnect, so the first
        /// packet of a connection asks only for version and CPU ID.
        /// </summary>
        private bool firstRun = true;

        /// <summary>
        /// Written into the first byte of every outgoing packet.
        /// </summary>
        private byte nodeId = 1;

        /// <summary>
        /// Set back to None after each reply that parses to the end; the error code from a reply is
        /// stored on the event object instead.
        /// </summary>
        public ErrorComm ErrorCommId = ErrorComm.None;

        /// <summary>
        /// Raised once per fully parsed reply with the IDs of its items in packet order; not raised
        /// when parsing stops early.
        /// </summary>
        public event EventHandler<SimpleEventArgs<List<byte>>> UpdateHMI;

        public ProtocolManager()
        {
            cmdData = new ProtocolCmdFactory();
        }

        public void SetNodeId(int nodeId_)
        {
            // The cast keeps only the low byte, so 256 becomes 0 and 257 becomes 1.
            nodeId = (byte)nodeId_;
        }

        public void PackDataHdl(object sender, EventArgs e)
        {
            // The cast throws InvalidCastException if another EventArgs type is passed.
            Communication.PackageDataEvent packDataEvent = (Communication.PackageDataEvent)e;
            // Periodic reads are queued first so they go into this same packet, after any commands
            // already waiting.
            CommandAddExtra();

            // Commands are written right after the three header bytes.
            int curInd = PackHeadLen;
            ProtocolCmd cmd = cmdData.GetNext();
            while (cmd != null)
            {
                // Each command serializes itself; its bytes are copied straight into the shared
                // send buffer.
                byte[] data = cmd.Convert2Bytes();
                // The check is made before each command is written; it compares the index with
                // buffer length minus 5 and makes sure the command and the CRC still fit.
                if (curInd > packDataEvent.Package.Length - PackHeadTailLen
                    || curInd + data.Length + 2 > packDataEvent.Package.Length)
                {

                    break;
                }
                Array.Copy(data, 0, packDataEvent.Package, curInd, data.Length);
                curInd += data.Length;

                cmd = cmdData.GetNext();
            }
            // Zeroes bytes left over from a longer previous packet, from just after the new CRC up
            // to the old length.
            if (curInd + 2 < packDataEvent.RealLen) // clear if something left
                Array.Clear(packDataEvent.Package, curInd + 2, packDataEvent.RealLen - curInd - 2);
            // Length covers header, commands and the two CRC bytes. Example: two commands of 4 and
            // 6 bytes move the index 3 to 7 to 13, so the length is 15 and the CRC goes in bytes
            // 13 and 14.
            packDataEvent.RealLen = curInd + 2;

            packDataEvent.Package[0] = nodeId;    // nodeid
            // When the length is a multiple of 64 one more byte is counted and sent after the CRC;
            // e.g. index 62 gives 64, which becomes 65 while the CRC stays in bytes 62 and 63.
            if (packDataEvent.RealLen % 64 == 0)
            {
                packDataEvent.RealLen += 1;
            }
            ushort len = (ushort)packDataEvent.RealLen;
            // Length field written low byte first, after any 64-byte adjustment.
            packDataEvent.Package[1] = (byte)(packDataEvent.RealLen);
            packDataEvent.Package[2] = (byte)(packDataEvent.RealLen >> 8);

            // CRC16Array is given the index, the count of header and command bytes, so the CRC
            // field itself and any extra byte are left out.
            ushort crc = CRCCheck.CRC16Array(packDataEvent.Package, curInd);
            // BitConverter order is low byte first on little-endian hosts, matching how
            // UnPackDataHdl reads the CRC back.
            byte[] crcBytes = BitConverter.GetBytes(crc);
            packDataEvent.Package[curInd] = crcBytes[0];
            packDataEvent.Package[curInd + 1] = crcBytes[1];

            // Empties the queue so each packet carries only what was added since the last one;
            // commands still queued when the size check stopped the loop are removed here as well.
            cmdData.Reset();
        }

        /// <summary>
        /// Parses one received packet: checks length, checks CRC, then walks items of one ID byte,
        /// a 16-bit data length and the data, handing each to its feedback object. Any exception,
        /// including a CRC mismatch or one from Interpret or an UpdateHMI subscriber, is rethrown
        /// with a prefixed message, so the caller sees a failure rather than a silent drop.
        /// </summary>
        public void UnPackDataHdl(object sender, EventArgs e)
        {
            try
            {
            Communication.PackageDataEvent packDataEvent = (Communication.PackageDataEvent)e;
            // Declared length from bytes 1 and 2, low byte first.
            UInt16 pckLen = BitConverter.ToUInt16(packDataEvent.Package, 1);
            // A packet whose received count differs from its own length field, or would run past
            // the buffer, is dropped without error and without raising UpdateHMI.
            if ((packDataEvent.RealLen > packDataEvent.Package.Length) || (packDataEvent.RealLen != pckLen))
            {
                return;
            }
            // CRC is computed over everything but the last two bytes and compared with those two
            // bytes.
            ushort crc = CRCCheck.CRC16Array(packDataEvent.Package, packDataEvent.RealLen - 2);
            ushort crcFromPack = BitConverter.ToUInt16(packDataEvent.Package, packDataEvent.RealLen - 2);
            if (crc != crcFromPack)
            {
                throw new Exception("CRC Error");
            }
            // Items start right after the header; the loop stops two bytes before the end so the
            // CRC is never read as an item.
            int curInd = PackHeadLen;

            byte cmdID = 0;

            List<byte> resultVec = new List<byte>();

            while (curInd < (packDataEvent.RealLen - 2))
            {
                cmdID = packDataEvent.Package[curInd];
                // ID 0 ends the item list, so zero bytes after the last item are treated as
                // filler.
                if (cmdID == 0)
                {
                    break;
                }
                // An ID with the top bit set marks an error reply: the byte after that ID becomes
                // the event's error code and parsing stops without raising UpdateHMI.
                if ((cmdID & 0x80) > 0)
                {
                    packDataEvent.ErrorCommId = (ErrorComm)packDataEvent.Package[curInd + 1];
                    return;
                }
                // Stops when fewer than three bytes of item head are left before the CRC.
                if (curInd + PackHeadLen > packDataEvent.RealLen - 2)
                {
                    return;
                }
                // The ID is recorded before its data length is checked; a later early return means
                // the list is never raised.
                resultVec.Add(cmdID);
                UInt16 dataLen = BitConverter.ToUInt16(packDataEvent.Package, curInd + 1);
                // Stops if the item's data would run into the CRC. Example: with RealLen 12, an
                // item at 3 with data length 4 ends at 10, exactly where the CRC starts, so it is
                // accepted.
                if (curInd + PackHeadLen + dataLen > packDataEvent.RealLen - 2)
                {
                    return;
                }
                // The copy includes the three-byte item head, so each Interpret receives ID and
                // length as well as data.
                byte[] data = new byte[dataLen + 3];
                Array.Copy(packDataEvent.Package, curInd, data, 0, (dataLen + 3));


                {
                    // 根据反馈指令ID，更新反馈指令数据内容
                    switch (cmdID)
                    {
                        case CommandManual.id_readSelfLearnComment:
                            feedbackData.fb_ReadSelfLearnComment.Interpret(data);
                            break;
                        case CommandManual.id_writeControl:
                            feedbackData.fb_WriteCtrlCMD.Interpret(data);
                            break;
                        case CommandManual.id_writeSelfLearningCMD:
                            feedbackData.fb_WriteSelfLearnCMD.Interpret(data);
                            break;
                        case CommandManual.id_readStatus:
                            feedbackData.fb_ReadStatus.Interpret(data);
                            break;
                        case CommandManual.id_readSignalInfo:
                            feedbackData.fb_ReadSignalInfo.Interpret(data);
                            break;
                        case CommandManual.id_readSignal:
                            feedbackData.fb_ReadSignal.Interpret(data);
                            break;
                        case CommandManual.id_readParaCnt:
                            feedbackData.fb_ReadParaCnt.Interpret(data);
                            break;
                        case CommandManual.id_readParaInfo:
                            feedbackData.fb_ReadParaInfo.Interpret(data);
                            break;
                        case CommandManual.id_readParaComment:
                            feedbackData.fb_ReadParaComment.Interpret(data);
                            break;
                        case CommandManual.id_readMultPara:
                            feedbackData.fb_ReadMultPara.Interpret(data);
                            break;
                        case CommandManual.id_writeMultPara:
                            feedbackData.fb_WriteMultPara.Interpret(data);
                            break;
                        case CommandManual.id_readSinglePara:
                            feedbackData.fb_ReadSinglePara.Interpret(data);
                            break;
                        case CommandManual.id_writeSinglePara:
                            feedbackData.fb_WriteSinglePara.Interpret(data);
                            break;
                        case CommandManual.id_paraReset:
                            feedbackData.fb_ResetPara.Interpret(data);
                            break;
                        case CommandManual.id_updatePara:
                            feedbackData.fb_UpdatePara.Interpret(data);
                            break;
                        case CommandManual.id_savePara:
                            feedbackData.fb_SavePara.Interpret(data);
                            break;
                        case CommandManual.id_readErrorCnt:
                            feedbackData.fb_ReadErrorCnt.Interpret(data);
                            break;
                        case CommandManual.id_readErrorComment:
                            feedbackData.fb_ReadErrorComment.Interpret(data);
                            break;
                        case CommandManual.id_readErrorOccur:
                            feedbackData.fb_ReadError.Interpret(data);
                            break;
                        case CommandManual.id_login:
                            feedbackData.fb_Login.Interpret(data);
                            break;
                        case CommandManual.id_readVerion:
                            feedbackData.fb_ReadVerion.Interpret(data);
                            break;
                        case CommandManual.id_readCPUId:
                            feedbackData.fb_ReadCpuId.Interpret(data);
                            break;
                        case CommandManual.id_editCOM:
                            feedbackData.fb_EditCom.Interpret(data);
                            break;
                        // An unknown ID ends parsing without raising UpdateHMI or clearing
                        // ErrorCommId.
                        default:
                            // no cmd reply，cycle send
                            return;
                    }
                }
                // Steps past head and data to the next item; with data length 4 the index moves by
                // 7.
                curInd += (PackHeadLen + dataLen);
            }
            // Subscribers run synchronously on the thread doing the parse.
            if (this.UpdateHMI != null)
            {
                try
                {
                    UpdateHMI(this, new SimpleEventArgs<List<byte>>(resultVec));
                }
                catch (Exception ex)
                {
                    // The outer catch wraps this exception again, so the final message carries
                    // both prefixes.
                    throw new Exception("UpdateHMI事件出错：" + ex.Message);
                }
            }
            // Reached only after a full parse with no error item.
            ErrorCommId = ErrorComm.None;
            }
            catch (Exception ex)
            {
                throw new Exception("UnPackDataHdl数据包解析出错：" + ex.Message);
            }
        }

        // set command sending mode
        public void SetCommandSendingMode(CMDSendingMode mode)
        {
            // Setting the same mode again leaves the counter running, so a repeat call does not
            // delay the next status read.
            if (this.curCmdSendingMode != mode)
            {
                curCmdSendingMode = mode;
                cycleCnt = 0;
            }
        }

        /// <summary>
        /// Chooses the periodic reads for this packet. Example in ParameterOpt: cycles 1 to 19 add
        /// nothing and cycle 20 adds status and error reads, then the count restarts; SignalSample
        /// adds a signal read every cycle plus the same 20-cycle pair.
        /// </summary>
        private void CommandAddExtra()
        {
            if (firstRun)
            {
                // 执行的第一次Command，发送ReadVersion和ReadCPUID
                // send ReadVersion and ReadCPUID when run for the first time
                cmdData.Add(cmdData.cmdReadVerion);
                cmdData.Add(cmdData.cmdReadCpuID);
                // Cleared at once, so the second packet switches to mode-based reads even if no
                // version reply came back.
                firstRun = false;
            }
            else
            {
                switch (curCmdSendingMode)
                {
                    // Normal asks for status and errors in every packet.
                    case CMDSendingMode.Normal:
                        cmdData.Add(cmdData.cmdReadStatus);
                        cmdData.Add(cmdData.cmdReadErrorOccur);
                        break;
                    case CMDSendingMode.ParameterOpt:
                        cycleCnt++;
                        if (cycleCnt == 20)
                        {
                            cmdData.Add(cmdData.cmdReadStatus);
                            cmdData.Add(cmdData.cmdReadErrorOccur);
                            cycleCnt = 0;
                        }
                        break;
                    case CMDSendingMode.SignalSample:
                        cmdData.Add(cmdData.cmdReadSignal);
                        cycleCnt++;
                        if (cycleCnt == 20)
                        {
                            cmdData.Add(cmdData.cmdReadStatus);
                            cmdData.Add(cmdData.cmdReadErrorOccur);
                            cycleCnt = 0;
                        }
                        break;
                }
            }
        }

        // reset flags to read version、CPUID again
        public void ResetFirstConnect(object sender, EventArgs e)
        {
            // Its EventHandler shape lets it be subscribed to an event such as
            // CommHandler.ResetComBuffer, so each new connection again starts with the version and
            // CPU ID reads; the packets then carry the node of the connection being opened.
            firstRun = true;
            if (sender is Communication.CommHandler)
                SetNodeId(((Communication.CommHandler)sender).NodeIndex);
        }

        public void LoginOption(string password) {
            // The password is stored on the shared login command and queued; it goes out in the
            // next packet and the reply lands in feedbackData.fb_Login.
            cmdData.cmdLogin.Password = password;
            cmdData.Add(cmdData.cmdLogin);
        }

        // get version
        public uint GetVersionInfo(ref string verionInfo)
        {
            // Both values come from the last ReadVersion reply interpreted; before one arrives
            // they are whatever FbkReadVerion holds initially.
            verionInfo = feedbackData.fb_ReadVerion.VersionInfo;
            return feedbackData.fb_ReadVerion.Version;
        }
        // get version
        public uint GetVersion()
        {
            return feedbackData.fb_ReadVerion.Version;
        }
        // get CPU ID
        public uint GetCPU_ID()
        {
            // Comes from the last ReadCPUId reply interpreted.
            return feedbackData.fb_ReadCpuId.CpuId;
        }

        public void Close() {
        }
    }

    /// <summary>
    /// Owns one reusable instance of each command type and a queue of references to them; the same
    /// object queued twice is kept once, so parameters set on a command just before queuing are
    /// what gets packed.
    /// </summary>
    public class ProtocolCmdFactory
    {
        public CmdReadSelfLearnComment cmdReadSelfLearnComment;
        public CmdWriteControl cmdWriteControl;
        public CmdWriteSelfLearningOpt cmdWriteSelfLearningOpt;
        public CmdReadStatus cmdReadStatus;
        public CmdReadSignalComment cmdReadSignalComment;
        public CmdReadSignal cmdReadSignal;
        public CmdReadParaCnt cmdReadParaCnt;
        public CmdReadParaInfo cmdReadParaInfo;
        public CmdReadParaComment cmdReadParaComment;
        public CmdReadMultPara cmdReadMultPara;
        public CmdWriteMultPara cmdWriteMultPara;
        public CmdReadSinglePara cmdReadSinglePara;
        public CmdWriteSinglePara cmdWriteSinglePara;
        public CmdParaReset cmdParaReset;
        public CmdUpdatePara cmdUpdatePara;
        public CmdSavePara cmdSavePara;
        public CmdReadErrorCnt cmdReadErrorCnt;
        public CmdReadErrorComment cmdReadErrorComment;
        public CmdReadErrorOccur cmdReadErrorOccur;
        public CmdLogin cmdLogin;
        public CmdReadVerion cmdReadVerion;
        public CmdReadCPUId cmdReadCpuID;
        public CmdEditCOM cmdEditCOM;

        /// <summary>
        /// Order of this list is the order of commands in the packet.
        /// </summary>
        private List<ProtocolCmd> CommandsRequired = new List<ProtocolCmd>();
        /// <summary>
        /// Read position for GetNext; rewound to 0 when GetNext runs off the end.
        /// </summary>
        private int curIndex = 0;

        public ProtocolCmdFactory()
        {
            cmdReadSelfLearnComment = new CmdReadSelfLearnComment();
            cmdWriteControl = new CmdWriteControl();
            cmdWriteSelfLearningOpt = new CmdWriteSelfLearningOpt();
            cmdReadStatus = new CmdReadStatus();
            cmdReadSignalComment = new CmdReadSignalComment();
            cmdReadSignal = new CmdReadSignal();
            cmdReadParaCnt = new CmdReadParaCnt();
            cmdReadParaInfo = new CmdReadParaInfo();
            cmdReadParaComment = new CmdReadParaComment();
            cmdReadMultPara = new CmdReadMultPara();
            cmdWriteMultPara = new CmdWriteMultPara();
            cmdReadSinglePara = new CmdReadSinglePara();
            cmdWriteSinglePara = new CmdWriteSinglePara();
            cmdParaReset = new CmdParaReset();
            cmdUpdatePara = new CmdUpdatePara();
            cmdSavePara = new CmdSavePara();
            cmdReadErrorCnt = new CmdReadErrorCnt();
            cmdReadErrorComment = new CmdReadErrorComment();
            cmdReadErrorOccur = new CmdReadErrorOccur();
            cmdLogin = new CmdLogin();
            cmdReadVerion = new CmdReadVerion();
            cmdReadCpuID = new CmdReadCPUId();
            cmdEditCOM = new CmdEditCOM();
        }
        public void Reset()
        {
            // Locks on the factory so a UI thread adding commands and the communication thread
            // draining them do not interleave list changes.
            lock (this)
            {
                CommandsRequired.Clear();
                curIndex = 0;
            }
        }

        public void Add(ProtocolCmd oneCmd)
        {
            // Duplicate check by reference: adding cmdReadStatus twice in one cycle yields one
            // entry.
            lock (this)
            {
                if (!CommandsRequired.Contains(oneCmd))
                {
                    CommandsRequired.Add(oneCmd);
                }
            }
        }

        /// <summary>
        /// Returns queued commands one by one in insertion order and then null; the null return
        /// also rewinds the index, so the next pass starts from the top.
        /// </summary>
        public ProtocolCmd GetNext()
        {
            lock (this)
            {
                if (curIndex < CommandsRequired.Count)
                {
                    return CommandsRequired[curIndex++];
                }
                else
                {
                    curIndex = 0;
                    return null;
                }
            }
        }
    }

    // feedback factory
    public class ProtocolFeedbackFactory
    {
        /// <summary>
        /// One long-lived feedback object per reply type; UnPackDataHdl updates them in place and
        /// callers read their properties after UpdateHMI.
        /// </summary>
        public FbkReadSelfLearnComment fb_ReadSelfLearnComment = new FbkReadSelfLearnComment();
        public FbkWriteCtrlCMD fb_WriteCtrlCMD = new FbkWriteCtrlCMD();
        public FbkWriteSelfLearnCMD fb_WriteSelfLearnCMD = new FbkWriteSelfLearnCMD();
        public FbkReadStatus fb_ReadStatus = new FbkReadStatus();
        public FbkReadSignalInfo fb_ReadSignalInfo = new FbkReadSignalInfo();
        public FbkReadSignal fb_ReadSignal = new FbkReadSignal();
        public FbkReadParaCnt fb_ReadParaCnt = new FbkReadParaCnt();
        public FbkReadParaInfo fb_ReadParaInfo = new FbkReadParaInfo();
        public FbkReadParaComment fb_ReadParaComment = new FbkReadParaComment();
        public FbkReadMultPara fb_ReadMultPara = new FbkReadMultPara();
        public FbkWriteMultPara fb_WriteMultPara = new FbkWriteMultPara();
        public FbkReadSinglePara fb_ReadSinglePara = new FbkReadSinglePara();
        public FbkWriteSinglePara fb_WriteSinglePara = new FbkWriteSinglePara();
        public FbkResetPara fb_ResetPara = new FbkResetPara();
        public FbkUpdatePara fb_UpdatePara = new FbkUpdatePara();
        public FbkSavePara fb_SavePara = new FbkSavePara();
        public FbkReadErrorCnt fb_ReadErrorCnt = new FbkReadErrorCnt();
        public FbkReadErrorComment fb_ReadErrorComment = new FbkReadErrorComment();
        public FbkReadError fb_ReadError = new FbkReadError();
        public FbkLogin fb_Login = new FbkLogin();
        public FbkReadVerion fb_ReadVerion = new FbkReadVerion();
        public FbkReadCPUId fb_ReadCpuId = new FbkReadCPUId();
        public FbkEditCom fb_EditCom = new FbkEditCom();

        /// <summary>
        /// Reply ids as the channel controller names them.
        /// </summary>
        public enum FbID : byte
        {
            READ_SIGNAL_INFORMATION = CommandManual.id_readSignalInfo,
            READ_SIGNAL = CommandManual.id_readSignal,
        }
    }
    /// <summary>
    /// Generic EventArgs carrying one value; UpdateHMI uses it to pass the list of item IDs.
    /// </summary>
    public class SimpleEventArgs<T> : EventArgs
    {
        private T arg;
        public T Arg
        {
            get { return this.arg; }
            set { this.arg = value; }
        }

        public SimpleEventArgs(T args)
        {
            this.arg = args;
        }
    }

    public enum AuthorityLevel { NotLogin=0, OperationLevel, AdministratorLevel, ManufacturerLevel}
    /// <summary>
    /// Modes read by CommandAddExtra and set through SetCommandSendingMode.
    /// </summary>
    public enum CMDSendingMode { Normal, ParameterOpt, SignalSample,
        // names the controllers use
        INDEPENT = Normal, Ptclar_Normal = Normal, ONCE = Normal,
        SCHEDULE = ParameterOpt, FAST = ParameterOpt,
        Ptclar_ISampling = SignalSample, CONTINOUS = SignalSample }

    public enum ControlCommand
    {
        Forward,        // 正向命令
        Backward,       // 反向命令
        Enable,         // 使能命令
        BackAndForth,       // 往复命令
        ResetError,     // 清除错误
        SelfLearning,   // 自学习命令
        Emergency,      // 紧急停车命令
        MotorParaAdjust,    // 自学习参数
        ControlParaAdjust,  // PID频率调整
        PosRun,             // 定位运行
        NewPosRun,          // 立即定位
        IsWriteAll,         // 写命令是否只写一次变化项
        BackAndForthStop,   // 停止往复命令
        // names the pages use; the same bit where they mean the same command
        P_ACTION_START = Forward, cmdVelCW = Forward,
        N_ACTION_START = Backward, cmdVelCCW = Backward,
        SERVO_ON = Enable,
        REPEAT_RUN = BackAndForth,
        ALARM_CLEAR = ResetError, ResetAlarmWaring = ResetError,
        SELF_LEARNING = SelfLearning,
        EMStop = Emergency,
        IMMEDIATE_PAT = NewPosRun,
        JOG_START = BackAndForthStop + 1,
        STOPPING_I,
        BRAKE_ON,
        PROGRAM_EEPROM,
        SVONStatus,
        EnableOpenLoopStatus,
        ClearPushOffSpeed,
        HomePosCreate,
        DecEnable_00_Force,
        VelStop_01_Force,
        ContinueClrAlm_03_Force,
        BaseParaLoad_09_Force
    }

    /// <summary>
    /// Codes taken from the byte after an item ID with its top bit set; any other byte value
    /// casts to an unnamed member.
    /// </summary>
    public enum ErrorComm { None=0, ERR_INS=2, ERR_PC_ADDR=6 }


}
