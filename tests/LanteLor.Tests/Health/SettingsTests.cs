/*
 * Checks that settings read from the registry rank an administrator's policy above the user's own
 * setting. It also checks which settings page the Remediator opens for an entity. Registry values
 * are written through MachineState, so they are deleted after each case.
 */
using LanteLorLibrary.Remediation;
using LanteLorLibrary.Remediation.RemediationEntities;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using Xunit;

namespace LanteLor.Tests.Health
{
    [Collection(MachineState.Collection)]
    public class SettingsTests
    {
        private const string Settings = @"SOFTWARE\Valnovan\LanteLor";
        private const string Policies = @"SOFTWARE\Policies\Valnovan\LanteLor";
        private readonly RegistryService registry = new RegistryService();

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void AnAdminPolicyWinsOverTheUsersSetting(int policy)
        {
            // Writes the policy under HKLM for all three settings. The user's values are recorded
            // as null, so whatever the setters write there is deleted afterwards.
            using (new MachineState()
                .Set(Registry.LocalMachine, Policies, "VerboseLogging", policy)
                .Set(Registry.LocalMachine, Policies, "DesktopSessionsDisabled", policy)
                .Set(Registry.LocalMachine, Policies, "ShowFirewall", policy)
                .Set(Registry.CurrentUser, Settings, "VerboseLogging", null)
                .Set(Registry.CurrentUser, Settings, "DesktopSessionsDisabled", null))
            {
                // The user asks for the opposite of the policy, so each getter below must return
                // the policy's value.
                RegistryUtilities.SetVerboseLoggingEnabled(policy == 0, registry);
                RegistryUtilities.SetDesktopSessionsDisabled(policy == 0, registry);

                Assert.Equal(policy == 1, RegistryUtilities.GetVerboseLoggingEnabled(registry));
                Assert.True(RegistryUtilities.IsVerboseLoggingSetByAdmin(registry));
                Assert.Equal(policy == 1, RegistryUtilities.GetDesktopSessionsDisabled(registry));
                // Expected hidden for both 0 and 1, because any policy value takes the choice away
                // from the user.
                Assert.False(RegistryUtilities.GetDesktopSessionsPreferenceVisible(registry));
                // ShowFirewall at 0 hides the firewall entity. Updates has no policy and stays
                // visible.
                Assert.Equal(policy == 1, RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Firewall, registry));
                Assert.True(RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Updates, registry));
            }
        }

        [Theory]
        [InlineData(RemediationEntity.Updates, "ms-settings:windowsupdate")]
        [InlineData(RemediationEntity.EncryptionUnsupported, null)]
        public void RemediatorOpensTheEntitysSettingsPage(RemediationEntity entity, string page)
        {
            var processService = new PageRecorder();

            // RemediateEntity returns true only when there is a page to open.
            // EncryptionUnsupported opens nothing.
            Assert.Equal(page != null, new Remediator(processService).RemediateEntity(entity));
            Assert.Equal(page == null ? new string[0] : new[] { page }, processService.Opened);
        }

        /// <summary>
        /// Records the URLs it is asked to open. Every other member throws, so the test fails if
        /// the Remediator does anything but open a page.
        /// </summary>
        private class PageRecorder : IProcessService
        {
            public List<string> Opened { get; } = new List<string>();

            public void OpenWebpageUsingUrl(string url) => Opened.Add(url);

            public bool IsRunning(string name) => throw new NotSupportedException();

            public string RunCommandGetOutput(string file, string args, bool errors) => throw new NotSupportedException();

            public bool IsAdministrator() => throw new NotSupportedException();

            public void RunCommandWithAdminElevation(string file, string args) => throw new NotSupportedException();

            public string GetProcessExecutablePath(int id) => throw new NotSupportedException();
        }
    }
}
