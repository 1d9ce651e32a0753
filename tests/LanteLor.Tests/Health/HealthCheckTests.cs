/*
 * Runs the device health check end to end against a faked machine. MachineState writes registry
 * values and a copy of the shipped host file with text replacements, and a DeviceHealthReporter
 * built from real services reads them back. The theory turns one fact off at a time and expects
 * only the matching field to change. The facts cover the held update search result, a failing
 * update service, the abbreviated check's log output and the salted Wi-Fi hashes. Every test
 * disposes its MachineState, so the registry values and the host file variable are put back before
 * the next test.
 */
using LanteLorLibrary.Communication;
using LanteLorLibrary.Configuration;
using LanteLorLibrary.DesktopSessions.Utilities.Services;
using LanteLorLibrary.Health;
using LanteLorLibrary.Update;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.WiFi;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace LanteLor.Tests.Health
{
    /// <summary>
    /// Joins the collection shared by the classes that change the registry or the host file
    /// variable, so xUnit runs none of them alongside each other.
    /// </summary>
    [Collection(MachineState.Collection)]
    public class HealthCheckTests
    {
        /// <summary>
        /// Maps the antivirus display name found on the machine to the label that is reported. A
        /// display name with no entry here yields no security agent, which the no-antivirus case
        /// relies on.
        /// </summary>
        private static readonly Dictionary<string, SecurityAgentLabelMapping> SecurityAgents = new Dictionary<string, SecurityAgentLabelMapping>
        {
            { "Windows Defender", new SecurityAgentLabelMapping("windows_defender", "Windows Defender", "Windows Defender", true) }
        };

        [Theory]
        [InlineData("healthy")]
        [InlineData("firewall off")]
        [InlineData("pending update")]
        [InlineData("no antivirus")]
        [InlineData("volume not encrypted")]
        [InlineData("no password")]
        [InlineData("apostrophe in user name")]
        public async Task FullHealthCheckAnswersFromTheRegistryAndTheHostFile(string change)
        {
            // Each array is a flat list of find and replace pairs, applied to the host file in
            // order. The apostrophe case holds two pairs, so the user name changes both at the end
            // of the path and in the Name field. Healthy and firewall off have no entry, so they
            // get an empty array and an unchanged host file.
            var hostChanges = new Dictionary<string, string[]>
            {
                { "pending update", new[] { "\"pendingUpdates\": []", "\"pendingUpdates\": [ { \"title\": \"2026-12 Cumulative Update\" } ]" } },
                { "no antivirus", new[] { "{ \"displayName\": \"Windows Defender\"", "{ \"displayName\": \"Other Antivirus\"" } },
                { "volume not encrypted", new[] { "\"ProtectionStatus\": 1", "\"ProtectionStatus\": 0" } },
                { "no password", new[] { "\"PasswordRequired\": true", "\"PasswordRequired\": false" } },
                { "apostrophe in user name", new[] { "\\\\user\"", "\\\\o'neill\"", "\"Name\": \"user\"", "\"Name\": \"o'neill\"" } }
            };
            // Healthy writes the OS version and turns the firewall on for all three profiles, so
            // each case starts from a passing baseline before its one change.
            using (var machine = new MachineState(hostChanges.TryGetValue(change, out var replacements) ? replacements : new string[0]).Healthy())
            {
                if (change == "firewall off")
                {
                    // Setting only the public profile to 0, over the value Healthy wrote, is
                    // expected to make the check report the firewall off. The value is recorded a
                    // second time, and the deletion on Dispose does not throw when it meets the
                    // value already gone.
                    machine.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\PublicProfile", "EnableFirewall", 0);
                }

                // The reporter is built fresh for this call, so its update search and cache start
                // empty. The result is cast to reach the HealthCheckData fields.
                var data = (HealthCheckData)await Reporter().PerformHealthCheck("", false, CommunicationScheme.Http, "https://example.test", "firefox.exe", desktopSessionKey: "dsk-1");

                Assert.Equal(Environment.MachineName, data.DeviceName);
                Assert.Equal(change == "apostrophe in user name" ? "o'neill" : "user", data.UserName);
                Assert.Equal("Microsoft Windows 10 Pro", data.OperatingSystemName);
                // Built from the major 10, minor 0 and build 19045 values that Healthy writes,
                // with a trailing .0.
                Assert.Equal("10.0.19045.0", data.OperatingSystemVersion);
                // Expected false only when the host file lists a pending update. Every other case
                // expects this fact true.
                Assert.Equal(change != "pending update", data.IsOperatingSystemUpToDate);
                Assert.Equal(change != "firewall off", data.IsFirewallEnabled);
                Assert.Equal(change != "volume not encrypted", data.IsEncryptionEnabled);
                Assert.Equal(change != "no password", data.IsPasswordSet);
                Assert.True(data.IsTpmPresent);
                // Renaming the product to one missing from SecurityAgents is expected to leave the
                // list empty rather than report an unlabeled agent.
                Assert.Equal(change == "no antivirus" ? new string[0] : new[] { "windows_defender" }, data.SecurityAgents.Select(agent => agent.Label));
                Assert.Equal("dsk-1", data.DesktopSessionKey);
            }
        }

        /// <summary>
        /// The same reporter serves all three checks because it holds the last update search
        /// result. With false, the second check keeps the earlier up-to-date answer even though the
        /// host file now lists an update. Only the check passed true searches again and sees that
        /// update.
        /// </summary>
        [Fact]
        public async Task ACheckThatDoesNotRefreshKeepsTheLastSearchForUpdates()
        {
            var reporter = Reporter();
            using (new MachineState().Healthy())
            {
                Assert.True((await reporter.PerformHealthCheck("", false)).IsOperatingSystemUpToDate);
                // The inner MachineState rewrites the host file and points the variable at its own
                // copy. On its Dispose the variable returns to the outer state's file.
                using (new MachineState("\"pendingUpdates\": []", "\"pendingUpdates\": [ { \"title\": \"KB1\" } ]"))
                {
                    Assert.True((await reporter.PerformHealthCheck("", false)).IsOperatingSystemUpToDate);
                    Assert.False((await reporter.PerformHealthCheck("", true)).IsOperatingSystemUpToDate);
                }
            }
        }

        /// <summary>
        /// The update service throws from CheckForUpdates, and the check is still expected to
        /// finish. Only the up-to-date fact is left null, and the firewall fact is still read.
        /// </summary>
        [Fact]
        public async Task AFailingUpdateSearchLeavesOnlyItsFactNull()
        {
            using (new MachineState().Healthy())
            {
                var data = await Reporter(new FailingUpdateService()).PerformHealthCheck("", true);

                Assert.Null(data.IsOperatingSystemUpToDate);
                Assert.True(data.IsFirewallEnabled);
            }
        }

        /// <summary>
        /// The update service and several other services are passed as null. The abbreviated check
        /// is still expected to read firewall, encryption and antivirus, while os_up_to_date stays
        /// null.
        /// </summary>
        [Fact]
        public void AbbreviatedHealthCheckWritesTheNonIdentifyingDataToItsFile()
        {
            // A unique temp name keeps runs apart, and the finally block deletes the file even
            // when an assertion fails.
            var logFile = Path.Combine(Path.GetTempPath(), $"lantelor-health-{Guid.NewGuid():N}.log");
            using (new MachineState("\"ProtectionStatus\": 1", "\"ProtectionStatus\": 0").Healthy())
            {
                try
                {
                    var fileService = new FileService();
                    var processService = new ProcessService(null, null);
                    var registryService = new RegistryService();
                    var wmiService = new WmiService();
                    var userService = new UserService(processService, registryService, null, null);
                    var deviceHealthReporter = new DeviceHealthReporter(new HealthInformationService(typeof(HealthCheckTests).Assembly,
                            null,
                            new SecurityAgentScanner(wmiService, registryService, SecurityAgents),
                            registryService,
                            wmiService,
                            new EncryptionStateService(),
                            fileService,
                            new SystemService(),
                            null,
                            new PasswordService(userService, new PasswordPresenceCache(userService, null)),
                            null, null, null, null, null, null),
                        null, null, null);
                    fileService.WriteToLogFile(deviceHealthReporter.PerformAbbreviatedHealthCheck().GetNonIdentifyingHealthCheckData(), logFile);

                    var written = File.ReadAllText(logFile);
                    // False because the host file replacement set ProtectionStatus to 0.
                    Assert.Contains("\"encryption_enabled\":false", written);
                    Assert.Contains("\"firewall_enabled\":true", written);
                    Assert.Contains("\"label\":\"windows_defender\"", written);
                    Assert.Contains("\"os_up_to_date\":null", written);
                    // The machine name is identifying, so its absence shows that the log holds
                    // only the non-identifying subset.
                    Assert.DoesNotContain(Environment.MachineName, written);
                }
                finally
                {
                    File.Delete(logFile);
                }
            }
        }

        [Fact]
        public void WiFiScannerKeepsTheNetworkIdsHashedWithTheSalt()
        {
            using (new MachineState("\"ssid\": \"LanteLorHome\"", "\"ssid\": \"Cafe\""))
            {
                var cache = new HealthDataCache();
                var scanner = new WiFiScanner("salt-1", new WiFiService(new HashingService(), null), cache, new TimerAdapter());
                scanner.StartBackgroundScan();
                // Polls at most 100 times at 50 ms, about five seconds, then stops the scanner
                // either way. If no scan finished, the assertions below fail on the null list.
                for (var i = 0; i < 100 && cache.WiFiNetworks == null; i++)
                {
                    Thread.Sleep(50);
                }

                scanner.Stop();

                var network = Assert.Single(cache.WiFiNetworks);
                // Each hash covers the salt directly followed by the raw value, with no separator:
                // salt-1 and Cafe are hashed as salt-1Cafe.
                Assert.Equal(Sha256Hex("salt-1Cafe"), network.SsidHash);
                Assert.Equal(Sha256Hex("salt-102:00:00:00:00:01"), network.BssidHash);
                Assert.True(network.IsConnected);
            }
        }

        /// <summary>
        /// BitConverter gives upper-case bytes joined by dashes. Dropping the dashes and lowering
        /// the case gives the 64-character lower-case hex that is compared against.
        /// </summary>
        private static string Sha256Hex(string text) =>
            BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();

        private static DeviceHealthReporter Reporter(IUpdateService updateService = null)
        {
            // as App joins it, without Valnovan Connect
            var registryService = new RegistryService();
            var processService = new ProcessService(null, null);
            var wmiService = new WmiService();
            var systemService = new SystemService();
            var userService = new UserService(processService, registryService, null, null);
            // Every call creates its own HealthDataCache and update service, so separate reporters
            // share no cached results.
            var healthInformationService = new HealthInformationService(typeof(HealthCheckTests).Assembly,
                updateService ?? new UpdateService(new UpdateApi()),
                new SecurityAgentScanner(wmiService, registryService, SecurityAgents),
                registryService,
                wmiService,
                new EncryptionStateService(),
                new FileService(),
                systemService,
                new PackageService(),
                new PasswordService(userService, new PasswordPresenceCache(userService, null)),
                userService,
                new HealthDataCache(),
                null,
                new DesktopSessionService(null),
                new TpmConnector(),
                null);
            // The HTTP client argument is null because these tests run checks but never send
            // reports.
            return new DeviceHealthReporter(healthInformationService, null, new SerializeService(),
                new ConfigurationService(processService, registryService, new AutoUpdaterStateService(systemService)));
        }

        /// <summary>
        /// Throws from CheckForUpdates for either argument and never gives an up-to-date answer, so
        /// the health check meets an update search that always fails.
        /// </summary>
        private class FailingUpdateService : IUpdateService
        {
            public bool? IsOperatingSystemUpToDate => null;

            public Task CheckForUpdates(bool online) => throw new InvalidOperationException("Windows Update search failed");
        }
    }
}
