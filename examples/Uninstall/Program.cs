using System.Collections;
using System.Configuration.Install;

namespace Uninstall
{
    /// <summary>
    /// Does the installer tool's part of an uninstall, which Mono's installutil /uninstall does not:
    /// it runs InstallerHelper's Uninstall with its log written to the console.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            InstallerHelper.InstallerHelper installer = new InstallerHelper.InstallerHelper();
            installer.Context = new InstallContext(null, new[] { "LogToConsole=true" });
            installer.Uninstall(new Hashtable());
        }
    }
}
