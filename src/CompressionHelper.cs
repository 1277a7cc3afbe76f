/*
 * Compresses and decompresses data with GZip, with the string overloads wrapping the byte
 * overloads. Text goes from UTF-8 to gzip to Base64, and Decompress(string) runs the same steps
 * backwards, so only strings produced by Compress(string) round-trip.
 */
using System.Text;
using System.IO;
using System.IO.Compression;

namespace com.quadaro.commons
{
    public class CompressionHelper
    {
        private const int EndOfStream = -1;
        /// <summary>
        /// Chunk size, in bytes, of the buffer that ReadAllBytes reads into.
        /// </summary>
        private const int pageSize = 4096;

        #region string methods 
        public static string Compress(string plainText)
        {
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            data = Compress(data);
            plainText = System.Convert.ToBase64String(data);
            return plainText;
        }

        public static byte[] Compress(byte[] data)
        {
            MemoryStream memoryStream = new MemoryStream();
            GZipStream zipStream = null;
            try
            {
                zipStream = new GZipStream(memoryStream, CompressionMode.Compress);
                zipStream.Write(data, 0, data.Length);
            }
            finally
            {
                // The GZipStream must be closed before ToArray below, because closing writes the
                // remaining compressed blocks and the gzip footer into the memory stream; ToArray
                // still works on a closed MemoryStream.
                if (zipStream != null)
                    zipStream.Close();
            }
            return memoryStream.ToArray();
        }

        public static string Decompress(string plainText)
        {
            byte[] data = System.Convert.FromBase64String(plainText);
            data = Decompress(data);
            plainText = Encoding.UTF8.GetString(data);
            return plainText;
        }

        public static byte[] Decompress(byte[] data)
        {
            MemoryStream memoryStream = new MemoryStream(data);

            GZipStream zipStream = null;
            try
            {
                zipStream = new GZipStream(memoryStream, CompressionMode.Decompress);
                data = ReadAllBytes(zipStream);
            }
            finally
            {
                if (zipStream != null)
                    zipStream.Close();
            }
            return data;
        }

        private static byte[] ReadAllBytes(Stream stream)
        {
            byte[] buffer = new byte[pageSize];
            using (MemoryStream ms = new MemoryStream())
            {
                int read = 0;
                // Read may return fewer bytes than asked for, so only the bytes actually read are
                // copied; a return of 0 marks the end of the decompressed data.
                while ((read = stream.Read(buffer, 0, pageSize)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        #endregion

    }

}
