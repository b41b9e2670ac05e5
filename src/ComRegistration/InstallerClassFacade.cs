using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace L2AutoTradeBootstrap.ComRegistration
{
    /// <summary>
    /// Joins the real registry, filesystem and registration services to the XLA strategy for the
    /// installer, in the registry view that the installed Excel was found in.
    /// </summary>
    public class InstallerClassFacade
    {
        private readonly IExcelVersionResolver _excelResolver;
        private readonly XLAStrategy _xlaStrategy;

        public InstallerClassFacade()
        {
            var registryEditor = new RegistryEditor();
            var filesystemAccess = new FilesystemAccess();
            var registrationServices = new RegistrationServices2();
            _excelResolver = new ExcelVersionResolver(registryEditor, filesystemAccess);
            _xlaStrategy = new XLAStrategy(registryEditor, registrationServices, filesystemAccess, _excelResolver);
        }

        private static RegistrySubkey CurrentUserKey
        {
            get { return new RegistrySubkey(RegistryHive.CurrentUser, string.Empty); }
        }

        /// <summary>
        /// The add-in under the install folder, the parent of the folder that holds this assembly.
        /// </summary>
        private static string XlaPath
        {
            get
            {
                string bootstrapDir = Path.GetDirectoryName(typeof(InstallerClassFacade).Assembly.Location);
                return Path.Combine(Path.GetDirectoryName(bootstrapDir), Resource.AutoTradeXLA);
            }
        }

        public void Install()
        {
            KeyValuePair<ExcelVer, RegWow64Options> excel = _excelResolver.ExcelVersion;
            _xlaStrategy.Install(CurrentUserKey, excel.Key, XlaPath, excel.Value);
        }

        public void Uninstall()
        {
            KeyValuePair<ExcelVer, RegWow64Options> excel = _excelResolver.ExcelVersion;
            _xlaStrategy.Uninstall(CurrentUserKey, excel.Key, excel.Value);
        }

        public void Rollback()
        {
            Uninstall();
        }
    }
}
