/*
 * Wraps one RPC server, built in the constructor from the connection factory, cancellation source
 * and registration service passed in, and passes Start and Stop calls straight through to it.
 */
using System.Threading;
using Common.Logging;
using LanteLorLibrary.Communication.Rpc;
using LanteLorLibrary.Utilities.Services;

namespace CryptoService
{
    public class CryptoService
    {
        private static readonly ILog logger = LogManager.GetLogger<CryptoService>();
        /// <summary>
        /// Created once per instance, so Start and Stop both act on this same server.
        /// </summary>
        private readonly RpcServer RpcServer;

        public CryptoService(IRpcConnectionFactory connectionFactory, CancellationTokenSource cancellationTokenSource,
            IRegistrationService registrationService)
        {
            RpcServer = new RpcServer(connectionFactory, cancellationTokenSource, registrationService);
        }

        public void Start()
        {
            RpcServer.Start();
        }

        public void Stop()
        {
            RpcServer.Stop();
        }
    }
}
