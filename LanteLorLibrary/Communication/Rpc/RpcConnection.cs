using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using LanteLorLibrary.Utilities.Services;

namespace LanteLorLibrary.Communication.Rpc
{
    /// <summary>
    /// One connection of the RPC protocol: each message is one line of JSON (UTF-8), the request from the client,
    /// then the response from the server.
    /// </summary>
    public class RpcConnection : IDisposable
    {
        private readonly Stream stream;
        private readonly ISerializeService serializeService;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;

        public RpcConnection(Stream stream, ISerializeService serializeService)
        {
            this.stream = stream;
            this.serializeService = serializeService;
            var utf8 = new UTF8Encoding(false);
            reader = new StreamReader(stream, utf8, false, 4096, true);
            writer = new StreamWriter(stream, utf8, 4096, true) { NewLine = "\n" };
        }

        public async Task Send(object message)
        {
            await writer.WriteLineAsync(serializeService.WriteObjectToString(message)).ConfigureAwait(false);
            await writer.FlushAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the next message; throws when the other end closed the connection before sending one.
        /// </summary>
        public async Task<T> Receive<T>()
        {
            var line = await reader.ReadLineAsync().ConfigureAwait(false);
            if (line == null)
            {
                throw new EndOfStreamException("The connection was closed before a message arrived");
            }
            return serializeService.ReadObjectFromBytes<T>(Encoding.UTF8.GetBytes(line));
        }

        /// <summary>
        /// Closes the stream; the reader and writer leave it open, and each message was flushed when sent.
        /// </summary>
        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
