/*
 * Runs the crypto service's RPC loop on a background task. Start launches Serve, which accepts one
 * pipe connection at a time, reads one request, maps its method name to a call on the registration
 * service and writes one response before closing the connection. A failing request becomes an
 * RpcResponse with Error set and does not end the loop; the loop ends once the token is cancelled.
 * Stop cancels the shared token source and waits a bounded time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using LanteLorLibrary.Utilities.Services;

namespace LanteLorLibrary.Communication.Rpc
{
    /// <summary>
    /// The crypto service's RPC server: answers each request of a trusted client with a call of the registration
    /// service, one connection after the other, until <see cref="Stop"/> or the token source cancels it.
    /// </summary>
    public class RpcServer
    {
        private static readonly ILog logger = LogManager.GetLogger<RpcServer>();
        /// <summary>
        /// Stop blocks its caller for at most 10 seconds; after that it only logs and returns while
        /// the server task may still run.
        /// </summary>
        private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(10);
        private readonly IRpcConnectionFactory connectionFactory;
        /// <summary>
        /// The token source comes from outside, so cancelling it anywhere stops the server too; a
        /// Start after cancellation exits its loop at once.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly IRegistrationService registrationService;
        private Task serverTask;

        public RpcServer(IRpcConnectionFactory connectionFactory, CancellationTokenSource cancellationTokenSource,
            IRegistrationService registrationService)
        {
            this.connectionFactory = connectionFactory;
            this.cancellationTokenSource = cancellationTokenSource;
            this.registrationService = registrationService;
        }

        /// <summary>
        /// Starts serving in the background and returns.
        /// </summary>
        public void Start()
        {
            var cancellationToken = cancellationTokenSource.Token;
            // The token is read before Task.Run, so Serve works with the token of the source as it
            // was at Start.
            serverTask = Task.Run(() => Serve(cancellationToken));
        }

        /// <summary>
        /// Cancels the server and waits for it to close the pipe.
        /// </summary>
        public void Stop()
        {
            cancellationTokenSource.Cancel();
            // serverTask is null when Start was never called; Stop then only cancels.
            if (serverTask != null && !serverTask.Wait(StopTimeout))
            {
                logger.Warn("The RPC server did not stop in time");
            }
        }

        private async Task Serve(CancellationToken cancellationToken)
        {
            logger.Info("RPC server listening");
            // The first accept starts before the loop, so a pipe instance exists from the moment
            // the server listens.
            var nextConnection = connectionFactory.AcceptConnection(cancellationToken);
            while (!cancellationToken.IsCancellationRequested)
            {
                RpcConnection connection = null;
                try
                {
                    connection = await nextConnection.ConfigureAwait(false);
                }
                catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
                {
                    // A refused peer or a broken connection is logged, and the loop goes on to the
                    // next accept.
                    logger.Warn("Refused or lost a connection", ex);
                }
                catch (Exception)
                {
                    // Once cancellation is requested, the failed accept (disposed stream or
                    // cancelled wait) ends the loop instead of being logged.
                    break;
                }
                // The next pipe instance is open before this connection closes, so the pipe stays served.
                nextConnection = connectionFactory.AcceptConnection(cancellationToken);
                // The connection stays null after a failed accept, and only a new accept is
                // started.
                if (connection != null)
                {
                    using (connection)
                    {
                        // Each connection carries exactly one request and response, so a client
                        // that needs a second call must connect again.
                        await Answer(connection).ConfigureAwait(false);
                    }
                }
            }
            // An accept still pending at exit may yet complete with a connection; this
            // continuation disposes it, while faulted or cancelled accepts are ignored.
            _ = nextConnection.ContinueWith(task => task.Result.Dispose(), TaskContinuationOptions.OnlyOnRanToCompletion);
            logger.Info("RPC server stopped");
        }

        /// <summary>
        /// Errors in receiving or handling a request become an error response; a failed send is
        /// only logged, so Answer does not throw.
        /// </summary>
        private async Task Answer(RpcConnection connection)
        {
            RpcResponse response;
            try
            {
                var request = await connection.Receive<RpcRequest>().ConfigureAwait(false);
                logger.Debug($"RPC request {request?.Method}");
                response = Call(request);
            }
            catch (Exception ex)
            {
                logger.Error("RPC request failed", ex);
                // The exception message goes back to the client as the response's error text.
                response = new RpcResponse { Error = ex.Message };
            }
            try
            {
                await connection.Send(response).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.Warn("Could not send the RPC response", ex);
            }
        }

        private RpcResponse Call(RpcRequest request)
        {
            // Methods are matched by nameof, so renaming an IRegistrationService method changes
            // its name on the wire. A null request (the JSON "null") falls to the default branch.
            switch (request?.Method)
            {
                case nameof(IRegistrationService.Register):
                    var (computerPublicKey, userPublicKey) = registrationService.Register(request.Akey, request.Ukey,
                        request.Compkey, request.IsComputerPublicKeyMissing);
                    return new RpcResponse { ComputerPublicKey = computerPublicKey, UserPublicKey = userPublicKey };
                case nameof(IRegistrationService.GetComputerKey):
                    return new RpcResponse { ComputerPublicKey = registrationService.GetComputerKey(request.Akey) };
                case nameof(IRegistrationService.SignPayload):
                    // A missing payload signs an empty byte array; invalid base64 throws
                    // FormatException, which Answer turns into an error response.
                    return new RpcResponse
                    {
                        Signatures = registrationService.SignPayload(request.Akey, request.Ukey,
                            Convert.FromBase64String(request.Payload ?? string.Empty))
                    };
                case nameof(IRegistrationService.CleanupRegistrationData):
                    return new RpcResponse { Result = registrationService.CleanupRegistrationData(request.Akey, request.Ukey) };
                default:
                    throw new NotSupportedException($"Unknown RPC method '{request?.Method}'");
            }
        }
    }
}
