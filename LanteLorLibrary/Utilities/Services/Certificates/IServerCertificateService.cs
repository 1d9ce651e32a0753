using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace LanteLorLibrary.Utilities.Services.Certificates
{
    /// <summary>
    /// Validation of TLS server certificates against the pinned CA certificates.
    /// </summary>
    public interface IServerCertificateService
    {
        /// <summary>
        /// A <see cref="RemoteCertificateValidationCallback"/>: true when the certificate is for the host and
        /// chains to one of the pinned CA certificates.
        /// </summary>
        bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);
    }
}
