/*
 * Exercises the auto-update service against local HTTP servers, the real registry and files on
 * disk. NotificationTests create the service's ServiceMain through reflection, start it, call
 * NotifyIfUpdated and stop it, checking that the registry notification flag decides whether a
 * LocalServer on the app's ports gets a POST /notify_update. UpdaterServiceTests wire an
 * UpdaterService from real download, file, registry and MSI services plus two fakes for signature
 * checking and msiexec, serve an appcast and a package, and check what is downloaded, run and
 * cleaned up. MsiLogRotationTests check the size threshold and shifting of rotated msiexec logs.
 */
using AutoUpdateService;
using AutoUpdateService.Services;
using LanteLorLibrary.Configuration;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Utilities.Services.Certificates;
using LanteLorLibrary.Web;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace LanteLor.Tests.Update
{
    // The tests of the update service share the app's listener ports, the updater's registry key and the msiexec log.
    [Collection("LocalPorts")]
    public class NotificationTests
    {
        private readonly RegistryService registry = new RegistryService();
        /// <summary>
        /// The fake app listens on the app's own listener port range, so the service's
        /// notifications reach it.
        /// </summary>
        private static readonly int[] AppPorts = Constants.HttpListenerPortRange.Reverse().ToArray();

        /// <summary>
        /// ServiceMain is looked up by name in the assembly of Program and started with an empty
        /// argument array; the instance is returned as object, so every later call goes through
        /// Call.
        /// </summary>
        private static object StartService()
        {
            var service = Activator.CreateInstance(typeof(Program).Assembly.GetType("AutoUpdateService.ServiceMain"));
            Call(service, "OnStart", new object[] { new string[0] });
            return service;
        }

        private static object Call(object service, string method, params object[] arguments)
        {
            // Only non-public instance methods are found; a public or misspelt name makes
            // GetMethod return null and Invoke then throws NullReferenceException, and an
            // exception inside the method arrives wrapped in TargetInvocationException.
            return service.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, arguments);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NotifiesTheAppOnlyWhenTheFlagIsSetAndThenClearsIt(bool flag)
        {
            UpdateRegistryUtilities.SetUpdateNotificationFlag(flag, registry);
            using (var app = new LocalServer(AppPorts))
            {
                var service = StartService();
                try
                {
                    // NotifyIfUpdated reports whether it notified, so its result must equal the
                    // flag that was set.
                    Assert.Equal(flag, (bool)Call(service, "NotifyIfUpdated"));
                }
                finally
                {
                    // Stopping in finally ensures a failed assertion still shuts the service down
                    // before the fake app is disposed.
                    Call(service, "OnStop");
                }

                // A set flag must produce exactly one POST /notify_update carrying the updater
                // origin; a clear flag must produce no request at all.
                var expected = flag ? new[] { $"POST /notify_update {Constants.AutoUpdater.AppUpdaterOrigin}" } : new string[0];
                Assert.Equal(expected, app.Requests);
                // The flag ends cleared in both rows, after a delivered notification or when none
                // was due.
                Assert.False(UpdateRegistryUtilities.ShouldNotifyOfUpdate(registry));
            }
        }

        [Fact]
        public async Task KeepsTheFlagWhenNoAppAnswersUntilStopped()
        {
            UpdateRegistryUtilities.SetUpdateNotificationFlag(true, registry);
            try
            {
                var service = StartService();
                // No LocalServer is opened here, so nothing answers on the app ports while
                // NotifyIfUpdated runs.
                var notifying = Task.Run(() => (bool)Call(service, "NotifyIfUpdated"));

                // After three seconds the call must still be running, which shows it keeps waiting
                // for an app rather than giving up.
                Assert.NotSame(notifying, await Task.WhenAny(notifying, Task.Delay(3000)));
                Call(service, "OnStop");
                // Once OnStop is called, the pending call must end within five seconds, return
                // false and leave the flag set for a later start.
                Assert.Same(notifying, await Task.WhenAny(notifying, Task.Delay(5000)));
                Assert.False(await notifying);
                Assert.True(UpdateRegistryUtilities.ShouldNotifyOfUpdate(registry));
            }
            finally
            {
                // Clearing the flag in finally keeps the shared registry key from leaking a set
                // flag into other tests.
                UpdateRegistryUtilities.SetUpdateNotificationFlag(false, registry);
            }
        }
    }

    [Collection("LocalPorts")]
    public class UpdaterServiceTests : IDisposable
    {
        private const string WindowsKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private static readonly string InstalledApp = $@"{AppDomain.CurrentDomain.BaseDirectory}\LanteLor.exe";
        /// <summary>
        /// This is the product version of the file the constructor copies to InstalledApp, so it is
        /// the version the updater finds for the installed app.
        /// </summary>
        private static readonly Version InstalledVersion =
            new Version(FileVersionInfo.GetVersionInfo(typeof(object).Assembly.Location).ProductVersion);

        private readonly RegistryService registry = new RegistryService();
        private readonly RegistryView view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default;
        private readonly LocalServer server = new LocalServer();
        private readonly LocalServer app = new LocalServer(Constants.HttpListenerPortRange.Reverse().ToArray());
        private readonly FakeProcessService processes = new FakeProcessService();
        private readonly FakeSignatureService signatures = new FakeSignatureService();

        public UpdaterServiceTests()
        {
            // the app that the update replaces, at the path 003 builds for it, and Windows 10 22H2 in the registry
            File.Copy(typeof(object).Assembly.Location, InstalledApp, true);
            registry.SetValue(RegistryHive.LocalMachine, WindowsKey, "CurrentMajorVersionNumber", 10, RegistryValueKind.DWord, view);
            registry.SetValue(RegistryHive.LocalMachine, WindowsKey, "CurrentMinorVersionNumber", 0, RegistryValueKind.DWord, view);
            registry.SetValue(RegistryHive.LocalMachine, WindowsKey, "CurrentBuildNumber", "19045", RegistryValueKind.String, view);
            // Each test starts with the flag clear, so a true reading afterwards can only come
            // from the update under test.
            UpdateRegistryUtilities.SetUpdateNotificationFlag(false, registry);
        }

        public void Dispose()
        {
            server.Dispose();
            app.Dispose();
            File.Delete(InstalledApp);
            // Files holds each path the fake hashed, which is the downloaded package.
            signatures.Files.ForEach(File.Delete);
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).OpenSubKey(WindowsKey, true))
            {
                // DeleteValue throws ArgumentException for a value that does not exist, so this
                // relies on the constructor having written all three.
                new[] { "CurrentMajorVersionNumber", "CurrentMinorVersionNumber", "CurrentBuildNumber" }.ToList().ForEach(key.DeleteValue);
            }
            UpdateRegistryUtilities.SetUpdateNotificationFlag(false, registry);
        }

        /// <summary>
        /// Serves an 11-byte ASCII package matching sizeInBytes and an appcast whose url points
        /// back at that package on the same server; doubled braces in the interpolated strings
        /// become literal JSON braces.
        /// </summary>
        private Task<bool> Update(string version, string minimumSystemVersion = "10.0")
        {
            server.Bodies["/LanteLor.msi"] = Encoding.ASCII.GetBytes("msi package");
            server.Bodies["/appcast.json"] = Encoding.UTF8.GetBytes(
                $"{{\"application\":{{\"name\":\"LanteLor\",\"datePublished\":\"2026-12-01 10:00:00\",\"minimumSystemVersion\":\"{minimumSystemVersion}\"," +
                $"\"version\":\"{version}\",\"url\":\"{server.Url("/LanteLor.msi")}\",\"sizeInBytes\":11,\"windowsDsaSignature\":\"c2lnbmF0dXJl\",\"notifyUser\":true}}}}");

            // The client pins an empty certificate collection and shares the fake process service
            // with the updater.
            var client = new ValnovanHTTPClient(new SerializeService(), new ServerCertificateService(new X509Certificate2Collection()),
                null, null, null, processes, null);
            var authenticode = new AuthenticodeCertificateService(new Win32Wrapper(), new MarshalWrapper(), new SignedCmsService(), new FileSignatureVerifier());
            var updater = new UpdaterService(new UpdaterDownloadService(client, CancellationToken.None), new FileService(), new SystemService(),
                registry, signatures, processes, new AppCommunicationService(client, CancellationToken.None),
                new MsiService(authenticode, new ServiceControllerAdapter(), new MutexAdapter(), new FilesystemService()), new ThreadAdapter());

            return updater.Update(server.Url("/appcast.json"), Constants.AutoUpdater.DsaPublicKey);
        }

        /// <summary>
        /// Keeps the text before the last backslash, so "C:\t\a\f.msi" gives "C:\t\a".
        /// </summary>
        private static string TempFolderOf(string downloadedFile) => downloadedFile.Substring(0, downloadedFile.LastIndexOf('\\'));

        [Fact]
        public async Task InstallsANewerVersionAfterClosingTheApp()
        {
            // One major version above the installed one makes the appcast strictly newer.
            Assert.True(await Update($"{InstalledVersion.Major + 1}.0.0"));

            var msi = Assert.Single(signatures.Files);
            var install = Assert.Single(processes.Commands);
            // Only the part before " /Lv+" is compared, leaving out the log arguments; if " /Lv+"
            // is absent, IndexOf gives -1 and Substring throws.
            Assert.Equal($@"{Environment.SystemDirectory}\msiexec.exe /i ""{msi}"" /quiet /norestart", install.Substring(0, install.IndexOf(" /Lv+")));
            // The fake read the file named in the command while it ran, so this proves msiexec was
            // pointed at the downloaded bytes.
            Assert.Equal("msi package", processes.InstalledPackage);
            Assert.False(Directory.Exists(TempFolderOf(msi)));
            // The fake reports LanteLor as running, and the app is asked to close exactly once.
            Assert.Equal(new[] { $"POST /close {Constants.AutoUpdater.AppUpdaterOrigin}" }, app.Requests);
            Assert.True(UpdateRegistryUtilities.ShouldNotifyOfUpdate(registry));
        }

        [Theory]
        [InlineData(0, "10.0")]
        [InlineData(1, "10.0.19046")]
        public async Task DownloadsNothingUnlessTheVersionIsNewerAndTheOsIsRecentEnough(int versionStep, string minimumSystemVersion)
        {
            // With versionStep 0 the appcast repeats the installed major, minor and build, so it
            // is not newer; with 1 it is newer, but the minimum 10.0.19046 is one build above the
            // registry's 10.0.19045.
            var version = new Version(InstalledVersion.Major + versionStep, InstalledVersion.Minor, InstalledVersion.Build);

            // Skipping an update still counts as success.
            Assert.True(await Update(version.ToString(), minimumSystemVersion));

            // Only the appcast is fetched; the package is never requested.
            Assert.Equal(new[] { "GET /appcast.json" }, server.Requests);
            Assert.Empty(processes.Commands);
            Assert.Empty(app.Requests);
        }

        [Fact]
        public async Task InstallsNothingWhenTheSignatureDoesNotVerify()
        {
            signatures.Valid = false;

            Assert.False(await Update($"{InstalledVersion.Major + 1}.0.0"));

            // The package was still downloaded and hashed once, and its temporary folder is
            // removed although verification failed.
            Assert.False(Directory.Exists(TempFolderOf(Assert.Single(signatures.Files))));
            Assert.Empty(processes.Commands);
            Assert.Empty(app.Requests);
            Assert.False(UpdateRegistryUtilities.ShouldNotifyOfUpdate(registry));
        }

        [Fact]
        public async Task AFailedInstallIsNoSuccess()
        {
            processes.ExitCode = 1;

            // With exit code 1 the shell run by the fake fails, and Update must report failure.
            Assert.False(await Update($"{InstalledVersion.Major + 1}.0.0"));
            // The install command runs exactly once, with no retry.
            Assert.Single(processes.Commands);
        }

        /// <summary>Stands in for CNG's ECDSA, which Mono lacks; remembers the files it was asked to hash.</summary>
        private class FakeSignatureService : IDsaSignatureService
        {
            public bool Valid = true;
            public readonly List<string> Files = new List<string>();

            public byte[] DoubleSha256AsBytes(Stream stream)
            {
                // The cast throws InvalidCastException if the updater hashes anything but a
                // FileStream; the file's path is recorded for the tests and for Dispose.
                Files.Add(((FileStream)stream).Name);
                // A 32-byte result matches the length of a SHA-256 digest; Verify below ignores
                // its content.
                return new byte[32];
            }

            public byte[] GetSignatureBytes(string signatureBase64) => Convert.FromBase64String(signatureBase64);

            public bool Verify(byte[] fileHash, byte[] signature) => Valid;
        }

        /// <summary>Stands in for msiexec, which this machine lacks: a process that exits with <see cref="ExitCode"/>; the app counts as running.</summary>
        private class FakeProcessService : IProcessService
        {
            public readonly List<string> Commands = new List<string>();
            public string InstalledPackage;
            public int ExitCode;

            /// <summary>
            /// Only a process named LanteLor is reported as running.
            /// </summary>
            public bool IsRunning(string processName) => processName == "LanteLor";

            public string RunCommandGetOutput(string fileName, string arguments, bool includeErrorOutput)
            {
                Commands.Add($"{fileName} {arguments}");
                // The text between the first pair of double quotes is the package path, so /i "X"
                // /quiet gives X; arguments without quotes throw IndexOutOfRangeException.
                InstalledPackage = File.ReadAllText(arguments.Split('"')[1]);
                // A real shell process exiting with ExitCode supplies the outcome, and its output
                // is returned as the command's output.
                return new ProcessService(null, null).RunCommandGetOutput("sh", $"-c \"exit {ExitCode}\"", false);
            }

            /// <summary>
            /// Each remaining member throws, so any call to them fails the test.
            /// </summary>
            public bool IsAdministrator() => throw new NotSupportedException();
            public void OpenWebpageUsingUrl(string url) => throw new NotSupportedException();
            public void RunCommandWithAdminElevation(string fileName, string arguments) => throw new NotSupportedException();
            public string GetProcessExecutablePath(int processId) => throw new NotSupportedException();
        }
    }

    [Collection("LocalPorts")]
    public class MsiLogRotationTests
    {
        // MsiService's Windows path; under Mono it names a file of the current directory.
        private const string Log = @"C:\ProgramData\LanteLor\Logs\LanteLorUpdaterMsiExec";

        [Theory]
        [InlineData(1000001, true)]
        [InlineData(1000000, false)]
        public void RotatesTheLogOnlyWhenItExceedsOneMegabyte(int size, bool rotates)
        {
            // Ten names: index 0 is the live log, indexes 1 to 9 are the numbered logs 0 to 8.
            var names = Enumerable.Range(0, 9).Select(i => $"{Log}.{i}.log").Prepend($"{Log}.log").ToArray();
            try
            {
                // The live log gets exactly size characters, one above or at one million.
                File.WriteAllText(names[0], new string('x', size));
                // Numbered logs 0 to 7 are written, leaving log 8 absent.
                for (var i = 0; i < 8; i++)
                {
                    File.WriteAllText(names[i + 1], $"log {i}");
                }

                // Only the filesystem dependency is supplied.
                new MsiService(null, null, null, new FilesystemService()).RotateMsiExecLogfile();

                // A missing file reads as null.
                var contents = names.Select(name => File.Exists(name) ? File.ReadAllText(name) : null);
                var logs = Enumerable.Range(0, 8).Select(i => $"log {i}");
                var log = new string('x', size);
                // A rotation leaves the live log empty, moves its content to log 0 and shifts each
                // numbered log up one, so old log 7 becomes log 8; without rotation every file is
                // unchanged and log 8 stays absent.
                Assert.Equal(rotates ? new[] { "", log }.Concat(logs) : new[] { log }.Concat(logs).Append(null), contents);
            }
            finally
            {
                // Removes all ten names, including any the rotation created.
                Array.ForEach(names, File.Delete);
            }
        }
    }
}
