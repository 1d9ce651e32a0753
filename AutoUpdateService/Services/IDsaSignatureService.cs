/*
 * Hashing, signature decoding and verification steps that UpdaterService chains to check a
 * downloaded update.
 */
using System.IO;
using System.Security.Cryptography;

namespace AutoUpdateService.Services
{
    public interface IDsaSignatureService
    {
        byte[] DoubleSha256AsBytes(Stream stream);
        byte[] GetSignatureBytes(string signatureBase64);
        bool Verify(byte[] fileHash, byte[] signature);
    }
}
