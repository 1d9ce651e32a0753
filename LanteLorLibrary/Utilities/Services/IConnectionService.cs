using System.Net;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// The local TCP connections and the processes that own them.
    /// </summary>
    public interface IConnectionService
    {
        /// <summary>
        /// Finds the process that owns the TCP socket bound to localEndPoint and connected to remoteEndPoint
        /// (0.0.0.0:0 for a listening socket).
        /// </summary>
        /// <returns>the process id, or null if no such socket exists</returns>
        int? GetOwningProcessId(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint);
    }
}
