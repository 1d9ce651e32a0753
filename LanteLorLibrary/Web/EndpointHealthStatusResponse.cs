using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LanteLorLibrary.Web
{
    /// <summary>
    /// The vendor's answer to a status request: what fails on this device and what to tell the user about it.
    /// </summary>
    [DataContract]
    public class EndpointHealthStatusResponse
    {
        [DataMember(Name = "status")]
        public EndpointHealthStatus Status { get; set; }
    }

    [DataContract]
    public class EndpointHealthStatus
    {
        /// <summary>The failing remediation entities, as RemediationEntities strings.</summary>
        [DataMember(Name = "failures")]
        public List<string> Failures { get; set; }

        [DataMember(Name = "helpdesk_message")]
        public string HelpdeskMessage { get; set; }

        [DataMember(Name = "required_version")]
        public string RequiredVersion { get; set; }

        /// <summary>A message per remediation entity string.</summary>
        [DataMember(Name = "remediation_messages")]
        public Dictionary<string, string> RemediationMessages { get; set; }
    }
}
