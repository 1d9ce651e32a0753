/*
 * Builds a lookup from entity name and HealthStatus to localized status text. LoadFromResource
 * reads a JSON resource into the RemediationEntityList contract types. ConvertToStatusTextDict
 * then turns each listed status name into a localization key and resolves it. RetrieveStatusText
 * answers queries and falls back to an empty string. LoadFromResource has to run before
 * RetrieveStatusText, because the dictionary is null until then.
 */
using Common.Logging;
using LanteLor.Resources;
using LanteLorLibrary.Enums;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace LanteLor.Models
{
    public class HealthStatusResources
    {
        private static readonly ILog logger = LogManager.GetLogger<HealthStatusResources>();

        /// <summary>
        /// The outer key is the entity name as written in the JSON; the inner key is the parsed
        /// status.
        /// </summary>
        public Dictionary<string, Dictionary<HealthStatus, string>> HealthStatusTextDict;

        public void LoadFromResource(Uri resource, IFileService fileService, ISerializeService serializeService)
        {
            // The resource bytes are read and deserialized in one step, and the result replaces
            // any earlier dictionary.
            var remediationEntityList = serializeService.ReadObjectFromBytes<RemediationEntityList>(fileService.LoadResourceFromApplication(resource));
            HealthStatusTextDict = ConvertToStatusTextDict(remediationEntityList);
        }

        public Dictionary<string, Dictionary<HealthStatus, string>> ConvertToStatusTextDict(RemediationEntityList statusTextResources)
        {
            Dictionary<string, Dictionary<HealthStatus, string>> consolidatedStatusText = new Dictionary<string, Dictionary<HealthStatus, string>>();
            // A null result, a missing list and an empty list all end in the same
            // ArgumentException.
            if (statusTextResources == null || statusTextResources.RemediationEntities == null || !statusTextResources.RemediationEntities.Any())
            {
                throw new System.ArgumentException("Unable to correctly read healthstatus.resources.json file");
            }

            foreach (RemediationEntityToStatus remediationEntityToStatus in statusTextResources.RemediationEntities)
            {
                string remediationEntityName = remediationEntityToStatus.RemediationEntityName;
                Dictionary<HealthStatus, string> healthStatusResourceDescription = new Dictionary<HealthStatus, string>();
                foreach (StatusTextEntity statusTextEntity in remediationEntityToStatus.StatusTextValues)
                {
                    HealthStatus healthStatus;
                    // Enum.TryParse is case-sensitive here, so the JSON names must match the enum
                    // members exactly; an unknown name aborts the whole load.
                    if (!Enum.TryParse<HealthStatus>(statusTextEntity.HealthStatusName, out healthStatus))
                    {
                        throw new System.ArgumentException("Unable to parse health status " + statusTextEntity.HealthStatusName + " into enum value");
                    }
                    string healthStatusDescriptionKey = CreateHealthStatusDescriptionKey(remediationEntityToStatus.RemediationEntityName, healthStatus);
                    string healthStatusDescription = LocalizationResources.ResourceManager.GetString(healthStatusDescriptionKey);
                    // A missing translation is only logged. The null or empty text is still stored
                    // and is later read back as an empty string.
                    if (string.IsNullOrEmpty(healthStatusDescription))
                    {
                        logger.Error("The healthstatus value is not present for the key:" + healthStatusDescriptionKey + " in LocalizationResources file");
                    }
                    // Add throws if a status is listed twice for one entity, and the outer Add
                    // below throws on a repeated entity name.
                    healthStatusResourceDescription.Add(healthStatus, healthStatusDescription);
                }
                consolidatedStatusText.Add(remediationEntityName, healthStatusResourceDescription);
            }
            return consolidatedStatusText;
        }

        private string CreateHealthStatusDescriptionKey(string remediationEntityName, HealthStatus healthStatus) {
            // For an entity named "Firewall" and status Critical the key is
            // "HealthStatus_FirewallCritical", with no separator between name and status.
            return "HealthStatus_" + remediationEntityName + healthStatus.ToString();
        }

        public string RetrieveStatusText(string remediationEntity, HealthStatus status)
        {
            // An unknown entity leaves statusTextDict null, which takes the empty-string branch.
            HealthStatusTextDict.TryGetValue(remediationEntity, out var statusTextDict);
            if (statusTextDict == null || !statusTextDict.ContainsKey(status))
            {
                return string.Empty;
            } else
            {
                return statusTextDict[status] ?? string.Empty;
            }
        }
    }

    [DataContract]
    public class RemediationEntityList
    {
        [DataMember(Name = "remediation_entities")]
        public List<RemediationEntityToStatus> RemediationEntities;
    }

    [DataContract]
    public class RemediationEntityToStatus
    {
        [DataMember(Name = "remediation_entity_name")]
        public string RemediationEntityName;

        [DataMember(Name = "status_text_values")]
        public List<StatusTextEntity> StatusTextValues;
    }

    [DataContract]
    public class StatusTextEntity
    {
        [DataMember(Name = "health_status_name")]
        public string HealthStatusName;
    }
}
