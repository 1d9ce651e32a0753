using Common.Logging;
using LanteLorLibrary.Web;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Talks to the local Valnovan Connect service, which listens on one port of its range on 127.0.0.1:
    /// reads its status and registered scopes, and sets or clears the server it connects to.
    /// </summary>
    public class ValnovanConnectService
    {
        private static readonly ILog logger = LogManager.GetLogger<ValnovanConnectService>();

        /// <summary>The Origin header of the app's requests to the Valnovan Connect service.</summary>
        public const string AppOrigin = "lantelor://localhost";

        private readonly IBaseHTTPClient httpClient;
        private readonly IEnumerable<int> ports;

        public ValnovanConnectService(IBaseHTTPClient httpClient, IEnumerable<int> ports)
        {
            this.httpClient = httpClient;
            this.ports = ports;
        }

        /// <summary>
        /// Asks each port of the range for the service's status.
        /// </summary>
        /// <returns>the status and the port that answered, or null when no service answers</returns>
        public async Task<ValnovanConnectStatus> GetStatus()
        {
            foreach (var port in this.ports)
            {
                try
                {
                    var response = await this.httpClient.GetJson<ValnovanConnectStatusResponse>(ServiceUri(port, "status"));
                    if (response != null)
                    {
                        return new ValnovanConnectStatus(response, port);
                    }
                }
                catch (Exception e)
                {
                    logger.Debug($"no Valnovan Connect status on port {port}: {e.Message}");
                }
            }

            logger.Info("Valnovan Connect service not found");
            return null;
        }

        /// <summary>
        /// Sets the server the service connects to.
        /// </summary>
        /// <returns>whether the service accepted it</returns>
        public Task<bool> SendConfig(string targetUrl, int port)
        {
            return this.Post(ServiceUri(port, $"config?target_url={Uri.EscapeDataString(targetUrl)}"));
        }

        /// <summary>
        /// Clears the server the service connects to.
        /// </summary>
        /// <returns>whether the service accepted it</returns>
        public Task<bool> ClearConfig(int port)
        {
            return this.Post(ServiceUri(port, "clear_config"));
        }

        private async Task<bool> Post(Uri uri)
        {
            try
            {
                return await this.httpClient.Post(uri, AppOrigin, CancellationToken.None);
            }
            catch (Exception e)
            {
                logger.Error($"request to Valnovan Connect failed: {uri}", e);
                return false;
            }
        }

        private static Uri ServiceUri(int port, string pathAndQuery) => new Uri($"http://127.0.0.1:{port}/{pathAndQuery}");
    }
}
