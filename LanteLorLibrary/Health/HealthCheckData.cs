using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.WiFi;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace LanteLorLibrary.Health
{
    /// <summary>
    /// The result of a device health check, as the app keeps and shows it.
    /// </summary>
    public interface IHealthCheckData
    {
        string DeviceName { get; }

        /// <summary>Null while no search for Windows updates has answered.</summary>
        bool? IsOperatingSystemUpToDate { get; }

        bool? IsPasswordSet { get; }

        bool IsEncryptionEnabled { get; }

        bool IsFirewallEnabled { get; }

        /// <summary>
        /// This check's results, with the results of <paramref name="oldData"/> where this check has none.
        /// </summary>
        IHealthCheckData Merge(IHealthCheckData oldData);
    }

    /// <summary>
    /// A device health check as it is reported to the vendor's service (JSON through <see cref="ISerializeService"/>).
    /// A member is null when its check did not run or failed.
    /// </summary>
    [DataContract]
    public class HealthCheckData : IHealthCheckData
    {
        public HealthCheckData()
        {
        }

        /// <summary>
        /// A copy of <paramref name="source"/> for the report that a browser asked for.
        /// </summary>
        public HealthCheckData(string txid, string browserLabel, string browserVersion, string browserProcessName, IHealthCheckData source)
        {
            if (source is HealthCheckData data)
            {
                foreach (var property in typeof(HealthCheckData).GetProperties().Where(p => p.CanWrite))
                {
                    property.SetValue(this, property.GetValue(data));
                }
            }

            this.TransactionId = txid;
            this.BrowserLabel = browserLabel;
            this.BrowserVersion = browserVersion;
            this.BrowserProcessName = browserProcessName;
        }

        [DataMember(Name = "device_name")]
        public string DeviceName { get; set; }

        [DataMember(Name = "user_name")]
        public string UserName { get; set; }

        [DataMember(Name = "app_name")]
        public string ApplicationName { get; set; }

        [DataMember(Name = "app_version")]
        public string ApplicationVersion { get; set; }

        [DataMember(Name = "os_name")]
        public string OperatingSystemName { get; set; }

        [DataMember(Name = "os_version")]
        public string OperatingSystemVersion { get; set; }

        [DataMember(Name = "os_up_to_date")]
        public bool? IsOperatingSystemUpToDate { get; set; }

        [DataMember(Name = "password_set")]
        public bool? IsPasswordSet { get; set; }

        [DataMember(Name = "encryption_enabled")]
        public bool? EncryptionEnabled { get; set; }

        [DataMember(Name = "firewall_enabled")]
        public bool? FirewallEnabled { get; set; }

        [DataMember(Name = "security_agents")]
        public List<SecurityAgent> SecurityAgents { get; set; }

        [DataMember(Name = "tpm_present")]
        public bool? IsTpmPresent { get; set; }

        [DataMember(Name = "wifi_networks")]
        public List<WiFiNetwork> WiFiNetworks { get; set; }

        [DataMember(Name = "valnovan_connect_version")]
        public string ValnovanConnectVersion { get; set; }

        [DataMember(Name = "desktop_session_key")]
        public string DesktopSessionKey { get; set; }

        [DataMember(Name = "desktop_session_id")]
        public int? DesktopSessionId { get; set; }

        [DataMember(Name = "auto_updater_state")]
        public string AutoUpdaterState { get; set; }

        [DataMember(Name = "launch_at_login")]
        public bool? LaunchAtLogin { get; set; }

        [DataMember(Name = "communication_scheme")]
        public string CommunicationScheme { get; set; }

        [DataMember(Name = "http_origin")]
        public string HttpOrigin { get; set; }

        [DataMember(Name = "browser_filename")]
        public string BrowserFilename { get; set; }

        [DataMember(Name = "txid")]
        public string TransactionId { get; set; }

        [DataMember(Name = "browser_label")]
        public string BrowserLabel { get; set; }

        [DataMember(Name = "browser_version")]
        public string BrowserVersion { get; set; }

        [DataMember(Name = "browser_process_name")]
        public string BrowserProcessName { get; set; }

        [DataMember(Name = "compkey")]
        public string ComputerKey { get; set; }

        public bool IsEncryptionEnabled => EncryptionEnabled == true;

        public bool IsFirewallEnabled => FirewallEnabled == true;

        /// <summary>
        /// Fills the device facts this check has none of from <paramref name="oldData"/>; the request's own members stay.
        /// </summary>
        public IHealthCheckData Merge(IHealthCheckData oldData)
        {
            if (oldData is HealthCheckData old)
            {
                DeviceName = DeviceName ?? old.DeviceName;
                UserName = UserName ?? old.UserName;
                OperatingSystemName = OperatingSystemName ?? old.OperatingSystemName;
                OperatingSystemVersion = OperatingSystemVersion ?? old.OperatingSystemVersion;
                IsOperatingSystemUpToDate = IsOperatingSystemUpToDate ?? old.IsOperatingSystemUpToDate;
                IsPasswordSet = IsPasswordSet ?? old.IsPasswordSet;
                EncryptionEnabled = EncryptionEnabled ?? old.EncryptionEnabled;
                FirewallEnabled = FirewallEnabled ?? old.FirewallEnabled;
                SecurityAgents = SecurityAgents ?? old.SecurityAgents;
                IsTpmPresent = IsTpmPresent ?? old.IsTpmPresent;
                WiFiNetworks = WiFiNetworks ?? old.WiFiNetworks;
                ValnovanConnectVersion = ValnovanConnectVersion ?? old.ValnovanConnectVersion;
            }

            return this;
        }

        /// <summary>
        /// This check as JSON without what identifies the user or the device: their names, keys, networks and session.
        /// </summary>
        public string GetNonIdentifyingHealthCheckData()
        {
            var copy = new HealthCheckData(null, BrowserLabel, BrowserVersion, BrowserProcessName, this)
            {
                DeviceName = null,
                UserName = null,
                ComputerKey = null,
                WiFiNetworks = null,
                DesktopSessionKey = null,
                DesktopSessionId = null
            };
            return new SerializeService().WriteObjectToString(copy);
        }
    }

    /// <summary>
    /// A security agent (antivirus product) found on the device, by the label the vendor's service knows it by.
    /// </summary>
    [DataContract]
    public class SecurityAgent
    {
        [DataMember(Name = "label")]
        public string Label { get; set; }

        /// <summary>The installed version; null when it is not known.</summary>
        [DataMember(Name = "version")]
        public string Version { get; set; }
    }
}
