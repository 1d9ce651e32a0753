using LanteLorLibrary.Communication;
using System;
using System.Threading.Tasks;

namespace LanteLorLibrary.Health
{
    /// <summary>
    /// Runs device health checks and reports them to the vendor's service.
    /// </summary>
    public interface IDeviceHealthReporter
    {
        /// <summary>
        /// Runs a health check for a request that came through <paramref name="communicationScheme"/> from
        /// <paramref name="httpOrigin"/> (a browser, <paramref name="browserFilename"/>).
        /// </summary>
        Task<IHealthCheckData> PerformHealthCheck(string transactionId, bool checkForOsUpdates, CommunicationScheme communicationScheme = null,
            string httpOrigin = null, string browserFilename = null, string desktopSessionKey = null);

        /// <summary>POSTs the health data as JSON to the service; a failure is logged.</summary>
        Task ReportHealthData(Uri serviceUri, HealthCheckData healthCheckData);

        /// <summary>POSTs the signed payload as JSON to the service; throws when the service does not take it.</summary>
        Task ReportSecureHealthPayload(Uri serviceUri, SecureHealthPayload payload);

        /// <summary>Tells the service that the health check of transaction <paramref name="txid"/> is still running.</summary>
        Task ReportHealthCheckRunning(Uri serviceUri, string txid, CommunicationScheme communicationScheme);
    }
}
