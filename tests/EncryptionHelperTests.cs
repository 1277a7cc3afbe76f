using System;
using System.Security.Cryptography;
using Xunit;

namespace com.quadaro.commons.Tests
{
    public class EncryptionHelperTests
    {
        /// <summary>
        /// The non-ASCII letters make the round trips check that text beyond ASCII survives
        /// encryption and decryption.
        /// </summary>
        private const string TEXT = "The quick brown fox jumps over the lazy dog, ñandú";

        private static string decrypt(string cipherText, string passPhrase)
        {
            return EncryptionHelper.Decrypt(cipherText, passPhrase, "salt value", "SHA1", 2, "@3B4CebcDEF56781", 256);
        }

        [Fact]
        public void MachineAndUserIdentity()
        {
            Assert.Equal(Environment.UserName, EncryptionHelper.getCurrentUserName());

            string machineId = EncryptionHelper.getCurrentMachineSUUID();
            // The machine ID is expected to be three parts joined by "||", to be the same on every
            // call, and to give the UUID through ComputeCRC.
            Assert.Equal(3, machineId.Split(new[] { "||" }, StringSplitOptions.None).Length);
            Assert.Equal(machineId, EncryptionHelper.getCurrentMachineSUUID());
            Assert.Equal(EncryptionHelper.ComputeCRC(machineId), EncryptionHelper.getCurrentMachineUUID());
        }

        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            string machineCipherText = EncryptionHelper.Encrypt(TEXT);
            Assert.NotEqual(TEXT, machineCipherText);
            Assert.Equal(TEXT, EncryptionHelper.Decrypt(machineCipherText));

            string cipherText = EncryptionHelper.Encrypt(TEXT, "pass phrase", "salt value", "SHA1", 2, "@3B4CebcDEF56781", 256);
            Assert.Equal(TEXT, decrypt(cipherText, "pass phrase"));
        }

        [Fact]
        public void DecryptNeedsTheKeyThatEncrypted()
        {
            const string CIPHER_TEXT = "pQX1QTIFFIj40AAXDqlpgVUEN1e8eTzwWqiuwTEpIv8s1VGGZ+XF98URlHN9zBu0Tb7tqiOUgRzoAVSeWysIRg==";
            Assert.Equal(TEXT, decrypt(CIPHER_TEXT, "pass phrase"));

            // A wrong phrase may throw CryptographicException or return other text. The test
            // accepts either, storing null for a throw, and only requires that TEXT does not come
            // back.
            string wrongKeyText;
            try
            {
                wrongKeyText = decrypt(CIPHER_TEXT, "another phrase");
            }
            catch (CryptographicException)
            {
                wrongKeyText = null;
            }
            Assert.NotEqual(TEXT, wrongKeyText);
        }
    }
}
