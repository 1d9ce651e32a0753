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

        /// <summary>Creates the folder and its parents unless it exists.</summary>
        void CreateDirectory(string path);

        byte[] ReadAllBytes(string path);

        /// <summary>Creates or replaces the file.</summary>
        void WriteAllBytes(string path, byte[] bytes);

        void DeleteFile(string path);
    }
}
