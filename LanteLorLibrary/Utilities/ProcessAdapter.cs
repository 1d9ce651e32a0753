using System.Diagnostics;

namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// A process, seen through the facts the library asks of it.
    /// </summary>
    public class ProcessAdapter
    {
        private readonly Process Process;

        /// <summary>
        /// The adapter never disposes the process; whoever passes it in does. FileName reads
        /// MainModule, which throws when the process cannot be opened or has exited.
        /// </summary>
        public ProcessAdapter(Process process)
        {
            Process = process;
        }

        /// <summary>The full path of the process's executable.</summary>
        public string FileName => Process.MainModule.FileName;

        /// <summary>The terminal-services session the process runs in.</summary>
        public int SessionId => Process.SessionId;
    }
}
