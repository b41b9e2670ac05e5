/*
 * Finds which supported Excel install is present and which registry view, 64-bit or 32-bit, holds
 * it, using injected registry and filesystem abstractions. The ExcelVersion property runs the
 * search on first access and caches the resulting version and view pair. GetExcelVersionName maps
 * a version back to its Office number string. The table built in the constructor drives both the
 * search and that reverse lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace L2AutoTradeBootstrap
{
    public class ExcelVersionResolver : IExcelVersionResolver
    {
        private readonly IRegistryEditor _registryEditor;
        private readonly IFilesystemAccess _filesystemAccess;
        //get excel ver and wow 32/64 all
        private KeyValuePair<ExcelVer, RegWow64Options> _excelVer;
        /// <summary>
        /// Maps Office registry subkey names to ExcelVer. Its keys are the only versions
        /// GetExcelVer accepts and the only names GetExcelVersionName can return.
        /// </summary>
        private readonly IDictionary<string, ExcelVer> _supportedExcelVersions;

        public ExcelVersionResolver(IRegistryEditor registryEditor, IFilesystemAccess filesystemAccess)
        {
            if (registryEditor == null) throw new ArgumentNullException("registryEditor");
            if (filesystemAccess == null) throw new ArgumentNullException("filesystemAccess");

            _registryEditor = registryEditor;
            _filesystemAccess = filesystemAccess;

            _supportedExcelVersions = new Dictionary<string, ExcelVer>();
            _supportedExcelVersions.Add("11.0", ExcelVer.V2003);
            _supportedExcelVersions.Add("12.0", ExcelVer.V2007);
            _supportedExcelVersions.Add("14.0", ExcelVer.V2010);
            _supportedExcelVersions.Add("15.0", ExcelVer.V2013);
        }

        public KeyValuePair<ExcelVer, RegWow64Options> ExcelVersion
        {
            get
            {
                // A default pair means the version is not yet resolved. If GetExcelVer throws,
                // nothing is cached and the next access searches again.
                KeyValuePair<ExcelVer, RegWow64Options> unresolved = new KeyValuePair<ExcelVer, RegWow64Options>();


                /*              Excel version number
                 * 2003 = Office 11.0
                 * 2007 = Office 12.0
                 * 2010 = Office 14.0
                 * 2013 = Office 15.0
                 * */

                if (unresolved.Equals(_excelVer))
                {
                    _excelVer = GetExcelVer();
                }
                return _excelVer;
            }
        }

        public string GetExcelVersionName(ExcelVer ver)
        {
            // Looks the version up in reverse over the table, so V2010 returns "14.0". A version
            // that is not in the table throws.
            foreach (KeyValuePair<string, ExcelVer> val in _supportedExcelVersions)
            {
                if (val.Value == ver)
                {
                    return val.Key;
                }
            }
            throw new InvalidOperationException("Excel version " + ver + " could not be resolved");
        }

        private static readonly BootstrapLogger _logger = new BootstrapLogger(typeof(ExcelVersionResolver));

        private KeyValuePair<ExcelVer, RegWow64Options> GetExcelVer()
        {
            // The 64-bit view is searched before the 32-bit one, so a version found in both views
            // is reported with Wow64_64.
            RegWow64Options[] wow64Options = new[] { RegWow64Options.Wow64_64, RegWow64Options.Wow64_32 };

            foreach (RegWow64Options wow64Option in wow64Options)
            {
                string[] subKeyNames = _registryEditor.GetSubkeyNames(
                    RegistryHive.LocalMachine,
                    @"SOFTWARE\Microsoft\Office",
                    wow64Option
                );
                // Subkeys are checked in the order the registry editor returns them, and the first
                // supported one whose InstallRoot Path holds excel.exe wins. For example, subkey
                // "14.0" with excel.exe under its Path yields V2010 with the current view.
                foreach (string subKeyName in subKeyNames)
                {
                    if (!_supportedExcelVersions.ContainsKey(subKeyName))
                    {
                        continue;
                    }

                    string key = string.Format(@"SOFTWARE\Microsoft\Office\{0}\Common\InstallRoot", subKeyName);
                    string path = _registryEditor.GetValue(RegistryHive.LocalMachine, key, "Path", wow64Option) as string;

                    // A supported version with no InstallRoot Path value is skipped rather than
                    // treated as an error.
                    if (path == null)
                    {
                        continue;
                    }
                    string excelExe = Path.Combine(path, "excel.exe");
                    if (_filesystemAccess.FileExists(excelExe))
                    {
                        _logger.Info("Excel version used: {0}", subKeyName);
                        return new KeyValuePair<ExcelVer, RegWow64Options>(_supportedExcelVersions[subKeyName], wow64Option);
                    }
                }
            }
            // This is reached only when neither view has a supported version with an existing
            // excel.exe.
            throw new InvalidOperationException("Excel info could not be determined");
        }
    }
}
