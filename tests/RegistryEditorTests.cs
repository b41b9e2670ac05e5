/*
 * Runs RegistryEditor against the real HKCU in the plain view, under a key made unique for each
 * test instance. The tests cover writing, reading, listing and deleting, and show that reads of
 * absent keys give empty results instead of throwing.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace L2AutoTradeBootstrap.Tests
{
    public class RegistryEditorTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so tests running in parallel never
        /// share a key.
        /// </summary>
        private readonly string _key = "l2autotradetest-" + Guid.NewGuid().ToString("N");
        private readonly RegistryEditor _editor = new RegistryEditor();

        public void Dispose()
        {
            // Passing false keeps Dispose from throwing in a test that never created the key.
            Registry.CurrentUser.DeleteSubKeyTree(_key, false);
        }

        [Fact]
        public void EditsValuesAndSubkeysInThePlainView()
        {
            const RegistryHive hkcu = RegistryHive.CurrentUser;
            const RegWow64Options plain = RegWow64Options.None;
            string child = _key + @"\child";

            _editor.SetValue(hkcu, _key, "Name", "text", RegistryValueKind.String, plain);
            _editor.SetValue(hkcu, _key, "Count", 7, RegistryValueKind.DWord, plain);
            // The parent keys child and grandchild do not exist yet, so SetValue has to create
            // them; the subkey listing below proves child was made.
            _editor.SetValue(hkcu, child + @"\grandchild", "Deep", "x", RegistryValueKind.String, plain);

            Assert.Equal("text", _editor.GetValue(hkcu, _key, "Name", plain));
            // A DWord value comes back as a boxed int, so it equals 7 only as an int.
            Assert.Equal(7, _editor.GetValue(hkcu, _key, "Count", plain));
            Assert.Equal(RegistryValueKind.DWord, _editor.GetValueKind(hkcu, _key, "Count", plain));
            // The registry does not promise an order for value names, so they are sorted before
            // comparing.
            Assert.Equal(new[] { "Count", "Name" }, Sorted(_editor.GetValueNames(hkcu, _key, plain)));
            Assert.Equal(new[] { "child" }, _editor.GetSubkeyNames(hkcu, _key, plain));

            _editor.DeleteValue(hkcu, _key, "Name", plain);
            // The subkey to delete is named relative to the key path, and its whole tree,
            // grandchild included, goes with it.
            _editor.DeleteSubkeyTree(hkcu, _key, "child", plain);

            Assert.Equal(new[] { "Count" }, _editor.GetValueNames(hkcu, _key, plain));
            Assert.Empty(_editor.GetSubkeyNames(hkcu, _key, plain));
        }

        [Fact]
        public void MissingKeysReadAsEmpty()
        {
            string missing = _key + @"\missing";
            // Creates the parent key, so reads under missing hit an absent key whose parent
            // exists.
            _editor.SetValue(RegistryHive.CurrentUser, _key, "Name", "text", RegistryValueKind.String, RegWow64Options.None);

            Assert.Null(_editor.GetValue(RegistryHive.CurrentUser, missing, "Name", RegWow64Options.None));
            Assert.Empty(_editor.GetSubkeyNames(RegistryHive.CurrentUser, missing, RegWow64Options.None));
            // A missing key reports Unknown as its value kind instead of throwing.
            Assert.Equal(RegistryValueKind.Unknown, _editor.GetValueKind(RegistryHive.CurrentUser, missing, "Name", RegWow64Options.None));
            Assert.Empty(_editor.GetValueNames(RegistryHive.CurrentUser, missing, RegWow64Options.None));
            Assert.Empty(_editor.GetSubkeyNames(RegistryHive.CurrentUser, _key, RegWow64Options.None));
            // Deleting under a missing parent, or deleting a missing child, must both return
            // without error.
            _editor.DeleteSubkeyTree(RegistryHive.CurrentUser, missing, "child", RegWow64Options.None);
            _editor.DeleteSubkeyTree(RegistryHive.CurrentUser, _key, "missing", RegWow64Options.None);
        }

        private static string[] Sorted(string[] names)
        {
            // Ordinal sorting puts "Count" before "Name" in every culture; the array is sorted in
            // place and returned.
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }
    }
}
