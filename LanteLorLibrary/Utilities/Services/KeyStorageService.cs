/*
 * Keeps key blobs in one folder through IFilesystemService. GetKeyPath derives every file name
 * from the keys, so store, load and delete agree on the path for the same pair.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Keeps key blobs as files in one folder. A file is named by the SHA-256 of its akey (and ukey), so the
    /// keys given by callers never form a path.
    /// </summary>
    public class KeyStorageService : IKeyStorageService
    {
        private readonly string directory;
        private readonly IFilesystemService filesystemService;

        public KeyStorageService(string directory, IFilesystemService filesystemService)
        {
            this.directory = directory;
            this.filesystemService = filesystemService;
        }

        public void StoreKey(string akey, string ukey, byte[] keyBlob)
        {
            // The folder is made before each write, so storing works even if it does not exist
            // yet; loading and deleting never make it.
            filesystemService.CreateDirectory(directory);
            filesystemService.WriteAllBytes(GetKeyPath(akey, ukey), keyBlob);
        }

        public byte[] LoadKey(string akey, string ukey)
        {
            var path = GetKeyPath(akey, ukey);
            return filesystemService.FileExists(path) ? filesystemService.ReadAllBytes(path) : null;
        }

        public bool DeleteKey(string akey, string ukey)
        {
            var path = GetKeyPath(akey, ukey);
            if (!filesystemService.FileExists(path))
            {
                return false;
            }
            filesystemService.DeleteFile(path);
            return true;
        }

        private string GetKeyPath(string akey, string ukey)
        {
            // A null ukey selects the computer key file: for example, akey "a" gives "<hash of
            // a>.computer.key", while akey "a" with ukey "b" gives "<hash of a>.<hash of
            // b>.user.key".
            var name = ukey == null ? $"{Hash(akey)}.computer.key" : $"{Hash(akey)}.{Hash(ukey)}.user.key";
            return Path.Combine(directory, name);
        }

        private static string Hash(string key)
        {
            using (var sha256 = SHA256.Create())
            {
                // A null key hashes the same as an empty string, and the digest is written as 64
                // lowercase hex characters.
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
