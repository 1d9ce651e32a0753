using System.Runtime.Serialization;

namespace LanteLorLibrary.WiFi
{
    /// <summary>
    /// A Wi-Fi network seen by the device. Its identifiers are hashed with the user's salt, so they do not name the network.
    /// </summary>
    [DataContract]
    public class WiFiNetwork
    {
        [DataMember(Name = "ssid_hash")]
        public string SsidHash { get; set; }

        [DataMember(Name = "bssid_hash")]
        public string BssidHash { get; set; }

        [DataMember(Name = "connected")]
        public bool IsConnected { get; set; }
    }
}
