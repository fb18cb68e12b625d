/*
 * Drives the license dialog. It shows the current basic license text and installs a license file
 * from a folder chosen in the DirectoryBrowser dialog. It can also write a system ID file into the
 * user's Documents folder. Continue is possible only while the Basic feature is licensed, and Exit
 * ends the application. Installing reconfigures the shared ViewFiles before the browser opens, and
 * afterwards it switches license file display off again.
 */
using Jalmetor.Algorithms.License;
using Jalmetor.NovaScope.Model.License;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.Logging;
using System.IO;
using System.Windows.Input;
using System.Diagnostics;
using Jalmetor.NovaScope.ViewModel.Views;
using System;
using System.Globalization;

namespace Jalmetor.NovaScope.ViewModel.Dialogs
{
    public sealed class LicenseMenuVM : ViewModelBase
    {
        private readonly LicenseManager licenseManager;
        private readonly ViewFiles viewFiles;

        public LicenseMenuVM(IViewManager viewManager, ViewFiles viewFiles) : base(DialogNames.LicenseMenu, viewManager)
        {
            this.viewFiles = viewFiles;

            // Own LicenseManager instance, used only for installing license files.
            licenseManager = new LicenseManager();

            Install = new RelayCommandAlways(_ => DoInstallLicense());
            GenerateSystemId = new RelayCommandAlways(_ => DoGenerateSystemId());
            // Enabled only while LicenseAPI reports the Basic feature; closing with true lets the
            // caller proceed.
            Continue = new RelayCommand(_ => CanContinue, _ => ViewManager.CloseDialog(true));
            Exit = new RelayCommandAlways(_ => ViewManager.ExitApplication(false));
        }

        public string LicenseInfoText
        {
            // Empty when there is no basic license.
            get => LicenseAPI.License.Basic?.LicenseText ?? string.Empty;
        }

        public bool CanContinue => LicenseAPI.HasFeature(ELicenseFeature.Basic);

        public ICommand Install { get; private set; }
        public ICommand GenerateSystemId { get; private set; }
        public ICommand Continue { get; private set; }
        public ICommand Exit { get; private set; }



        private void DoInstallLicense()
        {
            // The browser is set to allow all locations, show license files and forbid new
            // folders. The chosen path must not be saved as the measurement directory. The
            // selection starts empty.
            viewFiles.LocationAccess = ELocationAccess.AllowAll;
            viewFiles.ShowLicenseFiles = true;
            viewFiles.CanCreateDirectory = false;
            viewFiles.SavePathAsLastUsedOnAccept = false;
            viewFiles.ClearAllowedDirectories();
            viewFiles.SelectedAllowedDirectoryFullName = string.Empty;
            Logger.Error(CultureInfo.InvariantCulture, $"DoInstallLicense Menu: this.viewFiles.LocationAccess '{viewFiles.LocationAccess.ToString()}'");
            if (ViewManager.ShowDialog(DialogNames.DirectoryBrowser))
            {
                // The selected folder is handed to the installer. The status code is shown only
                // when installation failed. Any other result gives an empty message, which is
                // still shown.
                var result = licenseManager.InstallLicenseFile(viewFiles.SelectedAllowedDirectoryFullName, out string? status);
                var caption = LanguageStore.Instance.GetString("LicenseMenu.Title");
                string message = result switch
                {
                    LicenseInstallResult.AllOk => LanguageStore.Instance.GetString("LicenseInstallResult.AllOk"),
                    LicenseInstallResult.NoLicenseFileFound => LanguageStore.Instance.GetString("LicenseInstallResult.NoLicenseFileFound"),
                    LicenseInstallResult.LicenseInstallFailed => LanguageStore.Instance.GetString("LicenseInstallResult.LicenseInstallFailed") + "\n(Hasp status code: '" + status + "')",
                    _ => string.Empty,
                };

                ViewManager.ShowInformationWindow(caption, message);
            }
            // Runs whether the dialog was accepted or not.
            viewFiles.ShowLicenseFiles = false;
        }

        private void DoGenerateSystemId()
        {
            // The target is always the user's Documents folder; if it does not exist, only the
            // "not found" message is shown.
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var dInfo = new DirectoryInfo(dir);
            var caption = LanguageStore.Instance.GetString("LicenseMenu.GenerateIdTitle");
            string message;
            if (dInfo.Exists)
            {
                try
                {
                    // A result of -1 or lower counts as failure. On success the user is asked
                    // whether to open the folder in Explorer, and the method returns before the
                    // shared information window.
                    if (LicenseAPI.CreateLicenseFile(dir) > -1)
                    {
                        message = LanguageStore.Instance.GetFormattedString("LicenseMenu.GenerateIdMessage", dir);
                        if (ViewManager.ShowConfirmationWindow(caption, message))
                        {
                            _ = Process.Start("explorer", dir);
                        }
                        return;
                    }
                    else
                    {
                        message = LanguageStore.Instance.GetFormattedString("LicenseMenu.GenerateIdError", "Native dll error");
                    }

                }
                catch (IOException ex)
                {
                    Logger.Error(CultureInfo.InvariantCulture, $"LicenceManager: creating license file failed!", ex);
                    message = LanguageStore.Instance.GetFormattedString("LicenseMenu.GenerateIdError", ex.Message);
                }
            }
            else
            {
                message = LanguageStore.Instance.GetString("LicenseMenu.DirNotFound");
            }
            ViewManager.ShowInformationWindow(caption, message);
        }
    }
}
