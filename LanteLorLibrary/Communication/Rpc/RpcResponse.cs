using System.Runtime.Serialization;
using LanteLorLibrary.Utilities.Services;

namespace LanteLorLibrary.Communication.Rpc
{
    /// <summary>
    /// The crypto service's answer to one <see cref="RpcRequest"/>: either the results of the call or an error.
    /// </summary>
    [DataContract]
    public class RpcResponse
    {
        [DataMember(Name = "error")]
        public string Error { get; set; }

        [DataMember(Name = "computer_public_key")]
        public string ComputerPublicKey { get; set; }

        [DataMember(Name = "user_public_key")]
        public string UserPublicKey { get; set; }

        [DataMember(Name = "signatures")]
        public PayloadSignatures Signatures { get; set; }

        [DataMember(Name = "result")]
        public bool Result { get; set; }
    }
}
