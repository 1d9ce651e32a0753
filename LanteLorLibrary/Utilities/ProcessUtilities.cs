using LanteLorLibrary.Utilities.Services;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;

namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// Launching the app at login, through the user's Run key (HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion\Run, value LanteLor).
    /// </summary>
    public static class ProcessUtilities
    {
        private const string RunKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private const string RunValueName = "LanteLor";

        /// <summary>
        /// Registers the app's executable (the entry assembly, else the process's) to start at login, or removes it.
        /// </summary>
        public static void SetLaunchAtLogin(bool launchAtLogin, IRegistryService registryService, IProcessService processService)
        {
            if (!launchAtLogin)
            {
                registryService.DeleteValue(RegistryHive.CurrentUser, RunKeyPath, RunValueName);
                return;
            }

            var executable = Assembly.GetEntryAssembly()?.Location ?? Process.GetCurrentProcess().MainModule.FileName;
            registryService.SetValue(RegistryHive.CurrentUser, RunKeyPath, RunValueName, $"\"{executable}\"", RegistryValueKind.String);
        }

        public static bool GetLaunchAtLogin(IRegistryService registryService, IProcessService processService)
        {
            return !string.IsNullOrEmpty(registryService.GetValue(RegistryHive.CurrentUser, RunKeyPath, RunValueName) as string);
        }
    }
}
