/*
 * Runs InstallerHelper's Install and Uninstall against the real per-user app data folders and the
 * installation folder, with the current folder switched to a fresh temporary folder for each test.
 * The constructor and Dispose both clear the app data folders, so each test starts from the same
 * state. Install is checked to copy the installation folder's Manuals into roaming app data,
 * overwriting older copies. Uninstall is checked to delete this app's folders and log when the
 * local company folder is missing.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Xunit;

namespace InstallerHelper.Tests
{
    // One class, so its tests never run side by side: they share the current folder and the
    // user's app data folders, which is where the installer works.
    public class InstallerHelperTests : IDisposable
    {
        private static readonly string INSTALLATION_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Jalderix Biosignals Ltd", "Jalderix Faros Manager");
        private static readonly string ROAMING_APP_DATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalderix Biosignals Ltd", "Jalderix Faros Manager");
        /// <summary>
        /// Holds one subfolder per app, named after its executable; uninstall must remove only this
        /// app's subfolders.
        /// </summary>
        private static readonly string LOCAL_COMPANY_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalderix_Biosignals_Ltd");

        /// <summary>
        /// A random name gives each test its own empty folder, which Dispose deletes.
        /// </summary>
        private readonly string workFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Field initializers run before the constructor body, so this is the folder from before
        /// the switch, and Dispose can restore it.
        /// </summary>
        private readonly string oldCurrentFolder = Directory.GetCurrentDirectory();

        public InstallerHelperTests()
        {
            // Under Mono the installation folder lies under the current folder.
            Directory.CreateDirectory(workFolder);
            Directory.SetCurrentDirectory(workFolder);
            // Clearing these first keeps leftovers from an earlier failed run out of the
            // assertions.
            DeleteFolder(ROAMING_APP_DATA_PATH);
            DeleteFolder(LOCAL_COMPANY_FOLDER);
        }

        public void Dispose()
        {
            // Restored first, so the work folder is no longer current when it is deleted.
            Directory.SetCurrentDirectory(oldCurrentFolder);
            DeleteFolder(workFolder);
            DeleteFolder(ROAMING_APP_DATA_PATH);
            DeleteFolder(LOCAL_COMPANY_FOLDER);
        }

        /// <summary>
        /// Deletes recursively and does nothing when the folder is absent.
        /// </summary>
        private static void DeleteFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// LogToConsole=true sends the installer's log to the console, which the last test
        /// captures.
        /// </summary>
        private static InstallerHelper NewInstaller()
        {
            InstallerHelper installer = new InstallerHelper();
            installer.Context = new InstallContext(null, new[] { "LogToConsole=true" });
            return installer;
        }

        [Fact]
        public void InstallCopiesManualsAndReplacesOlderCopies()
        {
            string manuals = Path.Combine(INSTALLATION_FOLDER, "Manuals");
            Directory.CreateDirectory(manuals);
            File.WriteAllText(Path.Combine(manuals, "guide.pdf"), "old");
            File.WriteAllText(Path.Combine(manuals, "quick.pdf"), "quick");
            NewInstaller().Install(new Hashtable());
            // Changes the source after the first install, so the second install must overwrite the
            // copy rather than keep it.
            File.WriteAllText(Path.Combine(manuals, "guide.pdf"), "new");

            NewInstaller().Install(new Hashtable());

            string copies = Path.Combine(ROAMING_APP_DATA_PATH, "Manuals");
            Assert.Equal("new", File.ReadAllText(Path.Combine(copies, "guide.pdf")));
            Assert.Equal("quick", File.ReadAllText(Path.Combine(copies, "quick.pdf")));
        }

        [Fact]
        public void InstallWithEmptyManualsFolderCreatesNoCopyFolder()
        {
            Directory.CreateDirectory(Path.Combine(INSTALLATION_FOLDER, "Manuals"));

            NewInstaller().Install(new Hashtable());

            // An empty Manuals folder copies nothing, so no copy folder should appear.
            Assert.False(Directory.Exists(Path.Combine(ROAMING_APP_DATA_PATH, "Manuals")));
        }

        [Fact]
        public void UninstallDeletesAppFoldersAndKeepsOtherApps()
        {
            Directory.CreateDirectory(Path.Combine(ROAMING_APP_DATA_PATH, "Manuals"));
            // The nested version folder makes a plain, non-recursive delete fail.
            Directory.CreateDirectory(Path.Combine(LOCAL_COMPANY_FOLDER, "JalderixFarosManager.exe_Url_a", "1.0.0.0"));
            Directory.CreateDirectory(Path.Combine(LOCAL_COMPANY_FOLDER, "JalderixFarosManager.exe_Url_b"));
            Directory.CreateDirectory(Path.Combine(LOCAL_COMPANY_FOLDER, "OtherApp.exe_Url_c"));
            Directory.CreateDirectory(INSTALLATION_FOLDER);

            NewInstaller().Uninstall(new Hashtable());

            Assert.False(Directory.Exists(ROAMING_APP_DATA_PATH));
            // Only the other app's folder may remain.
            Assert.Equal(new[] { "OtherApp.exe_Url_c" }, Array.ConvertAll(Directory.GetDirectories(LOCAL_COMPANY_FOLDER), Path.GetFileName));
            Assert.False(Directory.Exists(INSTALLATION_FOLDER));
        }

        [Fact]
        public void UninstallWithoutLocalCompanyFolderLogsAndStillDeletesInstallationFolder()
        {
            Directory.CreateDirectory(INSTALLATION_FOLDER);
            StringWriter console = new StringWriter();
            TextWriter oldConsole = Console.Out;
            // The console is captured to read the log and restored in finally, so a failure leaves
            // no redirect for later tests.
            Console.SetOut(console);
            try
            {
                NewInstaller().Uninstall(new Hashtable());
            }
            finally
            {
                Console.SetOut(oldConsole);
            }

            Assert.Contains("Could not find Jalderix_Biosignals_Ltd folder in local app data", console.ToString());
            // A missing local company folder must not stop the installation folder's deletion.
            Assert.False(Directory.Exists(INSTALLATION_FOLDER));
        }
    }
}
