using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using LanteLorLibrary.Enums;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Utilities.Services.Certificates;

namespace LanteLorLibrary.Communication.NamedPipes
{
    /// <summary>
    /// Opens both ends of a named pipe and lets a connection through only when the process at the other end
    /// runs an executable signed like the current app.
    /// </summary>
    public class NamedPipeService
    {
        private static readonly ILog logger = LogManager.GetLogger<NamedPipeService>();
        private readonly NamedPipeConnectionFactory connectionFactory;
        private readonly IWin32Wrapper win32Wrapper;
        private readonly IAuthenticodeCertificateService authenticodeCertificateService;
        private readonly IProcessService processService;

        public NamedPipeService(NamedPipeConnectionFactory connectionFactory, IWin32Wrapper win32Wrapper,
            IAuthenticodeCertificateService authenticodeCertificateService, IProcessService processService)
        {
            this.connectionFactory = connectionFactory;
            this.win32Wrapper = win32Wrapper;
            this.authenticodeCertificateService = authenticodeCertificateService;
            this.processService = processService;
        }

        /// <summary>
        /// Server end: waits for the next client of the pipe and checks its process.
        /// The new pipe instance is created before this method returns, so a caller that asks for the next
        /// client before closing the current one keeps the pipe open between connections.
        /// </summary>
        public Task<PipeStream> WaitForClient(string pipeName, CancellationToken cancellationToken)
        {
            var serverStream = connectionFactory.CreateServerStream(pipeName);
            return ConnectAndCheckPeer(serverStream, async () =>
            {
                using (cancellationToken.Register(serverStream.Dispose))
                {
                    await serverStream.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);
                }
                cancellationToken.ThrowIfCancellationRequested();
            }, true);
        }

        /// <summary>
        /// Client end: connects to the pipe and checks the process of the server.
        /// </summary>
        public Task<PipeStream> ConnectToServer(string pipeName, int timeoutMilliseconds)
        {
            var clientStream = connectionFactory.CreateClientStream(pipeName);
            return ConnectAndCheckPeer(clientStream, () => clientStream.ConnectAsync(timeoutMilliseconds), false);
        }

        private async Task<PipeStream> ConnectAndCheckPeer(PipeStream stream, Func<Task> connect, bool isServer)
        {
            try
            {
                await connect().ConfigureAwait(false);
                uint processId;
                var found = isServer ? win32Wrapper.GetNamedPipeClientProcessId(stream.SafePipeHandle, out processId)
                    : win32Wrapper.GetNamedPipeServerProcessId(stream.SafePipeHandle, out processId);
                if (!found)
                {
                    throw new UnauthorizedAccessException("Could not get the process id at the other end of the pipe");
                }
                CheckProcess(processId);
                return stream;
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        private void CheckProcess(uint processId)
        {
            var executablePath = processService.GetProcessExecutablePath((int)processId);
            var result = authenticodeCertificateService.CheckSignatureMatchesCurrentApp(executablePath);
            if (result != AuthenticodeCertCheckResult.Success)
            {
                logger.Warn($"Refusing pipe peer {processId} ({executablePath}): {result}");
                throw new UnauthorizedAccessException($"The process at the other end of the pipe is not trusted: {result}");
            }
            logger.Debug($"Pipe peer {processId} ({executablePath}) is trusted");
        }
    }
}
