/*
 * Redux action carrying the failed remediation entities, helpdesk text, a required version and
 * per-entity messages; the constructor stores each argument as given, with no copying or null
 * checks.
 */
using LanteLorLibrary.Remediation.RemediationEntities;
using Redux;
using System.Collections.Generic;

namespace LanteLor.State.Actions
{
    public class ActionRequiredAction : IAction
    {
        public IList<RemediationEntity> Failures { get; private set; }
        public string HelpdeskText { get; private set; }
        public string RequiredVersion { get; private set; }
        /// <summary>
        /// Keyed by RemediationEntity, so lookups rely on that type's equality.
        /// </summary>
        public Dictionary<RemediationEntity, string> RemediationMessages { get; private set; }

        public ActionRequiredAction(IList<RemediationEntity> failures, string helpdeskText, string requiredVersion, Dictionary<RemediationEntity, string> remediationMessages)
        {
            Failures = failures;
            HelpdeskText = helpdeskText;
            RequiredVersion = requiredVersion;
            RemediationMessages = remediationMessages;
        }
    }
}
