using System.Runtime.Serialization;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// The signatures of one payload by the computer key and by the user key (base64, RSA PKCS#1 v1.5 over SHA-256).
    /// </summary>
    [DataContract]
    public class PayloadSignatures
    {
        public PayloadSignatures(string computerSignature, string userSignature)
        {
            ComputerSignature = computerSignature;
            UserSignature = userSignature;
        }

        [DataMember(Name = "compkey_signature")]
        public string ComputerSignature { get; private set; }

        [DataMember(Name = "ukey_signature")]
        public string UserSignature { get; private set; }
    }
}
