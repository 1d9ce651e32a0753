namespace LanteLorLibrary.DesktopSessions.Utilities.Services
{
    /// <summary>
    /// The desktop (terminal-services) session this app runs in, which a health report names beside its desktop session key.
    /// </summary>
    public interface IDesktopSessionService
    {
        /// <summary>The id of the session the app runs in.</summary>
        int GetCurrentSessionId();
    }
}
