/*
 * Registers and unregisters assemblies for COM by launching regasm.exe from the running framework
 * version. It picks the Framework64 or Framework folder from the assembly's name and reports
 * success as a zero exit code. ProgId lookup is handed to the framework's RegistrationServices.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;

namespace L2AutoTradeBootstrap
{
    [SuppressMessage("Microsoft.Design", "CA1052:StaticHolderTypesShouldBeSealed", Justification="some classes are only used for .NET reflection")]
    public class RegistrationServices2 : IRegistrationServices2
    {
        enum Platform
        {
            X86,
            X64
        }

        /// <summary>
        /// The suffix test on the simple assembly name is case-sensitive: "Tool_x64" gives X64,
        /// while "Tool_X64" or "Tool" gives X86.
        /// </summary>
        private Platform GetPlatform(Assembly assembly)
        {
            if (assembly.GetName().Name.EndsWith("_x64")) {
                return Platform.X64;
            }

            return Platform.X86;
        }

        public bool RegisterAssembly(Assembly assembly)
        {
            // /codebase makes regasm record the assembly's file path for COM activation.
            return RegAsm(assembly, "/codebase");
        }

        public string GetProgIdForType(Type type)
        {
            var regServices = new RegistrationServices();
            return regServices.GetProgIdForType(type);
        }

        public bool UnregisterAssembly(Assembly assembly)
        {
            return RegAsm(assembly, "/u");
        }

        private bool RegAsm(Assembly assembly, String parameters)
        {
            string assemblyLocation = assembly.Location;
            Platform platform = GetPlatform(assembly);

            // For a runtime directory D:\rt\Framework64\v4.0\ the groups are base D:\rt and ver
            // v4.0\. The rebuilt path then swaps in the target platform's folder in place of
            // whichever one the current process runs from.
            var regex = new Regex(@"^(?<base>.+)\\(Framework|Framework64)\\(?<ver>.+)");
            var match = regex.Match(RuntimeEnvironment.GetRuntimeDirectory());
            if (!match.Success) {
                throw new InvalidOperationException("could not parse framework dir");
            }

            var baseDir = match.Groups["base"].Value;
            var platDir = platform == Platform.X64 ? "Framework64" : "Framework";
            var versionDir = match.Groups["ver"].Value;
            var regAsmPath = Path.Combine(Path.Combine(Path.Combine(baseDir, platDir), versionDir), "regasm.exe");

            // run regasm
            var procInfo = new System.Diagnostics.ProcessStartInfo(
                regAsmPath, String.Format("\"{0}\" {1}", assemblyLocation, parameters));
            // Blocks with no timeout until regasm exits; its output is not read, only its exit
            // code.
            using (var proc = System.Diagnostics.Process.Start(procInfo)) {
                proc.WaitForExit();
                return proc.ExitCode == 0;
            }
        }
    }
}
