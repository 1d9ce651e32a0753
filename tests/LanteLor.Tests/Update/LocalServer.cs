using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace LanteLor.Tests.Update
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that answers GETs from a table of bodies and POSTs with PostStatusCode (200), and records
    /// every request, and the content type and body of every POST.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Keyed by absolute path without the query string.
        /// </summary>
        public readonly Dictionary<string, byte[]> Bodies = new Dictionary<string, byte[]>();
        /// <summary>
        /// Each entry holds the method, the path with its query, and the Origin header. The
        /// trailing space is trimmed when there is no Origin.
        /// </summary>
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public readonly BlockingCollection<string> PostBodies = new BlockingCollection<string>();
        public int PostStatusCode = 200;
        public int Port { get; }

        /// <summary>Listens on the first free port among the candidates (any free port when none are given).</summary>
        public LocalServer(params int[] candidatePorts)
        {
            // With no candidates, DefaultIfEmpty gives one pass with 0, which asks FreePort for a
            // port. A port that fails to start moves on to the next candidate. If all fail, Port
            // is the last one tried and the serving loop ends at once because nothing is
            // listening.
            foreach (var port in candidatePorts.DefaultIfEmpty(0))
            {
                Port = port == 0 ? FreePort() : port;
                listener.Prefixes.Clear();
                listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
                try
                {
                    listener.Start();
                    break;
                }
                catch (HttpListenerException)
                {
                }
            }
            Task.Run(Serve);
        }

        public string Url(string path) => $"http://127.0.0.1:{Port}{path}";

        private static int FreePort()
        {
            // Binding to port 0 lets the system choose a free port, which is read and then
            // released for the HttpListener to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener makes this wait throw, which ends the loop.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var request = context.Request;
                Requests.Enqueue($"{request.HttpMethod} {request.Url.PathAndQuery} {request.Headers["Origin"]}".TrimEnd());
                var post = request.HttpMethod == "POST";
                if (post)
                {
                    using (var reader = new StreamReader(request.InputStream))
                    {
                        PostBodies.Add($"{request.ContentType} {reader.ReadToEnd()}");
                    }
                }

                // Any POST counts as found. For example, GET /missing gets 404 and an empty body,
                // POST /report gets PostStatusCode (200 unless a test changed it), and a GET for a
                // path in Bodies gets 200 and its bytes.
                var found = Bodies.TryGetValue(request.Url.AbsolutePath, out var body) || post;
                context.Response.StatusCode = !found ? 404 : post ? PostStatusCode : 200;
                context.Response.OutputStream.Write(body ?? new byte[0], 0, body?.Length ?? 0);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
