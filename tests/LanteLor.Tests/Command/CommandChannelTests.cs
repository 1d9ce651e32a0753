/*
 * Drives the app's command channels end to end: the local HTTP server on the app's fixed port
 * range, the updater's AppCommunicationService calling it, the launch URI parser, the Valnovan
 * Connect client and the toast service. RecordingUriHandler stands where the app is, so every
 * request the server accepts becomes a parsed ICommand in a queue that the tests read after
 * stopping the server. BrowserRequests holds four query strings shared by the HTTP test and the
 * launch URI test, which must give the same commands, differing only in scheme, origin and caller
 * file. The port tests bind real loopback ports, so they share one xUnit collection and run one at
 * a time.
 */
using AutoUpdateService.Services;
using LanteLor.Tests.Update;
using LanteLorLibrary.Command;
using LanteLorLibrary.Communication;
using LanteLorLibrary.Configuration;
using LanteLorLibrary.Enums;
using LanteLorLibrary.Toast;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Utilities.Services.Certificates;
using LanteLorLibrary.Web;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace LanteLor.Tests.Command
{
    /// <summary>Stands where the app is: parses each URI as App.HandleUri does and records the commands it would process.</summary>
    public class RecordingUriHandler : IUriHandler
    {
        /// <summary>
        /// Filled by whichever thread handles a request and read by the test once the server is
        /// stopped; the queue keeps the arrival order that the assertions index into.
        /// </summary>
        public readonly ConcurrentQueue<ICommand> Commands = new ConcurrentQueue<ICommand>();

        public Task<bool> HandleUri(Uri uri, Dictionary<string, string> additionalParams = null)
        {
            var command = CommandParser.ParseUriString(uri, additionalParams);
            // A URI the parser rejects gives false and records nothing; over HTTP this is the
            // BadRequest that the unknown "shutdown" request gets.
            return command == null ? Task.FromResult(false) : HandleCommand(command);
        }

        public Task<bool> HandleCommand(ICommand command)
        {
            Commands.Enqueue(command);
            return Task.FromResult(true);
        }
    }

    public class FailingSignatureCheck : IAuthenticodeCertificateService
    {
        /// <summary>
        /// Always Fail, so any caller or listener checked with it counts as not signed as the app
        /// is.
        /// </summary>
        public AuthenticodeCertCheckResult CheckSignatureMatchesCurrentApp(string filePath) => AuthenticodeCertCheckResult.Fail;
    }

    /// <summary>What browsers send, and what each request must become.</summary>
    public static class BrowserRequests
    {
        /// <summary>
        /// The order matters: AssertBecameTheirCommands expects healthreport, status, register and
        /// valnovanconnect in this order; percent-encoded URLs must come out decoded and "+" as a
        /// space, so "Mozilla+Firefox" becomes "Mozilla Firefox".
        /// </summary>
        public static readonly string[] Commands =
        {
            "healthreport?txid=tx-1&service_uri=https%3A%2F%2Fapi.example%2Freport&akey=AK&ukey=UK&browser_label=Mozilla+Firefox"
                + "&browser_version=128.0&browser_process=firefox.exe&desktop_session_key=DSK",
            "status?status_uri=https%3A%2F%2Fapi.example%2Fstatus",
            "register?akey=AK&ukey=UK&compkey=CK&computer_key_missing=true&txid=tx-2&url=https%3A%2F%2Fapi.example%2Fregister"
                + "&browser_label=Edge&browser_version=120&browser_process=msedge.exe",
            "valnovanconnect?route=error&message=CertificateError"
        };

        public static void AssertBecameTheirCommands(ICommand[] commands, CommunicationScheme scheme, string origin, string callerFile)
        {
            Assert.Equal(4, commands.Length);
            var report = Assert.IsType<HealthReportCommand>(commands[0]);
            // Comparing object arrays checks all eleven fields in one assertion and reports the
            // first that differs; only the last three depend on the channel, being Http, the
            // Origin header and the caller's file over HTTP, and LaunchUri with two nulls from the
            // shell.
            Assert.Equal(new object[] { "tx-1", new Uri("https://api.example/report"), "AK", "UK", "Mozilla Firefox", "128.0", "firefox.exe", "DSK", scheme, origin, callerFile },
                new object[] { report.TransactionID, report.ServiceUri, report.AKey, report.UKey, report.BrowserLabel, report.BrowserVersion,
                    report.BrowserProcessName, report.DesktopSessionKey, report.CommunicationScheme, report.HttpOrigin, report.BrowserFilename });
            Assert.Equal(new Uri("https://api.example/status"), Assert.IsType<StatusCommand>(commands[1]).StatusUri);
            var register = Assert.IsType<RegisterCommand>(commands[2]);
            // computer_key_missing=true must become IsComputerPublicKeyMissing true; the parser
            // theory shows that "maybe" gives no command at all.
            Assert.Equal(new object[] { "AK", "UK", "CK", true, "tx-2", new Uri("https://api.example/register"), "Edge", "120", "msedge.exe" },
                new object[] { register.AccountKey, register.UserKey, register.ComputerKey, register.IsComputerPublicKeyMissing, register.TransactionId,
                    register.Url, register.BrowserLabel, register.BrowserVersion, register.BrowserProcessName });
            var alert = Assert.IsType<ValnovanConnectAlertCommand>(commands[3]);
            Assert.Equal(new[] { "error", "CertificateError" }, new[] { alert.ValnovanConnectRoute, alert.ValnovanConnectMessage });
        }
    }

    // These tests bind the app's and the Valnovan Connect service's fixed port ranges.
    [Collection("LocalPorts")]
    public class LocalPortsTests
    {
        /// <summary>
        /// The tests use the first two ports of this range: the first as the normal listening port,
        /// and the second as the one the server falls back to when the first is taken.
        /// </summary>
        private static readonly int[] AppPorts = Constants.HttpListenerPortRange;
        private static readonly IAuthenticodeCertificateService Authenticode =
            new AuthenticodeCertificateService(new Win32Wrapper(), new MarshalWrapper(), new SignedCmsService(), new FileSignatureVerifier());
        /// <summary>
        /// The caller in these tests is this test process, so its own image path is what the server
        /// must report as CallingProcessFileName and BrowserFilename.
        /// </summary>
        private static readonly string OwnExecutable = new ProcessInfoService(null, null).GetProcessImagePath(Process.GetCurrentProcess().Id);
        private readonly RecordingUriHandler app = new RecordingUriHandler();

        /// <summary>
        /// Start binds the ports before returning; every caller stops the server in finally so that
        /// the ports are free for the next test.
        /// </summary>
        private HttpServer StartServer(IEnumerable<int> ports, IAuthenticodeCertificateService authenticode = null)
        {
            var server = new HttpServer(app, "http://127.0.0.1", ports, authenticode ?? Authenticode, new ConnectionService(null),
                new ProcessService(null, null), new ProcessInfoService(null, null));
            server.Start();
            return server;
        }

        private static AppCommunicationService Updater() => new AppCommunicationService(
            new ValnovanHTTPClient(new SerializeService(), new ServerCertificateService(new X509Certificate2Collection()), null, null,
                new ProcessInfoService(null, null), new ProcessService(null, null), null),
            CancellationToken.None);

        [Fact]
        public async Task UpdaterCloseAndNotifyUpdateReachTheAppAsTheirCommands()
        {
            var server = StartServer(AppPorts);
            try
            {
                // Both calls must succeed and each must be recorded, in order, as its command; the
                // close command carries the calling process's file, which is checked below.
                Assert.True(await Updater().CloseDeviceHealthApp());
                Assert.True(await Updater().TriggerUpdateNotification());
            }
            finally
            {
                server.Stop();
            }

            // Read only after Stop, so no request is still being handled while the queue is
            // copied.
            var commands = app.Commands.ToArray();
            Assert.Equal(2, commands.Length);
            Assert.NotNull(OwnExecutable);
            Assert.Equal(OwnExecutable, Assert.IsType<CloseAppCommand>(commands[0]).CallingProcessFileName);
            Assert.IsType<NotifyUpdateCommand>(commands[1]);
        }

        [Fact]
        public async Task UpdaterRequestFromAProcessNotSignedAsTheAppIsRefused()
        {
            // With the signature check failing, the server refuses the updater: the call returns
            // false and the handler records nothing.
            var server = StartServer(AppPorts, new FailingSignatureCheck());
            try
            {
                Assert.False(await Updater().CloseDeviceHealthApp());
            }
            finally
            {
                server.Stop();
            }
            Assert.Empty(app.Commands);
        }

        [Fact]
        public async Task BrowserRequestsBecomeTheirCommandsAndAnUnknownOneIsNotHandled()
        {
            var statusCodes = new List<HttpStatusCode>();
            var server = StartServer(AppPorts);
            try
            {
                using (var browser = new HttpClient())
                {
                    // The four known requests, followed by "shutdown", which the parser does not
                    // know, so only the fifth status may be BadRequest.
                    foreach (var pathAndQuery in BrowserRequests.Commands.Concat(new[] { "shutdown?txid=tx-3" }))
                    {
                        var request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{AppPorts[0]}/{pathAndQuery}");
                        // The Origin header must come through as HttpOrigin on the health report
                        // command.
                        request.Headers.Add("Origin", "https://portal.example");
                        statusCodes.Add((await browser.SendAsync(request)).StatusCode);
                    }
                }
            }
            finally
            {
                server.Stop();
            }

            // Joining the status codes into text checks all five codes and their order in one
            // comparison.
            Assert.Equal("OK OK OK OK BadRequest", string.Join(" ", statusCodes));
            BrowserRequests.AssertBecameTheirCommands(app.Commands.ToArray(), CommunicationScheme.Http, "https://portal.example", OwnExecutable);
        }

        [Fact]
        public async Task ATakenPortIsSkippedAndARangeWithNoFreePortFailsToStart()
        {
            // A plain TCP listener holds the first port, so the server cannot bind it.
            var taken = new TcpListener(IPAddress.Loopback, AppPorts[0]);
            taken.Start();
            try
            {
                // A range holding only the taken port makes Start throw InvalidOperationException;
                // the full range falls back to the second port, where the status request is
                // answered.
                Assert.Throws<InvalidOperationException>(() => StartServer(AppPorts.Take(1)));
                var server = StartServer(AppPorts);
                try
                {
                    using (var browser = new HttpClient())
                    {
                        var response = await browser.GetAsync($"http://127.0.0.1:{AppPorts[1]}/{BrowserRequests.Commands[1]}");
                        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    }
                }
                finally
                {
                    server.Stop();
                }
            }
            finally
            {
                taken.Stop();
            }
            // Only the status request was handled; the start that failed recorded nothing.
            Assert.IsType<StatusCommand>(Assert.Single(app.Commands));
        }

        private static LocalHTTPClient LocalClient(IAuthenticodeCertificateService authenticode) => new LocalHTTPClient(
            new SerializeService(), authenticode, new ConnectionService(null), new ProcessInfoService(null, null),
            new ProcessService(null, null), null);

        private static ValnovanConnectService ConnectService(IAuthenticodeCertificateService authenticode) =>
            new ValnovanConnectService(LocalClient(authenticode), Constants.ValnovanConnect.HttpListenerPortRange);

        [Fact]
        public async Task ValnovanConnectIsFoundOnItsPortsAndReceivesTheConfig()
        {
            var connect = ConnectService(Authenticode);
            // With nothing listening on any Connect port, GetStatus gives null instead of
            // throwing.
            Assert.Null(await connect.GetStatus());

            var port = Constants.ValnovanConnect.HttpListenerPortRange[1];
            // with nothing listening the request fails as a refused connection, not as a listener refused
            var refused = await Assert.ThrowsAsync<HttpRequestException>(
                () => LocalClient(Authenticode).GetJson<ValnovanConnectStatusResponse>(new Uri($"http://127.0.0.1:{port}/status")));
            Assert.Equal(SocketError.ConnectionRefused, Assert.IsType<SocketException>(refused.InnerException).SocketErrorCode);
            // The first port has no listener, so GetStatus must move on to the second one and
            // report it as Port.
            using (var service = new LocalServer(port))
            {
                service.Bodies["/status"] = Encoding.UTF8.GetBytes("{\"registered_scopes\":[\"https://a.example\",\"https://b.example\"],\"version\":\"2.1.0\"}");
                var status = await connect.GetStatus();
                Assert.Equal(port, status.Port);
                Assert.Equal(new[] { "https://a.example", "https://b.example" }, status.Status.RegisteredScopes);
                Assert.Equal("2.1.0", status.Status.Version);

                Assert.True(await connect.SendConfig("https://c.example/x?y=1", port));
                Assert.True(await connect.ClearConfig(port));
                Assert.Equal(new[] { "GET /status", "POST /config?target_url=https%3A%2F%2Fc.example%2Fx%3Fy%3D1 lantelor://localhost",
                    "POST /clear_config lantelor://localhost" }, service.Requests);
            }
        }

        [Fact]
        public async Task AValnovanConnectListenerNotSignedAsTheAppIsNotTalkedTo()
        {
            var connect = ConnectService(new FailingSignatureCheck());
            var port = Constants.ValnovanConnect.HttpListenerPortRange[0];
            using (var service = new LocalServer(port))
            {
                service.Bodies["/status"] = Encoding.UTF8.GetBytes("{\"registered_scopes\":[],\"version\":\"2.1.0\"}");
                // With the listener's signature check failing, GetStatus gives null and SendConfig
                // false, and the server records no request at all, so the client refuses before it
                // sends anything.
                Assert.Null(await connect.GetStatus());
                Assert.False(await connect.SendConfig("https://c.example", port));
                Assert.Empty(service.Requests);
            }
        }
    }

    public class CommandParserTests
    {
        [Fact]
        public async Task LaunchUrisBecomeTheirCommands()
        {
            var app = new RecordingUriHandler();
            foreach (var pathAndQuery in BrowserRequests.Commands)
            {
                // the shell hands the launch URI over with a "/" at its end
                Assert.True(await app.HandleUri(new Uri($"lantelor://{pathAndQuery.Replace("?", "/?")}/")));
            }
            BrowserRequests.AssertBecameTheirCommands(app.Commands.ToArray(), CommunicationScheme.LaunchUri, null, null);
        }

        [Theory]
        [InlineData("http://127.0.0.1:53100/healthreport?service_uri=https%3A%2F%2Fa.example%2F", null)]
        [InlineData("lantelor://healthreport/?txid=1&service_uri=not-a-uri", null)]
        [InlineData("lantelor://status/?status_uri=", null)]
        [InlineData("lantelor://register/?akey=A&ukey=U&txid=1&url=https%3A%2F%2Fa.example%2F&computer_key_missing=maybe", null)]
        [InlineData("lantelor://register/?ukey=U&txid=1&url=https%3A%2F%2Fa.example%2F", null)]
        [InlineData("lantelor://valnovanconnect/?route=error", null)]
        [InlineData("lantelor://notify_update/?origin=lantelor-updater%3A%2F%2Flocalhost", null)]
        [InlineData("http://127.0.0.1:53100/close", "https://portal.example")]
        public void MissingOrMalformedParametersGiveNoCommand(string uri, string origin)
        {
            // OriginParameter is always passed, and is null except in the last case; a close
            // request from a browser origin must give no command, as the malformed ones do.
            var additionalParams = new Dictionary<string, string> { { CommandParser.OriginParameter, origin } };
            Assert.Null(CommandParser.ParseUriString(new Uri(uri), additionalParams));
        }
    }

    public class ToastTests
    {
        private class RecordingToastWrapper : IToastNotificationWrapper
        {
            public readonly List<string> Shown = new List<string>();

            /// <summary>
            /// Records group, tag and toast XML in call order, and returns true so that the service
            /// reports success.
            /// </summary>
            public bool Show(string toastXml, string group, string tag)
            {
                Shown.Add($"{group}/{tag}: {toastXml}");
                return true;
            }
        }

        [Fact]
        public async Task TheUpdateAndAlreadyRunningToastsGoThroughTheWrapperWithTheirTexts()
        {
            var wrapper = new RecordingToastWrapper();
            var toasts = new ToastService(wrapper, new ProcessService(null, null));
            Assert.True(await toasts.GenerateUpdateNotificationToast("An update is available for the LanteLor. Double click the icon to learn more.", "Open", null));
            Assert.True(toasts.ToastGenericRequest("AppRunningGroup", "AlreadyRunningTag", "LanteLor Application is Running",
                "The LanteLor application is running.", null));

            // The update toast goes under UpdateGroup/UpdateNotificationTag with its two texts;
            // the generic toast keeps the group and tag it was given, and both use the
            // ToastGeneric template.
            Assert.Equal(new[]
            {
                "UpdateGroup/UpdateNotificationTag: <toast><visual><binding template=\"ToastGeneric\"><text>An update is available for the LanteLor. Double click the icon to learn more.</text><text>Open</text></binding></visual></toast>",
                "AppRunningGroup/AlreadyRunningTag: <toast><visual><binding template=\"ToastGeneric\"><text>LanteLor Application is Running</text><text>The LanteLor application is running.</text></binding></visual></toast>"
            }, wrapper.Shown);
        }
    }
}
