using System.IO;
using Dorsavan.Constants;

namespace Dorsavan.Utils
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the rest of the stream as text (UTF-8); the stream stays open.
        /// </summary>
        public static string ReadString(this Stream stream)
        {
            using (var reader = new StreamReader(stream, Common.DefaultEncoding, true, 4096, true))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
