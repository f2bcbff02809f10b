using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ServoTool
{
    /// <summary>
    /// Turns an Intel HEX file into a binary image for the firmware update.
    /// </summary>
    public static class HexToBin
    {
        /// <summary>
        /// The image written by the last successful conversion: the HEX path with ".bin" in place
        /// of its extension.
        /// </summary>
        public static string convertedBinPath = "";

        /// <summary>
        /// Reads data records (00), end of file (01), extended segment (02) and extended linear
        /// (04) address records; start address records (03, 05) are skipped. The image runs from
        /// the lowest to the highest address written, and gaps are filled with 0xFF. A malformed
        /// line or a bad checksum returns false and writes nothing.
        /// </summary>
        public static bool convertHexToBin(string hexPath)
        {
            try
            {
                var blocks = new List<KeyValuePair<long, byte[]>>();
                long baseAddress = 0;
                foreach (string raw in File.ReadAllLines(hexPath))
                {
                    string line = raw.Trim();
                    if (line.Length == 0)
                        continue;
                    if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                        return false;
                    byte[] record = new byte[(line.Length - 1) / 2];
                    for (int i = 0; i < record.Length; i++)
                        record[i] = Convert.ToByte(line.Substring(1 + 2 * i, 2), 16);
                    int count = record[0];
                    if (record.Length != count + 5)
                        return false;
                    byte sum = 0;
                    foreach (byte b in record)
                        sum += b;
                    if (sum != 0)
                        return false;

                    int offset = (record[1] << 8) | record[2];
                    byte type = record[3];
                    if (type == 0x00)
                        blocks.Add(new KeyValuePair<long, byte[]>(baseAddress + offset, record.Skip(4).Take(count).ToArray()));
                    else if (type == 0x01)
                        break;
                    else if (type == 0x02)
                        baseAddress = ((record[4] << 8) | record[5]) << 4;
                    else if (type == 0x04)
                        baseAddress = (long)((record[4] << 8) | record[5]) << 16;
                }
                if (blocks.Count == 0)
                    return false;

                long start = blocks.Min(b => b.Key);
                long end = blocks.Max(b => b.Key + b.Value.Length);
                byte[] image = Enumerable.Repeat((byte)0xFF, (int)(end - start)).ToArray();
                foreach (var block in blocks)
                    Array.Copy(block.Value, 0, image, block.Key - start, block.Value.Length);

                string binPath = Path.ChangeExtension(hexPath, ".bin");
                File.WriteAllBytes(binPath, image);
                convertedBinPath = binPath;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
