/*
 * Registers and unregisters whole assemblies, each call returning a bool result, and gives a
 * type's ProgID.
 */
using System;
using System.Reflection;

namespace L2AutoTradeBootstrap
{
    public interface IRegistrationServices2
    {
        bool RegisterAssembly(Assembly assembly);

        string GetProgIdForType(Type type);

        bool UnregisterAssembly(Assembly assembly);
    }
}
