/*
 * Answers small questions about the host: whether the OS is 64-bit, whether a service has a
 * registry entry, and the OS caption via WMI. It also builds the sc.exe command lines that enable
 * or disable a service.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace LanteLorLibrary.Utilities.Services
{
    public class SystemService : ISystemService
    {
        public bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public bool IsServiceInstalled(string serviceName)
        {
            // A service counts as installed when its key exists under Services. A null key means
            // it is not installed.
            using (var service = Registry.LocalMachine.OpenSubKey($@"SYSTEM\CurrentControlSet\Services\{serviceName}"))
            {
                return service != null;
            }
        }

        public string RetrieveOperatingSystemCaption(IWmiService wmiService)
        {
            var operatingSystem = wmiService.Query(@"root\CIMV2", "SELECT Caption FROM Win32_OperatingSystem").FirstOrDefault();
            return operatingSystem?["Caption"] as string;
        }

        public string GetEnableServiceCommand(string serviceName)
        {
            // The commands are joined with &&, so the service is started only if sc config
            // succeeds. sc requires the space after "start=".
            return $"sc config \"{serviceName}\" start= auto && sc start \"{serviceName}\"";
        }

        public string GetDisableServiceCommand(string serviceName)
        {
            return $"sc config \"{serviceName}\" start= disabled && sc stop \"{serviceName}\"";
        }
    }
}
