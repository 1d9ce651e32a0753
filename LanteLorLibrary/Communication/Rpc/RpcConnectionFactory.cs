/*
 * Wraps pipe streams whose peers NamedPipeService has already checked in RpcConnections that share
 * one serializer. The serving side calls AcceptConnection and the calling side calls
 * OpenConnection, both on the same fixed pipe name.
 */
using System.Threading;
using System.Threading.Tasks;
using LanteLorLibrary.Communication.NamedPipes;
using LanteLorLibrary.Utilities.Services;

namespace LanteLorLibrary.Communication.Rpc
{
    /// <summary>
    /// Makes RPC connections over the crypto service's named pipe, with messages serialized as JSON.
    /// </summary>
    public class RpcConnectionFactory : IRpcConnectionFactory
    {
        public const string PipeName = "DuoCryptoService";
        /// <summary>
        /// When no server instance accepts within 5000 ms, ConnectAsync throws, so OpenConnection
        /// fails instead of waiting indefinitely.
        /// </summary>
        private const int ConnectTimeoutMilliseconds = 5000;
        private readonly NamedPipeService namedPipeService;
        private readonly ISerializeService serializeService;

        public RpcConnectionFactory(NamedPipeService namedPipeService, ISerializeService serializeService)
        {
            this.namedPipeService = namedPipeService;
            this.serializeService = serializeService;
        }

        public async Task<RpcConnection> AcceptConnection(CancellationToken cancellationToken)
        {
            // The task completes only after a client has connected and passed the signature check;
            // a refused peer or a cancellation surfaces as the task's exception.
            var stream = await namedPipeService.WaitForClient(PipeName, cancellationToken).ConfigureAwait(false);
            return new RpcConnection(stream, serializeService);
        }

        public async Task<RpcConnection> OpenConnection()
        {
            var stream = await namedPipeService.ConnectToServer(PipeName, ConnectTimeoutMilliseconds).ConfigureAwait(false);
            return new RpcConnection(stream, serializeService);
        }
    }
}
