using LanteLorLibrary.Enums;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// The app's own settings that a health report carries.
    /// </summary>
    public interface IConfigurationService
    {
        bool GetLaunchAtLogin();

        AutoUpdaterState GetAutoUpdaterState();
    }
}
