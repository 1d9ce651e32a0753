/*
 * Searches for pending Windows updates on a worker thread and remembers whether none were found,
 * for later readers.
 */
using Common.Logging;
using System;
using System.Threading.Tasks;

namespace LanteLorLibrary.Update
{
    public class UpdateService : IUpdateService
    {
        private static readonly ILog logger = LogManager.GetLogger<UpdateService>();
        private readonly UpdateApi updateApi;

        public UpdateService(UpdateApi updateApi)
        {
            this.updateApi = updateApi;
        }

        /// <summary>
        /// Null until a search succeeds; a failed search logs and leaves the previous answer in
        /// place.
        /// </summary>
        public bool? IsOperatingSystemUpToDate { get; private set; }

        public async Task CheckForUpdates(bool online)
        {
            try
            {
                var pendingUpdates = await Task.Run(() => updateApi.SearchPendingUpdates(online));
                logger.Info($"{pendingUpdates.Count} pending Windows updates found ({(online ? "online" : "offline")} search)");
                // Zero pending updates means up to date; three found sets false.
                IsOperatingSystemUpToDate = pendingUpdates.Count == 0;
            }
            catch (Exception e)
            {
                logger.Error("Searching for Windows updates failed", e);
            }
        }
    }
}
