using System.Runtime.Serialization;

namespace LanteLorLibrary.Health
{
    /// <summary>
    /// The body of a registration: the new public keys from the crypto service, the keys it was asked for, and a health check.
    /// </summary>
    [DataContract]
    public class RegistrationData
    {
        public RegistrationData(string txid, string generatedAkey, string generatedUkey, string compkey, string ukey, HealthCheckData healthCheckData)
        {
            this.TransactionId = txid;
            this.GeneratedAkey = generatedAkey;
            this.GeneratedUkey = generatedUkey;
            this.ComputerKey = compkey;
            this.UserKey = ukey;
            this.HealthCheckData = healthCheckData;
        }

        [DataMember(Name = "txid")]
        public string TransactionId { get; private set; }

        [DataMember(Name = "generated_akey")]
        public string GeneratedAkey { get; private set; }

        [DataMember(Name = "generated_ukey")]
        public string GeneratedUkey { get; private set; }

        [DataMember(Name = "compkey")]
        public string ComputerKey { get; private set; }

        [DataMember(Name = "ukey")]
        public string UserKey { get; private set; }

        [DataMember(Name = "health_data")]
        public HealthCheckData HealthCheckData { get; private set; }
    }
}
