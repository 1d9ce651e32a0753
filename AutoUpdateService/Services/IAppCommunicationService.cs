/*
 * Asynchronous requests sent to the running app, each returning a success flag.
 */
using System.Threading.Tasks;

namespace AutoUpdateService.Services
{
    public interface IAppCommunicationService
    {
        Task<bool> CloseDeviceHealthApp();

        Task<bool> TriggerUpdateNotification();
    }
}
