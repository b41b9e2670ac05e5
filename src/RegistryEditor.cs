/*
 * Reads, writes and deletes registry keys and values, addressing each key by hive, path and a
 * WOW64 view option. Each public method opens or creates its key through OpenSubKeyCore or
 * CreateSubKeyCore, performs one operation and disposes the key. The None view uses the standard
 * RegistryKey calls, while the 32- and 64-bit views go through RegistryKeyWow's native calls. A
 * RegistryAccessException from those calls is logged and turned into a null key, so readers fall
 * back to null, Unknown or empty arrays and writers do nothing.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;

namespace L2AutoTradeBootstrap
{
    using ComRegistration;

    [SuppressMessage("Microsoft.Design", "CA1052:StaticHolderTypesShouldBeSealed", Justification="some classes are only used for .NET reflection")]
    public class RegistryEditor : IRegistryEditor
    {
        /// <summary>
        /// Shared by all instances; every write and delete is logged at Info level before it
        /// happens.
        /// </summary>
        static readonly BootstrapLogger _logger = new BootstrapLogger(typeof(RegistryEditor));

        /// <summary>
        /// Returns the framework's predefined root keys, which callers must not dispose. Hives
        /// without a case, such as PerformanceData, throw NotSupportedException.
        /// </summary>
        private RegistryKey GetHive(RegistryHive hive)
        {
            switch (hive) {
                case RegistryHive.ClassesRoot:
                    return Registry.ClassesRoot;
                case RegistryHive.CurrentUser:
                    return Registry.CurrentUser;
                case RegistryHive.LocalMachine:
                    return Registry.LocalMachine;
                case RegistryHive.Users:
                    return Registry.Users;
                case RegistryHive.CurrentConfig:
                    return Registry.CurrentConfig;
                default:
                    throw new NotSupportedException(hive.ToString());
            }
        }

        /// <summary>
        /// The caller owns and disposes the returned key. Null means the key was absent (None view)
        /// or RegistryKeyWow reported a failure; an unknown hive or view option still throws.
        /// </summary>
        public RegistryKey OpenSubKeyCore(RegistryHive hive, string keyPath, bool writable, RegWow64Options wow64Options)
        {
            try {
                switch (wow64Options) {
                    case RegWow64Options.None:
                        return GetHive(hive).OpenSubKey(keyPath, writable);
                    case RegWow64Options.Wow64_32:
                        return RegistryKeyWow.OpenSubKey(GetHive(hive), keyPath, writable, false);
                    case RegWow64Options.Wow64_64:
                        return RegistryKeyWow.OpenSubKey(GetHive(hive), keyPath, writable, true);
                    default:
                        throw new NotSupportedException(wow64Options.ToString());
                }
            } catch (RegistryAccessException ex) {
                _logger.Info(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Opens the key if it exists and otherwise creates it along with any missing parent keys,
        /// always with write access.
        /// </summary>
        private RegistryKey CreateSubKeyCore(RegistryHive hive, string keyPath, RegWow64Options wow64Options)
        {
            try {
                switch (wow64Options) {
                    case RegWow64Options.None:
                        return GetHive(hive).CreateSubKey(keyPath);
                    case RegWow64Options.Wow64_32:
                        return RegistryKeyWow.CreateSubKey(GetHive(hive), keyPath, false);
                    case RegWow64Options.Wow64_64:
                        return RegistryKeyWow.CreateSubKey(GetHive(hive), keyPath, true);
                    default:
                        throw new NotSupportedException(wow64Options.ToString());
                }
            } catch (RegistryAccessException ex) {
                _logger.Info(ex.ToString());
                return null;
            }
        }
        
        public object GetValue(RegistryHive hive, string keyPath, string valueName, RegWow64Options wow64Options)
        {
            // A using block accepts a null key, so the missing-key case falls through to the null
            // return below.
            using (var subkey = OpenSubKeyCore(hive, keyPath, false, wow64Options)) {
                if (subkey != null) {
                    return subkey.GetValue(valueName);
                }
            }

            return null;
        }

        public RegistryValueKind GetValueKind(RegistryHive hive, string keyPath, string valueName, RegWow64Options wow64Options)
        {
            using (var subkey = OpenSubKeyCore(hive, keyPath, false, wow64Options)) {
                // Unknown here only signals that the key could not be opened; a missing value
                // inside an existing key is left to the framework's GetValueKind.
                return subkey == null
                    ? RegistryValueKind.Unknown
                    : subkey.GetValueKind(valueName);
            }
        }

        public void SetValue(RegistryHive hive, string keyPath, string valueName, object value, RegistryValueKind kind, RegWow64Options wow64Options)
        {
            // Writing creates the key path first, so SetValue on a new path needs no separate
            // create step.
            using (var subkey = CreateSubKeyCore(hive, keyPath, wow64Options)) {
                if (subkey != null) {
                    _logger.Info("Set {0}\\{1}: {2}", subkey.Name, valueName, value);
                    subkey.SetValue(valueName, value, kind);
                }
            }
        }

        public string[] GetSubkeyNames(RegistryHive hive, string keyPath, RegWow64Options wow64Options)
        {
            using (var subkey = OpenSubKeyCore(hive, keyPath, false, wow64Options)) {
                return subkey == null
                    ? new string[0]
                    : subkey.GetSubKeyNames();
            }
        }

        /// <summary>
        /// Expects key to be opened writable; the caller has already checked that subKey exists
        /// under it.
        /// </summary>
        private void DeleteSubkeyTreeCore(RegistryKey key, string subKey, RegWow64Options wow64Options)
        {
            switch (wow64Options) {
            case RegWow64Options.None:
                key.DeleteSubKeyTree(subKey);
                break;
            case RegWow64Options.Wow64_32:
                RegistryKeyWow.DeleteKey(key, subKey, false);
                break;
            case RegWow64Options.Wow64_64:
                // looks like this needs 32-bit flag too
                RegistryKeyWow.DeleteKey(key, subKey, false);
                break;
            default:
                throw new NotSupportedException(wow64Options.ToString());
            }
        }

        public void DeleteSubkeyTree(RegistryHive hive, string keyPath, string subKeyName, RegWow64Options wow64Options)
        {
            // The key is opened writable because the subtree is deleted through this handle.
            using (var subkey = OpenSubKeyCore(hive, keyPath, true, wow64Options)) {
                if (subkey == null) {
                    return;
                }
                // Returning early on an absent name makes deleting a missing subkey a silent
                // no-op, instead of reaching the delete calls, which fail on a missing key.
                if (Array.IndexOf(subkey.GetSubKeyNames(), subKeyName) < 0) {
                    return;
                }

                // Logs the hive enum name and the path rather than the opened key's full name.
                _logger.Info("Delete {0}\\{1}: {2}", hive, keyPath, subKeyName);
                DeleteSubkeyTreeCore(subkey, subKeyName, wow64Options);
            }
        }

        public string[] GetValueNames(RegistryHive hive, string keyPath, RegWow64Options wow64Options)
        {
            using (var subkey = OpenSubKeyCore(hive, keyPath, false, wow64Options)) {
                return subkey == null
                    ? new string[0]
                    : subkey.GetValueNames();
            }
        }

        public void DeleteValue(RegistryHive hive, string keyPath, string valueName, RegWow64Options wow64Options)
        {
            using (var subkey = OpenSubKeyCore(hive, keyPath, true, wow64Options)) {
                if (subkey != null) {
                    _logger.Info("Delete value {0}\\{1}", subkey.Name, valueName);
                    // The false argument makes a missing value a no-op rather than an exception.
                    subkey.DeleteValue(valueName, false);
                }
            }
        }
    }
}
