/*
 * Tests the Excel lookup against fakes of the registry and the filesystem. For each registry view,
 * the resolver lists the Office subkeys under HKLM, reads each version's Common\InstallRoot Path,
 * and accepts a version only if excel.exe exists in that folder. The tests show that the 64-bit
 * view wins over the 32-bit view, that unsupported or non-version subkeys are skipped, that
 * finding nothing throws, and that the version-to-name mapping is fixed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Xunit;

namespace L2AutoTradeBootstrap.Tests
{
    public class ExcelVersionResolverTests
    {
        private const string Office = @"SOFTWARE\Microsoft\Office";

        /// <summary>Test double: HKLM's Office subkeys and InstallRoot paths, per view.</summary>
        private class FakeRegistry : IRegistryEditor
        {
            /// <summary>
            /// Subkey names of the Office key, one list per view; a view that is not listed reads
            /// as an empty key.
            /// </summary>
            public readonly Dictionary<RegWow64Options, string[]> Versions = new Dictionary<RegWow64Options, string[]>();
            /// <summary>
            /// Keyed by view and key path joined with a colon, matching the key built in GetValue.
            /// </summary>
            public readonly Dictionary<string, string> Paths = new Dictionary<string, string>();

            public string[] GetSubkeyNames(RegistryHive hive, string keyPath, RegWow64Options view)
            {
                string[] names;
                // Returns an empty array rather than null for any other hive, key or view, as a
                // missing key would.
                return hive == RegistryHive.LocalMachine && keyPath == Office && Versions.TryGetValue(view, out names) ? names : new string[0];
            }

            public object GetValue(RegistryHive hive, string keyPath, string valueName, RegWow64Options view)
            {
                string path;
                // The view's enum name forms the key prefix, for example
                // "Wow64_64:SOFTWARE\Microsoft\Office\14.0\Common\InstallRoot".
                return hive == RegistryHive.LocalMachine && valueName == "Path" && Paths.TryGetValue(view + ":" + keyPath, out path) ? path : null;
            }

            public void InstallRoot(RegWow64Options view, string version, string path)
            {
                Paths[view + ":" + Office + @"\" + version + @"\Common\InstallRoot"] = path;
            }

            /// <summary>
            /// The remaining members throw, so the test fails if the resolver ever writes or uses
            /// them.
            /// </summary>
            public RegistryValueKind GetValueKind(RegistryHive hive, string keyPath, string valueName, RegWow64Options view) { throw new NotSupportedException(); }
            public void SetValue(RegistryHive hive, string keyPath, string valueName, object value, RegistryValueKind kind, RegWow64Options view) { throw new NotSupportedException(); }
            public void DeleteSubkeyTree(RegistryHive hive, string keyPath, string subKeyName, RegWow64Options view) { throw new NotSupportedException(); }
            public string[] GetValueNames(RegistryHive hive, string keyPath, RegWow64Options view) { throw new NotSupportedException(); }
            public void DeleteValue(RegistryHive hive, string keyPath, string valueName, RegWow64Options view) { throw new NotSupportedException(); }
        }

        /// <summary>Test double: the files that exist.</summary>
        private class FakeFiles : IFilesystemAccess
        {
            public readonly HashSet<string> Files = new HashSet<string>();

            public bool FileExists(string path)
            {
                return Files.Contains(path);
            }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty registry
        /// and no files.
        /// </summary>
        private readonly FakeRegistry _registry = new FakeRegistry();
        private readonly FakeFiles _files = new FakeFiles();

        [Fact]
        public void The64BitViewComesBeforeThe32BitView()
        {
            // The 32-bit view also holds a working Excel 12.0, so the expected 14.0 result can
            // only come from trying the 64-bit view first.
            _registry.Versions[RegWow64Options.Wow64_32] = new[] { "12.0" };
            _registry.InstallRoot(RegWow64Options.Wow64_32, "12.0", "/office12");
            _registry.Versions[RegWow64Options.Wow64_64] = new[] { "14.0" };
            _registry.InstallRoot(RegWow64Options.Wow64_64, "14.0", "/office14");
            _files.Files.Add("/office12/excel.exe");
            _files.Files.Add("/office14/excel.exe");

            var resolver = new ExcelVersionResolver(_registry, _files);

            Assert.Equal(new KeyValuePair<ExcelVer, RegWow64Options>(ExcelVer.V2010, RegWow64Options.Wow64_64), resolver.ExcelVersion);
        }

        [Fact]
        public void UnsupportedVersionsAndVersionsWithoutExcelAreSkipped()
        {
            // Trace of the 64-bit view: 10.0 has excel.exe but is skipped as unsupported, 11.0 has
            // no InstallRoot, 12.0 lacks excel.exe and "Common" is no version. The 32-bit 15.0
            // then gives V2013.
            _registry.Versions[RegWow64Options.Wow64_64] = new[] { "10.0", "11.0", "12.0", "Common" };
            _registry.InstallRoot(RegWow64Options.Wow64_64, "10.0", "/office10");
            _registry.InstallRoot(RegWow64Options.Wow64_64, "12.0", "/office12");
            _registry.Versions[RegWow64Options.Wow64_32] = new[] { "15.0" };
            _registry.InstallRoot(RegWow64Options.Wow64_32, "15.0", "/office15");
            _files.Files.Add("/office10/excel.exe");
            _files.Files.Add("/office15/excel.exe");

            var resolver = new ExcelVersionResolver(_registry, _files);

            Assert.Equal(new KeyValuePair<ExcelVer, RegWow64Options>(ExcelVer.V2013, RegWow64Options.Wow64_32), resolver.ExcelVersion);
        }

        [Fact]
        public void NoInstalledExcelThrows()
        {
            // The install root exists, but excel.exe is missing from it, so no version qualifies.
            _registry.Versions[RegWow64Options.Wow64_64] = new[] { "14.0" };
            _registry.InstallRoot(RegWow64Options.Wow64_64, "14.0", "/office14");

            var resolver = new ExcelVersionResolver(_registry, _files);

            Assert.Throws<InvalidOperationException>(() => resolver.ExcelVersion);
        }

        [Fact]
        public void VersionNamesAreTheOfficeSubkeys()
        {
            // No registry or file data is set, because the mapping does not depend on them.
            var resolver = new ExcelVersionResolver(_registry, _files);

            Assert.Equal("11.0", resolver.GetExcelVersionName(ExcelVer.V2003));
            Assert.Equal("15.0", resolver.GetExcelVersionName(ExcelVer.V2013));
            // Unknown has no subkey name, so asking for one throws.
            Assert.Throws<InvalidOperationException>(() => resolver.GetExcelVersionName(ExcelVer.Unknown));
        }
    }
}
