using System.IO.Pipes;

namespace LanteLorLibrary.Communication.NamedPipes
{
    /// <summary>
    /// Creates the streams of both ends of a named pipe.
    /// </summary>
    public class NamedPipeConnectionFactory
    {
        /// <summary>
        /// Creates one more server instance of the pipe; instances of one pipe may wait side by side.
        /// </summary>
        public NamedPipeServerStream CreateServerStream(string pipeName)
        {
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        /// <summary>
        /// Creates the client end of the pipe on this machine, not yet connected.
        /// </summary>
        public NamedPipeClientStream CreateClientStream(string pipeName)
        {
            return new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        }
    }
}
