/*
 * Gives installer strategies one shared set of services: registry editing, COM registration, file
 * checks and Excel version lookup. Each is stored once, at construction, in a read-only field that
 * derived classes read.
 */
namespace L2AutoTradeBootstrap
{
    /// <summary>
    /// Holds the services that an installer strategy registers its component through.
    /// </summary>
    public abstract class InstallerStrategyBase
    {
        protected readonly IRegistryEditor _registryEditor;
        protected readonly IRegistrationServices2 _registrationServices;
        protected readonly IFilesystemAccess _filesystemAccess;
        protected readonly IExcelVersionResolver _excelResolver;

        /// <summary>
        /// Stores each argument as given, with nothing checked here, so a null service shows up
        /// only when a derived class first uses it.
        /// </summary>
        protected InstallerStrategyBase(IRegistryEditor registryEditor, IRegistrationServices2 registrationServices, IFilesystemAccess filesystemAccess, IExcelVersionResolver excelVersionResolver)
        {
            _registryEditor = registryEditor;
            _registrationServices = registrationServices;
            _filesystemAccess = filesystemAccess;
            _excelResolver = excelVersionResolver;
        }
    }
}
