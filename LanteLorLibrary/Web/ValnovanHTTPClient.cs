using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Utilities.Services.Certificates;
using System.Net.Http;

namespace LanteLorLibrary.Web
{
    /// <summary>
    /// The client for the vendor's service: HTTPS whose server certificate must chain to a pinned CA certificate.
    /// </summary>
    public class ValnovanHTTPClient : BaseHTTPClient
    {
        /// <param name="messageHandler">optional; by default an <see cref="HttpClientHandler"/> that validates
        /// server certificates with the server certificate service</param>
        public ValnovanHTTPClient(ISerializeService serializeService,
            IServerCertificateService serverCertificateService,
            IAuthenticodeCertificateService authenticodeCertificateService,
            IConnectionService connectionService,
            IProcessInfoService processInfoService,
            IProcessService processService,
            HttpMessageHandler messageHandler)
            : base(serializeService,
                messageHandler ?? new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = serverCertificateService.ValidateServerCertificate
                })
        {
        }
    }
}
