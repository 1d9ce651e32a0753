// Stand-in helper: reads the host file that describes the Windows machine the stand-ins answer for
// (stubs/windows/windows-host.json beside LanteLorLibrary.dll, or the file named by LANTELOR_WINDOWS_HOST).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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

        /// <summary>The member of a JSON object with this name, matched without regard to case; null when there is none.</summary>
        public static XElement Member(XElement jsonObject, string name)
        {
            return jsonObject?.Elements().FirstOrDefault(member =>
                string.Equals((string)member.Attribute("item") ?? member.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The items of a JSON array; none when there is no array.</summary>
        public static IEnumerable<XElement> Items(XElement jsonArray)
        {
            return jsonArray?.Elements() ?? Enumerable.Empty<XElement>();
        }

        /// <summary>A JSON number, boolean or string as an int (or double), bool or string; null for anything else.</summary>
        public static object Value(XElement jsonValue)
        {
            switch ((string)jsonValue?.Attribute("type"))
            {
                case "number":
                    return int.TryParse(jsonValue.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)
                        ? number : (object)double.Parse(jsonValue.Value, CultureInfo.InvariantCulture);
                case "boolean":
                    return jsonValue.Value == "true";
                case "string":
                case null when jsonValue != null && !jsonValue.HasElements:
                    return jsonValue.Value;
                default:
                    return null;
            }
        }
    }
}
