using System.Threading;
using System.Threading.Tasks;

namespace LanteLorLibrary.Communication.Rpc
{
    /// <summary>
    /// Opens RPC connections between the app and the crypto service.
    /// </summary>
    public interface IRpcConnectionFactory
    {
        /// <summary>
        /// Server end: waits for the next trusted client.
        /// </summary>
        Task<RpcConnection> AcceptConnection(CancellationToken cancellationToken);

        /// <summary>
        /// Client end: connects to the service.
        /// </summary>
        Task<RpcConnection> OpenConnection();
    }
}
