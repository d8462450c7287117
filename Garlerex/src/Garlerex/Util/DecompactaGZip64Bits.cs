/*
 * Turns a Base64 string into bytes, inflates them as GZip and reads the result as UTF-8 text.
 * Malformed Base64 throws FormatException and non-GZip bytes throw InvalidDataException; neither
 * is caught here.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Garlerex.Util
{
    class DecompactaGZip64Bits
    {
        internal string DecompactarGZip64Bits(string GZip64Bits)
        {
            Byte[] toDecompressBytes = Convert.FromBase64String(GZip64Bits);

            using (var ms = new MemoryStream(toDecompressBytes))
            {
                using (var gzip = new GZipStream(ms, CompressionMode.Decompress))
                {
                    using (var output = new MemoryStream())
                    {
                        gzip.CopyTo(output);
                        var decompressed = output.ToArray();
                        return System.Text.Encoding.UTF8.GetString(decompressed);
                    }
                }
            }
        }
    }
}
