/*
 * Copies user manuals when the product is installed and removes its folders when it is
 * uninstalled; the RunInstaller attribute lets Windows Installer custom actions run it. All paths
 * are static fields, built once from the special folders of the account that runs the installer.
 * On install, files are copied from the installation folder into roaming app data. On uninstall,
 * base cleanup runs first, then the app data folders and the installation folder are deleted. A
 * copy failure shows a message box; delete failures are only logged to the installer context and
 * are not thrown.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace InstallerHelper
{
    [RunInstaller(true)]
    public partial class InstallerHelper : Installer
    {
        private static readonly string COMPANY_NAME = "Jalderix Biosignals Ltd";
        private static readonly string APP_NAME = "Jalderix Faros Manager";

        /// <summary>
        /// The manuals folder sits inside ROAMING_APP_DATA_PATH, so deleteAppFolder removes the
        /// copied manuals too.
        /// </summary>
        private static readonly string USER_MANUAL_LOCATION = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), COMPANY_NAME, APP_NAME, "Manuals");

        private static readonly string INSTALLATION_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), COMPANY_NAME, APP_NAME);
        private static readonly string LOCAL_USER_APP_DATA = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private static readonly string ROAMING_APP_DATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), COMPANY_NAME, APP_NAME);

        public InstallerHelper()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            // copy manuals
            copyRequireFilesToAppData();
            base.Install(stateSaver);
        }

        public override void Uninstall(IDictionary savedState)
        {
            // Standard uninstall runs first, and this class's folder cleanup follows.
            base.Uninstall(savedState);
            deleteAppFolder();
            deleteInstallationFolder();
        }

        private void copyRequireFilesToAppData()
        {
            try
            {
                // Only top-level files are copied, not subfolders; if the Manuals folder is
                // missing this throws, and the catch below reports it.
                String[] files = Directory.GetFiles(Path.Combine(INSTALLATION_FOLDER, "Manuals"));
                if (files.Count() == 0)
                {
                    return;
                }
                if (!Directory.Exists(USER_MANUAL_LOCATION))
                {
                    Directory.CreateDirectory(USER_MANUAL_LOCATION);
                }
                foreach (String file in files)
                {
                    String fileName = Path.GetFileName(file);
                    // Overwrite is true, so a reinstall replaces any earlier copies of the
                    // manuals.
                    File.Copy(file, Path.Combine(USER_MANUAL_LOCATION, fileName), true);
                }
            }
            catch (Exception ex)
            {
                // Display the error message
                MessageBox.Show("Error while copying some files: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void deleteAppFolder()
        {
            // roaming app folder
            try
            {
                if (Directory.Exists(ROAMING_APP_DATA_PATH))
                {
                    // A recursive delete, which also removes the manuals copied at install.
                    Directory.Delete(ROAMING_APP_DATA_PATH, true);
                }
            }
            catch (Exception ex)
            {
                Context.LogMessage("Error delete roaming app folder: " + ex.Message);
            }

            // local app folder
            try
            {
                DirectoryInfo localApplicationDataDirectoryInfo = new DirectoryInfo(LOCAL_USER_APP_DATA);
                // The folder name is matched exactly and uses underscores, unlike COMPANY_NAME;
                // when nothing matches, the count check below logs a message and stops.
                var applicationDataFolders = localApplicationDataDirectoryInfo.EnumerateDirectories("Jalderix_Biosignals_Ltd");
                if (applicationDataFolders == null || applicationDataFolders.Count() == 0)
                {
                    Context.LogMessage("Could not find Jalderix_Biosignals_Ltd folder in local app data");
                    return;
                }
                // Only the first matching company folder is searched, and the trailing wildcard
                // matches every folder whose name starts with the executable name.
                var faros_folders = applicationDataFolders.First().EnumerateDirectories("JalderixFarosManager.exe*");
                if (faros_folders == null || faros_folders.Count() == 0)
                {
                    Context.LogMessage("Could not find folder related to JalderixFarosManager.exe in local app data");
                    return;
                }
                foreach (var faros_folder in faros_folders)
                {
                    // An exception here ends the loop, so any folders not yet deleted stay in
                    // place, and the message is logged below.
                    Directory.Delete(faros_folder.FullName, true);
                }
            }
            catch (Exception ex)
            {
                Context.LogMessage("Error delete local app data folder: " + ex.Message);
            }
        }
        private void deleteInstallationFolder()
        {
            try
            {
                // A missing folder is not an error; there is simply nothing to delete.
                if (!Directory.Exists(INSTALLATION_FOLDER))
                {
                    return;
                }

                Directory.Delete(INSTALLATION_FOLDER, true);
            }
            catch (Exception ex)
            {
                Context.LogMessage("Error delete installation folder: " + ex.Message);
            }
        }
    }
}
