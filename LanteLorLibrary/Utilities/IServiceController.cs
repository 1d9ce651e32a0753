using System.ServiceProcess;

namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// The service control manager's list of installed services.
    /// </summary>
    public interface IServiceController
    {
        ServiceController[] GetServices();
    }
}
