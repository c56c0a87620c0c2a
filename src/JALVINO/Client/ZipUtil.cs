using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace JALVINO.Client
{
    /// <summary>
    /// Compresses the text of replies sent as ZipBackMessage.
    /// </summary>
    public static class ZipUtil
    {
        /// <summary>
        /// Gzips the UTF-8 bytes of the text and returns them as Base64, so they fit a protobuf
        /// string field.
        /// </summary>
        public static string GZipCompressString(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                {
                    zip.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }
    }
}
