/*
 * Runs a local HttpListener on the first port of a range that accepts it and passes each request
 * to the URI handler. Along with the request go its Origin header and the executable path of the
 * process that owns the client connection. Stop closes the listener, which ends the accept loop.
 * Each request gets 200 if the handler reports it handled and 400 otherwise, including on
 * exceptions. Requests with the auto-updater's origin go through only if the caller's executable
 * is signed like this app.
 */
using Common.Logging;
using LanteLorLibrary.Command;
using LanteLorLibrary.Configuration;
using LanteLorLibrary.Enums;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Utilities.Services.Certificates;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace LanteLorLibrary.Web
{
    /// <summary>
    /// The app's local HTTP(S) server: listens on the first free port of its range and hands each request,
    /// as its URI plus the caller's origin and executable, to the URI handler.
    /// </summary>
    public class HttpServer
    {
        private static readonly ILog logger = LogManager.GetLogger<HttpServer>();
        private readonly IUriHandler uriHandler;
        private readonly string prefix;
        private readonly IEnumerable<int> ports;
        private readonly IAuthenticodeCertificateService authenticodeCertificateService;
        private readonly IConnectionService connectionService;
        private readonly IProcessInfoService processInfoService;
        /// <summary>
        /// Set only by Start after a successful bind and cleared by Stop. The accept loop holds its
        /// own reference.
        /// </summary>
        private HttpListener listener;

        /// <param name="prefix">scheme and address to listen on, e.g. "http://127.0.0.1"</param>
        public HttpServer(IUriHandler uriHandler,
                          string prefix,
                          IEnumerable<int> ports,
                          IAuthenticodeCertificateService authenticodeCertificateService,
                          IConnectionService connectionService,
                          IProcessService processService,
                          IProcessInfoService processInfoService)
        {
            this.uriHandler = uriHandler;
            this.prefix = prefix;
            this.ports = ports;
            this.authenticodeCertificateService = authenticodeCertificateService;
            this.connectionService = connectionService;
            this.processInfoService = processInfoService;
        }

        /// <summary>
        /// Listens on the first port of the range that is free.
        /// </summary>
        /// <exception cref="InvalidOperationException">no port of the range is free</exception>
        public void Start()
        {
            // Ports are tried in enumeration order. A listener whose Start throws, for example
            // because the port is in use, is closed and the next port is tried.
            foreach (var port in this.ports)
            {
                var candidate = new HttpListener();
                candidate.Prefixes.Add($"{this.prefix}:{port}/");
                try
                {
                    candidate.Start();
                }
                catch (Exception e)
                {
                    logger.Debug($"cannot listen on {this.prefix}:{port}: {e.Message}");
                    candidate.Close();
                    continue;
                }

                logger.Info($"listening on {this.prefix}:{port}");
                this.listener = candidate;
                // The loop runs on the thread pool, so Start returns as soon as the port is bound.
                // The candidate is passed in rather than read from the field, so when Stop sets
                // the field to null the loop is not affected.
                Task.Run(() => this.Listen(candidate));
                return;
            }

            throw new InvalidOperationException($"no free port to listen on {this.prefix}");
        }

        public void Stop()
        {
            this.listener?.Close();
            this.listener = null;
        }

        private async Task Listen(HttpListener httpListener)
        {
            // After Close, a pending GetContextAsync ends by throwing. The filter treats those
            // exception types as a stop and leaves the loop.
            while (httpListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await httpListener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    logger.Debug("listener stopped", e);
                    return;
                }

                // Each request is handled without being awaited, so a slow handler does not delay
                // accepting the next connection.
                _ = Task.Run(() => this.HandleRequest(context));
            }
        }

        private async Task HandleRequest(HttpListenerContext context)
        {
            var handled = false;
            try
            {
                var origin = context.Request.Headers["Origin"];
                var callingProcessFileName = this.GetCallingProcessFileName(context.Request);
                // Only requests whose Origin equals the updater's origin need a signed caller, and
                // a caller whose executable cannot be found counts as unsigned. Other origins go
                // straight to the handler with whatever origin and path were found, which may be
                // null.
                if (origin == Constants.AutoUpdater.AppUpdaterOrigin && (callingProcessFileName == null
                    || this.authenticodeCertificateService.CheckSignatureMatchesCurrentApp(callingProcessFileName) != AuthenticodeCertCheckResult.Success))
                {
                    logger.Warn($"refused updater request from {callingProcessFileName}: not signed as this app");
                }
                else
                {
                    handled = await this.uriHandler.HandleUri(context.Request.Url, new Dictionary<string, string>
                    {
                        { CommandParser.OriginParameter, origin },
                        { CommandParser.CallingProcessFileNameParameter, callingProcessFileName }
                    });
                }
            }
            catch (Exception e)
            {
                logger.Error($"error handling request {context.Request.Url}", e);
            }

            // This is reached on every path. Refused updater requests and exceptions leave handled
            // false, so the client gets 400.
            context.Response.StatusCode = (int)(handled ? HttpStatusCode.OK : HttpStatusCode.BadRequest);
            context.Response.Close();
        }

        private string GetCallingProcessFileName(HttpListenerRequest request)
        {
            // A null process id means no owner was reported, and the calling executable is then
            // passed on as null.
            var processId = this.connectionService.GetOwningProcessId(request.RemoteEndPoint, request.LocalEndPoint);
            return processId == null ? null : this.processInfoService.GetProcessImagePath(processId.Value);
        }
    }
}
