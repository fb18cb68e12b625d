using Jalmetor.NovaScope.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Jalmetor.Algorithms.License
{
    /// <summary>
    /// This API can be used to retrieve the licenses of which the Nova application is allowed to use algorithmes.
    /// </summary>
    public static class LicenseAPI
    {

        public enum ELicenseAPIResult
        {
            OK = 0,                         // operation successfull
            DLLNotFound = 1,                // does not appear to contain the wrapper dll
            FileNotFound = 2,               // no v2c file found for the update
        }

        private static class NativeMethods
        {
            private const string LicenseApiDll = "Jalmetor.Algorithms.License_C.dll";

            /// <summary>
                /// Returns if the license manager service is running and the product is found and functional
                /// </summary>
                /// <returns></returns>
            [DllImport(LicenseApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal extern static bool finCheckProduct();

            /// <summary>
            /// Returns the license.
            /// </summary>
            /// <param name="fRefresh">If true then to license will be refreshed</param>
            /// <param name="pLicense"></param>
            /// <returns></returns>
            [DllImport(LicenseApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal extern static int finGetLicense(bool fRefresh, ref SLicense pLicense);

            /// <summary>
            /// Generates a new C2V license request file where the provided license files are sent to
            /// <see cref="LicensePaths.LicensePath"/> and updates will be send to
            /// <see cref="LicensePaths.LicenseUpdatePath"/>. Upon success it will return the name of the
            /// generated file, for example Nova_C2V_20130327_130125.c2v.
            /// </summary>
            /// <param name="strPathFilename"></param>
            /// <returns></returns>
            [DllImport(LicenseApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal extern static int finCreateLicenseFile([MarshalAs(UnmanagedType.LPStr)] string strPathFilename);

            /// <summary>
            /// Installed a new license file for the Nova product. This can be a provision license
            /// update license. A provisional license is provided together with
            /// This will return true if successful otherwise false
            /// </summary>
            /// <param name="strPathFilename"></param>
            /// <returns></returns>
            [DllImport(LicenseApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal extern static int finInstallLicenseFile([MarshalAs(UnmanagedType.LPStr)] string strPathFilename);

            [DllImport(LicenseApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal extern static int finDecreaseTrialLicense();

            /// <summary>
            /// Retrieves the last result
            /// </summary>
            /// <param name="strLastCallResult"></param>
            /// <param name="nBufferSize"></param>
            /// <returns></returns>
            [DllImport(LicenseApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal extern static int finLastCallResult(IntPtr strLastCallResult, int nBufferSize);
        }

        /// <summary>
        /// Both caches are static and kept until Refresh clears them.
        /// </summary>
        private static List<LicenseFeature> features;
        private static License license;

        /// <summary>
        /// Field order and count must match the native struct exactly, since it is passed by ref
        /// for sequential marshalling.
        /// </summary>
        internal struct SLicense
        {
            public SLicenseFeature Basic;
            public SLicenseFeature AdvancedHemodynamics;
            public SLicenseFeature AT;
            public SLicenseFeature CRTTrueMax;
            public SLicenseFeature RemoteConnection;
            /// <summary>
            /// PcApplication has no counterpart in License, but must stay to keep the layout of GAT
            /// and HIS in step with the native struct.
            /// </summary>
            public SLicenseFeature PcApplication;
            public SLicenseFeature GAT;
            public SLicenseFeature HIS;
        };

        /// <summary>
        /// Four 32-bit ints; Active is an int, not a bool, so the native side decides the width of
        /// the flag.
        /// </summary>
        internal struct SLicenseFeature
        {
            public int Id;                  // Unique Id of the License feature. See the LicenseType enumerator file for a list.
            public int Active;              // The boolean value indicating if the license is active.
            public int Type;                // The type of the feature
            /// <summary>
            /// A Trial feature with TimeLeftInSec below zero is shown without a day count.
            /// </summary>
            public int TimeLeftInSec;       // if the TimeLeftInSec > 0 then the number of seconds in the trial period left.
        };


        /// <summary>
        /// Tri-state: -1 not yet probed, 0 DLL missing, 1 DLL loaded. Only the License getter moves
        /// it away from -1.
        /// </summary>
        private static int dllPresent = -1;

        /// <summary>
        /// Set by Refresh: the next read asks the native side to refresh the license.
        /// </summary>
        private static bool refreshLicense;

        /// <summary>
        /// Drops the cached license, so that the next read gets the license as it is now, for
        /// example after a license was installed.
        /// </summary>
        public static void Refresh()
        {
            license = null;
            features = null;
            refreshLicense = true;
        }

        /// <summary>
        /// The license object. If no license was avilable a new License
        /// will be returned with all possible license objects so that
        /// ModelFlow works only in it'sNoLicense mode.
        /// </summary>
        public static License License
        {
            get
            {
                // The result is cached until Refresh is called.
                if (license != null)
                {
                    return license;
                }
                // Once the DLL is known to be missing, return an empty license without retrying
                // the native call.
                if (dllPresent == 0)
                {
                    license = new License();
                    return license;
                }
                try
                {
                    // With ten attempts and a one-second sleep after each failure, a missing key
                    // can block the first caller for about ten seconds.
                    var attempts = 10;      //  error will be evaluated one time per second   
                    while (attempts > 0)
                    {
                        SLicense sLicense = new SLicense();
                        // The native side refreshes the license only after Refresh was called.
                        HaspStatusLicense nRetVal = (HaspStatusLicense)NativeMethods.finGetLicense(refreshLicense, ref sLicense);
                        if (nRetVal != HaspStatusLicense.Success)
                        {
                            // The logged count is the number left before this failure is counted,
                            // so the first message says 10 and the last says 1.
                            Logger.Info(String.Format("LicenseAPI - Hasp status returned not ok but: {0} going to try {1} more times", nRetVal, attempts));
                            Thread.Sleep(1000);
                            attempts--;
                        }
                        else
                        {
                            license = new License(sLicense);
                            refreshLicense = false;
                            // Setting attempts to zero ends the loop right after the first
                            // successful read.
                            attempts = 0;
                        }
                    }
                    // After ten failures no struct was read, so a default license with null
                    // features is cached instead.
                    if (license == null)
                    {
                        license = new License();
                    }
                    // Set even when every attempt failed: the DLL loaded and answered, so later
                    // calls still go to the native library.
                    dllPresent = 1; // ok                    
                    Logger.Info(String.Format("LicenseAPI - Basic license present: {0}", license?.Basic?.Active));
                }
                catch (DllNotFoundException)
                {
                    // Only a missing DLL is caught; other exceptions from the native call reach
                    // the caller and leave license unset, so the next read retries.
                    Logger.Error("LicenseAPI - DLL Not found");
                    dllPresent = 0; // not present
                    license = new License();
                }
                return license;
            }
        }

        /// <summary>
        /// Returns the last call result string
        /// For debugging.
        /// </summary>
        public static int LastCallResultCode
        {
            get
            {
                if (DllPresent)
                {
                    // A null pointer with size zero asks only for the result code, with no text
                    // written.
                    return NativeMethods.finLastCallResult(IntPtr.Zero, 0);
                }
                else
                {
                    // -1 is returned when the DLL is missing or was never loaded.
                    return -1; // not ok
                }
            }
        }

        /// <summary>
        /// Returns the last call result string
        /// For debugging.
        /// </summary>
        public static string LastCallResultString
        {
            get
            {
                if (DllPresent)
                {
                    // The buffer is filled with 100 '#' chars plus a terminator, so the native
                    // side gets 100 usable bytes.
                    int bufferLength = 100;
                    IntPtr strLastCallResult = Marshal.StringToHGlobalAnsi(new string('#', bufferLength));
                    try
                    {
                        NativeMethods.finLastCallResult(strLastCallResult, bufferLength);
                        // Reads up to the first null; if the native side writes nothing the
                        // placeholder characters come back.
                        return Marshal.PtrToStringAnsi(strLastCallResult);
                    }
                    finally
                    {
                        // The buffer is freed even if the native call throws.
                        Marshal.FreeHGlobal(strLastCallResult);
                    }
                }
                else
                {
                    return "No c-wrapper dll.";
                }
            }
        }
        /// <summary>
        /// Returns a list of all License features.
        /// </summary>
        public static ReadOnlyCollection<LicenseFeature> Features
        {
            get
            {
                // The list is built once from the cached license; if the License getter returned a
                // default, these entries are all null.
                if (features == null)
                {
                    features = new List<LicenseFeature>();
                    features.Add(License.Basic);
                    features.Add(License.AdvancedHemodynamics);
                    features.Add(License.AT);
                    features.Add(License.CRTTrueMax);
                    features.Add(License.RemoteConnection);
                    features.Add(License.GAT);
                    features.Add(License.HIS);
                }
                // A new read-only wrapper is made on each read, but it views the same cached list.
                return new ReadOnlyCollection<LicenseFeature>(features);
            }
        }

        private static Boolean DllPresent
        {
            get
            {
                if (dllPresent == -1)
                {
                    // Reading License probes the DLL and sets dllPresent as a side effect.
                    var x = License;
                };
                return (dllPresent == 1);
            }
        }


        // ------------------ PUBLIC METHODS -----------------------

        /// <summary>
        /// Generates a new C2V license request file where the provided license files are sent to a directory given
        /// by the path.
        /// </summary>
        public static int CreateLicenseFile(string pathName)
        {
            // Check for the presence of the wrapper dll
            if (!DllPresent)
            {
                // -1 covers both a missing DLL and a missing directory, so callers cannot tell
                // them apart.
                return -1;
            }
            // Check for the existance of the path
            if (!(new DirectoryInfo(pathName)).Exists)
            {
                return -1;
            }
            // Create a unique name based on the machine name
            string fileName = System.Environment.MachineName + "_" + DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss") + ExtensionC2V;
            // Example: machine PC1 at 09:05:07 on 1 March 2024 gives PC1_2024-03-01 09_05_07.c2v
            // inside pathName. Underscores replace colons because colons are not valid in Windows
            // file names.
            pathName = Path.Combine(pathName, fileName);
            return NativeMethods.finCreateLicenseFile(pathName);
        }

        /// <summary>
        /// Copy the license file from the given path to the correct location for license updates.
        /// </summary>
        public static ELicenseAPIResult CopyLicenseFile(string path)
        {
            // An invalid or missing source path makes GetFiles throw; only the no-match case maps
            // to FileNotFound.
            DirectoryInfo dir = new DirectoryInfo(path);
            // Only the first match is used; if several v2c files exist, which one is taken depends
            // on the order GetFiles returns.
            FileInfo[] license7Files = dir.GetFiles(FilterV2C);
            string license7File = (license7Files.Length > 0) ? license7Files[0].Name : string.Empty;

            if (!string.IsNullOrEmpty(license7File))
            {
                // Remove all previous files from the license update directory.
                if (Directory.Exists(LicensePaths.Instance.LicenseUpdatePath))
                {
                    // The whole update directory and its subfolders are deleted before the copy,
                    // so only one update file is ever left there.
                    Directory.Delete(LicensePaths.Instance.LicenseUpdatePath, recursive: true);
                }
                Directory.CreateDirectory(LicensePaths.Instance.LicenseUpdatePath);

                // Copy the new license file to the correct license directory 
                string sourceFile = Path.Combine(path, license7File);
                string destFile = Path.Combine(LicensePaths.Instance.LicenseUpdatePath, license7File);
                // Overwrite is true, though the directory was just recreated empty.
                File.Copy(sourceFile, destFile, true);
                return ELicenseAPIResult.OK;
            }
            else
            {
                return ELicenseAPIResult.FileNotFound;
            }
        }

        /// <summary>
        /// Installs a new Provisional, trial or full license from the given v2c file.
        /// </summary>
        /// <param name="v2cFilePath"></param>
        /// <returns></returns>
        public static int InstallLicense(string v2cFilePath)
        {
            // -1 is returned for a blank path or a file that does not exist, without calling the
            // native library.
            var result = -1;
            if (!string.IsNullOrWhiteSpace(v2cFilePath) && File.Exists(v2cFilePath))
            {
                // This calls the native library directly without checking DllPresent, so a missing
                // DLL throws DllNotFoundException here.
                result = NativeMethods.finInstallLicenseFile(v2cFilePath);
            }
            return result;
        }

        /// <summary>
        /// Returns whether a active license is present with the given license feature
        /// </summary>
        /// <param name="licenseFeature"></param>
        /// <returns></returns>
        public static bool HasFeature(ELicenseFeature licenseFeature)
        {
            LicenseFeature feature = null;
            switch (licenseFeature)
            {
                // Basic has no case of its own and is handled in default; any other value such as
                // Unknown leaves feature null and returns false.
                default:
                    if (licenseFeature == ELicenseFeature.Basic)
                    {
                        feature = License.Basic;
                    }
                    break;
                case ELicenseFeature.AdvancedHemodynamics:
                    feature = License.AdvancedHemodynamics;
                    break;
                case ELicenseFeature.AT:
                    feature = License.AT;
                    break;
                case ELicenseFeature.CRTTrueMax:
                    feature = License.CRTTrueMax;
                    break;
                case ELicenseFeature.RemoteConnection:
                    feature = License.RemoteConnection;
                    break;
                case ELicenseFeature.GAT:
                    feature = License.GAT;
                    break;
                case ELicenseFeature.HIS:
                    feature = License.HIS;
                    break;
            }
            // A null feature, for example from a default license, counts as not active.
            return (feature != null && feature.Active);
        }

        // extensions for files.
        public const string V2C = "v2c";
        public const string C2V = "c2v";
        public const string ExtensionV2C = ".v2c";
        public const string ExtensionC2V = ".c2v";
        public const string FilterV2C = "*.v2c";
        public const string FilterC2V = "*.c2v";
    }

    /// <summary>
    /// Model class that represents the license information.
    /// </summary>
    public class LicenseFeature
    {
        /// <summary>
        /// Standard constructor
        /// </summary>
        public LicenseFeature()
        {
        }

        internal LicenseFeature(LicenseAPI.SLicenseFeature feature, ELicenseFeature id)
            : this()
        {
            Update(feature);
            // Applied after Update, so this id replaces the one from the native struct.
            Id = id;
            // Name comes from the enum name, for example GAT.
            Name = id.ToString();
        }

        public ELicenseFeature Id { get; private set; }

        public string Name { get; set; }

        public Boolean Active { get; private set; }

        public ELicenseType LicenseType { get; private set; }

        public Int32 TimeLeftInSec { get; private set; }

        public string LicenseText { get { return ToString(); } }

        public override string ToString()
        {
            switch (LicenseType)
            {
                case ELicenseType.NotPresent:
                    return "No license";
                case ELicenseType.Expired:
                    return "Trial license: expired";
                case ELicenseType.Trial:
                    // Zero counts as an active trial with 0 days left; only negative values drop
                    // the day count.
                    if (TimeLeftInSec >= 0)
                    {
                        // Integer division rounds down: 200000 seconds gives 2 days, and anything
                        // under 86400 shows 0 days left.
                        Int32 days = TimeLeftInSec / 86400;
                        return "Trial license: active (" + days.ToString() + " days left)";
                    }
                    else
                        return "Trial license: active";
                case ELicenseType.Perpetual:
                    return "Active license";
                default:
                    return "No license";
            }
        }

        /// <summary>
        /// Updates the License to the provided structure.
        /// </summary>
        /// <param name="feature"></param>
        internal void Update(LicenseAPI.SLicenseFeature feature)
        {
            Id = (ELicenseFeature)feature.Id;
            // Any nonzero native value counts as active.
            Active = Convert.ToBoolean(feature.Active);
            // A native type outside the enum values is kept as is and shown as "No license" by
            // ToString.
            LicenseType = (ELicenseType)feature.Type;
            TimeLeftInSec = feature.TimeLeftInSec;
        }

        internal LicenseAPI.SLicenseFeature ToStruct()
        {
            LicenseAPI.SLicenseFeature result = new LicenseAPI.SLicenseFeature();
            result.Id = (int)Id;
            result.Active = Convert.ToInt32(Active);
            result.Type = Convert.ToInt32(LicenseType);
            result.TimeLeftInSec = TimeLeftInSec;
            return result;
        }

    }

    /// <summary>
    /// The enumeration of the license type.
    /// </summary>
    public enum ELicenseType
    {
        NotPresent = 0,
        /// <summary>
        /// Expired is -1, so casting the native Type must keep its sign.
        /// </summary>
        Expired = -1,
        Trial = 1,
        Perpetual = 2
    }

    public enum ELicenseFeature
    {
        /// <summary>
        /// Special license feature that cannot be toggled.  
        /// </summary>
        Basic = 99,
        /// <summary>
        /// Advanced hemodynamic license feature
        /// </summary>
        AdvancedHemodynamics = 1,
        /// <summary>
        /// Arterial Stiffnesslicense feature
        /// </summary>
        AT = 2,
        /// <summary>
        /// CRT true max license feature
        /// </summary>
        CRTTrueMax = 3,
        /// <summary>
        /// Remote connection license feature
        /// </summary>
        RemoteConnection = 4,
        /// <summary>
        /// Cnap algorithm license feature
        /// </summary>
        GAT = 5,
        /// <summary>
        /// HIS license feature
        /// </summary>
        HIS = 6,
        /// <summary>
        /// Nothing in this file maps to Unknown; HasFeature returns false for it.
        /// </summary>
        Unknown = -1
    }

    /// <summary>
    /// Singleton class to manage the access paths for the license update files. 
    /// </summary>
    public sealed class LicensePaths
    {
        /// <summary>
        /// Lazily created with no locking, so two threads racing on first access could each build
        /// an instance.
        /// </summary>
        private static LicensePaths paths = null;

        /// <summary>
        /// These default paths apply until SetLicensePaths is called; CopyLicenseFile reads
        /// LicenseUpdatePath when it runs.
        /// </summary>
        private LicensePaths()
        {
            // Present the provisional license. Will be removed when a dongle update is placed into the correct directory.
            ProvisionalLicenseFileName = "nova-provisional.v2c";
            // For production environments this will be C or D drive.
            ProvisionalLicensePath = @"C:\OEM";
            // For production environments the D drive is preferred. The placement in the program files directory is an option in  that case.
            LicensePath = @"D:\System\LicenseFiles";
            // V2C files are placed into this directory for license updates.
            LicenseUpdatePath = @"D:\System\LicenseUpdateFiles";
        }

        /// <summary>
        /// Access to singleton instance
        /// </summary>
        public static LicensePaths Instance
        {
            get
            {
                if (paths == null)
                    paths = new LicensePaths();
                return paths;
            }
        }

        /// <summary>
        /// The absolute filepath to the Provisional license file.
        /// </summary>
        public string ProvisionalLicensePath { get; private set; }

        /// <summary>
        /// The filename for the provisional license file.
        /// </summary>
        public string ProvisionalLicenseFileName { get; private set; }

        /// <summary>
        /// The absolute path and filename to the Nova dongle license file.
        /// </summary>
        public string LicensePath { get; private set; }

        /// <summary>
        ///  The absolute path to the Nova dongle license update files that should be 
        /// </summary>
        public string LicenseUpdatePath { get; private set; }


        /// <summary>
        /// Sets file paths 
        /// </summary>
        /// <param name="provisionalLicensePath"></param>
        /// <param name="licensePath"></param>
        /// <param name="licenseUpdatePath"></param>
        public static void SetLicensePaths(string provisionalLicensePath, string licensePath, string licenseUpdatePath)
        {
            // Null or relative paths are stored unchecked and only fail when a file operation
            // later uses them.
            LicensePaths.Instance.ProvisionalLicensePath = provisionalLicensePath;
            LicensePaths.Instance.LicensePath = licensePath;
            LicensePaths.Instance.LicenseUpdatePath = licenseUpdatePath;
        }
    }
}
