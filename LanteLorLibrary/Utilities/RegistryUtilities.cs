using LanteLorLibrary.Utilities.Services;
using Microsoft.Win32;
using System;

namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// Typed access to the facts and settings the app and the services keep in the registry.
    /// </summary>
    public static class RegistryUtilities
    {
        private const string CurrentVersionKeyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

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
    }
}
