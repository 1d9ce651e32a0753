// Stand-in for the WLAN API (wlanapi.dll: WlanOpenHandle, WlanEnumInterfaces, WlanGetNetworkBssList): the networks
// are the "wifi" networks listed in the host file.
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LanteLorLibrary.WiFi
{
    public class WiFiService : IWiFiService
    {
        private readonly IHashingService hashingService;

        /// <param name="hashingService">Hashes the network identifiers.</param>
        /// <param name="marshalWrapper">Marshals the WLAN API's structures (not needed by this stand-in).</param>
        public WiFiService(IHashingService hashingService, IMarshalWrapper marshalWrapper = null)
        {
            this.hashingService = hashingService;
        }

        public IList<WiFiNetwork> GetNetworks(string salt)
        {
            return WindowsHost.Items(WindowsHost.Member(WindowsHost.Member(WindowsHost.Read(), "wifi"), "networks"))
                .Select(network => new WiFiNetwork
                {
                    SsidHash = Hash(salt, WindowsHost.Value(WindowsHost.Member(network, "ssid")) as string),
                    BssidHash = Hash(salt, WindowsHost.Value(WindowsHost.Member(network, "bssid")) as string),
                    IsConnected = WindowsHost.Value(WindowsHost.Member(network, "connected")) as bool? == true
                })
                .ToList();
        }

        /// <summary>
        /// Lower-case hex SHA-256 of the salt followed by the identifier (UTF-8); null for no identifier.
        /// </summary>
        private string Hash(string salt, string identifier)
        {
            if (identifier == null)
            {
                return null;
            }

            var hash = hashingService.ComputeSha256Hash(Encoding.UTF8.GetBytes(salt + identifier));
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }
    }
}
