/*
 * Independent static helpers with no shared state: a string emptiness test, array concatenation,
 * deep cloning by a serialize-and-read-back round trip, and finding an unused numbered file path.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Dorsavan.Constants
{
    public static class Utils
    {
        public static Boolean IsHumanEyeEmpty(String str)
        {
            if (str == null)
                return true;

            // Trailing '\0' characters are stripped first, so " \0\0" counts as empty.
            return String.IsNullOrWhiteSpace(str.TrimEnd('\0'));
        }

        public static T[] ConcatArrays<T>(params T[][] arrays)
        {
            if (arrays == null)
            {
                throw new ArgumentNullException("arrays");
            }

            // The result is sized to the total of all lengths, e.g. {1,2} and {3} give 3.
            var length = arrays.Sum(x => x.Length);
            var concatedArray = new T[length];

            var copyIndex = 0;
            foreach (var array in arrays)
            {
                Array.Copy(array, 0, concatedArray, copyIndex, array.Length);
                copyIndex += array.Length;
            }

            return concatedArray;
        }

        /// 深层克隆一个对象
        public static T DeepClone<T>(T obj)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(memStream, obj);
                // Rewinding is needed because Deserialize reads from the current position, which
                // is the end after writing.
                memStream.Position = 0;
                return (T)formatter.Deserialize(memStream);
            }
        }

        public static String GetFirstFreeFilePath(String path)
        {
            var parentPath = Path.GetDirectoryName(path);
            var fileName = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);

            var result = path;
            var index = 1;
            // For an existing "dir/log.txt" this tries "dir/log-1.txt", then "dir/log-2.txt",
            // always numbering the original base name.
            while (File.Exists(result))
            {
                var newFileName = String.Format("{0}-{1}{2}", fileName, index, ext);
                index += 1;
                result = Path.Combine(parentPath, newFileName);
            }

            return result;
        }
    }
}
