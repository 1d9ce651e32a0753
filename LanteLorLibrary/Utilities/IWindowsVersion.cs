namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// The Windows version, as Windows records it in the registry.
    /// </summary>
    public interface IWindowsVersion
    {
        /// <summary>A human readable form, such as "Windows 10 Pro 22H2 (build 19045.3803)".</summary>
        string HumanReadable();

        /// <summary>"major.minor.build.revision", readable by <see cref="System.Version"/>.</summary>
        string ToString();
    }
}
