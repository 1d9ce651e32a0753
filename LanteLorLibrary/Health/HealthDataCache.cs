/*
 * Keeps the last list of Wi-Fi networks in a volatile field, so every thread reads the latest
 * assignment.
 */
using LanteLorLibrary.WiFi;
using System.Collections.Generic;

namespace LanteLorLibrary.Health
{
    public class HealthDataCache : IHealthDataCache
    {
        private volatile IList<WiFiNetwork> wiFiNetworks;

        public IList<WiFiNetwork> WiFiNetworks
        {
            get { return wiFiNetworks; }
            set { wiFiNetworks = value; }
        }
    }
}
