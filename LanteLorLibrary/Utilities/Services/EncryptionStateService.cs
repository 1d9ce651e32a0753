/*
 * Answers BitLocker questions by querying the volume encryption namespace of WMI through a
 * WmiService made in the constructor.
 */
using Common.Logging;
using System;
using System.Linq;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Reads BitLocker's state through WMI (Win32_EncryptableVolume).
    /// </summary>
    public class EncryptionStateService : IEncryptionStateService
    {
        private const string VolumeEncryptionNamespace = @"root\cimv2\Security\MicrosoftVolumeEncryption";
        private const int RemovableVolumeType = 2;
        private const int ProtectionOn = 1;
        private static readonly ILog logger = LogManager.GetLogger<EncryptionStateService>();
        private readonly IWmiService wmiService;

        public EncryptionStateService()
        {
            this.wmiService = new WmiService();
        }

        public bool IsEncryptionSupported()
        {
            // Support is judged only by whether the query runs, and any exception is logged and
            // means unsupported.
            try
            {
                wmiService.Query(VolumeEncryptionNamespace, "SELECT DriveLetter FROM Win32_EncryptableVolume");
                return true;
            }
            catch (Exception e)
            {
                logger.Info($"BitLocker is not available: {e.Message}");
                return false;
            }
        }

        public bool IsEncryptionEnabled()
        {
            // Volumes whose VolumeType is 2 are left out, while a volume with no VolumeType counts
            // as type 0 and is kept.
            var fixedVolumes = wmiService
                .Query(VolumeEncryptionNamespace, "SELECT DriveLetter, VolumeType, ProtectionStatus FROM Win32_EncryptableVolume")
                .Where(volume => Convert.ToInt32(volume.TryGetValue("VolumeType", out var type) ? type : 0) != RemovableVolumeType)
                .ToList();
            // With no volumes left the answer is false; otherwise every remaining volume must
            // report ProtectionStatus 1, and a volume without that value fails.
            return fixedVolumes.Count > 0
                && fixedVolumes.All(volume => volume.TryGetValue("ProtectionStatus", out var status) && Convert.ToInt32(status) == ProtectionOn);
        }
    }
}
