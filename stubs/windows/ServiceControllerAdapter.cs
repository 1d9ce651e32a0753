// Stand-in for the Windows service control manager (ServiceController.GetServices, which Mono does not implement):
// this machine has no Windows services, so the list is empty (in particular there is no Windows Installer service).
using System.ServiceProcess;

namespace LanteLorLibrary.Utilities
{
    public class ServiceControllerAdapter : IServiceController
    {
        public ServiceController[] GetServices()
        {
            return new ServiceController[0];
        }
    }
}
