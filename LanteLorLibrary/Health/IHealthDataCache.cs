using LanteLorLibrary.WiFi;
using System.Collections.Generic;

namespace LanteLorLibrary.Health
{
    /// <summary>
    /// Health facts gathered in the background (Wi-Fi scans), kept for the next health check.
    /// </summary>
    public interface IHealthDataCache
    {
        /// <summary>The networks of the last Wi-Fi scan; null before the first one.</summary>
        IList<WiFiNetwork> WiFiNetworks { get; set; }
    }
}
