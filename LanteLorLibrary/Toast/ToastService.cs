using Common.Logging;
using LanteLorLibrary.Utilities.Services;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace LanteLorLibrary.Toast
{
    /// <summary>
    /// Builds toasts from the generic toast template and shows them through the toast wrapper.
    /// </summary>
    public class ToastService : IToastService
    {
        private static readonly ILog logger = LogManager.GetLogger<ToastService>();
        private const string UpdateGroup = "UpdateGroup";
        private const string UpdateTag = "UpdateNotificationTag";
        private readonly IToastNotificationWrapper toastNotificationWrapper;

        public ToastService(IToastNotificationWrapper toastNotificationWrapper, IProcessService processService)
        {
            this.toastNotificationWrapper = toastNotificationWrapper;
        }

        public Task<bool> GenerateUpdateNotificationToast(string title, string caption, string launchArguments)
        {
            return Task.FromResult(this.ToastGenericRequest(UpdateGroup, UpdateTag, title, caption, launchArguments));
        }

        /// <summary>
        /// Shows a toast with a title and a body.
        /// </summary>
        /// <param name="launchArguments">handed back to the app when the toast is clicked, or null</param>
        /// <returns>whether the toast was shown</returns>
        public bool ToastGenericRequest(string group, string tag, string title, string body, string launchArguments)
        {
            var toast = new XElement("toast",
                new XElement("visual",
                    new XElement("binding",
                        new XAttribute("template", "ToastGeneric"),
                        new XElement("text", title),
                        new XElement("text", body))));
            toast.SetAttributeValue("launch", launchArguments);

            var shown = this.toastNotificationWrapper.Show(toast.ToString(SaveOptions.DisableFormatting), group, tag);
            if (!shown)
            {
                logger.Warn($"toast {group}/{tag} was not shown");
            }
            return shown;
        }
    }
}
