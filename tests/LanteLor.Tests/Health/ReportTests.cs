/*
 * Sends reports through a DeviceHealthReporter with a real HTTP client to a LocalServer, then
 * checks the bodies it records. The reporter has no health information or configuration service,
 * because only its reporting methods are used here.
 */
using LanteLor.Tests.Update;
using LanteLorLibrary.Communication;
using LanteLorLibrary.Health;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Utilities.Services.Certificates;
using LanteLorLibrary.Web;
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Timers;
using Xunit;

namespace LanteLor.Tests.Health
{
    public class ReportTests
    {
        /// <summary>
        /// Ends in a space because each recorded body is prefixed with its content type and a
        /// space.
        /// </summary>
        private const string Json = "application/json; charset=utf-8 ";

        [Fact]
        public async Task ReportsPostTheirJsonToTheServiceUri()
        {
            using (var service = new LocalServer())
            {
                var reporter = Reporter();
                await reporter.ReportHealthData(new Uri(service.Url("/report")), new HealthCheckData { TransactionId = "tx-1", FirewallEnabled = true });
                await reporter.ReportSecureHealthPayload(new Uri(service.Url("/report")), new SecureHealthPayload
                {
                    Payload = new SecurePayload("cGF5bG9hZA==", new PayloadSignatures("c-sig", "u-sig"))
                });

                // Bodies come out in the order the server received them: first the health report,
                // then the secure payload.
                var report = NextBody(service);
                Assert.StartsWith(Json, report);
                Assert.Contains("\"txid\":\"tx-1\"", report);
                Assert.Contains("\"firewall_enabled\":true", report);
                // The secure payload is wrapped in an outer payload object, and its signatures are
                // named compkey_signature and ukey_signature.
                Assert.Equal(Json + "{\"payload\":{\"payload\":\"cGF5bG9hZA==\",\"signatures\":{\"compkey_signature\":\"c-sig\",\"ukey_signature\":\"u-sig\"}}}", NextBody(service));
            }
        }

        [Fact]
        public void RetryTellsTheServiceTheCheckRunsUntilTheTimerStops()
        {
            using (var service = new LocalServer())
            using (var timer = new Timer { Enabled = true })
            {
                var retry = new HealthCheckRetry(new Uri(service.Url("/report")), "tx-2", CommunicationScheme.Https, timer, Reporter());
                // Calls the timer handler directly instead of waiting for the timer. While the
                // timer is enabled, the handler posts a running notice with the scheme and
                // transaction id.
                retry.elapsedTimerHandler(timer, null);

                Assert.Equal(Json + "{\"communication_scheme\":\"https\",\"health_check_running\":true,\"txid\":\"tx-2\"}", NextBody(service));

                timer.Enabled = false;
                retry.elapsedTimerHandler(timer, null);
                // With the timer disabled, the handler posts nothing, so no body arrives within
                // 300 ms.
                Assert.Null(NextBody(service, 300));
            }
        }

        [Fact]
        public async Task ARefusedSecurePayloadThrowsWhileAFailedHealthReportIsOnlyLogged()
        {
            using (var service = new LocalServer { PostStatusCode = 500 })
            {
                var reporter = Reporter();
                var uri = new Uri(service.Url("/report"));

                // The server answers every POST with 500. The secure payload call throws, while
                // both health reports return normally, the second one sent to port 1 where nothing
                // listens.
                await Assert.ThrowsAsync<HttpRequestException>(() => reporter.ReportSecureHealthPayload(uri, new SecureHealthPayload()));
                await reporter.ReportHealthData(uri, new HealthCheckData());
                await reporter.ReportHealthData(new Uri("http://127.0.0.1:1/unreachable"), new HealthCheckData());
                // Only the secure payload and the first health report reached the server. The
                // report to the unreachable address adds no request.
                Assert.Equal(2, service.Requests.Count);
            }
        }

        private static DeviceHealthReporter Reporter()
        {
            var serializeService = new SerializeService();
            var client = new ValnovanHTTPClient(serializeService, new ServerCertificateService(new X509Certificate2Collection()), null, null, null, null, null);
            return new DeviceHealthReporter(null, client, serializeService, null);
        }

        private static string NextBody(LocalServer service, int timeoutMilliseconds = 5000)
        {
            // TryTake waits up to the timeout and gives null when nothing was posted in time.
            return service.PostBodies.TryTake(out var body, timeoutMilliseconds) ? body : null;
        }
    }
}
