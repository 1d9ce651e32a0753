using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LanteLorLibrary.Web
{
    /// <summary>
    /// The JSON body of the local Valnovan Connect service's status endpoint.
    /// </summary>
    [DataContract]
    public class ValnovanConnectStatusResponse
    {
        [DataMember(Name = "registered_scopes")]
        public List<string> RegisteredScopes { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }
    }
}
