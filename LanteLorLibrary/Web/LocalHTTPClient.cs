/*
 * Builds a BaseHTTPClient whose handler chain puts a listener check in front of the real handler,
 * which is an HttpClientHandler unless one is given. Before each request, the check asks the
 * connection service which process owns the loopback port in the request URI and resolves that
 * process's executable. The request goes through only if the Authenticode check says the
 * executable is signed as this app; otherwise HttpRequestException is thrown and nothing is sent.
 * When no owner is reported, the request is forwarded unchecked.
 */
using Common.Logging;
using LanteLorLibrary.Enums;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Utilities.Services.Certificates;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LanteLorLibrary.Web
{
    /// <summary>
    /// The client for services on 127.0.0.1 (the Valnovan Connect service): before each request it checks that the
    /// process listening on the port is signed by the same publisher as the app, and refuses to talk to any other.
    /// </summary>
    public class LocalHTTPClient : BaseHTTPClient
    {
        /// <param name="messageHandler">optional; an <see cref="HttpClientHandler"/> by default</param>
        public LocalHTTPClient(ISerializeService serializeService,
            IAuthenticodeCertificateService authenticodeCertificateService,
            IConnectionService connectionService,
            IProcessInfoService processInfoService,
            IProcessService processService,
            HttpMessageHandler messageHandler)
            : base(serializeService,
                new ListenerCheckingHandler(authenticodeCertificateService, connectionService, processInfoService, messageHandler ?? new HttpClientHandler()))
        {
        }

        /// <summary>
        /// Runs the check and then forwards to the inner handler. It applies to every request made
        /// through this client, including GetJson, GetStream and both POSTs.
        /// </summary>
        private class ListenerCheckingHandler : DelegatingHandler
        {
            private static readonly ILog logger = LogManager.GetLogger<LocalHTTPClient>();
            private readonly IAuthenticodeCertificateService authenticodeCertificateService;
            private readonly IConnectionService connectionService;
            private readonly IProcessInfoService processInfoService;

            public ListenerCheckingHandler(IAuthenticodeCertificateService authenticodeCertificateService,
                IConnectionService connectionService, IProcessInfoService processInfoService, HttpMessageHandler innerHandler)
                : base(innerHandler)
            {
                this.authenticodeCertificateService = authenticodeCertificateService;
                this.connectionService = connectionService;
                this.processInfoService = processInfoService;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The port comes from the request URI, but the address is always loopback. A
                // request to any host is therefore checked against the local listener on that
                // port.
                var listener = new IPEndPoint(IPAddress.Loopback, request.RequestUri.Port);
                var processId = this.connectionService.GetOwningProcessId(listener, new IPEndPoint(IPAddress.Any, 0));
                if (processId == null)
                {
                    // nothing listens on the port: the request fails as a refused connection
                    return base.SendAsync(request, cancellationToken);
                }
                var executable = this.processInfoService.GetProcessImagePath(processId.Value);
                // A missing executable path counts as a failed check.
                var result = executable == null ? AuthenticodeCertCheckResult.Fail
                    : this.authenticodeCertificateService.CheckSignatureMatchesCurrentApp(executable);
                if (result != AuthenticodeCertCheckResult.Success)
                {
                    logger.Warn($"not talking to {listener} (process {processId}, {executable}): {result}");
                    throw new HttpRequestException($"the process listening on {listener} is not signed as this app");
                }
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
