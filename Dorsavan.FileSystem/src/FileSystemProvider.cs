using System;
using System.IO;

namespace Dorsavan.FileSystem
{
    //See http://msdn.microsoft.com/en-us/library/system.io.directory_members.aspx
    public class FileSystemProvider : IFileSystemProvider
    {
        #region IFileSystemProvider Members

        /// <summary>
        /// Every member forwards straight to System.IO with no checks of its own, so null, empty or
        /// invalid paths and missing targets raise the same exceptions the framework calls raise.
        /// </summary>
        public bool ExistsDirectory(string path)
        {
            return Directory.Exists(path);
        }
        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public bool ExistsFile(string fileName)
        {
            return File.Exists(fileName);
        }
        /// <summary>
        /// File.CreateText overwrites an existing file, and WriteLine adds a line terminator after
        /// the text, so the file never holds exactly the given string; use WriteAllText when it
        /// must.
        /// </summary>
        public void CreateTextFile(string fileName, string text)
        {
            using (StreamWriter writer = File.CreateText(fileName))
            {
                writer.WriteLine(text);
            }
        }
        /// <summary>
        /// Opens in append mode, so a missing file is created, while a missing parent directory
        /// raises DirectoryNotFoundException. Each call adds its own line terminator.
        /// </summary>
        public void AppendTextToFile(string fileName, string text)
        {
            using (StreamWriter writer = new StreamWriter(fileName, true))
            {
                writer.WriteLine(text);
                // Disposing at the end of the using block flushes as well, so this call only makes
                // the write explicit before the close.
                writer.Flush();
            }
        }

        /// <summary>
        /// Unlike CreateTextFile, writes the data as given with no trailing newline and truncates
        /// any existing file. StreamWriter's default encoding is UTF-8 without a byte order mark.
        /// </summary>
        public void WriteAllText(string fileName, string data)
        {
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                writer.Write(data);
                writer.Flush();
            }
        }

        /// <summary>
        /// File.Move fails if the destination already exists; it never overwrites.
        /// </summary>
        public void MoveFile(string sourceFileName, string destFileName)
        {
            File.Move(sourceFileName, destFileName);
        }

        /// <summary>
        /// Returns local time, so values shift across daylight-saving changes. It sits behind the
        /// interface so tests can fix the clock.
        /// </summary>
        public DateTime Now()
        {
            return DateTime.Now;
        }
        public string ReadAllText(string fileName)
        {
            return File.ReadAllText(fileName);
        }
        public byte[] ReadAllBytes(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }
        public void DeleteFile(string fileName)
        {
            File.Delete(fileName);
        }
        /// <summary>
        /// The non-recursive Directory.Delete throws IOException when the directory still has files
        /// or subdirectories; empty it first.
        /// </summary>
        public void DeleteDirectory(string path)
        {
            Directory.Delete(path);
        }
        /// <summary>
        /// Returns full paths of immediate subdirectories only, without recursion.
        /// </summary>
        public string[] GetDirectories(string path)
        {
            return Directory.GetDirectories(path);
        }


        // 
        // Summary:
        //     Returns the names of files (including their paths) that match the specified search pattern
        //     and option in the specified directory.
        //
        // Parameters:
        //   path:
        //     The relative or absolute path to the directory to search. This string is not case-sensitive.
        //
        //   searchPattern:
        //     The search string to match against the names of directories in path. This parameter can
        //     contain a combination of valid literal path and wildcard (* and ?) characters (see Remarks),
        //     but doesn't support regular expressions.
        //
        //   searchOption:
        //     One of the enumeration values that specifies whether to search the current directory,
        //     or the current directory and all subdirectories.
        //
        // Returns:
        //     An array of the full names (including paths) for the files in the specified directory
        //     that match the specified search pattern and option, or an empty array if no files are
        //     found.
        //
        // Exceptions:
        //   System.ArgumentNullException:
        //     path is null.
        //
        //   System.ArgumentException:
        //     path is a zero-length string, contains only whitespace, or contains one or more invalid
        //     characters as defined by System.IO.Path.GetInvalidPathChars().
        //
        //   System.IO.DirectoryNotFoundException:
        //     path is invalid; for example, it is on an unmapped drive.
        //
        //   System.UnauthorizedAccessException:
        //     The caller does not have the required permission.
        //
        //   System.ArgumentOutOfRangeException:
        //     searchOption is not a valid System.IO.SearchOption value.
        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            // With SearchOption.AllDirectories the whole tree is walked before returning, and one
            // unreadable subdirectory makes the entire call throw.
            return Directory.GetFiles(path, searchPattern, searchOption);
        }
        //
        // Summary:
        //     Returns the names of files (including their paths) that match the specified search pattern
        //     in the specified directory.
        //
        // Parameters:
        //   path:
        //     The relative or absolute path to the directory to search. This string is not case-sensitive.
        //
        //   searchPattern:
        //     The search string to match against the names of directories in path. This parameter can
        //     contain a combination of valid literal path and wildcard (* and ?) characters (see Remarks),
        //     but doesn't support regular expressions.
        //
        // Returns:
        //     An array of the full names (including paths) for the files in the specified directory
        //     that match the specified search pattern, or an empty array if no files are found.
        //
        // Exceptions:
        //   System.ArgumentNullException:
        //     path is null.
        public string[] GetFiles(string path, string searchPattern)
        {
            return Directory.GetFiles(path, searchPattern);
        }
        //
        // Summary:
        //     Gets the names of files in the specified directory.
        //
        // Parameters:
        //   path:
        //     The relative or absolute path to the directory to search. This string is not case-sensitive.
        //
        // Returns:
        //     An array of the full names (including paths) of the files in the specified directory,
        //     or an empty array if no files are found.
        //
        // Exceptions:
        //   System.ArgumentNullException:
        //     path is null.
        public string[] GetFiles(string path)
        {
            return Directory.GetFiles(path);
        }
        #endregion
    }
}
