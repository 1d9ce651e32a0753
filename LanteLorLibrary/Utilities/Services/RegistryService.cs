/*
 * Thin wrappers over the Windows registry that open a hive in a view and then a subkey, and
 * dispose both after one read, write, delete or enumeration. Reads and deletes tolerate a missing
 * subkey by returning null, doing nothing or returning an empty array. Writes create the subkey
 * path as needed.
 */
using Microsoft.Win32;

namespace LanteLorLibrary.Utilities.Services
{
    public class RegistryService : IRegistryService
    {
        public object GetValue(RegistryHive hive, string keyPath, string valueName, RegistryView view = RegistryView.Default)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (var key = baseKey.OpenSubKey(keyPath))
            {
                return key?.GetValue(valueName);
            }
        }

        public void SetValue(RegistryHive hive, string keyPath, string valueName, object value, RegistryValueKind kind,
            RegistryView view = RegistryView.Default)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (var key = baseKey.CreateSubKey(keyPath))
            {
                key.SetValue(valueName, value, kind);
            }
        }

        public void DeleteValue(RegistryHive hive, string keyPath, string valueName)
        {
            // DeleteValue and GetSubKeyNames always use the default view, unlike GetValue and
            // SetValue.
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.OpenSubKey(keyPath, true))
            {
                // Passing false makes deleting an absent value a no-op instead of an exception.
                key?.DeleteValue(valueName, false);
            }
        }

        public string[] GetSubKeyNames(RegistryHive hive, string keyPath)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.OpenSubKey(keyPath))
            {
                return key?.GetSubKeyNames() ?? new string[0];
            }
        }
    }
}
