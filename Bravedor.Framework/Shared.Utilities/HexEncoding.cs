using System;
using System.Globalization;
using System.Text;

namespace Bravedor.Shared.Utilities
{
    /// <summary>
    /// Converts between byte arrays and strings of hexadecimal digits.
    /// </summary>
    public class HexEncoding
    {
        /// <summary>
        /// Converts a string of hexadecimal digits to bytes, two digits a byte. Characters that are
        /// not hexadecimal digits are skipped; an odd digit at the end is dropped.
        /// </summary>
        /// <param name="hexString">the hexadecimal string</param>
        /// <param name="discarded">the number of characters that were skipped or dropped</param>
        /// <returns>the bytes</returns>
        public static byte[] GetBytes(string hexString, out int discarded)
        {
            discarded = 0;
            StringBuilder digits = new StringBuilder(hexString.Length);
            foreach (char c in hexString)
            {
                if (Uri.IsHexDigit(c))
                {
                    digits.Append(c);
                }
                else
                {
                    discarded++;
                }
            }
            if (digits.Length % 2 != 0)
            {
                discarded++;
                digits.Length--;
            }

            byte[] bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(digits.ToString(i * 2, 2), NumberStyles.HexNumber);
            }
            return bytes;
        }

        /// <summary>
        /// Converts bytes to a string of upper-case hexadecimal digits, two a byte.
        /// </summary>
        /// <param name="bytes">the bytes</param>
        /// <returns>the hexadecimal string</returns>
        public static string ToString(byte[] bytes)
        {
            StringBuilder hexString = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                hexString.Append(b.ToString("X2"));
            }
            return hexString.ToString();
        }
    }
}
