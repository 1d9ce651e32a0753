/*
 * Fakes the machine for a test in two ways. It writes a copy of the shipped windows-host.json,
 * with text replacements, to a unique temp file and points LANTELOR_WINDOWS_HOST at it. It also
 * writes registry values through Set. Set records every value it touches, and Dispose deletes
 * those values and restores the variable captured at construction, so nested instances disposed in
 * reverse order unwind cleanly.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace LanteLor.Tests.Health
{
    /// <summary>
    /// A test's registry values and host file (the shipped one with replacements); Dispose puts both back.
    /// </summary>
    public sealed class MachineState : IDisposable
    {
        // shared by every test that touches the Mono registry or the host file
        public const string Collection = "Updater";
        /// <summary>
        /// Root, subkey path and value name of each value to delete on Dispose. The subkeys
        /// themselves are left in place.
        /// </summary>
        private readonly List<Tuple<RegistryKey, string, string>> values = new List<Tuple<RegistryKey, string, string>>();
        private readonly string hostFile = Path.Combine(Path.GetTempPath(), $"lantelor-host-{Guid.NewGuid():N}.json");
        private readonly string previousHostFile = Environment.GetEnvironmentVariable("LANTELOR_WINDOWS_HOST");

        public MachineState(params string[] hostFileReplacements)
        {
            var host = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "windows-host.json"));
            // Reads the arguments as find and replace pairs. An odd last string is ignored.
            for (var i = 0; i + 1 < hostFileReplacements.Length; i += 2)
            {
                // A find string missing from the host file fails the test here, instead of leaving
                // the file silently unchanged.
                Assert.Contains(hostFileReplacements[i], host);
                host = host.Replace(hostFileReplacements[i], hostFileReplacements[i + 1]);
            }

            File.WriteAllText(hostFile, host);
            Environment.SetEnvironmentVariable("LANTELOR_WINDOWS_HOST", hostFile);
        }

        public MachineState Healthy()
        {
            var version = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            Set(Registry.LocalMachine, version, "CurrentMajorVersionNumber", 10).Set(Registry.LocalMachine, version, "CurrentMinorVersionNumber", 0);
            Set(Registry.LocalMachine, version, "CurrentBuildNumber", "19045");
            foreach (var profile in new[] { "DomainProfile", "StandardProfile", "PublicProfile" })
            {
                Set(Registry.LocalMachine, $@"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\{profile}", "EnableFirewall", 1);
            }

            return this;
        }

        public MachineState Set(RegistryKey root, string key, string name, object value)
        {
            // A null value writes nothing but is still recorded, so a value the code under test
            // writes there later is removed on Dispose.
            if (value != null)
            {
                using (var subKey = root.CreateSubKey(key))
                {
                    subKey.SetValue(name, value);
                }
            }

            values.Add(Tuple.Create(root, key, name));
            return this;
        }

        public void Dispose()
        {
            foreach (var value in values)
            {
                using (var subKey = value.Item1.OpenSubKey(value.Item2, true))
                {
                    // The key may be gone, and deleting with false does not throw on a missing
                    // value, so a value recorded twice is harmless.
                    subKey?.DeleteValue(value.Item3, false);
                }
            }

            Environment.SetEnvironmentVariable("LANTELOR_WINDOWS_HOST", previousHostFile);
            File.Delete(hostFile);
        }
    }
}
