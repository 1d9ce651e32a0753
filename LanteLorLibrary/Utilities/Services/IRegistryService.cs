using Microsoft.Win32;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Reading and writing registry values.
    /// </summary>
    public interface IRegistryService
    {
        /// <summary>The value, or null if the key or the value is missing.</summary>
        object GetValue(RegistryHive hive, string keyPath, string valueName, RegistryView view = RegistryView.Default);

        /// <summary>Sets the value, creating the key when it is missing.</summary>
        void SetValue(RegistryHive hive, string keyPath, string valueName, object value, RegistryValueKind kind,
            RegistryView view = RegistryView.Default);

        /// <summary>Deletes the value if it is there.</summary>
        void DeleteValue(RegistryHive hive, string keyPath, string valueName);

        /// <summary>The names of the key's subkeys; none if the key is missing.</summary>
        string[] GetSubKeyNames(RegistryHive hive, string keyPath);
    }
}
