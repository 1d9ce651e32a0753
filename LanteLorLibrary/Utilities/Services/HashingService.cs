/*
 * Computes SHA-256 digests of a stream or a byte array, making and disposing a hash object on
 * every call.
 */
using System.IO;
using System.Security.Cryptography;

namespace LanteLorLibrary.Utilities.Services
{
    public class HashingService : IHashingService
    {
        public byte[] ComputeSha256Hash(Stream stream)
        {
            using (var sha256 = SHA256.Create())
            {
                // Reads the stream from its current position to the end.
                return sha256.ComputeHash(stream);
            }
        }

        public byte[] ComputeSha256Hash(byte[] data)
        {
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(data);
            }
        }
    }
}
