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
            new FileStream(path, FileMode.Truncate).Dispose();
        }
    }
}
