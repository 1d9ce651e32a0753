namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// BitLocker support and state.
    /// </summary>
    public interface IEncryptionStateService
    {
        /// <summary>Whether this Windows offers BitLocker (its WMI provider is present).</summary>
        bool IsEncryptionSupported();

        /// <summary>Whether every fixed volume (the OS volume and fixed data volumes) is protected by BitLocker.</summary>
        bool IsEncryptionEnabled();
    }
}
