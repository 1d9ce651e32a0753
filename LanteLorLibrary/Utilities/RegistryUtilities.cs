using LanteLorLibrary.Remediation.RemediationEntities;
using LanteLorLibrary.Utilities.Services;
using Microsoft.Win32;
using System;
using System.Linq;

namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// Typed access to the facts and settings the app and the services keep in the registry.
    /// </summary>
    public static class RegistryUtilities
    {
        private const string CurrentVersionKeyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string SettingsKeyPath = @"SOFTWARE\Valnovan\LanteLor";
        private const string PolicyKeyPath = @"SOFTWARE\Policies\Valnovan\LanteLor";
        private const string FirewallPolicyKeyPath = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy";
        private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string PersonalizeKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        private const string VerboseLogging = "VerboseLogging";
        private const string DesktopSessionsDisabled = "DesktopSessionsDisabled";
        private static readonly string[] FirewallProfiles = { "DomainProfile", "StandardProfile", "PublicProfile" };

        /// <summary>
        /// Reads the Windows version from HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion, in the 64-bit view on a
        /// 64-bit Windows. Windows 10 and later record CurrentMajorVersionNumber and CurrentMinorVersionNumber; older
        /// Windows only the "major.minor" string CurrentVersion. A value that is missing counts as 0.
        /// </summary>
        public static IWindowsVersion GetWindowsVersion(ISystemService systemService, IRegistryService registryService)
        {
            var view = systemService.Is64BitOperatingSystem() ? RegistryView.Registry64 : RegistryView.Default;
            Func<string, object> read = name => registryService.GetValue(RegistryHive.LocalMachine, CurrentVersionKeyPath, name, view);

            var major = read("CurrentMajorVersionNumber") as int?;
            var minor = read("CurrentMinorVersionNumber") as int?;
            if (major == null)
            {
                Version.TryParse(read("CurrentVersion") as string ?? "", out var legacy);
                major = legacy?.Major;
                minor = legacy?.Minor;
            }

            int.TryParse(read("CurrentBuildNumber") as string, out var build);

            return new WindowsVersion(major ?? 0, minor ?? 0, build, read("UBR") as int? ?? 0,
                read("ProductName") as string ?? "Windows", read("DisplayVersion") as string ?? read("ReleaseId") as string);
        }

        // The app's settings: the user's own under HKCU\SOFTWARE\Valnovan\LanteLor; an administrator's policy under
        // HKLM\SOFTWARE\Policies\Valnovan\LanteLor wins over them. Flags are DWORDs, 0 meaning off.

        public static bool GetVerboseLoggingEnabled(IRegistryService registryService)
        {
            return GetSetting(VerboseLogging, registryService) ?? false;
        }

        public static void SetVerboseLoggingEnabled(bool enabled, IRegistryService registryService)
        {
            SetUserSetting(VerboseLogging, enabled, registryService);
        }

        public static bool IsVerboseLoggingSetByAdmin(IRegistryService registryService)
        {
            return GetFlag(RegistryHive.LocalMachine, PolicyKeyPath, VerboseLogging, registryService) != null;
        }

        /// <summary>Whether the app searches Windows Update's servers every two hours (OnlineWindowsUpdates, off by default).</summary>
        public static bool GetOnlineWindowsUpdatesEnabled(IRegistryService registryService)
        {
            return GetSetting("OnlineWindowsUpdates", registryService) ?? false;
        }

        /// <summary>Whether Windows shows its taskbar in the light theme (Personalize\SystemUsesLightTheme).</summary>
        public static bool IsLightThemeEnabled(IRegistryService registryService)
        {
            return GetFlag(RegistryHive.CurrentUser, PersonalizeKeyPath, "SystemUsesLightTheme", registryService) ?? false;
        }

        public static bool GetDesktopSessionsDisabled(IRegistryService registryService)
        {
            return GetSetting(DesktopSessionsDisabled, registryService) ?? false;
        }

        public static void SetDesktopSessionsDisabled(bool disabled, IRegistryService registryService)
        {
            SetUserSetting(DesktopSessionsDisabled, disabled, registryService);
        }

        /// <summary>The user may choose desktop sessions unless an administrator's policy has chosen for them.</summary>
        public static bool GetDesktopSessionsPreferenceVisible(IRegistryService registryService)
        {
            return GetFlag(RegistryHive.LocalMachine, PolicyKeyPath, DesktopSessionsDisabled, registryService) == null;
        }

        /// <summary>Whether the home page shows the entity (Show&lt;Entity&gt;, e.g. ShowFirewall; shown by default).</summary>
        public static bool IsHealthEntityVisible(RemediationEntity entity, IRegistryService registryService)
        {
            return GetSetting($"Show{entity}", registryService) ?? true;
        }

        public static bool IsPasswordCheckDisabled(IRegistryService registryService)
        {
            return GetSetting("PasswordCheckDisabled", registryService) ?? false;
        }

        /// <summary>The user's salt for hashing identifiers (Salt, a string); null when there is none.</summary>
        public static string GetSalt(IRegistryService registryService)
        {
            return registryService.GetValue(RegistryHive.CurrentUser, SettingsKeyPath, "Salt") as string;
        }

        public static void SetSalt(string salt, IRegistryService registryService)
        {
            registryService.SetValue(RegistryHive.CurrentUser, SettingsKeyPath, "Salt", salt, RegistryValueKind.String);
        }

        /// <summary>Whether Windows Firewall is on for the domain, private and public profiles (EnableFirewall of each).</summary>
        public static bool IsFirewallEnabled(IRegistryService registryService)
        {
            return FirewallProfiles.All(profile =>
                GetFlag(RegistryHive.LocalMachine, $@"{FirewallPolicyKeyPath}\{profile}", "EnableFirewall", registryService) == true);
        }

        /// <summary>The DisplayVersion of the installed program with this DisplayName (its Uninstall key); null when none is.</summary>
        public static string GetInstalledProgramVersion(string displayName, IRegistryService registryService)
        {
            return registryService.GetSubKeyNames(RegistryHive.LocalMachine, UninstallKeyPath)
                .Select(program => $@"{UninstallKeyPath}\{program}")
                .Where(program => displayName != null && registryService.GetValue(RegistryHive.LocalMachine, program, "DisplayName") as string == displayName)
                .Select(program => registryService.GetValue(RegistryHive.LocalMachine, program, "DisplayVersion") as string)
                .FirstOrDefault();
        }

        private static bool? GetSetting(string valueName, IRegistryService registryService)
        {
            return GetFlag(RegistryHive.LocalMachine, PolicyKeyPath, valueName, registryService)
                ?? GetFlag(RegistryHive.CurrentUser, SettingsKeyPath, valueName, registryService);
        }

        private static void SetUserSetting(string valueName, bool value, IRegistryService registryService)
        {
            registryService.SetValue(RegistryHive.CurrentUser, SettingsKeyPath, valueName, value ? 1 : 0, RegistryValueKind.DWord);
        }

        private static bool? GetFlag(RegistryHive hive, string keyPath, string valueName, IRegistryService registryService)
        {
            return registryService.GetValue(hive, keyPath, valueName) is int flag ? flag != 0 : (bool?)null;
        }
    }
}
