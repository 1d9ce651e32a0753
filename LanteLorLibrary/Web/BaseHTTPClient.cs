/*
 * Holds one HttpClient built over the given message handler and offers the HTTP calls the
 * library's clients share: JSON GET, streamed GET, an empty POST with an Origin header, and a JSON
 * POST. Both GETs throw on a non-success status, while both POSTs report success as a bool.
 * Subclasses change behaviour by passing a handler, such as one that checks the listener before
 * each request.
 */
using LanteLorLibrary.Utilities.Services;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LanteLorLibrary.Web
{
    /// <summary>
    /// The requests shared by the library's HTTP clients.
    /// </summary>
    public abstract class BaseHTTPClient : IBaseHTTPClient
    {
        protected readonly ISerializeService SerializeService;
        protected readonly HttpClient HttpClient;

        protected BaseHTTPClient(ISerializeService serializeService, HttpMessageHandler messageHandler)
        {
            SerializeService = serializeService;
            HttpClient = new HttpClient(messageHandler);
        }

        public async Task<T> GetJson<T>(Uri uri, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var response = await HttpClient.GetAsync(uri, cancellationToken))
            {
                response.EnsureSuccessStatusCode();
                return SerializeService.ReadObjectFromBytes<T>(await response.Content.ReadAsByteArrayAsync());
            }
        }

        public async Task<Stream> GetStream(Uri uri, CancellationToken cancellationToken)
        {
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed rather
            // than buffered. On success the response is not disposed because the returned stream
            // depends on it; disposing that stream is left to the caller.
            var response = await HttpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            try
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync();
            }
            catch
            {
                // On a failure status or a read error, the response is disposed before rethrowing,
                // since no stream is handed out.
                response.Dispose();
                throw;
            }
        }

        public async Task<bool> Post(Uri uri, string origin, CancellationToken cancellationToken)
        {
            // An empty byte body gives the POST a zero content length.
            using (var request = new HttpRequestMessage(HttpMethod.Post, uri) { Content = new ByteArrayContent(new byte[0]) })
            {
                request.Headers.TryAddWithoutValidation("Origin", origin);
                using (var response = await HttpClient.SendAsync(request, cancellationToken))
                {
                    return response.IsSuccessStatusCode;
                }
            }
        }

        public async Task<bool> PostJson(Uri uri, string json, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            using (var response = await HttpClient.PostAsync(uri, content, cancellationToken))
            {
                return response.IsSuccessStatusCode;
            }
        }
    }
}
