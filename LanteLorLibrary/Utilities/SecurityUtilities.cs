using Common.Logging;
using System;
using System.Diagnostics;
using System.IO;

namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// Process hardening and install-location checks done at start-up.
    /// </summary>
    public static class SecurityUtilities
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SecurityUtilities));

        private const uint LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800;

        // SYSTEM and administrators: full access; everyone: PROCESS_QUERY_LIMITED_INFORMATION | SYNCHRONIZE.
        private const string LimitedDetailQueriesDacl = "D:P(A;;GA;;;SY)(A;;GA;;;BA)(A;;0x101000;;;WD)";

        /// <summary>
        /// Removes the current directory from the DLL search path and restricts the default search to System32.
        /// </summary>
        public static void EnforceSecureLoadLibraries(IWin32Wrapper win32Wrapper)
        {
            if (!win32Wrapper.SetDllDirectory(""))
            {
                logger.Error("Unable to remove the current directory from the DLL search path");
            }

            if (!win32Wrapper.SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_SYSTEM32))
            {
                logger.Error("Unable to restrict the default DLL directories");
            }
        }

        /// <summary>
        /// Lets other users' processes query only limited details of this process (such as its image name).
        /// </summary>
        public static void SetCurrentProcessDACLToAllowLimitedDetailQueries()
        {
            if (!new Win32Wrapper().SetCurrentProcessDacl(LimitedDetailQueriesDacl))
            {
                logger.Error("Unable to set the DACL of the current process");
            }
        }

        /// <summary>
        /// True if the process's executable is not inside the Program Files folder.
        /// </summary>
        public static bool IsRunningFromUnsupportedLocation(ProcessAdapter process)
        {
            var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + Path.DirectorySeparatorChar;
            return !process.FileName.StartsWith(programFiles, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Ends a service whose executable is not inside the Program Files folder.
        /// </summary>
        public static void EnsureServiceIsRunningFromProgramFiles()
        {
            var process = new ProcessAdapter(Process.GetCurrentProcess());
            if (IsRunningFromUnsupportedLocation(process))
            {
                logger.Error($"Running from unsupported install location ({process.FileName}).");
                Environment.Exit(1);
            }
        }
    }
}
