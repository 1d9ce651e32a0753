/*
 * Display model for one health-check row. The constructor derives the entity's display string and
 * image key, fixes the image size at 32 by 32, and pulls the Ok and Critical status texts from
 * HealthStatusResources. ItemText then follows whichever HealthStatus is current. Passing a
 * callback makes ExternalRemediation true.
 */
using LanteLor.State;
using LanteLor.State.Actions;
using LanteLorLibrary.Enums;
using LanteLorLibrary.Remediation.RemediationEntities;
using Redux;
using System;
using System.Collections.Generic;

namespace LanteLor.Models
{
    public class HealthCheckItemModel
    {
        public RemediationEntity RemediationEntity { get; private set; }
        public string RemediationEntityString { get; private set; }
        public string ImageKey { get; private set; }
        public int ImageWidth { get; private set; }
        public int ImageHeight { get; private set; }
        /// <summary>
        /// Evaluated on each read, so changing HealthStatus switches the text without rebuilding
        /// the model.
        /// </summary>
        public string ItemText => StatusText[HealthStatus];
        public HealthStatus HealthStatus { get; internal set; }
        /// <summary>
        /// Any status other than Ok counts as needing remediation.
        /// </summary>
        public bool NeedsRemediation => HealthStatus != HealthStatus.Ok;
        private Dictionary<HealthStatus, string> StatusText;
        public bool ExternalRemediation => ExternalRemediationCallback != null;
        public Action ExternalRemediationCallback;

        public HealthCheckItemModel(RemediationEntity entity, HealthStatusResources healthStatusResources,
            HealthStatus healthStatus = HealthStatus.Ok, Action externalRemediationCallback = null)
        {
            RemediationEntity = entity;
            RemediationEntityString = RemediationEntities.EntityToString(RemediationEntity);
            HealthStatus = healthStatus;
            ImageKey = RemediationEntities.ResourceKeyForEntity(RemediationEntity);
            // Seeded with empty strings so both keys exist before SetPropertiesFromEntity
            // overwrites them.
            StatusText = new Dictionary<HealthStatus, string>
            {
                { HealthStatus.Ok, "" },
                { HealthStatus.Critical, "" }
            };
            ExternalRemediationCallback = externalRemediationCallback;
            // Runs last because it writes into StatusText, which must already exist.
            SetPropertiesFromEntity(RemediationEntity, healthStatusResources);
        }

        private void SetPropertiesFromEntity(RemediationEntity entity, HealthStatusResources healthStatusResources)
        {
            ImageWidth = 32;
            ImageHeight = 32;
            // The lookup key is the entity's ToString name, not RemediationEntityString.
            var entityName = entity.ToString();
            StatusText[HealthStatus.Ok] = healthStatusResources.RetrieveStatusText(entityName, HealthStatus.Ok);
            StatusText[HealthStatus.Critical] = healthStatusResources.RetrieveStatusText(entityName, HealthStatus.Critical);
        }
    }
}
