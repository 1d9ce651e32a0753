/*
 * Forwards plain file system operations to System.IO, so callers can work through
 * IFilesystemService.
 */
using System.IO;

namespace LanteLorLibrary.Utilities.Services
{
    public class FilesystemService : IFilesystemService
    {
        public long GetSize(string path)
        {
            return new FileInfo(path).Length;
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public void CopyFile(string sourcePath, string destinationPath, bool overwrite)
        {
            File.Copy(sourcePath, destinationPath, overwrite);
        }

        public void TruncateFile(string path)
        {
            // Opening with FileMode.Truncate empties an existing file and throws if it is missing;
            // the stream is disposed at once so the file is not left open.
            new FileStream(path, FileMode.Truncate).Dispose();
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }

        public void DeleteFile(string path)
        {
            // File.Delete does not throw when the file is missing.
            File.Delete(path);
        }
    }
}
