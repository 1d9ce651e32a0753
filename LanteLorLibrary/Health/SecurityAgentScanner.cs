using Common.Logging;
using LanteLorLibrary.Configuration;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanteLorLibrary.Health
{
    /// <summary>
    /// Maps the antivirus products of Windows Security Center (WMI root\SecurityCenter2 AntiVirusProduct) to the labels
    /// of the vendor's service, with the version their Uninstall registry key names.
    /// </summary>
    public class SecurityAgentScanner : ISecurityAgentScanner
    {
        private static readonly ILog logger = LogManager.GetLogger<SecurityAgentScanner>();
        private readonly IWmiService wmiService;
        private readonly IRegistryService registryService;
        private readonly Dictionary<string, SecurityAgentLabelMapping> securityAgents;

        public SecurityAgentScanner(IWmiService wmiService, IRegistryService registryService, Dictionary<string, SecurityAgentLabelMapping> securityAgents)
        {
            this.wmiService = wmiService;
            this.registryService = registryService;
            this.securityAgents = securityAgents ?? new Dictionary<string, SecurityAgentLabelMapping>();
        }

        public List<SecurityAgent> GetSecurityAgents()
        {
            var agents = new List<SecurityAgent>();
            foreach (var product in wmiService.Query(@"root\SecurityCenter2", "SELECT displayName FROM AntiVirusProduct"))
            {
                var displayName = product.TryGetValue("displayName", out var name) ? name as string : null;
                var mapping = FindMapping(displayName);
                if (mapping == null)
                {
                    logger.Debug($"Security agent '{displayName}' has no mapping");
                    continue;
                }

                agents.Add(new SecurityAgent
                {
                    Label = mapping.ApiLabel,
                    Version = RegistryUtilities.GetInstalledProgramVersion(mapping.AppVersionLabel, registryService)
                });
            }

            return agents;
        }

        /// <summary>
        /// The mapping whose Security Center label equals the product name; else one that allows a match by product name
        /// and whose label the product name contains (case does not matter there).
        /// </summary>
        private SecurityAgentLabelMapping FindMapping(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                return null;
            }

            return securityAgents.Values.FirstOrDefault(mapping => mapping.IsExactProductNameMatch && mapping.SecurityCenterLabel == displayName)
                ?? securityAgents.Values.FirstOrDefault(mapping => !mapping.IsExactProductNameMatch
                    && displayName.IndexOf(mapping.SecurityCenterLabel, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
