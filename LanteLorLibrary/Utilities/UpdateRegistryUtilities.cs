using LanteLorLibrary.Utilities.Services;
using Microsoft.Win32;

namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// The auto updater's settings under HKLM\SOFTWARE\Valnovan\LanteLor\AutoUpdater.
    /// </summary>
    public static class UpdateRegistryUtilities
    {
        private const string AutoUpdaterKeyPath = @"SOFTWARE\Valnovan\LanteLor\AutoUpdater";
        private const string NotifyOfUpdateValueName = "ShouldNotifyOfUpdate";

        /// <summary>
        /// True when an installed update asked for the user to be told about it and the app has not been told yet.
        /// </summary>
        public static bool ShouldNotifyOfUpdate(IRegistryService registryService)
        {
            var flag = registryService.GetValue(RegistryHive.LocalMachine, AutoUpdaterKeyPath, NotifyOfUpdateValueName);
            return flag is int value && value != 0;
        }

        /// <summary>
        /// The updater's switch, ShouldAutomaticallyUpdate; on unless it is 0.
        /// </summary>
        public static bool ShouldAutomaticallyUpdate(IRegistryService registryService)
        {
            return !(registryService.GetValue(RegistryHive.LocalMachine, AutoUpdaterKeyPath, "ShouldAutomaticallyUpdate") is int value && value == 0);
        }

        public static void SetUpdateNotificationFlag(bool shouldNotify, IRegistryService registryService)
        {
            registryService.SetValue(RegistryHive.LocalMachine, AutoUpdaterKeyPath, NotifyOfUpdateValueName,
                shouldNotify ? 1 : 0, RegistryValueKind.DWord);
        }

        /// <summary>
        /// The reg.exe command that sets a DWORD value, for running elevated through cmd.exe.
        /// </summary>
        public static string GetSetRegistryValueCommand(string keyPath, string valueName, string value)
        {
            return $"reg add \"{keyPath}\" /v \"{valueName}\" /t REG_DWORD /d {value} /f";
        }
    }
}
