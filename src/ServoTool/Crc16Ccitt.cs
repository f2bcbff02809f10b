/*
 * Computes a 16-bit CRC over a byte array one byte per step, using a 256-entry table that the
 * constructor fills once from poly; ComputeChecksumBytes returns the result high byte first.
 */
namespace ServoTool
{
    /// <summary>
    /// Start value of the CRC register. YMODEM (CRC-16/XMODEM) starts from Zeros.
    /// </summary>
    public enum InitialCrcValue
    {
        Zeros = 0
    }

    public class Crc16Ccitt
    {
        const ushort poly = 4129;
        ushort[] table = new ushort[256];
        ushort initialValue = 0;

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The register's high byte xored with the data byte picks the table entry, and the
                // cast drops bits shifted past 16; an empty array returns the start value.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            // High byte first, so 0x1234 gives {0x12, 0x34}.
            return new byte[] { (byte)(crc >> 8), (byte)(crc & 0xff) };
        }

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
            ushort temp, a;
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    // Entry i is the CRC of byte i from a zero register; each of the eight steps
                    // shifts one bit and xors poly (0x1021) when the top bit is set.
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;
            }
        }
    }
}
