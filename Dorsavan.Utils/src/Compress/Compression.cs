using System.IO;
using System.IO.Compression;

namespace Dorsavan.Utils.Compress
{
    public static class Compression
    {
        /// <summary>
        /// Writes the gzip-decompressed content of source to target.
        /// </summary>
        public static void Decompress(Stream source, Stream target)
        {
            using (var gzip = new GZipStream(source, CompressionMode.Decompress, true))
            {
                gzip.CopyTo(target);
            }
        }
    }
}
