namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Queries about processes, and starting them.
    /// </summary>
    public interface IProcessService
    {
        /// <summary>
        /// True when at least one process has this name; the name is given without the .exe
        /// extension.
        /// </summary>
        bool IsRunning(string processName);

        /// <summary>Runs the command, waits for it to end, and returns what it wrote (and its error output if asked);
        /// throws when it ends with an exit code other than 0.</summary>
        string RunCommandGetOutput(string fileName, string arguments, bool includeErrorOutput);

        /// <summary>
        /// Whether the current Windows identity is in the Administrators role.
        /// </summary>
        bool IsAdministrator();

        /// <summary>
        /// Opens the URL through the shell, so its default handler opens it.
        /// </summary>
        void OpenWebpageUsingUrl(string url);

        /// <summary>Runs the command elevated (UAC "runas") and waits for it to end.</summary>
        void RunCommandWithAdminElevation(string fileName, string arguments);

        /// <summary>The full path of the executable of the process with the id, or null.</summary>
        string GetProcessExecutablePath(int processId);
    }
}
