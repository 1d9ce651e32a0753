using System;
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
    /// Maps remediation entities to the strings the vendor's service and the resource files use (the entity's name),
    /// and to their images.
    /// </summary>
    public static class RemediationEntities
    {
        /// <summary>
        /// The entity a string names (case does not matter); <see cref="RemediationEntity.Unknown"/> for any other string.
        /// </summary>
        public static RemediationEntity EntityFromString(string entityString)
        {
            return Enum.GetValues(typeof(RemediationEntity)).Cast<RemediationEntity>()
                .FirstOrDefault(entity => string.Equals(entity.ToString(), entityString?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public static string EntityToString(RemediationEntity entity)
        {
            return entity.ToString();
        }

        /// <summary>
        /// The key of the entity's image in the app's SvgAssets dictionary, e.g. "valnovan_icon_firewallDrawingImage".
        /// </summary>
        public static string ResourceKeyForEntity(RemediationEntity entity)
        {
            return $"valnovan_icon_{entity.ToString().ToLowerInvariant()}DrawingImage";
        }
    }
}
