/*
 * Does the installer's part: calls Install, Uninstall or Rollback of L2AutoTradeInstallerInterface,
 * as the Windows Installer that loads the library would.
 */
using System;

namespace L2AutoTradeBootstrap.Example
{
    static class Program
    {
        static int Main(string[] args)
        {
            string action = args.Length == 1 ? args[0] : null;

            switch (action)
            {
                case "install":
                    L2AutoTradeInstallerInterface.Install();
                    return 0;
                case "uninstall":
                    L2AutoTradeInstallerInterface.Uninstall();
                    return 0;
                case "rollback":
                    L2AutoTradeInstallerInterface.Rollback();
                    return 0;
                default:
                    Console.Error.WriteLine("usage: L2AutoTradeBootstrap.Example install|uninstall|rollback");
                    return 1;
            }
        }
    }
}
