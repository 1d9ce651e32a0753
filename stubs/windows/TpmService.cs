// Stand-in for the TPM's key operations (NCrypt with the Microsoft Platform Crypto Provider): there is no TPM here,
// so the RSA-2048 keys are made and used in software, and a key's blob is its CAPI private key blob.
using System;
using System.Security.Cryptography;

namespace LanteLorLibrary.Utilities.Services
{
    public class TpmService : ITpmService
    {
        private const int KeySize = 2048;

        public byte[] CreateKey()
        {
            using (var rsa = new RSACryptoServiceProvider(KeySize))
            {
                rsa.PersistKeyInCsp = false;
                return rsa.ExportCspBlob(true);
            }
        }

        /// <summary>
        /// The public key as base64 of its CAPI public key blob.
        /// </summary>
        public string GetPublicKey(byte[] keyBlob)
        {
            using (var rsa = ImportKey(keyBlob))
            {
                return Convert.ToBase64String(rsa.ExportCspBlob(false));
            }
        }

        public byte[] Sign(byte[] keyBlob, byte[] data)
        {
            using (var rsa = ImportKey(keyBlob))
            {
                return rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        private static RSACryptoServiceProvider ImportKey(byte[] keyBlob)
        {
            var rsa = new RSACryptoServiceProvider { PersistKeyInCsp = false };
            rsa.ImportCspBlob(keyBlob);
            return rsa;
        }
    }
}
