using System.Security.Cryptography.X509Certificates;

namespace LanteLorLibrary.Utilities.Services.Certificates
{
    /// <summary>
    /// Decoding of PKCS #7 (CMS) signed data.
    /// </summary>
    public interface ISignedCmsService
    {
        /// <summary>The certificate of the first signer of the encoded signed data.</summary>
        X509Certificate2 GetSignerCertificate(byte[] encodedSignedCms);
    }
}
