/*
 * Converts between raw serial bytes and display text. BytesToText renders a received buffer as
 * decoded text or as space-separated numbers in hex, decimal, octal or binary. ToSpecifiedText
 * converts a typed string from hex-byte form to characters, or from characters to hex bytes.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace ServoTool
{
    public static class Utilities
    {
        /// <summary>
        /// Text mode decodes the whole buffer at once; every other mode formats each byte followed
        /// by a space, and an unlisted mode returns an empty string.
        /// </summary>
        public static string BytesToText(List<byte> bytesBuffer, ReceiveMode mode, Encoding encoding)
        {
            string displayText = "";
            if (mode == ReceiveMode.Text)
            {
                return encoding.GetString(bytesBuffer.ToArray());
            }
            else
            {
                foreach (byte b in bytesBuffer)
                {
                    switch (mode)
                    {
                        case ReceiveMode.Hex:
                            // Hex is padded to two uppercase digits, so 0x0A gives "0A " and 0xFF
                            // gives "FF ". The other bases are unpadded, so 5 in binary is "101 ".
                            // The trailing space is kept.
                            if (b < 0x10)
                                displayText += "0" + Convert.ToString(b, 16).ToUpper() + " ";
                            else
                                displayText += Convert.ToString(b, 16).ToUpper() + " ";
                            break;
                        case ReceiveMode.Decimal:
                            displayText += Convert.ToString(b, 10) + " ";
                            break;
                        case ReceiveMode.Octal:
                            displayText += Convert.ToString(b, 8) + " ";
                            break;
                        case ReceiveMode.Binary:
                            displayText += Convert.ToString(b, 2) + " ";
                            break;
                    }
                }
                return displayText;
            }
        }

        public static string ToSpecifiedText(string text, SendMode mode, Encoding encoding)
        {
            string sendText = "";
            switch (mode)
            {
                // Parses space-separated hex tokens into bytes and decodes them, so "48 69"
                // becomes the text for bytes 0x48 0x69. A non-hex token or a value above FF makes
                // Convert.ToByte throw to the caller.
                case SendMode.Character:
                    text = text.Trim();
                    List<byte> bytesBuffer = new List<byte>();
                    string[] substring = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string strTmp in substring)
                    {
                        byte byteTmp = Convert.ToByte(strTmp, 16);
                        bytesBuffer.Add(byteTmp);
                    }
                    sendText = encoding.GetString(bytesBuffer.ToArray());
                    break;
                // Encodes the text and writes each byte as unpadded uppercase hex, so 0x0A becomes
                // "A".
                case SendMode.Hex:
                    byte[] defaultBytes = encoding.GetBytes(text.ToCharArray());
                    foreach (byte b in defaultBytes)
                    {
                        sendText += (Convert.ToString(b, 16).ToUpper() + " ");
                    }
                    break;
            }

            // Trim removes the trailing separator left by Hex mode.
            return sendText.Trim();
        }
    }
}
