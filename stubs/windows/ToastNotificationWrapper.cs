// Stands in for: Windows toast notifications (ToastNotificationManager.CreateToastNotifier().Show).
// There is no notification centre here: the toast is written to the log and reported shown.
using Common.Logging;

namespace LanteLorLibrary.Toast
{
    public class ToastNotificationWrapper : IToastNotificationWrapper
    {
        private static readonly ILog logger = LogManager.GetLogger<ToastNotificationWrapper>();

        public bool Show(string toastXml, string group, string tag)
        {
            logger.Info($"toast {group}/{tag}: {toastXml}");
            return true;
        }
    }
}
