namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Facts about the operating system, and commands for its services.
    /// </summary>
    public interface ISystemService
    {
        bool Is64BitOperatingSystem();

        /// <summary>Whether the Windows service is installed (it has a key under HKLM\SYSTEM\CurrentControlSet\Services).</summary>
        bool IsServiceInstalled(string serviceName);

        /// <summary>The caption of the operating system, such as "Microsoft Windows 10 Pro", from WMI.</summary>
        string RetrieveOperatingSystemCaption(IWmiService wmiService);

        /// <summary>The sc.exe command that sets the service to start automatically and starts it.</summary>
        string GetEnableServiceCommand(string serviceName);

        /// <summary>The sc.exe command that disables the service and stops it.</summary>
        string GetDisableServiceCommand(string serviceName);
    }
}
