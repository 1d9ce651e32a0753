using Common.Logging;
using LanteLorLibrary.Health;
using LanteLorLibrary.Utilities;
using System;
using System.Threading.Tasks;

namespace LanteLorLibrary.WiFi
{
    /// <summary>
    /// Scans the Wi-Fi networks in the background and keeps the hashed result in the health data cache.
    /// </summary>
    public class WiFiScanner
    {
        private static readonly ILog logger = LogManager.GetLogger<WiFiScanner>();
        private static readonly TimeSpan ScanInterval = TimeSpan.FromMinutes(15);

        private readonly string salt;
        private readonly IWiFiService wiFiService;
        private readonly IHealthDataCache healthDataCache;
        private readonly ITimer timer;

        public WiFiScanner(string salt, IWiFiService wiFiService, IHealthDataCache healthDataCache, ITimer timer)
        {
            this.salt = salt;
            this.wiFiService = wiFiService;
            this.healthDataCache = healthDataCache;
            this.timer = timer;
            this.timer.Elapsed += (sender, e) => this.Scan();
        }

        /// <summary>
        /// Scans at once on a worker thread, then every 15 minutes until <see cref="Stop"/>.
        /// </summary>
        public void StartBackgroundScan()
        {
            Task.Run(() => this.Scan());
            timer.Start(ScanInterval);
        }

        public void Stop()
        {
            timer.Stop();
        }

        private void Scan()
        {
            try
            {
                healthDataCache.WiFiNetworks = wiFiService.GetNetworks(salt);
            }
            catch (Exception e)
            {
                logger.Error("Wi-Fi scan failed", e);
            }
        }
    }
}
