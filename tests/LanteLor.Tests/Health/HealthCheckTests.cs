using LanteLorLibrary.Health;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.WiFi;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace LanteLor.Tests.Health
{
    [Collection(MachineState.Collection)]
    public class HealthCheckTests
    {
        [Fact]
        public void WiFiScannerKeepsTheNetworkIdsHashedWithTheSalt()
        {
            using (new MachineState("\"ssid\": \"LanteLorHome\"", "\"ssid\": \"Cafe\""))
            {
                var cache = new HealthDataCache();
                var scanner = new WiFiScanner("salt-1", new WiFiService(new HashingService(), null), cache, new TimerAdapter());
                scanner.StartBackgroundScan();
                for (var i = 0; i < 100 && cache.WiFiNetworks == null; i++)
                {
                    Thread.Sleep(50);
                }

                scanner.Stop();

                var network = Assert.Single(cache.WiFiNetworks);
                Assert.Equal(Sha256Hex("salt-1Cafe"), network.SsidHash);
                Assert.Equal(Sha256Hex("salt-102:00:00:00:00:01"), network.BssidHash);
                Assert.True(network.IsConnected);
                Assert.NotEqual(Sha256Hex("salt-2Cafe"), network.SsidHash);
            }
        }

        private static string Sha256Hex(string text)
        {
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
