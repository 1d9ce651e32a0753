using LanteLorLibrary.Enums;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// The state of the automatic updater.
    /// </summary>
    public interface IAutoUpdaterStateService
    {
        AutoUpdaterState GetAutoUpdaterState();
    }
}
