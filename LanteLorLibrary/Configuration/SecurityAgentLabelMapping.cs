namespace LanteLorLibrary.Configuration
{
    /// <summary>
    /// How a product that Windows Security Center names is reported to the vendor's service (security.agents.json).
    /// </summary>
    public class SecurityAgentLabelMapping
    {
        public SecurityAgentLabelMapping(string apiLabel, string securityCenterLabel, string appVersionLabel, bool isExactProductNameMatch)
        {
            this.ApiLabel = apiLabel;
            this.SecurityCenterLabel = securityCenterLabel;
            this.AppVersionLabel = appVersionLabel;
            this.IsExactProductNameMatch = isExactProductNameMatch;
        }

        /// <summary>The label the vendor's service knows the agent by.</summary>
        public string ApiLabel { get; }

        /// <summary>The product name Security Center reports (its displayName).</summary>
        public string SecurityCenterLabel { get; }

        /// <summary>The name the agent is installed under (DisplayName of its Uninstall registry key), to read its version.</summary>
        public string AppVersionLabel { get; }

        /// <summary>True: the displayName must equal the label; false: the displayName needs only contain it.</summary>
        public bool IsExactProductNameMatch { get; }
    }
}
