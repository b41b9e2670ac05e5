/*
 * Exposes static Install, Uninstall and Rollback entry points. Each one builds a new
 * InstallerClassFacade and forwards the call to it, so no state carries over between calls and the
 * three may be called in any order.
 */
using System.Diagnostics.CodeAnalysis;

namespace L2AutoTradeBootstrap
{
    using ComRegistration;

    public static class L2AutoTradeInstallerInterface
    {
        /// <summary>
        /// The suppression attributes only affect static code analysis and change nothing at run
        /// time.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Catch general exceptions caused by unmanaged code")]
        public static void Install()
        {
            var installer = new InstallerClassFacade();
            installer.Install();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Catch general exceptions caused by unmanaged code")]
        public static void Uninstall()
        {
            var installer = new InstallerClassFacade();
            installer.Uninstall();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Catch general exceptions caused by unmanaged code")]
        public static void Rollback()
        {
            var installer = new InstallerClassFacade();
            installer.Rollback();
        }
    }
}
