using LanteLorLibrary.Utilities.Services;
using System.Runtime.Serialization;

namespace LanteLorLibrary.Health
{
    /// <summary>
    /// The envelope of a signed payload posted to the vendor's service.
    /// </summary>
    [DataContract]
    public class SecureHealthPayload
    {
        [DataMember(Name = "payload")]
        public SecurePayload Payload { get; set; }
    }

    /// <summary>
    /// A base64 body and the signatures the crypto service made over its bytes.
    /// </summary>
    [DataContract]
    public class SecurePayload
    {
        public SecurePayload(string base64Payload, PayloadSignatures signatures)
        {
            this.Payload = base64Payload;
            this.Signatures = signatures;
        }

        [DataMember(Name = "payload")]
        public string Payload { get; private set; }

        [DataMember(Name = "signatures")]
        public PayloadSignatures Signatures { get; private set; }
    }
}
