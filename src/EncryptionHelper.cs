using System;
using System.Data;
using System.Xml;
using System.Web;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Management;
using System.Security.Principal;

namespace com.quadaro.commons
{
    public class EncryptionHelper
    {
        private static string currentUserName = null;
        private static string currentMachineSUUID = null;
        private static object lck = new object();
        private static Int64 currentMachineUUID = Int64.MinValue;
        /// <summary>
        /// Static initializers run in textual order, so lck must stay declared above this line:
        /// getCurrentMachineSUUID locks on it and would throw on a null lock object. Any first use
        /// of the class, even ComputeCRC, runs the WMI queries and the identity lookup. The
        /// hardware identifiers become the passphrase and the account name the salt. Text from the
        /// one-argument Encrypt therefore decrypts with the one-argument Decrypt on a machine
        /// reporting the same identifiers under the same account; elsewhere the derived key
        /// differs.
        /// </summary>
        private static string passPhrase = getCurrentMachineSUUID();
        private static string saltValue = getCurrentUserName();
        /// <summary>
        /// Rijndael's default 128-bit block needs a 16-byte IV, and this string is 16 ASCII
        /// characters long.
        /// </summary>
        private const string initVector = "@3B4CebcDEF56781";
        private const string hashAlgorithm = "SHA1";
        private const int passwordIterations = 2;
        private const int keySize = 256;

        internal static long ComputeCRC(string val)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            // Characters outside ASCII encode as '?', so inputs that differ only in such
            // characters give the same value.
            byte[] buf = encoding.GetBytes(val);
            return ComputeCRC(buf);
        }


        internal static long ComputeCRC(byte[] val)
        {
            // Each byte is folded in as two 4-bit halves, low half first. The result never exceeds
            // 0xFFFF, because crc >> 4 stays below 0x1000 and 15 * 0x1081 is 0xF78F. For the
            // single byte 0x01 the two steps give 0x1081, then 0x1189. Empty input returns 0.
            Int64 crc = 0;
            Int64 q;
            byte c;

            for (int i = 0; i < val.Length; i++)
            {
                c = val[i];
                q = (crc ^ c) & 0x0F;
                crc = (crc >> 4) ^ (q * 0x1081);
                q = (crc ^ (c >> 4)) & 0x0F;
                crc = (crc >> 4) ^ (q * 0x1081);
            }
            return crc;
        }

        /// <summary>
        /// Returns the property of the first instance whose wmiMustBeTrue property prints "True".
        /// Unlike the two-argument overload, the result is not trimmed. A property read that throws
        /// is skipped and the next instance tried.
        /// </summary>
        private static string identifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
        {
            string result = "";
            System.Management.ManagementClass mc = new System.Management.ManagementClass(wmiClass);
            System.Management.ManagementObjectCollection moc = mc.GetInstances();
            foreach (System.Management.ManagementObject mo in moc)
            {
                if (mo[wmiMustBeTrue].ToString() == "True")
                {
                    //Only get the first one
                    if (result == "")
                    {
                        try
                        {
                            result = mo[wmiProperty].ToString();
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first property value that reads without throwing, trimmed. The result is
        /// empty when the class has no instances or every read fails.
        /// </summary>
        private static string identifier(string wmiClass, string wmiProperty)
        {
            string result = "";
            System.Management.ManagementClass mc = new System.Management.ManagementClass(wmiClass);
            System.Management.ManagementObjectCollection moc = mc.GetInstances();
            foreach (System.Management.ManagementObject mo in moc)
            {
                //Only get the first one
                if (result == "")
                {
                    try
                    {
                        result = mo[wmiProperty].ToString();
                        break;
                    }
                    catch
                    {
                    }
                }
            }
            return result.Trim();
        }

        private static string cpuId()
        {
            // Falls back through UniqueId and then ProcessorId. Only when both are empty is the
            // name, or the manufacturer, combined with the clock speed.
            string retVal = identifier("Win32_Processor", "UniqueId");
            if (retVal == "") 
            {
                retVal = identifier("Win32_Processor", "ProcessorId");
                if (retVal == "")
                {
                    retVal = identifier("Win32_Processor", "Name");
                    if (retVal == "")
                    {
                        retVal = identifier("Win32_Processor", "Manufacturer");
                    }
                    retVal += identifier("Win32_Processor", "MaxClockSpeed");
                }
            }
            return retVal;
        }

        private static string biosId()
        {
            // The six values are joined with no separator, and empty ones contribute nothing.
            return identifier("Win32_BIOS", "Manufacturer")
            + identifier("Win32_BIOS", "SMBIOSBIOSVersion")
            + identifier("Win32_BIOS", "IdentificationCode")
            + identifier("Win32_BIOS", "SerialNumber")
            + identifier("Win32_BIOS", "ReleaseDate")
            + identifier("Win32_BIOS", "Version");
        }

        private static string diskId()
        {
            return identifier("Win32_DiskDrive", "Model")
            + identifier("Win32_DiskDrive", "Manufacturer")
            + identifier("Win32_DiskDrive", "Signature")
            + identifier("Win32_DiskDrive", "TotalHeads");
        }

        public static string getCurrentUserName()
        {
            if (currentUserName == null)
            {
                // Cached on the first call without a lock. Later impersonation does not change the
                // value, and the salt keeps the account that was current at class initialization.
                currentUserName = WindowsIdentity.GetCurrent().Name;
            }
            return currentUserName;
        }

        public static string getCurrentMachineSUUID()
        {
            // The WMI queries run once per process. Callers that race on the first call wait on
            // lck instead of querying again; the result has the form "cpu||bios||disk".
            if (currentMachineSUUID == null)
            {
                lock (lck)
                {
                    if (currentMachineSUUID == null)
                    {
                        currentMachineSUUID = String.Format("{0}||{1}||{2}", cpuId(), biosId(), diskId());
                    }


                }
            }
            return currentMachineSUUID;
        }

        public static Int64 getCurrentMachineUUID()
        {
            // Int64.MinValue marks "not computed". ComputeCRC never returns it, since its results
            // stay within 0..0xFFFF.
            if (currentMachineUUID == Int64.MinValue)
            {
                lock (lck)
                {
                    if (currentMachineUUID == Int64.MinValue)
                    {

                        string suuid = getCurrentMachineSUUID();
                        currentMachineUUID = ComputeCRC(suuid);
                    }
                }
            }
            return currentMachineUUID;
        }

        public static string Encrypt(string plainText)
        {
            return Encrypt(plainText, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
        }

        public static string Decrypt(string cipherText)
        {
            return Decrypt(cipherText, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
        }

        /// <summary>
        /// Default PKCS7 padding rounds the ciphertext up to the next 16-byte block and always adds
        /// at least one byte. So 5 plaintext bytes give 16 cipher bytes and 24 Base64 characters,
        /// and 16 bytes give 32.
        /// </summary>
        public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {

            // Convert strings into byte arrays.
            // Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8 
            // encoding.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our plaintext into a byte array.
            // Let us assume that plaintext contains UTF8-encoded characters.
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // First, we must create a password, from which the key will be derived.
            // This password will be generated from the specified passphrase and 
            // salt value. The password will be created using the specified hash 
            // algorithm. Password creation can be done in several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate encryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream();

            // Define cryptographic stream (always use Write mode for encryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            // Start encrypting.
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Finish encrypting.
            cryptoStream.FlushFinalBlock();

            // Convert our encrypted data from a memory stream into a byte array.
            byte[] cipherTextBytes = memoryStream.ToArray();

            // Close both streams.
            memoryStream.Close();
            cryptoStream.Close();

            // Convert encrypted data into a base64-encoded string.
            string cipherText = Convert.ToBase64String(cipherTextBytes);

            // Return encrypted string.
            return cipherText;
        }

        /// <summary>
        /// All parameters must match those given to Encrypt. A mismatch yields a different key or
        /// IV, and the padding check then usually fails with CryptographicException. Input that is
        /// not Base64 throws FormatException.
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // Convert strings defining encryption key characteristics into byte
            // arrays. Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            // First, we must create a password, from which the key will be 
            // derived. This password will be generated from the specified 
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate decryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

            // Define cryptographic stream (always use Read mode for decryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decrypting.
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

            // Close both streams.
            memoryStream.Close();
            cryptoStream.Close();

            // Convert decrypted data into a string. 
            // Let us assume that the original plaintext string was UTF8-encoded.
            string plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
            // Return decrypted string.   
            return plainText;
        }
    }
}
