/*
 * Drives the add-in strategy against Excel 2007's Options key, whose OPEN, OPEN1, OPEN2 and later
 * values list add-in paths. Install takes the slot after the highest number, wraps the path in
 * quotes, and adds nothing when an L2AutoTrade.xla entry is already listed. Uninstall removes
 * every such entry, whatever its folder, and renumbers the remaining numbered values from OPEN
 * upward.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace L2AutoTradeBootstrap.Tests
{
    /// <summary>
    /// XLAStrategy joined to the real RegistryEditor and ExcelVersionResolver, as the installer
    /// facade joins them, in the plain registry view under a throwaway HKCU key.
    /// </summary>
    public class XLAStrategyTests : IDisposable
    {
        private const string AddInPath = "/opt/l2/Services\\L2AutoTrade.xla";

        private readonly string _userKey = "l2autotradetest-" + Guid.NewGuid().ToString("N");
        private readonly RegistryEditor _editor = new RegistryEditor();
        private readonly XLAStrategy _strategy;
        private readonly RegistrySubkey _user;
        private readonly string _options;

        public XLAStrategyTests()
        {
            _strategy = new XLAStrategy(_editor, new RegistrationServices2(), new FilesystemAccess(), new ExcelVersionResolver(_editor, new FilesystemAccess()));
            _user = new RegistrySubkey(RegistryHive.CurrentUser, _userKey);
            // All tests pass ExcelVer.V2007, so the strategy writes to version 12.0 under the test
            // key as root.
            _options = _userKey + @"\Software\Microsoft\Office\12.0\Excel\Options";
        }

        public void Dispose()
        {
            // Every test writes under this key, so the throwing overload is expected to find it.
            Registry.CurrentUser.DeleteSubKeyTree(_userKey);
        }

        private void Set(string name, string data)
        {
            _editor.SetValue(RegistryHive.CurrentUser, _options, name, data, RegistryValueKind.String, RegWow64Options.None);
        }

        private string Get(string name)
        {
            return (string)_editor.GetValue(RegistryHive.CurrentUser, _options, name, RegWow64Options.None);
        }

        private string[] Names()
        {
            // Names are sorted so that comparisons do not depend on registry order.
            return _editor.GetValueNames(RegistryHive.CurrentUser, _options, RegWow64Options.None).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void InstallWritesAfterHighestSlotAndOnlyOnce()
        {
            Set("OPEN", "a.xla");
            Set("OPEN1", "b.xla");
            Set("OPEN3", "c.xla");
            // OPENX has no number, so it neither counts as a slot nor gets renumbered.
            Set("OPENX", "x.xla");

            // The highest slot is OPEN3, so the add-in goes to OPEN4; the gap at OPEN2 is not
            // filled.
            _strategy.Install(_user, ExcelVer.V2007, "\"" + AddInPath + "\"", RegWow64Options.None);
            // Same file name in another folder, so this call adds nothing and OPEN4 keeps the
            // first path.
            _strategy.Install(_user, ExcelVer.V2007, "/elsewhere/Services\\L2AutoTrade.xla", RegWow64Options.None);

            Assert.Equal(new[] { "OPEN", "OPEN1", "OPEN3", "OPEN4", "OPENX" }, Names());
            // An already quoted path is stored as given, without a second pair of quotes.
            Assert.Equal("\"" + AddInPath + "\"", Get("OPEN4"));
        }

        [Fact]
        public void InstallIntoEmptyKeyWritesOpen()
        {
            _strategy.Install(_user, ExcelVer.V2007, AddInPath, RegWow64Options.None);

            Assert.Equal(new[] { "OPEN" }, Names());
            // With no OPEN values present, the first slot is the plain OPEN, and the bare path is
            // wrapped in quotes.
            Assert.Equal("\"" + AddInPath + "\"", Get("OPEN"));
        }

        [Fact]
        public void UninstallDeletesAddInAndRenumbersTheRest()
        {
            Set("OPEN", "a.xla");
            Set("OPEN2", "\"" + AddInPath + "\"");
            Set("OPEN5", "e.xla");
            Set("OPEN10", "\"/old/Services\\L2AutoTrade.xla\"");
            Set("OPENX", "x.xla");

            // Trace: OPEN2 and OPEN10 both end in L2AutoTrade.xla and are deleted; a.xla stays at
            // OPEN, e.xla moves from OPEN5 to OPEN1 and OPENX is untouched.
            _strategy.Uninstall(_user, ExcelVer.V2007, RegWow64Options.None);

            Assert.Equal(new[] { "OPEN", "OPEN1", "OPENX" }, Names());
            Assert.Equal("a.xla", Get("OPEN"));
            Assert.Equal("e.xla", Get("OPEN1"));
            Assert.Equal("x.xla", Get("OPENX"));
        }
    }
}
