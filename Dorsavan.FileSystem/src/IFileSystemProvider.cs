/*
 * Declares the file, directory and clock operations callers depend on, so any implementation, such
 * as FileSystemProvider over System.IO, can be supplied.
 */
using System;

namespace Dorsavan.FileSystem
{
    public interface IFileSystemProvider
    {
        bool ExistsDirectory(string path);
        void CreateDirectory(string path);

        bool ExistsFile(string fileName);
        /// <summary>
        /// In FileSystemProvider, CreateTextFile and AppendTextToFile add a line terminator after
        /// text, while WriteAllText writes data unchanged.
        /// </summary>
        void CreateTextFile(string fileName,string text);
        void AppendTextToFile(string fileName,string text);
        void WriteAllText(string fileName, string data);
        void MoveFile(string sourceFileName, string destFileName);
        /// <summary>
        /// The current time comes from the same provider as the file operations.
        /// </summary>
        DateTime Now();
        string ReadAllText(string fileName);
        byte[] ReadAllBytes(string fileName);

        string[] GetFiles(string path, string searchPattern, System.IO.SearchOption searchOption);
        void DeleteFile(string fileName);
        void DeleteDirectory(string path);

        string[] GetDirectories(string path);
        string[] GetFiles(string path, string searchPattern);
        string[] GetFiles(string path);
    }
}
