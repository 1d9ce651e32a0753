// The layout of the CNG key blob header, after dotnet/corefx src/Common/src/Interop/Windows/BCrypt/Interop.Blobs.cs
// (MIT licence, .NET Foundation); the .NET Framework's own copy in System.Core is internal.
using System.Runtime.InteropServices;

internal partial class Interop
{
    internal partial class BCrypt
    {
        /// <summary>
        /// int-backed so that Magic marshals as 4 bytes.
        /// </summary>
        internal enum KeyBlobMagicNumber : int
        {
            BCRYPT_ECDSA_PUBLIC_P256_MAGIC = 0x31534345,
        }

        /// <summary>
        /// The BCRYPT_ECCKEY_BLOB structure: the header of an elliptic curve key blob, followed by X and Y of cbKey bytes each.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct BCRYPT_ECCKEY_BLOB
        {
            /// <summary>
            /// Sequential layout of two 4-byte fields makes an 8-byte header. A P-256 key has cbKey
            /// 32, so X and Y follow for a 72-byte blob.
            /// </summary>
            internal KeyBlobMagicNumber Magic;
            internal int cbKey;
        }
    }
}
