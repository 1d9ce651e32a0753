// Stand-in for the Windows Update Agent (WUApiLib IUpdateSession / IUpdateSearcher): the pending updates are the
// "pendingUpdates" listed in the host file.
using LanteLorLibrary.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace LanteLorLibrary.Update
{
    /// <summary>
    /// Searches for software updates that are applicable to this device and not installed.
    /// </summary>
    public class UpdateApi
    {
        /// <summary>
        /// The titles of the pending updates. <paramref name="online"/> asks Windows Update's servers rather than
        /// the result of the last scan kept on the device.
        /// </summary>
        public IList<string> SearchPendingUpdates(bool online)
        {
            return WindowsHost.Items(WindowsHost.Member(WindowsHost.Read(), "pendingUpdates"))
                .Select(update => WindowsHost.Value(WindowsHost.Member(update, "title")) as string)
                .ToList();
        }
    }
}
