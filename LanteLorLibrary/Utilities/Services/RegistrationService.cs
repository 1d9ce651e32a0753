/*
 * Creates, loads and uses the device's TPM keys for a caller identified by akey and ukey. The
 * computer key is stored under (akey, null) and each user key under (akey, ukey). Each method that
 * uses the TPM first checks that a TPM is present, then loads key blobs from key storage and hands
 * them to the TPM service to get public keys or signatures. Register keeps an existing computer
 * key unless it is absent or flagged missing, and always makes a new user key. Cleanup deletes
 * only the user key and does not check for a TPM.
 */
using System;
using System.Collections.Generic;
using Common.Logging;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Keeps the device's keys: key pairs are made and used by the TPM, their blobs are kept by the key storage.
    /// </summary>
    public class RegistrationService : IRegistrationService
    {
        private static readonly ILog logger = LogManager.GetLogger<RegistrationService>();
        private readonly ITpmConnector tpmConnector;
        private readonly ITpmService tpmService;
        private readonly IKeyStorageService keyStorageService;

        public RegistrationService(ITpmConnector tpmConnector, ITpmService tpmService, IKeyStorageService keyStorageService)
        {
            this.tpmConnector = tpmConnector;
            this.tpmService = tpmService;
            this.keyStorageService = keyStorageService;
        }

        public (string, string) Register(string akey, string ukey, string compkey, bool isComputerPublicKeyMissing)
        {
            EnsureTpmIsPresent();
            var computerKey = keyStorageService.LoadKey(akey, null);
            // A new computer key replaces the stored one when none is stored or when the caller
            // reports its public key missing. Otherwise the stored blob is reused and the user key
            // is made alongside it.
            if (computerKey == null || isComputerPublicKeyMissing)
            {
                logger.Info($"Making the computer key for {akey}");
                computerKey = tpmService.CreateKey();
                keyStorageService.StoreKey(akey, null, computerKey);
            }
            logger.Info($"Making the user key for {akey}:{ukey}");
            var userKey = tpmService.CreateKey();
            keyStorageService.StoreKey(akey, ukey, userKey);
            return (tpmService.GetPublicKey(computerKey), tpmService.GetPublicKey(userKey));
        }

        public string GetComputerKey(string akey)
        {
            EnsureTpmIsPresent();
            return tpmService.GetPublicKey(LoadRegisteredKey(akey, null));
        }

        public PayloadSignatures SignPayload(string akey, string ukey, byte[] payload)
        {
            EnsureTpmIsPresent();
            var computerSignature = tpmService.Sign(LoadRegisteredKey(akey, null), payload);
            var userSignature = tpmService.Sign(LoadRegisteredKey(akey, ukey), payload);
            return new PayloadSignatures(Convert.ToBase64String(computerSignature), Convert.ToBase64String(userSignature));
        }

        public bool CleanupRegistrationData(string akey, string ukey)
        {
            logger.Info($"Deleting the user key for {akey}:{ukey}");
            return keyStorageService.DeleteKey(akey, ukey);
        }

        private void EnsureTpmIsPresent()
        {
            if (!tpmConnector.IsTpmPresent())
            {
                throw new InvalidOperationException("No TPM is available");
            }
        }

        private byte[] LoadRegisteredKey(string akey, string ukey)
        {
            var key = keyStorageService.LoadKey(akey, ukey);
            if (key == null)
            {
                // A null ukey marks a computer-key lookup, matching the (akey, null) slot that
                // Register writes.
                throw new KeyNotFoundException(ukey == null ? $"No computer key is registered for {akey}"
                    : $"No user key is registered for {akey}:{ukey}");
            }
            return key;
        }
    }
}
