using System.Runtime.Serialization;

namespace LanteLorLibrary.Communication.Rpc
{
    /// <summary>
    /// A call of the app to the crypto service: the name of an <c>IRegistrationService</c> method and its arguments.
    /// </summary>
    [DataContract]
    public class RpcRequest
    {
        [DataMember(Name = "method")]
        public string Method { get; set; }

        [DataMember(Name = "akey")]
        public string Akey { get; set; }

        [DataMember(Name = "ukey")]
        public string Ukey { get; set; }

        [DataMember(Name = "compkey")]
        public string Compkey { get; set; }

        [DataMember(Name = "is_computer_public_key_missing")]
        public bool IsComputerPublicKeyMissing { get; set; }

        /// <summary>
        /// The bytes to sign, base64.
        /// </summary>
        [DataMember(Name = "payload")]
        public string Payload { get; set; }
    }
}
