using System.Threading.Tasks;

namespace LanteLorLibrary.Health
{
    /// <summary>
    /// Collects the device's health facts and names the app.
    /// </summary>
    public interface IHealthInformationService
    {
        string GetApplicationName();

        string GetApplicationVersion();

        /// <summary>
        /// Collects the health facts. <paramref name="checkForOsUpdates"/> searches for Windows updates afresh; otherwise
        /// the last search's answer is used (and a search is made only when there was none).
        /// </summary>
        Task<HealthCheckData> GetHealthCheckData(bool checkForOsUpdates, string desktopSessionKey);
    }
}
