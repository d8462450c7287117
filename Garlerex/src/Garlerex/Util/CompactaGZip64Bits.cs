using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Garlerex.Util
{
    class CompactaGZip64Bits
    {
        /// <summary>
        /// Compacta o texto (UTF-8) com GZip e devolve em Base64; inverso de DecompactaGZip64Bits.
        /// </summary>
        internal string CompactarGZip64Bits(string texto)
        {
            byte[] dados = Encoding.UTF8.GetBytes(texto);
            using (var ms = new MemoryStream())
            {
                using (var gzip = new GZipStream(ms, CompressionMode.Compress))
                {
                    gzip.Write(dados, 0, dados.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
