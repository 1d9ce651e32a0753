using System.Threading.Tasks;

namespace LanteLorLibrary.Update
{
    /// <summary>
    /// Whether Windows is up to date.
    /// </summary>
    public interface IUpdateService
    {
        /// <summary>
        /// The answer of the last search for pending updates; null until one has succeeded.
        /// </summary>
        bool? IsOperatingSystemUpToDate { get; }

        /// <summary>
        /// Searches for pending updates (online: on Windows Update's servers) and keeps the answer.
        /// </summary>
        Task CheckForUpdates(bool online);
    }
}
