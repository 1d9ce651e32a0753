/*
 * SHA-256 hashing of streams and byte arrays, returning the 32-byte digest.
 */
using System.IO;

namespace LanteLorLibrary.Utilities.Services
{
    public interface IHashingService
    {
        byte[] ComputeSha256Hash(Stream stream);

        byte[] ComputeSha256Hash(byte[] data);
    }
}
