using System.Threading.Tasks;

namespace LanteLorLibrary.Toast
{
    /// <summary>
    /// Shows the app's toast notifications.
    /// </summary>
    public interface IToastService
    {
        /// <param name="launchArguments">handed back to the app when the toast is clicked, or null</param>
        /// <returns>whether the toast was shown</returns>
        Task<bool> GenerateUpdateNotificationToast(string title, string caption, string launchArguments);
    }
}
