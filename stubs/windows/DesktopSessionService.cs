// Stand-in for the terminal-services session lookup (WTSQuerySessionInformation): the plainest answer this machine
// gives is the session id of the current process.
using LanteLorLibrary.Utilities;
using System.Diagnostics;

namespace LanteLorLibrary.DesktopSessions.Utilities.Services
{
    public class DesktopSessionService : IDesktopSessionService
    {
        private readonly ProcessAdapter currentProcess;

        /// <param name="currentProcess">The app's process; null for the current process.</param>
        public DesktopSessionService(ProcessAdapter currentProcess)
        {
            this.currentProcess = currentProcess ?? new ProcessAdapter(Process.GetCurrentProcess());
        }

        public int GetCurrentSessionId()
        {
            return currentProcess.SessionId;
        }
    }
}
