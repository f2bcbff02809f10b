/*
 * The one table of item ids of the drive protocol, and the packet CRC. Both directions use the same
 * id for a command and its reply. The ids of write control (0x20) and write self-learning option
 * (0x21), and the CRC (CRC-16/MODBUS: reflected polynomial 0xA001, start 0xFFFF, low byte first on
 * the wire) are fixed by nothing else in the program; they are to be checked against a drive. The
 * other id enums the controllers name point at this table.
 */
namespace GaldeVik.Protocol
{
    public static class CommandManual
    {
        public const byte id_readSelfLearnComment = 0x11;
        public const byte id_writeControl = 0x20;
        public const byte id_writeSelfLearningCMD = 0x21;
        public const byte id_readStatus = 0x22;
        public const byte id_readSignalInfo = 0x31;
        public const byte id_readSignal = 0x32;
        public const byte id_readParaCnt = 0x40;
        public const byte id_readParaInfo = 0x43;
        public const byte id_readMultPara = 0x44;
        public const byte id_writeMultPara = 0x45;
        public const byte id_readParaComment = 0x46;
        public const byte id_readSinglePara = 0x47;
        public const byte id_writeSinglePara = 0x48;
        public const byte id_paraReset = 0x49;
        public const byte id_updatePara = 0x4A;
        public const byte id_savePara = 0x4B;
        public const byte id_readErrorCnt = 0x50;
        public const byte id_readErrorComment = 0x51;
        public const byte id_readErrorOccur = 0x52;
        public const byte id_login = 0x60;
        public const byte id_readVerion = 0x61;
        public const byte id_readCPUId = 0x62;
        public const byte id_editCOM = 0x70;
    }

    /// <summary>
    /// Reply ids as the parameter controller names them.
    /// </summary>
    public enum EProtCmdTypeHeader : byte
    {
        ReadSinglePara = CommandManual.id_readSinglePara,
        ReadMultiPara = CommandManual.id_readMultPara,
        ReadParaCnt = CommandManual.id_readParaCnt,
        ReadParaInfomation = CommandManual.id_readParaInfo,
        ReadComment = CommandManual.id_readParaComment,
        ReadVersion = CommandManual.id_readVerion,
        WriteSinglePara = CommandManual.id_writeSinglePara,
        WriteMultiPara = CommandManual.id_writeMultPara,
        ResetPara = CommandManual.id_paraReset,
        UpdatePara = CommandManual.id_updatePara,
        saveParaInEEPROM = CommandManual.id_savePara,
    }

    /// <summary>
    /// Reply ids as the alarm controller names them.
    /// </summary>
    public enum FunctionCode : byte
    {
        cmdReadErrorComment = CommandManual.id_readErrorComment,
        cmdReadError = CommandManual.id_readErrorOccur,
    }

    public static class CRCCheck
    {
        /// <summary>
        /// CRC-16/MODBUS over the first count bytes of buf.
        /// </summary>
        public static ushort CRC16Array(byte[] buf, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= buf[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 1) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc = (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
