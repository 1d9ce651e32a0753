/*
 * Checks health rules that need no machine state. These are merging two check results, the JSON
 * that drops identifying fields, remediation entity string round trips, and how antivirus display
 * names match label mappings.
 */
using LanteLorLibrary.Configuration;
using LanteLorLibrary.Health;
using LanteLorLibrary.Remediation.RemediationEntities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.WiFi;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace LanteLor.Tests.Health
{
    public class HealthRulesTests
    {
        [Fact]
        public void MergeKeepsOldValuesWhereTheNewCheckHasNone()
        {
            // Merge takes each field from the newer check when it has a value and from the older
            // one when it is null. The older false for the password counts as a value and is
            // carried over.
            var old = new HealthCheckData { DeviceName = "old", IsOperatingSystemUpToDate = true, FirewallEnabled = true, EncryptionEnabled = true, IsPasswordSet = false };
            var merged = new HealthCheckData { DeviceName = "new", FirewallEnabled = false }.Merge(old);

            Assert.Equal("new", merged.DeviceName);
            Assert.False(merged.IsFirewallEnabled);
            Assert.True(merged.IsOperatingSystemUpToDate);
            Assert.True(merged.IsEncryptionEnabled);
            Assert.False(merged.IsPasswordSet);
            // Merging with null leaves unset fields null instead of throwing.
            Assert.Null(new HealthCheckData().Merge(null).IsOperatingSystemUpToDate);
        }

        [Fact]
        public void NonIdentifyingDataLeavesOutNamesKeysNetworksAndSession()
        {
            // Wraps an inner check result with a transaction id and browser details, then sets a
            // computer key, so every identifying field is filled before serializing.
            var data = new HealthCheckData(
                "txid-1", "Firefox", "120", "firefox.exe",
                new HealthCheckData
                {
                    DeviceName = "SECRET-PC",
                    UserName = "jdoe",
                    FirewallEnabled = true,
                    DesktopSessionKey = "session-key-9",
                    WiFiNetworks = new List<WiFiNetwork> { new WiFiNetwork { SsidHash = "ssidhash-7" } }
                })
            { ComputerKey = "compkey-3" };

            var json = data.GetNonIdentifyingHealthCheckData();

            // The transaction id must be absent as well, while the browser name stays in.
            foreach (var identifying in new[] { "SECRET-PC", "jdoe", "compkey-3", "session-key-9", "ssidhash-7", "txid-1" })
            {
                Assert.DoesNotContain(identifying, json);
            }

            Assert.Contains("\"firewall_enabled\":true", json);
            Assert.Contains("Firefox", json);
            // Serializing the subset must not clear fields on the object itself.
            Assert.Equal("SECRET-PC", data.DeviceName);
        }

        [Fact]
        public void RemediationEntityStringsRoundTrip()
        {
            // Every enum value must survive conversion to a string and back, also when
            // upper-cased. Only Unknown may use Unknown's resource key.
            foreach (RemediationEntity entity in Enum.GetValues(typeof(RemediationEntity)))
            {
                var entityString = RemediationEntities.EntityToString(entity);

                Assert.Equal(entity, RemediationEntities.EntityFromString(entityString));
                Assert.Equal(entity, RemediationEntities.EntityFromString(entityString.ToUpperInvariant()));
                Assert.Equal(entity == RemediationEntity.Unknown, RemediationEntities.ResourceKeyForEntity(RemediationEntity.Unknown) == RemediationEntities.ResourceKeyForEntity(entity));
            }
        }

        [Theory]
        [InlineData("antivirus")]
        [InlineData(null)]
        public void UnknownRemediationStringsAreUnknown(string entityString)
        {
            // Both an unmatched string and null fall back to Unknown rather than throwing.
            Assert.Equal(RemediationEntity.Unknown, RemediationEntities.EntityFromString(entityString));
        }

        [Theory]
        [InlineData("Windows Defender", "defender")]
        [InlineData("windows defender", null)]
        [InlineData("SOPHOS Intercept X", "sophos")]
        public void SecurityAgentsMatchExactlyOrByProductName(string displayName, string expectedLabel)
        {
            // The last flag differs between the two mappings. A lower-case Windows Defender name
            // is expected to match nothing, while the upper-case SOPHOS product name is expected
            // to match the Sophos entry.
            var mappings = new Dictionary<string, SecurityAgentLabelMapping>
            {
                { "Windows Defender", new SecurityAgentLabelMapping("defender", "Windows Defender", "Windows Defender", true) },
                { "Sophos", new SecurityAgentLabelMapping("sophos", "Sophos", "Sophos Endpoint Agent", false) }
            };
            var scanner = new SecurityAgentScanner(new OneProductWmi(displayName), new RegistryService(), mappings);

            // SingleOrDefault yields null when no agent matches, and it fails the test if one
            // product produced two labels.
            Assert.Equal(expectedLabel, scanner.GetSecurityAgents().Select(agent => agent.Label).SingleOrDefault());
        }

        /// <summary>
        /// Answers every namespace and query with the same single row, so the scanner sees exactly
        /// one product with the given display name.
        /// </summary>
        private class OneProductWmi : IWmiService
        {
            private readonly string displayName;

            public OneProductWmi(string displayName)
            {
                this.displayName = displayName;
            }

            public IList<IDictionary<string, object>> Query(string wmiNamespace, string query) =>
                new List<IDictionary<string, object>> { new Dictionary<string, object> { { "displayName", displayName } } };
        }
    }
}
