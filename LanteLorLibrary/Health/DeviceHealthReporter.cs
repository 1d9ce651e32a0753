/*
 * Builds health check data from the health information service and posts it, or related messages,
 * as JSON to a service URI. PerformHealthCheck adds the request's transaction and transport
 * details and the app's settings to the collected data. The Report methods serialize a body and
 * send it through Post, which throws when the HTTP client reports failure. ReportHealthData logs
 * that failure itself, while ReportSecureHealthPayload and ReportHealthCheckRunning pass it on to
 * their caller.
 */
using Common.Logging;
using LanteLorLibrary.Communication;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Web;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanteLorLibrary.Health
{
    public class DeviceHealthReporter : IDeviceHealthReporter
    {
        private static readonly ILog logger = LogManager.GetLogger<DeviceHealthReporter>();
        private readonly IHealthInformationService healthInformationService;
        private readonly IBaseHTTPClient httpClient;
        private readonly ISerializeService serializeService;
        private readonly IConfigurationService configurationService;

        /// <param name="httpClient">Posts the reports; null when the reporter only runs checks.</param>
        /// <param name="serializeService">Writes the reports' JSON; null for <see cref="SerializeService"/>.</param>
        /// <param name="configurationService">The app settings a check carries; null leaves them out.</param>
        public DeviceHealthReporter(IHealthInformationService healthInformationService, IBaseHTTPClient httpClient,
            ISerializeService serializeService, IConfigurationService configurationService)
        {
            this.healthInformationService = healthInformationService;
            this.httpClient = httpClient;
            this.serializeService = serializeService ?? new SerializeService();
            this.configurationService = configurationService;
        }

        public async Task<IHealthCheckData> PerformHealthCheck(string transactionId, bool checkForOsUpdates, CommunicationScheme communicationScheme = null,
            string httpOrigin = null, string browserFilename = null, string desktopSessionKey = null)
        {
            var data = await healthInformationService.GetHealthCheckData(checkForOsUpdates, desktopSessionKey);
            // An empty transaction id is stored as null, so "" and null produce the same report.
            data.TransactionId = string.IsNullOrEmpty(transactionId) ? null : transactionId;
            // Yields "uri", "http" or "https", or null when no scheme was given.
            data.CommunicationScheme = communicationScheme?.ToString();
            data.HttpOrigin = httpOrigin;
            data.BrowserFilename = browserFilename;
            // A failure while reading settings is only logged, and the data is still returned; a
            // field read before the failure keeps its value.
            try
            {
                // Without a configuration service both settings stay null and are left unset in
                // the data.
                data.LaunchAtLogin = configurationService?.GetLaunchAtLogin();
                data.AutoUpdaterState = configurationService?.GetAutoUpdaterState().ToString();
            }
            catch (Exception e)
            {
                logger.Error("Could not read the app's settings for the health check", e);
            }

            return data;
        }

        /// <summary>
        /// A health check with the services at hand and without searching for updates, for <c>LanteLor.exe --health-check</c>.
        /// </summary>
        public HealthCheckData PerformAbbreviatedHealthCheck()
        {
            // Blocks until the data is ready; it sets no transaction, transport details or
            // settings.
            return healthInformationService.GetHealthCheckData(false, null).GetAwaiter().GetResult();
        }

        public async Task ReportHealthData(Uri serviceUri, HealthCheckData healthCheckData)
        {
            try
            {
                // Any failure, including a rejected post, is logged here and not thrown, so the
                // caller cannot tell that the report did not arrive.
                await Post(serviceUri, healthCheckData);
            }
            catch (Exception e)
            {
                logger.Error($"Reporting the health data to {serviceUri} failed", e);
            }
        }

        public Task ReportSecureHealthPayload(Uri serviceUri, SecureHealthPayload payload)
        {
            // Unlike ReportHealthData, a failed post reaches the caller as an exception.
            return Post(serviceUri, payload);
        }

        public Task ReportHealthCheckRunning(Uri serviceUri, string txid, CommunicationScheme communicationScheme)
        {
            return Post(serviceUri, new HealthCheckRunning(txid, communicationScheme?.ToString()));
        }

        private async Task Post(Uri serviceUri, object body)
        {
            logger.Debug($"Posting {body.GetType().Name} to {serviceUri}");
            // PostJson signals rejection with false, which becomes an HttpRequestException naming
            // the body's type.
            if (!await httpClient.PostJson(serviceUri, serializeService.WriteObjectToString(body)))
            {
                throw new HttpRequestException($"The service at {serviceUri} did not take the {body.GetType().Name}");
            }
        }
    }
}
