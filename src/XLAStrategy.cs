/*
 * Registers an Excel add-in file as an auto-open entry in one user's Excel Options registry key,
 * and removes it again. Both install and uninstall find the key from the user's hive, subkey and
 * resolved Excel version name. They then scan the values named OPEN or OPENn and recognise the
 * add-in by a value whose unquoted data ends with the AutoTradeXLA resource name. Install appends
 * a new entry after the highest slot in use. Uninstall deletes the add-in's entries and rewrites
 * the rest so they run OPEN, OPEN1, OPEN2 and so on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace L2AutoTradeBootstrap
{
    /// <summary>
    /// Uses the registry editor, version resolver and other services held by InstallerStrategyBase,
    /// so every registry read and write honours the caller's wow64Options view.
    /// </summary>
    public class XLAStrategy : InstallerStrategyBase
    {
        public XLAStrategy(IRegistryEditor registryEditor, IRegistrationServices2 registrationServices, IFilesystemAccess filesystemAccess, IExcelVersionResolver excelVersionResolver) : base(registryEditor, registrationServices, filesystemAccess, excelVersionResolver)
        {
        }

        /// <summary>
        /// Builds the per-version Options path beneath the user's subkey, in the same hive, from
        /// the name the resolver returns for the given version.
        /// </summary>
        private RegistrySubkey GetExcelOptionsKey(RegistrySubkey userkey, ExcelVer version)
        {
            string versionStr = _excelResolver.GetExcelVersionName(version);

            string subkeypath = Path.Combine(userkey.Subkey, @"Software\Microsoft\Office\" + versionStr + @"\Excel\Options");

            return new RegistrySubkey(userkey.Hive, subkeypath);
        }

        /// <summary>
        /// Returns the path wrapped in one pair of quotes, or null when no directory part can be
        /// taken, for example for a bare root such as C:\ where GetDirectoryName returns null.
        /// </summary>
        private string GetNormalizedPath(string path)
        {
            string result = null;

            // -- Removing quote characters.

            string unquotedPath = path.Trim('"');

            // -- Getting directory part of the path, and the actual file name of the plug-in.

            string dir = Path.GetDirectoryName(unquotedPath);
            string name = Path.GetFileName(unquotedPath);

            // Given "C:\Add\x.xla" with its quotes, dir is C:\Add and name is x.xla, so the result
            // is "C:\Add\x.xla" in quotes.
            if ((dir != null) && (name != null))
            {
                try
                {
                    // -- Gluing directory with '\' delimiter and the name of the plug-in, enclosing in quotation marks at the ends.

                    result = string.Format("\"{0}\\{1}\"", dir, name);
                }
                catch (PathTooLongException)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Writes nothing if any OPEN or OPENn value already points at the add-in, so running it
        /// twice leaves one entry.
        /// </summary>
        public void Install(RegistrySubkey userkey, ExcelVer version, string xlaPath, RegWow64Options wow64Options)
        {
            // -- ENSURE PARAMETER VALIDITY

            if (userkey == null)
            {
                return;
            }

            // -- Getting key to 'HKCU\[SID]\Software\Microsoft\Office\[version]\Excel\Options'.

            RegistrySubkey optionsKey = GetExcelOptionsKey(userkey, version);

            if (optionsKey == null)
            {
                return;
            }

            // -- Enumerating 'OPENn' and 'OPEN' registry entries in 'HKCU\[SID]\Software\Microsoft\Office\[version]\Excel\Options' to calculate the next 'OPENn' to be used for plug-in registration.

            Regex rx = new Regex(@"^OPEN(\d+)?$");
            // -1 means no OPEN entry was seen, so the new value is named OPEN. With OPEN, OPEN1
            // and OPEN3 present, maxn ends at 3 and the new value is OPEN4; gaps are not filled.
            int maxn = -1;

            foreach (string entry in _registryEditor.GetValueNames(optionsKey.Hive, optionsKey.Subkey, wow64Options))
            {
                var match = rx.Match(entry);

                if (match.Success)
                {
                    // -- Checking whether we have already created such entry, if so - just exit.

                    string data = _registryEditor.GetValue(optionsKey.Hive, optionsKey.Subkey, entry, wow64Options) as string;

                    // The match ignores the surrounding quotes and the directory, so a copy
                    // registered from any folder counts as already installed.
                    if ((data != null) && data.Trim('"').EndsWith(L2AutoTradeBootstrap.Resource.AutoTradeXLA))
                    {
                        return;
                    }

                    // -- Getting integer value from the name of the entry.

                    if (match.Groups[1].Success)
                    {
                        int value = int.Parse(match.Groups[1].Value);

                        maxn = Math.Max(maxn, value);
                    }
                    else
                    {
                        // A plain OPEN counts as slot 0, so the next entry becomes OPEN1.
                        maxn = Math.Max(maxn, 0);
                    }
                }
            }

            // -- BEGIN: We have no such plug-in registered so far.

            _registryEditor.SetValue(optionsKey.Hive, optionsKey.Subkey, "OPEN" + (maxn == -1 ? string.Empty : (maxn + 1).ToString()), GetNormalizedPath(xlaPath), RegistryValueKind.String, wow64Options);
        }

        /// <summary>
        /// Removes every entry that points at the add-in, whatever its slot, and then compacts the
        /// numbering of the rest.
        /// </summary>
        public void Uninstall(RegistrySubkey userkey, ExcelVer version, RegWow64Options wow64Options)
        {
            // -- ENSURE PARAMETER VALIDITY

            if (userkey == null)
            {
                return;
            }

            // -- Getting key to 'HKCU\[SID]\Software\Microsoft\Office\[version]\Excel\Options'.

            RegistrySubkey optionsKey = GetExcelOptionsKey(userkey, version);

            if (optionsKey == null)
            {
                return;
            }

            // -- Enumerating 'OPENn' and 'OPEN' registry entries in 'HKCU\[SID]\Software\Microsoft\Office\[version]\Excel\Options'.

            Regex rx = new Regex(@"^OPEN(\d+)?$");
            // Holds each remaining auto-open value name with its data for the rewrite.
            List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

            foreach (string name in _registryEditor.GetValueNames(optionsKey.Hive, optionsKey.Subkey, wow64Options))
            {
                var match = rx.Match(name);

                if (match.Success)
                {
                    // -- Checking whether the entry has registration of L2AT plug-in by a given settings in registry, if so - deleting this entry.

                    string data = _registryEditor.GetValue(optionsKey.Hive, optionsKey.Subkey, name, wow64Options) as string;

                    if ((data != null) && data.Trim('"').EndsWith(L2AutoTradeBootstrap.Resource.AutoTradeXLA))
                    {
                        _registryEditor.DeleteValue(optionsKey.Hive, optionsKey.Subkey, name, wow64Options);
                    }
                    else
                    {
                        // Data that cannot be read as a string is kept as null.
                        entries.Add(new KeyValuePair<string, string>(name, data));
                    }
                }
            }

            // -- Sorting remaining entries in ascending order.

            Comparison<KeyValuePair<string, string>> comparer = (x, y) =>
            {
                // Strips the four-character OPEN prefix; the names already passed the regex, so
                // what is left is empty or digits.
                string xv = x.Key.Remove(0, 4);
                string yv = y.Key.Remove(0, 4);

                // An empty suffix sorts as -1, so plain OPEN always comes before OPEN0 and OPEN1.
                int xi = string.IsNullOrEmpty(xv) ? -1 : int.Parse(xv);
                int yi = string.IsNullOrEmpty(yv) ? -1 : int.Parse(yv);

                if (xi < yi)
                    return -1;
                else if (xi > yi)
                    return 1;
                else
                    return 0;
            };

            // Every old name is deleted before any is rewritten, so no entry with a higher number
            // is left behind after the list shrinks.
            entries.Sort(comparer);

            // -- Re-creating all remaining entries in values enumeration, so they start from 'OPEN' and go in an ascending order.

            foreach (var entry in entries)
                _registryEditor.DeleteValue(optionsKey.Hive, optionsKey.Subkey, entry.Key, wow64Options);

            int i = 0;

            foreach (var entry in entries)
            {
                // Starting from OPEN, OPEN2 (the add-in) and OPEN5, the add-in's entry is deleted
                // and OPEN5 is rewritten as OPEN1.
                _registryEditor.SetValue(optionsKey.Hive, optionsKey.Subkey, "OPEN" + ((i == 0) ? string.Empty : i.ToString()), entry.Value, RegistryValueKind.String, wow64Options);

                i += 1;
            }
        }
    }
}
