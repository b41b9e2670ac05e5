/*
 * Describes registry reads, writes, enumeration and deletion. Each call is addressed by hive, key
 * path and a WOW64 option, so every operation states its registry view explicitly.
 */
using Microsoft.Win32;

namespace L2AutoTradeBootstrap
{
    public enum RegWow64Options
    {
        None = 0,
        Wow64_32 = 1,
        Wow64_64 = 2
    }

    public interface IRegistryEditor
    {
        object GetValue(RegistryHive hive, string keyPath, string valueName, RegWow64Options wow64Options);
        RegistryValueKind GetValueKind(RegistryHive hive, string keyPath, string valueName, RegWow64Options wow64Options);
        /// <summary>
        /// The value kind is passed explicitly rather than inferred from the object.
        /// </summary>
        void SetValue(RegistryHive hive, string keyPath, string valueName, object value, RegistryValueKind kind, RegWow64Options wow64Options);
        string[] GetSubkeyNames(RegistryHive hive, string keyPath, RegWow64Options wow64Options);
        /// <summary>
        /// The parent key path and child name are separate, so the tree under the child is deleted.
        /// </summary>
        void DeleteSubkeyTree(RegistryHive hive, string keyPath, string subKeyName, RegWow64Options wow64Options);
        string[] GetValueNames(RegistryHive hive, string keyPath, RegWow64Options wow64Options);
        void DeleteValue(RegistryHive hive, string keyPath, string valueName, RegWow64Options wow64Options);
    }
}
