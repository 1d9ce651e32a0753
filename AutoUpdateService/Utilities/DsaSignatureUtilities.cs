using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace AutoUpdateService.Utilities
{
    public static class DsaSignatureUtilities
    {
        /// <summary>
        /// Import an ECDSA public key from a PEM key body.
        /// </summary>
        /// Based on the Mono CngKey.Import method.
        /// https://github.com/mono/mono/blob/master/mcs/class/System.Core/System.Security.Cryptography/CngKey.cs#L113
        /// Adapted to assume ECDSA_P256 for simplification
        /// 
        /// pemBase64NoArmor is the PEM key body from an openssl key, which follows the
        /// header and footer lines. It assumes no correction, and is of fixed length.
        /// 
        /// From the pem standard:
        ///    The resulting binary representation is then converted into a Base64 format, as specified in [RFC-2020][1].
        ///    The encapsulated binary representation, after being converted to ASCII and the addition of the
        ///    header and footer described above comprise the actual PEM Encoding.
        ///
        public static CngKey ImportEcdsaPemKey(string pemBase64NoArmor)
        {
            var header = EcdsaStructHeader();

            var body = Convert.FromBase64String(pemBase64NoArmor);

            // The body must be exactly the fixed prefix followed by 64 bytes of key data: X and Y
            // at 32 bytes each, matching cbKey. Any other length, or a different prefix, is
            // rejected before import.
            if (body.Length != EcdsaP256Prefix.Length + 64)
            {
                throw new InvalidOperationException();
            }

            if (!body.Take(EcdsaP256Prefix.Length).SequenceEqual(EcdsaP256Prefix))
            {
                throw new InvalidOperationException();
            }

            // The CNG public blob is the struct header followed by the same 64 bytes, with the
            // prefix dropped.
            byte[] combined = new byte[header.Length + 64];

            // from https://msdn.microsoft.com/en-us/library/windows/desktop/aa375531(v=vs.85).aspx
            // There are two supported key BLOB formats: a simple format that uses just the header, X, and Y values
            // given by the BCRYPT_ECCKEY_BLOB structure, and an extended format that includes the curve parameters as well.

            Buffer.BlockCopy(header, 0, combined, 0, header.Length);
            Buffer.BlockCopy(body, EcdsaP256Prefix.Length, combined, header.Length, 64);

            return CngKey.Import(combined, CngKeyBlobFormat.EccPublicBlob);
        }

        private static byte[] EcdsaStructHeader()
        {
            var blob = new Interop.BCrypt.BCRYPT_ECCKEY_BLOB();
            blob.Magic = Interop.BCrypt.KeyBlobMagicNumber.BCRYPT_ECDSA_PUBLIC_P256_MAGIC;
            // cbKey is the byte length of one coordinate: 32 for P-256. The blob therefore carries
            // 2 × 32 = 64 bytes after the header.
            blob.cbKey = 32;

            // get the header bytes for a ECC public blob

            int outputLength = Marshal.SizeOf(blob);
            var data = new byte[outputLength];

            var destPtr = Marshal.AllocHGlobal(outputLength);
            // The header bytes come from marshalling the struct into unmanaged memory and copying
            // it back. Their layout therefore follows the interop declaration.
            Marshal.StructureToPtr(blob, destPtr, true);
            Marshal.Copy(destPtr, data, 0, outputLength);
            Marshal.FreeHGlobal(destPtr);

            return data;
        }

        // This is the ASN.1 encoding for:
        // OID: ecPublicKey (1.2.840.10045.2.1)
        // OID: Prime256v1 ((1.2.840.10045.3.1.7)
        // https://datatracker.ietf.org/doc/html/rfc5480#section-2.1.1
        // ecPublicKey ::= ALGORITHM ->
        // prime256v1  OBJECT IDENTIFIER        ::= { iso(1) member-body(2)
        //                                            us(840) ansi-X9-62(10045) curves(3)
        //                                            prime(1) 7 }
        static readonly byte[] EcdsaP256Prefix = Convert.FromBase64String("MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE");

    }
}
