using System.Threading.Tasks;

namespace LanteLor.Apps
{
    public interface IApplication
    {
        /// <summary>
        /// Exit status for the process; this contract fixes no value range.
        /// </summary>
        int ExitCode { get; }
        /// <summary>
        /// Start running the application, completes only when application is complete.
        /// </summary>
        Task Run();
    }
}
