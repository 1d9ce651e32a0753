/*
 * Checks a downloaded file against an appcast signature. The file is hashed with SHA-256 twice and
 * the signature is decoded from Base64. The hash is then verified with ECDSA against the public
 * key imported at construction.
 */
using AutoUpdateService.Utilities;
using LanteLorLibrary.Utilities.Services;
using System;
using System.IO;
using System.Security.Cryptography;

namespace AutoUpdateService.Services
{
    public class DsaSignatureService : IDsaSignatureService
    {
        private readonly IHashingService HashingService;
        private readonly CngKey PublicKey;

        public DsaSignatureService(
            IHashingService hashingService,
            string publicKeyBase64 = null
        )
        {
            HashingService = hashingService;
            // With a null or empty key string nothing is imported and PublicKey stays null.
            if (!string.IsNullOrEmpty(publicKeyBase64))
            {
                PublicKey = DsaSignatureUtilities.ImportEcdsaPemKey(publicKeyBase64);
            }
        }

        public byte[] DoubleSha256AsBytes(Stream stream)
        {
            byte[] firstHash = HashingService.ComputeSha256Hash(stream);
            // The second pass hashes the 32-byte first digest rather than the stream, which gives
            // SHA-256(SHA-256(file)).
            byte[] secondHash = HashingService.ComputeSha256Hash(firstHash);
            return secondHash;
        }

        public byte[] GetSignatureBytes(string signature)
        {
            // Throws FormatException when the text is not valid Base64.
            return Convert.FromBase64String(signature);
        }

        public bool Verify(byte[] fileHash, byte[] signature)
        {
            // Each call wraps the key in a new ECDsaCng and disposes it afterwards.
            using (ECDsaCng cngEcdsa = new ECDsaCng(PublicKey))
            {
                return cngEcdsa.VerifyHash(fileHash, signature);
            }
        }
    }
}
