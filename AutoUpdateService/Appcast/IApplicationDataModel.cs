/*
 * Read-only view of an offered update, which UpdaterService uses to decide on, download, verify
 * and install it.
 */
using System;

namespace AutoUpdateService.Appcast
{
    public interface IApplicationDataModel
    {
        string Name { get; }
        DateTime DatePublished { get; }
        string MinimumSystemVersion { get; }
        string Version { get; }
        Uri Url { get; }
        int SizeInBytes { get; }
        string WindowsDsaSignature { get; }
        bool NotifyUser { get; }
    }
}
