/*
 * Sends a single named action to the desktop app over HTTP on localhost and reports whether any
 * listener accepted it. Both public methods differ only in the action path and go through
 * SendAppRequest, which tries each port of the configured listener range with the same origin
 * value and the cancellation token supplied at construction.
 */
using Common.Logging;
using LanteLorLibrary.Configuration;
using LanteLorLibrary.Web;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace AutoUpdateService.Services
{
    public class AppCommunicationService : IAppCommunicationService
    {
        private static ILog logger = LogManager.GetLogger<AppCommunicationService>();

        private readonly IBaseHTTPClient HttpClient;
        private readonly CancellationToken CancellationToken;

        public AppCommunicationService(IBaseHTTPClient httpClient, CancellationToken cancellationToken)
        {
            HttpClient = httpClient;
            CancellationToken = cancellationToken;
        }

        public async Task<bool> CloseDeviceHealthApp()
        {
            return await SendAppRequest("close");
        }

        public async Task<bool> TriggerUpdateNotification()
        {
            return await SendAppRequest("notify_update");
        }

        private async Task<bool> SendAppRequest(string action)
        {
            // Ports are tried in range order and the first accepted post wins; a false result or
            // an exception on one port moves on to the next, and an empty range or failure on
            // every port yields false.
            foreach (var port in Constants.HttpListenerPortRange)
            {
                try
                {
                    var appListenerUri = new Uri($"{Constants.AutoUpdater.UriLocalhost}:{port}/{action}");

                    if (await HttpClient.Post(appListenerUri, Constants.AutoUpdater.AppUpdaterOrigin, CancellationToken))
                    {
                        logger.Info($"Successfully sent {action} request!");
                        return true;
                    }
                    else
                    {
                        logger.Info("Request sent but was unsuccessful");
                    }
                }
                catch (Exception e)
                {
                    logger.Error($"Encountered error when attempting to send {action} request.", e);
                }
            }

            return false;
        }
    }
}
