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
        private const int ConnectTimeoutMilliseconds = 5000;
        private readonly NamedPipeService namedPipeService;
        private readonly ISerializeService serializeService;
        private readonly string pipeName;

        /// <param name="pipeName">optional; the service's pipe by default</param>
        public RpcConnectionFactory(NamedPipeService namedPipeService, ISerializeService serializeService, string pipeName = PipeName)
        {
            this.namedPipeService = namedPipeService;
            this.serializeService = serializeService;
            this.pipeName = pipeName;
        }

        public async Task<RpcConnection> AcceptConnection(CancellationToken cancellationToken)
        {
            var stream = await namedPipeService.WaitForClient(pipeName, cancellationToken).ConfigureAwait(false);
            return new RpcConnection(stream, serializeService);
        }

        public async Task<RpcConnection> OpenConnection()
        {
            var stream = await namedPipeService.ConnectToServer(pipeName, ConnectTimeoutMilliseconds).ConfigureAwait(false);
            return new RpcConnection(stream, serializeService);
        }
    }
}
