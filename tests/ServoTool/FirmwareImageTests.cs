/*
 * Converts small Intel HEX files with HexToBin and checks the .bin it writes beside them, then
 * checks Crc16Ccitt against the standard check value. HexToBin reports success by its return value
 * and leaves the output path in its static convertedBinPath, so that path is read only after a
 * successful call.
 */
using System.IO;
using System.Text;
using ServoTool;
using Xunit;

namespace GaldeVik.Tests.ServoTool
{
    /// <summary>
    /// The firmware-update job: a HEX file becomes the .bin image it sends, and each YModem block
    /// carries a CRC-16/XMODEM.
    /// </summary>
    public class FirmwareImageTests
    {
        private static string WriteHex(params string[] lines)
        {
            // Each call gets its own directory, so the .bin written next to fw.hex never meets
            // another test's output.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "fw.hex");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void HexToBinFillsTheAddressJumpWith0xFF()
        {
            string hex = WriteHex(":020000040800F2", ":0400000001020304F2", ":02000800AABB91", ":00000001FF");

            Assert.True(HexToBin.convertHexToBin(hex));
            Assert.Equal(Path.ChangeExtension(hex, ".bin"), HexToBin.convertedBinPath);
            // The address jump between the two data records becomes four 0xFF bytes in the image,
            // not zeros.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFF, 0xFF, 0xFF, 0xFF, 0xAA, 0xBB },
                File.ReadAllBytes(HexToBin.convertedBinPath));
        }

        [Fact]
        public void HexToBinRefusesABadChecksum()
        {
            // The records match the first test's, but the second record's last checksum byte
            // differs by one. The conversion must fail and leave no .bin behind.
            string hex = WriteHex(":0400000001020304F2", ":02000800AABB90", ":00000001FF");

            Assert.False(HexToBin.convertHexToBin(hex));
            Assert.False(File.Exists(Path.ChangeExtension(hex, ".bin")));
        }

        [Fact]
        public void Crc16CcittFromZerosGivesTheXmodemCheckValue()
        {
            var crc = new Crc16Ccitt(InitialCrcValue.Zeros);

            // 0x31C3 is the standard CRC-16/XMODEM check value for the ASCII string "123456789"
            // with a zero start value.
            Assert.Equal(0x31C3, crc.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
