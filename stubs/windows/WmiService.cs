// Stand-in for WMI (System.Management): answers the query from the "wmi" section of the host file,
// which lists the instances of each class per namespace.
using LanteLorLibrary.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Answers a WQL SELECT from the "wmi" section of the host file, read anew on each call,
    /// instead of from the live system; unlike WMI, its WHERE clause takes only =, &lt;&gt; and !=
    /// conditions joined by AND, with no OR, LIKE or ordering comparisons, and every value is
    /// compared as text.
    /// </summary>
    public class WmiService : IWmiService
    {
        private static readonly Regex SelectQuery = new Regex(
            @"^\s*SELECT\s+(?<properties>.+?)\s+FROM\s+(?<class>\w+)(?:\s+WHERE\s+(?<where>.+?))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex Condition = new Regex(
            @"^\s*(?<property>\w+)\s*(?<operator>=|<>|!=)\s*(?:'(?<value>(?:[^'\\]|\\.)*)'|""(?<value>(?:[^""\\]|\\.)*)""|(?<value>\S+))\s*$");

        public IList<IDictionary<string, object>> Query(string wmiNamespace, string query)
        {
            var match = SelectQuery.Match(query);
            if (!match.Success)
            {
                throw new ArgumentException($"Invalid query: {query}");
            }

            var classes = WindowsHost.Member(WindowsHost.Member(WindowsHost.Read(), "wmi"), wmiNamespace)
                ?? throw new InvalidOperationException($"Invalid namespace: {wmiNamespace}");
            var conditions = match.Groups["where"].Success
                ? Regex.Split(match.Groups["where"].Value, @"\s+AND\s+", RegexOptions.IgnoreCase).Select(ParseCondition).ToList()
                : new List<Func<IDictionary<string, object>, bool>>();
            var properties = match.Groups["properties"].Value.Split(',').Select(p => p.Trim()).ToList();

            return WindowsHost.Items(WindowsHost.Member(classes, match.Groups["class"].Value))
                .Select(instance => instance.Elements().ToDictionary(
                    property => (string)property.Attribute("item") ?? property.Name.LocalName, WindowsHost.Value, StringComparer.OrdinalIgnoreCase))
                .Where(instance => conditions.All(condition => condition(instance)))
                .Select(instance => Project(instance, properties))
                .ToList();
        }

        private static Func<IDictionary<string, object>, bool> ParseCondition(string text)
        {
            var match = Condition.Match(text);
            if (!match.Success)
            {
                throw new ArgumentException($"Invalid query condition: {text}");
            }

            var property = match.Groups["property"].Value;
            // a backslash escapes the character after it in a string
            var value = Regex.Replace(match.Groups["value"].Value, @"\\(.)", "$1");
            var equal = match.Groups["operator"].Value == "=";
            // WMI compares strings without regard to case
            return instance => equal == string.Equals(
                Convert.ToString(instance.TryGetValue(property, out var actual) ? actual : null, CultureInfo.InvariantCulture),
                value,
                StringComparison.OrdinalIgnoreCase);
        }

        private static IDictionary<string, object> Project(IDictionary<string, object> instance, IList<string> properties)
        {
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in instance.Where(pair => properties.Contains("*") || properties.Contains(pair.Key, StringComparer.OrdinalIgnoreCase)))
            {
                row[pair.Key] = pair.Value;
            }

            return row;
        }
    }
}
