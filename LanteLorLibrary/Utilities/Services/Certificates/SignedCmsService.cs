/*
 * Decodes a PKCS #7 signed message and returns the certificate of its first signer, or null when
 * the message has no signers.
 */
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace LanteLorLibrary.Utilities.Services.Certificates
{
    public class SignedCmsService : ISignedCmsService
    {
        public X509Certificate2 GetSignerCertificate(byte[] encodedSignedCms)
        {
            var signedCms = new SignedCms();
            signedCms.Decode(encodedSignedCms);
            return signedCms.SignerInfos.Count > 0 ? signedCms.SignerInfos[0].Certificate : null;
        }
    }
}
