using System;
using System.Collections.Generic;
using System.Linq;

namespace LanteLorLibrary.Remediation.RemediationEntities
{
    /// <summary>
    /// One health or remediation item. Its name is the key into healthstatus.resources.json and the localisation keys.
    /// </summary>
    public enum RemediationEntity
    {
        Unknown,
        Updates,
        Password,
        Encryption,
        EncryptionUnsupported,
        Firewall,
        SecurityAgents,
        WindowsVersion
    }

    /// <summary>
    /// Maps remediation entities to the strings the vendor's service and the resource files use, and to their images.
    /// </summary>
    public static class RemediationEntities
    {
        private static readonly Dictionary<RemediationEntity, string> EntityStrings = new Dictionary<RemediationEntity, string>
        {
            { RemediationEntity.Unknown, "unknown" },
            { RemediationEntity.Updates, "updates" },
            { RemediationEntity.Password, "password" },
            { RemediationEntity.Encryption, "encryption" },
            { RemediationEntity.EncryptionUnsupported, "encryption_unsupported" },
            { RemediationEntity.Firewall, "firewall" },
            { RemediationEntity.SecurityAgents, "security_agents" },
            { RemediationEntity.WindowsVersion, "windows_version" }
        };

        /// <summary>
        /// The entity a string names (case does not matter); <see cref="RemediationEntity.Unknown"/> for any other string.
        /// </summary>
        public static RemediationEntity EntityFromString(string entityString)
        {
            return EntityStrings
                .Where(pair => string.Equals(pair.Value, entityString?.Trim(), StringComparison.OrdinalIgnoreCase))
                .Select(pair => pair.Key)
                .FirstOrDefault();
        }

        public static string EntityToString(RemediationEntity entity)
        {
            return EntityStrings.TryGetValue(entity, out var entityString) ? entityString : EntityStrings[RemediationEntity.Unknown];
        }

        /// <summary>
        /// The key of the entity's image in the app's SvgAssets dictionary, e.g. "valnovan_firewallDrawingImage".
        /// </summary>
        public static string ResourceKeyForEntity(RemediationEntity entity)
        {
            return $"valnovan_{EntityToString(entity)}DrawingImage";
        }
    }
}
