using System.Threading.Tasks;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// The app's client of the crypto service, which keeps the device's keys.
    /// </summary>
    public interface IRpcClientService
    {
        /// <summary>
        /// Makes the user key pair for (akey, ukey), and the computer key pair for akey when it is missing or asked for;
        /// returns the computer and the user public key.
        /// </summary>
        Task<(string, string)> Register(string akey, string ukey, string compkey, bool isComputerPublicKeyMissing);

        Task<string> GetComputerKey(string akey);

        Task<PayloadSignatures> SignPayload(string akey, string ukey, byte[] payload);

        Task<bool> CleanupRegistrationData(string akey, string ukey);
    }
}
