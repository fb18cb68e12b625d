/*
 * Sets up the folders that hold .v2c license files and installs those files through Hasp.Update.
 * The constructor reads the system and license settings and returns at once if license checking is
 * disabled. Otherwise it picks one set of provisional, license and update paths according to the
 * application type. Only the embedded NovaScope branch goes on to run InitializeLicenseInfo at
 * construction. That method prefers a pending update file, then the stored license, and finally a
 * provisional copy. Later, callers set LicenseImportPath or LicenseExportPath before calling the
 * import and export methods, or call InstallLicenseFile with a folder to install an update and
 * store the refreshed license in LicenseSettings.
 */
using System.Globalization;
using System.IO;
using Aladdin.HASP;
using Jalmetor.Algorithms.License;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Model.License;

public class LicenseManager
{
    private readonly GeneralSystemSettings generalSystemSettings;
    private readonly SettingReference<LicenseSettings> licenseSettingsRef;
    /// <summary>
    /// This is set to true only after Hasp.Update returns StatusOk, in either InitializeLicenseInfo
    /// or InstallLicenseFile. It stays false when checking is disabled and on the PC branches until
    /// InstallLicenseFile succeeds.
    /// </summary>
    public bool LicenseFileInstalled { get; private set; }

    public bool IsImportPathValid
    {
        get
        {
            if (string.IsNullOrEmpty(LicenseImportPath))
            {
                return false;
            }

            DirectoryInfo directoryInfo = new(LicenseImportPath);

            // This is true only when the path is non-empty and the folder holds at least one .v2c
            // file. If the folder does not exist, GetFiles throws instead of returning false.
            return directoryInfo.GetFiles("*.v2c").Length > 0;
        }
    }

    public string LicenseImportPath { get; set; } = string.Empty;
    public string LicenseExportPath { get; set; } = string.Empty;

    public LicenseManager()
    {
        generalSystemSettings = SettingsManager.Instance.GetSettingOnly<GeneralSystemSettings>("GeneralSystemSettings");
        // GetSetting returns a reference whose Setting InstallLicenseFile later replaces. The
        // general settings are only read.
        licenseSettingsRef    = SettingsManager.Instance.GetSetting<LicenseSettings>("LicenseSettings");

        if (generalSystemSettings.NoLicenseCheck)
        {
            // License check/configuration is disabled
            Logger.Info("LicenseManager: license check is disabled in SystemSettings");
            // Returning here leaves LicensePaths unset and LicenseFileInstalled false.
            return;
        }
        
        // In this branch the first argument to SetLicensePaths, the provisional path, is the fixed
        // factory folder. The other two branches only set paths and install nothing.
        if (FactorySettings.Instance.IsNovaScopeApplication && !FactorySettings.Instance.IsRunningOnPc)
        {
            // NovaScope (embedded or runs on Windows (alternative hardware))
            string factoryPath       = "C:\\OEM";
            string licenseFilePath   = Path.Combine(FactorySettings.Instance.SystemDirectory, "LicenseFiles");
            string licenseUpdatePath = Path.Combine(FactorySettings.Instance.SystemDirectory, "LicenseUpdateFiles");
            LicensePaths.SetLicensePaths(factoryPath, licenseFilePath, licenseUpdatePath);
            InitializeLicenseInfo();
        }
        else
        {
            if (ApplicationType.TypeOfApplication == EApplicationType.Portapres)
            {
                // PortaPres-classic
                string baseDir           = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string provisionalPath   = Path.Combine(baseDir, "Portapres", "ProvisionalLicense");
                string licensePath       = Path.Combine(baseDir, "Portapres", "License");
                string licenseUpdatePath = Path.Combine(baseDir, "Portapres", "UpdateLicense");
                LicensePaths.SetLicensePaths(provisionalPath, licensePath, licenseUpdatePath);
            }
            else
            {
                string baseDir           = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string provisionalPath   = Path.Combine(baseDir, "NOVAScope", "ProvisionalLicense");
                string licensePath       = Path.Combine(baseDir, "NOVAScope", "License");
                string licenseUpdatePath = Path.Combine(baseDir, "NOVAScope", "UpdateLicense");
                LicensePaths.SetLicensePaths(provisionalPath, licensePath, licenseUpdatePath);
            }
        }
    }

    public void CreateLicenseFile()
    {
        // An empty export path makes this call do nothing. Only IOException is caught and logged,
        // so any other exception reaches the caller.
        if (string.IsNullOrEmpty(LicenseExportPath))
        {
            return;
        }

        try
        {
            LicenseAPI.CreateLicenseFile(LicenseExportPath);
        }
        catch (IOException e)
        {
            Logger.Error(CultureInfo.InvariantCulture, "LicenseManager: creating license file failed!" + e);
        }
    }
    
    public bool ImportLicenseFile()
    {
        bool licenseFileValid = false;

        // The method returns true only when CopyLicenseFile reports OK. The import path is cleared
        // after every attempt that does not throw, so a repeat call without a new path returns
        // false. After an IOException the path is kept.
        if (!string.IsNullOrEmpty(LicenseImportPath))
        {
            try
            {
                LicenseAPI.ELicenseAPIResult copyResult = LicenseAPI.CopyLicenseFile(LicenseImportPath);
                licenseFileValid = (copyResult == LicenseAPI.ELicenseAPIResult.OK);
                if (! licenseFileValid)
                {
                    Logger.Info(CultureInfo.InvariantCulture,"LicenseManager: importLicenseFile Failed: " + copyResult);
                }

                LicenseImportPath = string.Empty;
            }
            catch (IOException e)
            {
                Logger.Error(CultureInfo.InvariantCulture, "LicenseManager: importing license file failed!" + e);
            }
        }

        return licenseFileValid;
    }
    
    private void InitializeLicenseInfo()
    {
        // The arrays start empty, and the exist flags guard every later index [0].
        string[] licenseUpdateFile  = { };
        string[] licenseFile        = { };
        bool     licenseUpdateExist = false;
        bool     licenseExist       = false;

        LicenseFileInstalled = false;

        if (Directory.Exists(LicensePaths.Instance.LicenseUpdatePath))
        {
            licenseUpdateFile = Directory.GetFiles(LicensePaths.Instance.LicenseUpdatePath, "*.v2c");

            // When the folder holds more than one update file, the whole folder and its contents
            // are deleted, and no update is used during this run.
            if (licenseUpdateFile.Length > 1)
            {
                Directory.Delete(LicensePaths.Instance.LicenseUpdatePath, true);
                Logger.Error(CultureInfo.InvariantCulture, "LicenseManager: multiple license-files in license-update-path. Deleting all");
            }
            else
            {
                licenseUpdateExist = licenseUpdateFile.Length == 1 && File.Exists(licenseUpdateFile[0]);
            }
        }

        if (Directory.Exists(LicensePaths.Instance.LicensePath))
        {
            licenseFile = Directory.GetFiles(LicensePaths.Instance.LicensePath, "*.v2c");

            if (licenseFile.Length > 1)
            {
                Directory.Delete(LicensePaths.Instance.LicensePath, true);
                Logger.Error(CultureInfo.InvariantCulture, "LicenseManager: multiple license-files in license-path. Deleting all");
            }
            else
            {
                // The license counts as present only when exactly one .v2c file is found.
                licenseExist = licenseFile.Length == 1 && File.Exists(licenseFile[0]);
            }
        }

        // Crash recovery
        if (! licenseExist)
        {
            // When no stored license is found, the license folder is recreated holding only a copy
            // of the provisional license, and that copy is then treated as the stored license. If
            // the provisional file is missing too, only an error is logged.
            string sourceLicenseFileName = Path.Combine(LicensePaths.Instance.ProvisionalLicensePath, LicensePaths.Instance.ProvisionalLicenseFileName);
            string destLicenseFileName   = Path.Combine(LicensePaths.Instance.LicensePath, LicensePaths.Instance.ProvisionalLicenseFileName);

            if (File.Exists(sourceLicenseFileName))
            {
                if (Directory.Exists(LicensePaths.Instance.LicensePath))
                {
                    Directory.Delete(LicensePaths.Instance.LicensePath, true);
                }

                Directory.CreateDirectory(LicensePaths.Instance.LicensePath);
                File.Copy(sourceLicenseFileName, destLicenseFileName);
                licenseFile  = new[] { destLicenseFileName };
                licenseExist = true;
            }
            else
            {
                Logger.Error("LicenseManager: no backup provisional license available");
            }
        }

        // The update is tried first. The stored license is installed only if the status is still
        // not StatusOk. The status starts as InternalError, so when there is no update the stored
        // license is always tried.
        if (licenseUpdateExist || licenseExist)
        {
            HaspStatus status = HaspStatus.InternalError;

            try
            {
                if (licenseUpdateExist)
                {
                    status = InstallLicense(licenseUpdateFile[0]);

                    if (status == HaspStatus.StatusOk)
                    {
                        LicenseFileInstalled = true;
                        Logger.Info(CultureInfo.InvariantCulture, "LicenseManager: license File update " + licenseUpdateFile[0] + " installed");
                        // Save License file to license-path
                        if (Directory.Exists(LicensePaths.Instance.LicensePath))
                        {
                            Directory.Delete(LicensePaths.Instance.LicensePath, true);
                        }

                        Directory.CreateDirectory(LicensePaths.Instance.LicensePath);
                        // Replacing the license folder with a copy of the installed update means
                        // the next start finds it as the stored license.
                        File.Copy(licenseUpdateFile[0], Path.Combine(LicensePaths.Instance.LicensePath, Path.GetFileName(licenseUpdateFile[0])));
                    }
                    else
                    {
                        Logger.Error(CultureInfo.InvariantCulture, "LicenseManager: license File update " + licenseUpdateFile[0] + " installation failed: " + status.ToString());
                    }

                    // The update folder is removed whether installation succeeded or failed,
                    // unless an exception is thrown first, in which case it stays for the next
                    // start.
                    Directory.Delete(LicensePaths.Instance.LicenseUpdatePath, true);
                }
            }
            catch (Exception e)
            {
                Logger.Error(CultureInfo.InvariantCulture, "LicenseManager: error installing License update File " + licenseUpdateFile[0] + ": " + e.Message);
            }

            try
            {
                // If the update failed, the license folder is untouched, so licenseFile[0] still
                // names the file found earlier or the provisional copy.
                if (status != HaspStatus.StatusOk && licenseExist)
                {
                    status = InstallLicense(licenseFile[0]);
                    if (status == HaspStatus.StatusOk)
                    {
                        LicenseFileInstalled = true;
                        Logger.Info(CultureInfo.InvariantCulture, "LicenseManager: license File " + licenseFile[0] + " installed");
                    }
                    else
                    {
                        Logger.Error(CultureInfo.InvariantCulture, "LicenseManager: license File " + licenseFile[0] + " installation failed: " + status.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(CultureInfo.InvariantCulture, "LicenseManager: error installing License File " + licenseFile[0] + ": " + e.Message);
            }
        }
        else
        {
            // no license file available, license check probably has failed
            Logger.Error(CultureInfo.InvariantCulture, "LicenseManager: no License files or updates found");
        }
    }

    /// <summary>
    /// This reads the whole file as text and passes it to Hasp.Update. Any failure to read is
    /// reported as CantOpenFile, and the info output is discarded.
    /// </summary>
    private HaspStatus InstallLicense(string filePathName)
    {
        string data = string.Empty;

        try
        {
            StreamReader reader = new(filePathName);
            data = reader.ReadToEnd();
            reader.Close();
            reader.Dispose();
        }
        catch
        {
            // number code of file open error
            return HaspStatus.CantOpenFile;
        }

        string? info = null;
        return Hasp.Update(data, ref info);
    }

    public LicenseInstallResult InstallLicenseFile(string licenseUpdatePath, out string installResultString)
    {
        // The result stays NoLicenseFileFound unless the folder holds exactly one .v2c file. Zero
        // or several files are left in place; nothing here deletes them.
        LicenseInstallResult result = LicenseInstallResult.NoLicenseFileFound;
        installResultString = "Not applicable";
        string[] licenseUpdateFile         = Array.Empty<string>();
        bool     licenseUpdateFileAvailable = false;

        if (Directory.Exists(licenseUpdatePath))
        {
            licenseUpdateFile          = Directory.GetFiles(licenseUpdatePath, "*.v2c");
            licenseUpdateFileAvailable = licenseUpdateFile.Length == 1 && File.Exists(licenseUpdateFile[0]);
        }

        if (licenseUpdateFileAvailable)
        {
            HaspStatus installResult = HaspStatus.InternalError;
            // Setting LicenseInstallFailed before the attempt means that an exception, or a status
            // other than StatusOk, both leave this result.
            result = LicenseInstallResult.LicenseInstallFailed;
            
            try
            {
                installResult = InstallLicense(licenseUpdateFile[0]);

                if (installResult == HaspStatus.StatusOk)
                {
                    LicenseFileInstalled = true;
                    // On success the update file is deleted so it is not installed again.
                    // LicenseAPI is refreshed so that License reflects the new key before it is
                    // copied into settings.
                    File.Delete(licenseUpdateFile[0]);
                    result = LicenseInstallResult.AllOk;
                    
                    // save license settings to file
                    LicenseSettings newLicense = new LicenseSettings(licenseSettingsRef.Setting);
                    LicenseAPI.Refresh();
                    newLicense.CopyFrom(LicenseAPI.License);
                    licenseSettingsRef.Setting = newLicense;

                    Logger.Info(CultureInfo.InvariantCulture, "LicenseManager: license File update " + licenseUpdateFile[0] + " installed");
                }
                else
                {
                    Logger.Error(CultureInfo.InvariantCulture, "LicenseManager: license File update " + licenseUpdateFile[0] + " installation failed: " + installResult);
                }
            }
            catch (Exception e)
            {
                Logger.Error(CultureInfo.InvariantCulture, "LicenseManager: error installing License update File " + licenseUpdateFile[0] + ": " + e.Message);
            }
            
            // This holds the HaspStatus name. If an exception was thrown before InstallLicense
            // returned, it stays InternalError.
            installResultString = installResult.ToString();
        }
        else
        {
            // no license file available, license check probably has failed
            Logger.Error(CultureInfo.InvariantCulture, "LicenseManager: no License files or updates found");
        }

        return result;
    }

    /// <summary>
    /// NovaScope is always listed first. CRT is added only when the CRTTrueMax feature is present,
    /// and GAT only when the GAT feature is. The method is static and reads LicenseAPI directly, so
    /// it does not depend on any instance setup.
    /// </summary>
    public static IEnumerable<EApplication> GetAvailableApps()
    {
        var availableApps = new List<EApplication>();

        availableApps.Add(EApplication.NovaScope);

        if (LicenseAPI.HasFeature(ELicenseFeature.CRTTrueMax))
        {
            availableApps.Add(EApplication.CRT);
        }

        if (LicenseAPI.HasFeature(ELicenseFeature.GAT))
        {
            availableApps.Add(EApplication.GAT);
        }

        return availableApps;
    }
}
