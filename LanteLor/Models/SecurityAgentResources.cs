/*
 * Reads security-agent label mappings from a JSON resource and flattens them into a dictionary
 * keyed by each agent's security center label. The serialized SecurityAgentMapping and
 * AgentLabelMappings types only give the JSON its shape. Callers get SecurityAgentLabelMapping
 * objects, not an instance of this class.
 */
using LanteLorLibrary.Configuration;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LanteLor.Models
{
    [DataContract]
    public class SecurityAgentResources
    {
        [DataMember(Name = "securityAgents")]
        public List<SecurityAgentMapping> SecurityAgents { get; set; }

        public static Dictionary<string, SecurityAgentLabelMapping> LoadFromResource(Uri resource, IFileService fileService, ISerializeService serializeService)
        {
            return LoadFromBytes(fileService.LoadResourceFromApplication(resource), serializeService);
        }

        public static Dictionary<string, SecurityAgentLabelMapping> LoadFromBytes(byte[] jsonBytes, ISerializeService serializeService)
        {
            return PostProcessInstructions(serializeService.ReadObjectFromBytes<SecurityAgentResources>(jsonBytes));
        }

        /// <summary>
        /// Builds one SecurityAgentLabelMapping per agent from its API label, security center
        /// label, version label and exact-match flag, passed in that constructor order.
        /// </summary>
        private static Dictionary<string, SecurityAgentLabelMapping> PostProcessInstructions(SecurityAgentResources resources)
        {
            var securityAgentMappings = new Dictionary<string, SecurityAgentLabelMapping>();
            resources.SecurityAgents.ForEach(securityAgent =>
            {
                SecurityAgentLabelMapping labelMapping = new SecurityAgentLabelMapping(
                    securityAgent.LabelMappings.ApiLabel,
                    securityAgent.SecurityCenterLabel,
                    securityAgent.LabelMappings.AppVersionLabel,
                    securityAgent.LabelMappings.IsExactProductNameMatch
                    );

                // Add throws if two agents share a security center label, so labels must be unique
                // in the file.
                securityAgentMappings.Add(securityAgent.SecurityCenterLabel, labelMapping);
            });
            return securityAgentMappings;
        }
    }

    [DataContract]
    public class SecurityAgentMapping
    {
        [DataMember(Name = "securityCenterLabel")]
        public string SecurityCenterLabel { get; set; }

        [DataMember(Name = "labelMappings")]
        public AgentLabelMappings LabelMappings { get; set; }
    }

    [DataContract]
    public class AgentLabelMappings
    {
        [DataMember(Name = "apiLabel")]
        public string ApiLabel { get; set; }

        [DataMember(Name = "appVersionLabel")]
        public string AppVersionLabel { get; set; }

        [DataMember(Name = "isExactProductNameMatch")]
        public bool IsExactProductNameMatch { get; set; }
    }
}
