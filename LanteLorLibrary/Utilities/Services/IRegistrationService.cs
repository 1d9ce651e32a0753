namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// The crypto service's calls: the device's computer key per account (akey), a user key per (akey, ukey),
    /// and signatures with both.
    /// </summary>
    public interface IRegistrationService
    {
        /// <summary>
        /// Makes the user key pair for (akey, ukey), and the computer key pair for akey when there is none or when
        /// <paramref name="isComputerPublicKeyMissing"/> asks for it; returns the computer and the user public key.
        /// </summary>
        (string, string) Register(string akey, string ukey, string compkey, bool isComputerPublicKeyMissing);

        /// <summary>
        /// The computer public key of akey; throws when akey was never registered.
        /// </summary>
        string GetComputerKey(string akey);

        /// <summary>
        /// Signs the payload with the computer key of akey and the user key of (akey, ukey).
        /// </summary>
        PayloadSignatures SignPayload(string akey, string ukey, byte[] payload);

        /// <summary>
        /// Deletes the user key pair that <see cref="Register"/> made for (akey, ukey).
        /// </summary>
        bool CleanupRegistrationData(string akey, string ukey);
    }
}
