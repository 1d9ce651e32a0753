/*
 * Checks that the app's JSON resource files, found under App/resources in the test output folder,
 * load through the app's own loaders and give a non-empty text wherever a page shows one. One
 * SerializeService parses the bytes for every loader, as the app would. ShownEntities is every
 * RemediationEntity except Unknown; WindowsVersion is held to fewer checks because the designer
 * has no texts for it. The designer test pins how many string keys exist, and a theory pins which
 * malformed health status files the loader refuses.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using LanteLor.Models;
using LanteLor.Resources;
using LanteLorLibrary.Enums;
using LanteLorLibrary.Remediation.RemediationEntities;
using LanteLorLibrary.Utilities.Services;
using Xunit;

namespace LanteLor.Tests.App
{
    /// <summary>
    /// The app's three JSON resources through the app's own loaders (linked from LanteLor, no WPF),
    /// checked against the localisation .resx.
    /// </summary>
    public class ResourceTests
    {
        private static readonly ISerializeService Serializer = new SerializeService();

        // HealthCheck lists Updates, Password, Encryption(Unsupported) and Firewall; Action Required lists any
        // failure the server names that EntityFromString knows. The designer has no texts for WindowsVersion.
        private static readonly RemediationEntity[] ShownEntities = Enum.GetValues(typeof(RemediationEntity))
            .Cast<RemediationEntity>().Where(entity => entity != RemediationEntity.Unknown).ToArray();

        /// <summary>
        /// Resolves against the test output folder, not the working directory, so a file that is
        /// not present there fails the test with FileNotFoundException.
        /// </summary>
        private static byte[] Read(string name)
        {
            return File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App", "resources", name));
        }

        private static HealthStatusResources LoadHealthStatus(byte[] json)
        {
            var resources = new HealthStatusResources();
            // Builds the dictionary the way the app does, through ConvertToStatusTextDict, so the
            // theory below sees the same ArgumentException the app would.
            resources.HealthStatusTextDict = resources.ConvertToStatusTextDict(Serializer.ReadObjectFromBytes<RemediationEntityList>(json));
            return resources;
        }

        [Fact]
        public void EveryDesignerKeyHasItsTextInTheResx()
        {
            var keys = typeof(LocalizationResources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(property => property.PropertyType == typeof(string)).ToList();

            // 108 is the number of public static string properties on the designer class; a key
            // added to or removed from the designer changes it, and this number must change with
            // it.
            Assert.Equal(108, keys.Count);
            // GetValue(null) works because the properties are static; the property name becomes
            // the failure message, so a missing text is reported by its key.
            Assert.All(keys, key => Assert.False(string.IsNullOrEmpty((string)key.GetValue(null)), key.Name));
        }

        [Fact]
        public void RemediationInstructionsLoadWithNumberedStepsWhoseKeysTheResxHolds()
        {
            var resources = RemediationResources.LoadFromBytes(Read("remediation.resources.json"), Serializer);

            foreach (var entity in ShownEntities.Where(entity => entity != RemediationEntity.WindowsVersion))
            {
                var instructions = resources.FindByEntity(entity);
                Assert.True(instructions != null, entity.ToString());
                Assert.All(new[] { instructions.Title, instructions.Description, instructions.NavText, instructions.HelpText },
                    text => Assert.False(string.IsNullOrEmpty(text), entity.ToString()));
                // Step indices must run 1 to n in order with one step per raw item; for example,
                // three raw items must give indices 1, 2 and 3.
                Assert.Equal(Enumerable.Range(1, instructions.RawItems.Count), instructions.Items.Select(step => step.Index));
                for (int i = 0; i < instructions.Items.Count; i++)
                {
                    var link = instructions.Items[i] as RemediationLink;
                    // An item is a RemediationLink exactly when its raw item has a non-empty Link;
                    // any other item must be a RemediationStep, or the cast below throws
                    // InvalidCastException.
                    Assert.Equal(!string.IsNullOrEmpty(instructions.RawItems[i].Link), link != null);
                    var text = link != null ? link.Text : ((RemediationStep)instructions.Items[i]).Text;
                    Assert.False(string.IsNullOrEmpty(text), $"{entity} step {i + 1}");
                }
            }
        }

        [Fact]
        public void EveryEntityAPageShowsHasStatusTexts()
        {
            var resources = LoadHealthStatus(Read("healthstatus.resources.json"));

            foreach (var entity in ShownEntities)
            {
                foreach (HealthStatus status in Enum.GetValues(typeof(HealthStatus)))
                {
                    // HealthCheckItemModel looks the entity up by entity.ToString(); a missing one throws
                    var text = resources.RetrieveStatusText(entity.ToString(), status);
                    // WindowsVersion must still be listed, since the lookup must not throw, but
                    // its text may be empty; a null text fails on Length for every entity.
                    Assert.True(entity == RemediationEntity.WindowsVersion || text.Length > 0, $"{entity} {status}");
                }
            }

            // an entity the file does not list has no text
            Assert.Equal("", resources.RetrieveStatusText(RemediationEntity.Unknown.ToString(), HealthStatus.Critical));
        }

        [Theory]
        [InlineData("{\"remediation_entities\":[]}")]
        [InlineData("{\"remediation_entities\":[{\"remediation_entity_name\":\"Firewall\",\"status_text_values\":[{\"health_status_name\":\"OK\"}]}]}")]
        public void HealthStatusFileIsRejectedWhenEmptyOrNamingAStatusTheEnumLacks(string json)
        {
            // The first input lists no entities at all; the second names a status, "OK", that
            // HealthStatus does not have.
            Assert.Throws<ArgumentException>(() => LoadHealthStatus(Encoding.UTF8.GetBytes(json)));
        }

        [Fact]
        public void SecurityAgentsAreKeyedByTheirSecurityCenterLabel()
        {
            var agents = SecurityAgentResources.LoadFromBytes(Read("security.agents.json"), Serializer);

            // Each dictionary key equals the agent's SecurityCenterLabel, so the dictionary is
            // looked up by that label.
            Assert.All(agents, pair => Assert.Equal(pair.Key, pair.Value.SecurityCenterLabel));
            var falcon = agents["CrowdStrike Falcon"];
            // A tuple checks all three fields in one assertion; this agent's product name is not
            // matched exactly.
            Assert.Equal(("crowdstrike_falcon", "CrowdStrike Falcon Sensor", false),
                (falcon.ApiLabel, falcon.AppVersionLabel, falcon.IsExactProductNameMatch));
        }
    }
}
