/*
 * Immutable pairing of a registry hive and a subkey path; both fields are set once in the
 * constructor.
 */
using Microsoft.Win32;

namespace L2AutoTradeBootstrap
{
    using ComRegistration;

    public class RegistrySubkey
    {
        public readonly RegistryHive Hive;
        public readonly string Subkey;

        public RegistrySubkey(RegistryHive hive, string subkey)
        {
            Hive = hive;
            Subkey = subkey;
        }
    }
}
