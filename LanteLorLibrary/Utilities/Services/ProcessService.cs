/*
 * Wraps System.Diagnostics.Process for process lookups and launches, checks whether the current
 * Windows identity is in the Administrators role, and hands executable-path lookups to an
 * IProcessInfoService. The constructor sets that service, which is the only state the class keeps.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;

namespace LanteLorLibrary.Utilities.Services
{
    public class ProcessService : IProcessService
    {
        private readonly IProcessInfoService ProcessInfoService;

        /// <param name="processInfoService">optional; by default a <see cref="Services.ProcessInfoService"/> over the Win32 wrapper</param>
        /// <param name="win32Wrapper">optional; the Win32 wrapper of the default process info service</param>
        public ProcessService(IProcessInfoService processInfoService, IWin32Wrapper win32Wrapper)
        {
            // With no service given, a ProcessInfoService is built over win32Wrapper, with null as
            // its second argument.
            ProcessInfoService = processInfoService ?? new ProcessInfoService(win32Wrapper, null);
        }

        public bool IsRunning(string processName)
        {
            // Each Process in the array holds an OS handle, so each one is disposed; the array's
            // Length is still valid after that.
            var processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
            {
                process.Dispose();
            }
            return processes.Length > 0;
        }

        public string RunCommandGetOutput(string fileName, string arguments, bool includeErrorOutput)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = includeErrorOutput
            };

            using (var process = Process.Start(startInfo))
            {
                // Standard error is read asynchronously while standard output is read
                // synchronously, so a child that fills one pipe cannot block while this code waits
                // on the other.
                var error = includeErrorOutput ? process.StandardError.ReadToEndAsync() : null;
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    // The exception message carries only the standard output text.
                    throw new InvalidOperationException($"{fileName} exited with code {process.ExitCode}: {output}");
                }

                // Error text is appended straight after the standard output, with no separator.
                return error == null ? output : output + error.Result;
            }
        }

        public bool IsAdministrator()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public void OpenWebpageUsingUrl(string url)
        {
            // Process.Start can return null when the shell hands the URL to a process that is
            // already running, hence the null-conditional dispose.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();
        }

        public void RunCommandWithAdminElevation(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            };

            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }

        public string GetProcessExecutablePath(int processId)
        {
            return ProcessInfoService.GetProcessImagePath(processId);
        }
    }
}
