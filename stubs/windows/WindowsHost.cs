// Stand-in helper: reads the host file that describes the Windows machine the stand-ins answer for
// (stubs/windows/windows-host.json beside LanteLorLibrary.dll, or the file named by LANTELOR_WINDOWS_HOST).
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;

namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// The host file, read as JSON into an XML tree (JsonReaderWriterFactory's mapping: objects and
    /// arrays are elements, array items are &lt;item&gt; elements, names that are not XML names are kept in the "item" attribute).
    /// </summary>
    public static class WindowsHost
    {
        public const string PathVariable = "LANTELOR_WINDOWS_HOST";

        /// <summary>The host file named by the environment, else the one beside LanteLorLibrary.dll (before any shadow copy).</summary>
        public static string HostFilePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(PathVariable);
                return string.IsNullOrEmpty(path)
                    ? Path.Combine(Path.GetDirectoryName(new Uri(typeof(WindowsHost).Assembly.CodeBase).LocalPath), "windows-host.json")
                    : path;
            }
        }

        /// <summary>Reads the host file afresh, so a test or a try can change it while the program runs.</summary>
        public static XElement Read()
        {
            using (var stream = File.OpenRead(HostFilePath))
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(stream, XmlDictionaryReaderQuotas.Max))
            {
                return XElement.Load(reader);
            }
        }
    }
}
