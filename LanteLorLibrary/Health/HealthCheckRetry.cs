using Common.Logging;
using LanteLorLibrary.Communication;
using System;
using System.Runtime.Serialization;
using System.Timers;

namespace LanteLorLibrary.Health
{
    /// <summary>
    /// While a reported health check runs, tells the service on every tick of the timer that it is still running.
    /// </summary>
    public class HealthCheckRetry
    {
        private static readonly ILog logger = LogManager.GetLogger<HealthCheckRetry>();
        private readonly Uri serviceUri;
        private readonly string txid;
        private readonly CommunicationScheme communicationScheme;
        private readonly Timer timer;
        private readonly IDeviceHealthReporter deviceHealthReporter;

        public HealthCheckRetry(Uri serviceUri, string txid, CommunicationScheme communicationScheme, Timer timer, IDeviceHealthReporter deviceHealthReporter)
        {
            this.serviceUri = serviceUri;
            this.txid = txid;
            this.communicationScheme = communicationScheme;
            this.timer = timer;
            this.deviceHealthReporter = deviceHealthReporter;
        }

        /// <summary>
        /// The timer's Elapsed handler. Does nothing once the timer is disabled (the check has ended).
        /// </summary>
        public async void elapsedTimerHandler(object sender, ElapsedEventArgs e)
        {
            if (!timer.Enabled)
            {
                return;
            }

            try
            {
                await deviceHealthReporter.ReportHealthCheckRunning(serviceUri, txid, communicationScheme);
            }
            catch (Exception ex)
            {
                logger.Warn($"Could not tell {serviceUri} that health check {txid} is running", ex);
            }
        }
    }

    /// <summary>
    /// The body that tells the service a health check is still running.
    /// </summary>
    [DataContract]
    public class HealthCheckRunning
    {
        public HealthCheckRunning(string txid, string communicationScheme)
        {
            this.TransactionId = txid;
            this.CommunicationScheme = communicationScheme;
        }

        [DataMember(Name = "txid")]
        public string TransactionId { get; private set; }

        [DataMember(Name = "communication_scheme")]
        public string CommunicationScheme { get; private set; }

        [DataMember(Name = "health_check_running")]
        public bool IsRunning { get; private set; } = true;
    }
}
