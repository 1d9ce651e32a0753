namespace LanteLorLibrary.WiFi
{
    /// <summary>
    /// Reads the Wi-Fi networks the device's wireless interfaces see.
    /// </summary>
    public interface IWiFiService
    {
        /// <summary>
        /// The networks seen now, their SSID and BSSID hashed with <paramref name="salt"/>.
        /// </summary>
        System.Collections.Generic.IList<WiFiNetwork> GetNetworks(string salt);
    }
}
