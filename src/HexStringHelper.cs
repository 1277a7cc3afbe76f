/*
 * Converts between byte arrays and hex text, two characters per byte.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace com.quadaro.commons
{

    public class HexStringHelper
    {

        public static string BytesToHexString(byte[] bytes)
        {
            StringBuilder hex = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                // X2 gives two uppercase digits with a leading zero, so {0x0A, 0xFF} becomes
                // "0AFF".
                hex.Append(string.Format("{0:X2}", bytes[i]));
            }
            return hex.ToString();
        }


        public static byte[] HexStringToBytes(string hex)
        {
            int length = hex.Length;
            byte[] bytes = new byte[length / 2];
            for (int i = 0; i < length; i += 2)
            {
                // Each pair of characters is parsed as base 16, in either letter case.
                bytes[i / 2] = Convert.ToByte(hex[i] + "" + hex[i + 1], 16);
            }
            return bytes;
        }

    }

}
