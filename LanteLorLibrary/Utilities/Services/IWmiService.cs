using System.Collections.Generic;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// WMI queries.
    /// </summary>
    public interface IWmiService
    {
        /// <summary>Runs a WQL query ("SELECT … FROM Class [WHERE …]") in a WMI namespace such as "root\CIMV2";
        /// each result is a map from property name to value.</summary>
        IList<IDictionary<string, object>> Query(string wmiNamespace, string query);
    }
}
