/*
 * Validates a TLS server certificate against a fixed set of pinned CA certificates given at
 * construction, in the shape of a certificate validation callback.
 */
using Common.Logging;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace LanteLorLibrary.Utilities.Services.Certificates
{
    public class ServerCertificateService : IServerCertificateService
    {
        private static readonly ILog logger = LogManager.GetLogger<ServerCertificateService>();

        private readonly X509Certificate2Collection PinnedCaCertificates;

        public ServerCertificateService(X509Certificate2Collection pinnedCaCertificates)
        {
            PinnedCaCertificates = pinnedCaCertificates;
        }

        /// <summary>
        /// The pinned CA certificates are the only trust anchors: the system's own chain verdict is replaced by a
        /// chain built to them, while a name mismatch or a missing certificate still fails.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The mask forgives chain errors only, so RemoteCertificateNameMismatch or
            // RemoteCertificateNotAvailable still returns false here.
            if (certificate == null || (sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) != SslPolicyErrors.None)
            {
                logger.Error($"Server certificate refused: {sslPolicyErrors}");
                return false;
            }

            using (var pinnedChain = new X509Chain())
            {
                pinnedChain.ChainPolicy.ExtraStore.AddRange(PinnedCaCertificates);
                // An unknown root is allowed so the chain can end at a pinned CA that the
                // machine's store does not trust; the thumbprint check below is what limits the
                // root.
                pinnedChain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                pinnedChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

                var built = pinnedChain.Build(new X509Certificate2(certificate));
                // The last element is the root the chain ended at, and it counts as pinned only
                // when the build succeeded and its thumbprint equals that of one of the pinned
                // certificates.
                var root = pinnedChain.ChainElements[pinnedChain.ChainElements.Count - 1].Certificate;
                var pinned = built && PinnedCaCertificates.Cast<X509Certificate2>().Any(ca => ca.Thumbprint == root.Thumbprint);
                if (!pinned)
                {
                    logger.Error($"Server certificate {certificate.Subject} does not chain to a pinned CA certificate");
                }
                return pinned;
            }
        }
    }
}
