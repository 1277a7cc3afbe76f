/*
 * Hashes the UTF-8 bytes of a string with SHA-256 and returns the 32-byte digest as 44 Base64
 * characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace com.quadaro.commons
{
    public class Sha256Helper
    {
        public static String DoHash(string valueToHash)
        {
            SHA256 sha2 = new SHA256Managed();
            byte[] hash = sha2.ComputeHash((new UTF8Encoding()).GetBytes(valueToHash));
            return Convert.ToBase64String(hash);
        }
    }
}
