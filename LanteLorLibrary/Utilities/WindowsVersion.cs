/*
 * Holds a Windows version's four numeric parts with its product name and display version, and
 * formats them either for people or as a dotted version.
 */
namespace LanteLorLibrary.Utilities
{
    public class WindowsVersion : IWindowsVersion
    {
        public WindowsVersion(int major, int minor, int build, int revision, string productName, string displayVersion)
        {
            Major = major;
            Minor = minor;
            Build = build;
            Revision = revision;
            ProductName = productName;
            DisplayVersion = displayVersion;
        }

        public int Major { get; }
        public int Minor { get; }
        public int Build { get; }
        public int Revision { get; }
        public string ProductName { get; }
        public string DisplayVersion { get; }

        public string HumanReadable()
        {
            // An empty display version is left out. For example, "Windows 10 Pro", "22H2", build
            // 19045 and revision 1234 give "Windows 10 Pro 22H2 (build 19045.1234)".
            var release = string.IsNullOrEmpty(DisplayVersion) ? "" : $" {DisplayVersion}";
            return $"{ProductName}{release} (build {Build}.{Revision})";
        }

        public override string ToString()
        {
            return $"{Major}.{Minor}.{Build}.{Revision}";
        }
    }
}
