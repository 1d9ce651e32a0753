namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Plain file system operations.
    /// </summary>
    public interface IFilesystemService
    {
        /// <summary>The size of the file in bytes; throws <see cref="System.IO.FileNotFoundException"/> if it is missing.</summary>
        long GetSize(string path);

        bool FileExists(string path);

        void CopyFile(string sourcePath, string destinationPath, bool overwrite);

        /// <summary>Empties the file.</summary>
        void TruncateFile(string path);
    }
}
