using Common.Logging;
using LanteLorLibrary.Remediation.RemediationEntities;
using LanteLorLibrary.Utilities.Services;
using System.Collections.Generic;

namespace LanteLorLibrary.Remediation
{
    /// <summary>
    /// Opens the Windows settings page where the user can fix a health item.
    /// </summary>
    public class Remediator
    {
        private static readonly ILog logger = LogManager.GetLogger<Remediator>();

        private static readonly Dictionary<RemediationEntity, string> SettingsPages = new Dictionary<RemediationEntity, string>
        {
            { RemediationEntity.Updates, "ms-settings:windowsupdate" },
            { RemediationEntity.WindowsVersion, "ms-settings:windowsupdate" },
            { RemediationEntity.Password, "ms-settings:signinoptions" },
            { RemediationEntity.Encryption, "ms-settings:deviceencryption" },
            { RemediationEntity.Firewall, "windowsdefender://network/" },
            { RemediationEntity.SecurityAgents, "windowsdefender://threat/" }
        };

        private readonly IProcessService processService;

        public Remediator(IProcessService processService)
        {
            this.processService = processService;
        }

        /// <summary>
        /// Opens the settings page for the entity. Returns false when the user cannot fix the entity from Windows settings.
        /// </summary>
        public bool RemediateEntity(RemediationEntity entity)
        {
            if (!SettingsPages.TryGetValue(entity, out var settingsPage))
            {
                logger.Info($"No settings page remediates {entity}");
                return false;
            }

            logger.Debug($"Opening {settingsPage} to remediate {entity}");
            processService.OpenWebpageUsingUrl(settingsPage);
            return true;
        }
    }
}
