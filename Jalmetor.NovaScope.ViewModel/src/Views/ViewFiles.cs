/*
 * Lists measurements on a local and a remote location, copies, moves or anonymously copies
 * selected ones between them, deletes them, exports one measurement to CSV with its PDF and
 * screenshot files, and packs logs and setting profiles into encrypted ZIP archives on an export
 * drive. Assigning LocalPath or RemotePath builds a new LogicalDisk and reloads the matching
 * observable collection through LoadMeasurementData, which reads every candidate through a static
 * cache shared by all instances and guarded by CacheLock. DoTransferOrCheck puts transfers on a
 * synchronized queue, and a low-priority thread started in the constructor runs them one at a
 * time, polling every 250 ms and reloading both lists through the UI dispatcher after each item.
 * Log and profile exports are requested through flags that ExecuteCommands consumes, and Dispose
 * ends the polling loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Linq;

using Jalmetor.Algorithms.License;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.LanguageStore;

using Ionic.Zip;

namespace Jalmetor.NovaScope.ViewModel.Views
{
	/// <summary>
	/// Each instance owns one background transfer thread, while the measurement cache further down
	/// is static and shared by every instance and every static listing call.
	/// </summary>
	public class ViewFiles : ViewBase, IDisposable
	{
		private const double Mega = 1e6;

		private readonly SettingReference<GeneralInstrumentSettings> applicationSettingsRef;
		/// <summary>
		/// Built from the referenced setting once, in the constructor; CalculateFreeSpace both
		/// reads and updates BytesPerMinute on this object.
		/// </summary>
		private readonly GeneralInstrumentSettings applicationSettings;
		private readonly SettingReference<NetworkSettings> networkSettingsRef;
		private readonly SettingReference<DeviceIdentificationResults> configurationSettingsRef;

		/// <summary>
		/// Created by Export and kept afterwards so ExportStatus and ExportProgress can read its
		/// progress; null until the first export.
		/// </summary>
		private FileIoCsvExport csvExporter;
		/// <summary>
		/// Each disk object is replaced whenever the matching path setter accepts an existing
		/// directory.
		/// </summary>
		private LogicalDisk localLogicalDisk;
		private LogicalDisk remoteLogicalDisk;
		/// <summary>
		/// Stays null while no export path is known; ExportDisk creates it lazily.
		/// </summary>
		private LogicalDisk exportLogicalDisk;

		/// <summary>
		/// The UI thread enqueues TransferTask objects and the background thread dequeues them, so
		/// the queue is wrapped with Queue.Synchronized.
		/// </summary>
		private readonly Queue backgroundTransfers = Queue.Synchronized(new Queue());
		/// <summary>
		/// An empty path means no location is chosen yet, and the public getters then pick a
		/// default on the next read.
		/// </summary>
		private string localPath = string.Empty;
		private string remotePath = string.Empty;
		private string exportPath = string.Empty;
		private double diskSpaceUsedPercentage;
		private List<MyDirectoryInfo> allowedDirectories;
		private bool canCreateDirectory;
		/// <summary>
		/// Set by RequestExportLogs and RequestExportSettingProfiles and consumed by the next
		/// ExecuteCommands call.
		/// </summary>
		private bool requestExportLogs;
		private bool requestExportSettingProfiles;
		private string exportStatus = string.Empty;
		/// <summary>
		/// Written both by DoTransferOrCheck and by the background thread, and read by the
		/// CanTransfer properties.
		/// </summary>
		private bool transferInProgress;
		private readonly Thread backgroundTransferThread;
		/// <summary>
		/// Keeps the background loop running; Dispose clears it.
		/// </summary>
		private bool isRunning;
		private TimeSpan timeLeftOnDisk = TimeSpan.Zero;
		private readonly ViewModelManager viewModelManager;

		/// <summary>
		/// Raised only when TransferInProgress actually changes, which can happen on the background
		/// thread, so subscribers may run off the UI thread.
		/// </summary>
		public event EventHandler TransferInProgressChanged = (sender, args) => { };

		public string NewAllowedFilename { get; set; } = string.Empty;

		public string NewAllowedDirectoryName { get; set; } = string.Empty;

		/// <summary>
		/// These flags choose which locations AllowedDirectories offers and whether CanOpen accepts
		/// a disk that is not local.
		/// </summary>
		public ELocationAccess LocationAccess { get; set; } = ELocationAccess.AllowRemoteAndLocal;

		///////////////////////////////////////////////////////////////////////////
		public ViewFiles(ViewModelManager viewModelManager, SettingReference<GeneralInstrumentSettings> applicationSettings, SettingReference<NetworkSettings> networkSettingsRef, SettingReference<DeviceIdentificationResults> configurationSettingsRef)
			: base(viewModelManager)
		{
			this.viewModelManager = viewModelManager;

			// Application settings required by both NovaScope and Monitor
			applicationSettingsRef = applicationSettings;
			this.applicationSettings = new GeneralInstrumentSettings(applicationSettingsRef.Setting);

			// Network settings depend on NovaScope or Monitor profile
			this.networkSettingsRef = networkSettingsRef;
			// The handler maps the file server share as a network drive when the network settings
			// report it is not yet activated.
			this.networkSettingsRef.SettingChanged += NetworkSettingsChanged;
			MappedDriveLetter = string.Empty;

			// Configuration settings required by both NovaScope and Monitor
			this.configurationSettingsRef = configurationSettingsRef;

			// Sources
			LocalSources = [];
			// The collections must exist before LocalPath is assigned below, because that setter
			// calls UpdateLocalSources, which clears them.
			RemoteSources = [];
			SelectedLocalSources = [];
			SelectedRemoteSources = [];

			// Uses the stored measurement directory; if at least its drive root exists the missing
			// folders are created, otherwise the factory measurement root is created and used
			// instead.
			var storedPath = SettingsManager.Instance.GetSettingOnly<MeasurementSettings>("MeasurementSettings").MeasurementDirectory;
			var di = new DirectoryInfo(storedPath);
			if (di.Root.Exists)
			{
				// Ok, root directory exists, at least the drive
				di.Create();
			}
			else
			{
				// Invalid root, resulting in a crash at this point
				storedPath = FactorySettings.Instance.MeasurementRootDirectory;
				var di2 = new DirectoryInfo(storedPath);
				di2.Create();
			}
			// The setter only accepts an existing directory and loads the local list; in
			// restricted mode a path outside the measurement root is replaced by
			// SaveToRemoteDirectory.
			LocalPath = storedPath;

			isRunning = true;
			// A background thread does not keep the process alive, and the lowest priority keeps
			// transfers from competing with the UI.
			backgroundTransferThread = new Thread(BackgroundTransferThread)
			{
				Name = "BackgroundTransferThread",
				Priority = ThreadPriority.Lowest,
				IsBackground = true,
			};
			backgroundTransferThread.Start();

			// Runs last because it needs LocalDisk, which exists only once LocalPath has been
			// assigned.
			CalculateFreeSpace();
		}

		///////////////////////////////////////////////////////////////////////////
		private static readonly object CacheLock = new();
		/// <summary>
		/// Keyed by the full path of a Measurement.xml file or an .nsc archive; BackgroundTransfer
		/// removes keys for the files it writes so the next listing parses them again.
		/// </summary>
		private static readonly Dictionary<string, CachedMeasurementFile> Cache = [];

		/// <summary>
		/// One queued transfer; TargetIsLocal tells whether the target holds measurement folders or
		/// .nsc archives, which picks the branch in BackgroundTransfer.
		/// </summary>
		private sealed class TransferTask
		{
			public EFileTransferAction Action { get; init; }

			public required MeasurementFile Source { get; init; }

			public required string Target { get; init; }

			public bool TargetIsLocal { get; init; }
		}

		/// <summary>
		/// Pairs a parsed measurement with a FileInfo snapshot taken when the entry is created, so
		/// a later read can tell whether the file changed.
		/// </summary>
		private sealed class CachedMeasurementFile(MeasurementFile measurementFile)
		{
			public FileInfo SourceFile { get; } = Snapshot(measurementFile.SourcePath);

			private static FileInfo Snapshot(string path)
			{
				var info = new FileInfo(path);
				// FileInfo loads its attributes lazily on first access, so Refresh fixes length
				// and write time at creation rather than at the first later comparison.
				info.Refresh();
				return info;
			}

			public MeasurementFile MeasurementFile { get; } = measurementFile;

			/// <summary>
			/// An entry stays valid only while the measurement is valid, the file exists both then
			/// and now, and length and last write time are unchanged; a rewrite with the same
			/// length but a newer timestamp makes it invalid and forces a fresh parse.
			/// </summary>
			public bool IsValid
			{
				get
				{
					var current = new FileInfo(MeasurementFile.SourcePath);

					return SourceFile != null &&
					       MeasurementFile.IsValidMeasurement &&
					       SourceFile.Exists &&
					       current.Exists &&
					       SourceFile.Length == current.Length &&
					       SourceFile.LastWriteTime == current.LastWriteTime;
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////
		// Static properties
		private static EKeyFeatures usbKeyFeatures = (EKeyFeatures)(-1);
		/// <summary>
		/// Both flags go through UsbKeyFeatures, which scans the removable drives on the first read
		/// after a reset.
		/// </summary>
		public static bool IsMaintenanceKeyPresent => UsbKeyFeatures.HasFlag(EKeyFeatures.Maintenance);
		public static bool IsProductionKeyEnabled => UsbKeyFeatures.HasFlag(EKeyFeatures.Production);

		///////////////////////////////////////////////////////////////////////////
		// Public properties
		public Measurement ActiveMeasurement { get; internal set; }

		/// <summary>
		/// Reading this property can reload LocalSources and clear the local selection, because a
		/// missing or inactive disk makes it rebuild the local path.
		/// </summary>
		public LogicalDisk LocalDisk
		{
			get
			{
				if ((localLogicalDisk == null) || !DriveHelper.IsDriveActive(localPath))
				{
					localPath = string.Empty;
					// With localPath cleared, the getter on the right side assigns the factory
					// measurement root through the setter, and the assignment then runs the setter
					// once more with that value.
					LocalPath = LocalPath; // Make sure we have a valid local drive
				}

				return localLogicalDisk;
			}
		}

		public LogicalDisk RemoteDisk
		{
			get
			{
				if ((remoteLogicalDisk == null) || !DriveHelper.IsDriveActive(RemotePath))
				{
					remotePath = string.Empty;
					// With remotePath cleared, the getter picks the first removable drive or,
					// failing that, LocalPath, and the setter rebuilds the disk and reloads the
					// remote list.
					RemotePath = RemotePath; // Make sure we have a valid remote drive
				}

				return remoteLogicalDisk;
			}
		}

		public LogicalDisk ExportDisk
		{
			get
			{
				// ExportPath is called on activation but may be empty. This way exportLogicalDisk is not needed and can still be null.
				if ((exportLogicalDisk == null) && !string.IsNullOrEmpty(ExportPath))
				{
					exportLogicalDisk = new LogicalDisk(ExportPath);
				}

				return exportLogicalDisk;
			}
		}

		public EFileTransferDirection FileTransferDirection { get; set; }

		/// <summary>
		/// A read with no path set assigns the factory measurement root; a write that is not an
		/// existing directory is ignored and keeps the previous path.
		/// </summary>
		public string LocalPath
		{
			get
			{
				if (string.IsNullOrEmpty(localPath))
				{
					LocalPath = FactorySettings.Instance.MeasurementRootDirectory;
				}

				return localPath;
			}
			set
			{
				if (Directory.Exists(value))
				{
					if (FactorySettings.Instance.IsNovaScopeApplication && ApplicationType.TypeOfApplication != EApplicationType.Monitor)
					{
						// Example: with a measurement root of C:\M, the value C:\M\run1 is kept,
						// while E:\run1 becomes SaveToRemoteDirectory.
						if (value.StartsWith(FactorySettings.Instance.MeasurementRootDirectory, StringComparison.OrdinalIgnoreCase))
						{
							localPath = value;
						}
						else
						{
							// First enable disk, when accessable; it will update the content.
							localPath = FactorySettings.Instance.SaveToRemoteDirectory;
						}
					}
					else
					{
						localPath = value;
					}

					localLogicalDisk = new LogicalDisk(localPath);
					UpdateLocalSources();
				}
			}
		}

		/// <summary>
		/// With no usable removable drive the remote path falls back to LocalPath; the two paths
		/// are then equal, so both CanTransfer properties are false.
		/// </summary>
		public string RemotePath
		{
			get
			{
				if (string.IsNullOrEmpty(remotePath))
				{
					var drives = DriveHelper.RemovableDrives;
					if ((drives.Count > 0) && Directory.Exists(drives[0].RootDirectory.FullName))
					{
						RemotePath = drives[0].RootDirectory.FullName;
					}
					else
					{
						RemotePath = LocalPath;
					}
				}

				return remotePath;
			}
			set
			{
				if (Directory.Exists(value))
				{
					remotePath = value;
					remoteLogicalDisk = new LogicalDisk(remotePath);
					UpdateRemoteSources();
				}
			}
		}

		public string ExportPath
		{
			get
			{
				// While no removable drive with an existing root is found the path stays empty, so
				// every read scans the drives again.
				if (string.IsNullOrEmpty(exportPath))
				{
					exportPath = string.Empty;

					// Get first removable drive.
					var drives = DriveHelper.RemovableDrives;
					foreach (var drive in drives)
					{
						if (Directory.Exists(drive.RootDirectory.FullName))
						{
							ExportPath = drive.RootDirectory.FullName;
							break;
						}
					}
				}

				return exportPath;
			}
			// A value that is not an existing directory clears both path and disk, which makes
			// CanExport false until a drive appears.
			set
			{
				// Second, use suggested path (last used)
				if (Directory.Exists(value))
				{
					var eDisk = new LogicalDisk(value);

					// If there is a previous selected export path, prefer that
					exportPath = value;
					exportLogicalDisk = eDisk;
				}
				else
				{
					exportPath = string.Empty;
					exportLogicalDisk = null; // signal nothing is known
				}
			}
		}

		public bool SavePathAsLastUsedOnAccept { get; set; }

		public ERequestState ExportState { get; set; }

		/// <summary>
		/// While an export runs and the exporter reports progress, the percentage is appended; for
		/// example a 42 percent export shows the status text followed by 42%.
		/// </summary>
		public string ExportStatus
		{
			get
			{
				if (ExportState == ERequestState.InProgress)
				{
					//Check for null due to a timing issue on the Monitor
					if ((csvExporter != null) && csvExporter.Percentage > 0)
					{
						return exportStatus + csvExporter.Percentage + "%";
					}
				}
				return exportStatus;
			}
			set => exportStatus = value;
		}

		public string ExportProgress => csvExporter == null ? string.Empty : csvExporter.ExportProgress;

		/// <summary>
		/// Needs no running transfer, different local and remote paths (an exact string
		/// comparison), both drives active and at least one selected item; the remote-to-local
		/// variant differs only in which selection it counts.
		/// </summary>
		public bool CanTransferLocalToRemote => !transferInProgress && !LocalPath.Equals(RemotePath) && DriveHelper.IsDriveActive(LocalPath) && DriveHelper.IsDriveActive(RemotePath) && (SelectedLocalSources.Count > 0);

		public bool CanTransferRemoteToLocal => !transferInProgress && !LocalPath.Equals(RemotePath) && DriveHelper.IsDriveActive(LocalPath) && DriveHelper.IsDriveActive(RemotePath) && (SelectedRemoteSources.Count > 0);

		/// <summary>
		/// The event fires only on a real change, so repeated writes of the same value from the
		/// background loop raise nothing.
		/// </summary>
		public bool TransferInProgress
		{
			get => transferInProgress;
			set
			{
				if (transferInProgress != value)
				{
					transferInProgress = value;
					TransferInProgressChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public bool CanExport =>
			// CanExport is required, during failed export the attempt may be repeated when the export medium is inserted; without file browser.
			(ExportState != ERequestState.Requested) && (ExportState != ERequestState.InProgress) && Directory.Exists(ExportPath);

		/// <summary>
		/// Opening needs a known local disk, either the AllowAll flag or a local disk, and exactly
		/// one selected item that is a valid measurement.
		/// </summary>
		public bool CanOpen
		{
			get
			{
				if (localLogicalDisk == null)
				{
					return false;
				}

				if (!LocationAccess.HasFlag(ELocationAccess.AllowAll) && !localLogicalDisk.IsLocalDisk)
				{
					return false;
				}

				if (SelectedLocalSources.Count != 1)
				{
					return false;
				}

				var m = SelectedLocalSources[0];
				return m is { IsValidMeasurement: true};
			}
		}

		/// <summary>
		/// Blocks deletion when any selected item's Identifier equals the active measurement's
		/// MeasurementIdentifier; the selection is copied before the scan.
		/// </summary>
		public bool CanDeleteOnLocal
		{
			// disallow deleting the currently opened measurement
			get
			{
				if (SelectedLocalSources.Count == 0)
				{
					return false;
				}
				var current = viewModelManager.ViewMeasurement.ActiveMeasurement != null ? viewModelManager.ViewMeasurement.ActiveMeasurement?.MeasurementIdentifier : string.Empty;

				if (new List<MeasurementFile>(SelectedLocalSources).Any(source => source.Identifier.Equals(current)))
				{
					return false;
				}

				return true;
			}
		}

		public bool CanDeleteOnRemote => SelectedRemoteSources.Count > 0;

		/// <summary>
		/// If the disk is null the lifted comparison yields false, so a missing drive counts as
		/// insufficient space.
		/// </summary>
		public bool SufficientFreeRemoteSpace => RemoteDisk?.FreeSpaceMb >= SelectedLocalSizeMB;

		public bool SufficientFreeLocalSpace => LocalDisk?.FreeSpaceMb >= SelectedRemoteSizeMB;

		/// <summary>
		/// These give display names; see CreateRootName for how paths are rewritten in restricted
		/// mode.
		/// </summary>
		public string RootedLocalDirectory => CreateRootName(LocalDisk, LocalPath);

		public string RootedRemoteDirectory => CreateRootName(RemoteDisk, RemotePath);

		public string RootedExportDirectory => CreateRootName(ExportDisk, ExportPath);

		public ObservableCollection<MeasurementFile> LocalSources { get; }

		public ObservableCollection<MeasurementFile> RemoteSources { get; }

		public IList<MeasurementFile> SelectedLocalSources { get; set; }

		public IList<MeasurementFile> SelectedRemoteSources { get; set; }

		/// <summary>
		/// Sums whole megabytes per file; three selected files of 120 MB each give 360.
		/// </summary>
		public int SelectedLocalSizeMB
		{
			get
			{
				var retval = 0;
				foreach (var file in SelectedLocalSources)
				{
					retval += file.SizeMB;
				}

				return retval;
			}
		}

		public int SelectedRemoteSizeMB
		{
			get
			{
				var retval = 0;
				foreach (var file in SelectedRemoteSources)
				{
					retval += file.SizeMB;
				}

				return retval;
			}
		}

		/// <summary>
		/// The fraction is dropped, so 74.9 shows as 74.
		/// </summary>
		public int DiskSpaceUsedPercentage => (int)diskSpaceUsedPercentage;

		/// <summary>
		/// A zero span shows as 0000h; any other span shows whole hours with the rest dropped, so
		/// 90 minutes show as 1h.
		/// </summary>
		public string ReadableTimeLeftOnDiskHours => timeLeftOnDisk.Ticks == 0 ? "0000h" : $"{(int)timeLeftOnDisk.TotalHours}h";

		/// <summary>
		/// The list is built once and cached until ClearAllowedDirectories; each read wraps that
		/// same list, so a removal by DeleteDirectory shows on the next read.
		/// </summary>
		public ReadOnlyCollection<MyDirectoryInfo> AllowedDirectories
		{
			get
			{
				if (allowedDirectories == null)
				{
					allowedDirectories = [];

					if (AllowLocal)
					{
						// When the factory application flag is set, the code is not running on a
						// PC and the type is not EApplicationType.Monitor, only the measurement
						// root is offered; otherwise every local drive root is offered.
						if (FactorySettings.Instance.IsNovaScopeApplication && !FactorySettings.Instance.IsRunningOnPc && ApplicationType.TypeOfApplication != EApplicationType.Monitor)
						{
							allowedDirectories.Add(new MyDirectoryInfo(FactorySettings.Instance.MeasurementRootDirectory, "local data storage", ShowMeasurements, ShowLicenseFiles));
						}
						else
						{
							foreach (var drive in DriveHelper.LocalDrives)
							{
								// drive.VolumeLabel may cause I/O error, use root directory
								allowedDirectories.Add(new MyDirectoryInfo(drive.RootDirectory, drive.RootDirectory.FullName, ShowMeasurements, ShowLicenseFiles));
							}
						}
					}

					if (AllowLocalPDF)
					{
						// tne PDF files are stored here and not supposed to be deleted; The PDF label results in <path name is too long> in the file transfer.
						allowedDirectories.Add(new MyDirectoryInfo(FactorySettings.Instance.PdfRootDirectory, "local measurement", ShowMeasurements, ShowLicenseFiles));
					}

					if (AllowRemote)
					{
						foreach (var drive in DriveHelper.RemovableDrives)
						{
							// drive.Name is like D:\
							var logicalDisk = new LogicalDisk(drive.Name);
							// The label comes from LogicalDisk.DriveName, or is empty when that is
							// null.
							allowedDirectories.Add(new MyDirectoryInfo(drive.RootDirectory, logicalDisk.DriveName ?? string.Empty, ShowMeasurements, ShowLicenseFiles));
						}
					}

					if (AllowNetwork)
					{
						foreach (var drive in DriveHelper.NetworkDrives)
						{
							// drive.Name is like D:\
							var logicalDisk = new LogicalDisk(drive.Name);
							allowedDirectories.Add(new MyDirectoryInfo(drive.RootDirectory, logicalDisk.DriveName ?? string.Empty, ShowMeasurements, ShowLicenseFiles));
						}
					}
				}

				return new ReadOnlyCollection<MyDirectoryInfo>(allowedDirectories);
			}
		}

		public MyDirectoryInfo SelectedAllowedDirectory => MyDirectoryInfo.FindSelectedDirectory(AllowedDirectories);

		public string SelectedAllowedDirectoryFullName
		{
			get
			{
				var current = SelectedAllowedDirectory;

				// With nothing selected, the factory measurement root stands in as the selected
				// directory.
				return (current != null) ? current.FullName : FactorySettings.Instance.MeasurementRootDirectory;
			}

			set => MyDirectoryInfo.SelectPath(AllowedDirectories, value);
		}

		public bool CanCreateDirectory
		{
			get => canCreateDirectory && !string.IsNullOrEmpty(SelectedAllowedDirectoryFullName);

			set => canCreateDirectory = value;
		}

		/// <summary>
		/// The measurement root itself can never be deleted or renamed; the comparison is an exact
		/// string match.
		/// </summary>
		public bool CanDeleteOrRenameDirectory => CanCreateDirectory && (SelectedAllowedDirectory != null) && !SelectedAllowedDirectory.FullName.Equals(FactorySettings.Instance.MeasurementRootDirectory);

		public bool CanRenameDirectory => CanCreateDirectory && (SelectedAllowedDirectory != null) && !SelectedAllowedDirectory.FullName.Equals(FactorySettings.Instance.MeasurementRootDirectory);

		public bool AllowLocal => LocationAccess.HasFlag(ELocationAccess.AllowLocal);

		public bool AllowLocalPDF => LocationAccess.HasFlag(ELocationAccess.AllowLocalPDF);

		/// <summary>
		/// Removable drives are offered only when the code is not running on a PC or the type is
		/// EApplicationType.Monitor; network drives are never offered under
		/// EApplicationType.Monitor.
		/// </summary>
		public bool AllowRemote => LocationAccess.HasFlag(ELocationAccess.AllowRemote) && (!FactorySettings.Instance.IsRunningOnPc || ApplicationType.TypeOfApplication == EApplicationType.Monitor);

		public bool AllowNetwork => LocationAccess.HasFlag(ELocationAccess.AllowNetwork) && (ApplicationType.TypeOfApplication != EApplicationType.Monitor);

		public bool ShowMeasurements { get; set; }

		public bool ShowLicenseFiles { get; set; }

		public string LocationWarning => IsLocationAvailable ? string.Empty : LanguageStore.Instance.GetString("ViewFiles.NoExternalDriveFound");

		/// <summary>
		/// Reading this builds AllowedDirectories if it is not cached yet.
		/// </summary>
		public bool IsLocationAvailable => AllowedDirectories.Count > 0;

		public bool ExportRaw { get; set; }

		///////////////////////////////////////////////////////////////////////////
		private static string AESLogsPassword => "<AES_LOGS_PASSWORD>";

		/// <summary>
		/// Holds the letter of the share mapped by NetworkSettingsChanged, or is empty when none is
		/// mapped.
		/// </summary>
		private string MappedDriveLetter { get; set; }

		///////////////////////////////////////////////////////////////////////////
		// Static methods
		private static EKeyFeatures UsbKeyFeatures
		{
			// The value -1 marks features as not yet read; the first read ORs the key features of
			// every removable drive, so a drive with Maintenance and another with Production set
			// both flags. The result stays until RequestReadingKeyFeatures resets it.
			get
			{
				if ((int)usbKeyFeatures == -1)
				{
					usbKeyFeatures = 0;
					var drives = DriveHelper.RemovableDrives;
					foreach (var drive in drives)
					{
						usbKeyFeatures |= UsbKey.GetKey(drive);
					}
				}

				return usbKeyFeatures;
			}
		}

		/// <summary>
		/// Resets the marker so the next key check scans the removable drives again, for example
		/// after a drive is inserted.
		/// </summary>
		public static void RequestReadingKeyFeatures()
		{
			usbKeyFeatures = unchecked((EKeyFeatures)(-1));
		}

		/// <summary>
		/// Only lists directories under the factory measurement root; any other or missing path is
		/// logged and yields an empty list.
		/// </summary>
		public static IEnumerable<MeasurementFile> ListMeasurementFiles(string dataPath)
		{
			var retval = new List<MeasurementFile>();

			if (Directory.Exists(dataPath))
			{
				if (dataPath.StartsWith(FactorySettings.Instance.MeasurementRootDirectory, StringComparison.OrdinalIgnoreCase))
				{
					retval = LoadMeasurementData(dataPath);
				}
				else
				{
					Logger.Error(CultureInfo.InvariantCulture, "ViewFiles: ListMeasurementFiles(dataPath) data path '{0}' is not on local measurement root, returning empty list!", dataPath);
				}
			}
			else
			{
				Logger.Error(CultureInfo.InvariantCulture, "ViewFiles: ListMeasurementFiles(dataPath) data path '{0}' does not exists, returning empty list!", dataPath);
			}

			return retval;
		}

		/// <summary>
		/// Same rules as ListMeasurementFiles, but returns the subdirectories found through
		/// MyDirectoryInfo.GetDirectories.
		/// </summary>
		public static IEnumerable<DirectoryInfo> ListDirectories(string dataPath)
		{
			var retval = new Collection<DirectoryInfo>();

			if (Directory.Exists(dataPath))
			{
				if (dataPath.StartsWith(FactorySettings.Instance.MeasurementRootDirectory, StringComparison.OrdinalIgnoreCase))
				{
					retval = MyDirectoryInfo.GetDirectories(dataPath, true);
				}
				else
				{
					Logger.Error(CultureInfo.InvariantCulture, "ViewFiles: ListMeasurementFiles(dataPath) data path '{0}' is not on local measurement root, returning empty list!", dataPath);
				}
			}
			else
			{
				Logger.Error(CultureInfo.InvariantCulture, "ViewFiles: ListMeasurementFiles(dataPath) data path '{0}' does not exists, returning empty list!", dataPath);
			}

			return retval;
		}

		/// <summary>
		/// Prunes cache entries whose files are gone, then, when the factory application flag is
		/// set, treats each subdirectory as a measurement folder read through its Measurement.xml,
		/// then adds every top-level .nsc archive; only valid measurements are returned, folders
		/// before archives.
		/// </summary>
		public static List<MeasurementFile> LoadMeasurementData(string dataPath)
		{
			var retval = new List<MeasurementFile>();

			if (Directory.Exists(dataPath))
			{
				CacheCleanup();

				if (FactorySettings.Instance.IsNovaScopeApplication)
				{
					foreach (var directory in Directory.GetDirectories(dataPath))
					{
						// ddddd is a directory name, just investigating the Measurement.xml might take a while the first time it is loaded
						var measurementFile = CacheMeasurementFile(Path.Combine(directory, "Measurement.xml"));
						if (measurementFile is { IsValidMeasurement: true })
						{
							retval.Add(measurementFile);
						}
					}
				}

				foreach (var file in Directory.GetFiles(dataPath, "*.nsc", SearchOption.TopDirectoryOnly))
				{
					// ddddd is a directory name, just investigating the Measurement.xml might take a while the first time it is loaded
					if (file.EndsWith("nsc", StringComparison.OrdinalIgnoreCase))
					{
						var measurementFile = CacheMeasurementFile(file);
						if (measurementFile is { IsValidMeasurement: true })
						{
							retval.Add(measurementFile);
						}
					}
				}
			}

			return retval;
		}

		///////////////////////////////////////////////////////////////////////////
		// Methods
		public MeasurementFile OpenLocal()
		{
			if (CanOpen && (SelectedLocalSources.Count == 1))
			{
				var retval = SelectedLocalSources[0];
				viewModelManager.ViewMeasurement.RequestLoad(retval);

				return retval;
			}

			return null;
		}

		/// <summary>
		/// The selection is copied before deleting, and UpdateSources then reloads both lists,
		/// which also clears the selections.
		/// </summary>
		public void DeleteLocal()
		{
			if (!CanDeleteOnLocal || !DriveHelper.IsDriveActive(LocalPath))
			{
				return;
			}

			foreach (var source in new List<MeasurementFile>(SelectedLocalSources))
			{
				source.Delete();
			}

			UpdateSources();
		}

		public void DeleteRemote()
		{
			if (!CanDeleteOnRemote || !DriveHelper.IsDriveActive(RemotePath))
			{
				return;
			}

			foreach (var source in new List<MeasurementFile>(SelectedRemoteSources))
			{
				source.Delete();
			}

			UpdateSources();
		}

		/// <summary>
		/// The directory is removed from the cached allowed list before it is deleted recursively
		/// on disk.
		/// </summary>
		public void DeleteDirectory()
		{
			var current = SelectedAllowedDirectory;
			if (CanDeleteOrRenameDirectory && (current != null) && current.Exists && !current.FullName.Equals(FactorySettings.Instance.MeasurementRootDirectory))
			{
				allowedDirectories?.Remove(current);
				current.Delete(true);
			}
		}

		/// <summary>
		/// Dry run: returns the selected files whose target already exists, queues nothing and
		/// leaves TransferInProgress alone.
		/// </summary>
		public List<MeasurementFile> GetTransferOverwrites(EFileTransferAction fileTransferAction, EFileTransferDirection fileTransferDirection)
		{
			return DoTransferOrCheck(fileTransferAction, fileTransferDirection, true, true);
		}

		/// <summary>
		/// Invoke runs synchronously on the UI thread, so the observable collections change there
		/// even when this is called from the background thread; without a current Application
		/// nothing is reloaded.
		/// </summary>
		public void UpdateSources()
		{
			var boundCollectionUpdate = new Action(() =>
			{
				// As the ConfigurationScreen can call UpdateSources, we cannot assume an application thus stricly only need the dispatcher during updates.

				UpdateLocalSources();
				UpdateRemoteSources();
			});

			if (Application.Current != null)
			{
				Application.Current.Dispatcher.Invoke(boundCollectionUpdate);
			}
		}

		/// <summary>
		/// Without forceOverwrite, files whose target exists are skipped and returned so the caller
		/// can ask about them; with it every selected file is queued.
		/// </summary>
		public List<MeasurementFile> DoTransfer(EFileTransferAction fileTransferAction, EFileTransferDirection fileTransferDirection, bool forceOverwrite)
		{
			return DoTransferOrCheck(fileTransferAction, fileTransferDirection, false, forceOverwrite);
		}

		public void ClearAllowedDirectories()
		{
			allowedDirectories = null;
		}

		public bool CreateNewAllowedDirectory(string name)
		{
			bool retval = false;

			var current = SelectedAllowedDirectory;
			if (current != null)
			{
				retval = current.CreateDirectory(name);
			}

			return retval;
		}

		public bool RenameAllowedDirectory(string name)
		{
			bool retval = false;

			var current = SelectedAllowedDirectory;
			if (current != null)
			{
				retval = current.RenameDirectory(name);
			}

			return retval;
		}

		/// <summary>
		/// The export runs on the next ExecuteCommands call, not here.
		/// </summary>
		public void RequestExportLogs()
		{
			requestExportLogs = true;
		}

		public void RequestExportSettingProfiles()
		{
			requestExportSettingProfiles = true;
		}

		/////////////////////////////////////////////////////////////////////////
		// This method is used on NovaScope and Monitor
		public void ExportLogs()
		{
			ExportState = ERequestState.InProgress;
			try
			{
				ExportStatus = LanguageStore.Instance.GetString("ViewFiles.ExportStart");

				var logsDirectory = FactorySettings.LogDirectory == null ? null : new DirectoryInfo(FactorySettings.LogDirectory);
				var systemDirectory = new DirectoryInfo(FactorySettings.Instance.SystemDirectory);
				var userProfilesDirectory = new DirectoryInfo(FactorySettings.Instance.UserProfilesDirectory);

				if ((logsDirectory?.Exists == true) || systemDirectory.Exists || userProfilesDirectory.Exists)
				{
					var serial = configurationSettingsRef.Setting.SerialNumber;
					var time = SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
					var Extension = "nsclog";

					var zipFile = $"Logs_{serial}-{time}.{Extension}";
					var logFile = Path.Combine(ExportPath, zipFile);

					// Create encrypted ZIP
					using (var zip = new ZipFile(logFile))
					{
						Logger.Info(CultureInfo.InvariantCulture, "MeasurementFile: creating archive for log files: " + logFile);

						// WinZip AES-256 encryption with the password from AESLogsPassword; the
						// library encrypts entries while Save writes the archive.
						zip.Encryption = EncryptionAlgorithm.WinZipAes256;
						zip.Password = AESLogsPassword;
						zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Default;

						if (logsDirectory is { Exists: true })
						{
							zip.AddDirectory(logsDirectory.FullName, logsDirectory.Name);
						}

						if (systemDirectory.Exists)
						{
							zip.AddDirectory(systemDirectory.FullName, systemDirectory.Name);
						}

						if (userProfilesDirectory.Exists)
						{
							zip.AddDirectory(userProfilesDirectory.FullName, userProfilesDirectory.Name);
						}

						// It is assumed that logsDirectory is part of FactorySettings.Instance.WorkingDirectory or FactorySettings.Instance.SavedDataDirectory
						zip.Save();
					}

					// The status text reads done in both branches; ExportState is what tells
					// success from failure.
					ExportState = ERequestState.Success;
				}
				else
				{
					Logger.Error(CultureInfo.InvariantCulture, "ViewFiles: exporting logs failed, log '{0}' and system '{1}' directories not found!", logsDirectory?.FullName ?? string.Empty, systemDirectory.FullName);
					ExportState = ERequestState.Failed;
				}

				ExportStatus = LanguageStore.Instance.GetString("ViewFiles.ExportDone");
			}
			catch (Exception e)
			{
				ExportStatus = LanguageStore.Instance.GetString("ViewFiles.ExportFailed") + Environment.NewLine + e.Message;
				Logger.Error(CultureInfo.InvariantCulture, "ViewFiles: exporting logs failed!", e);
				ExportState = ERequestState.Failed;
				// The failure is recorded in status and state before the exception is passed on to
				// the caller.
				throw;
			}
		}


		/////////////////////////////////////////////////////////////////////////
		// This method is used on NovaScope and Monitor
		public void ExportSettingProfiles()
		{
			ExportState = ERequestState.InProgress;
			try
			{
				ExportStatus = LanguageStore.Instance.GetString("ViewFiles.ExportStart");

				var systemDirectory = new DirectoryInfo(FactorySettings.Instance.SystemDirectory);
				var userProfilesDirectory = new DirectoryInfo(FactorySettings.Instance.UserProfilesDirectory);

				if (systemDirectory.Exists || userProfilesDirectory.Exists)
				{
					var serial = configurationSettingsRef.Setting.SerialNumber;
					var time = SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
					var Extension = "nscsp";

					var zipFile = $"Setting_and_Profiles_{serial}-{time}.{Extension}";
					var settingsFile = Path.Combine(ExportPath, zipFile);

					// Create encrypted ZIP
					using (var zip = new ZipFile(settingsFile))
					{

						Logger.Info(CultureInfo.InvariantCulture, "MeasurementFile: creating archive for log files: " + settingsFile);

						zip.Encryption = EncryptionAlgorithm.WinZipAes256;
						zip.Password = AESLogsPassword;
						zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Default;

						if (systemDirectory.Exists)
						{
							zip.AddDirectory(systemDirectory.FullName, systemDirectory.Name);
						}

						if (userProfilesDirectory.Exists)
						{
							zip.AddDirectory(userProfilesDirectory.FullName, userProfilesDirectory.Name);
						}

						// License.xml
						var licenseXml = CreateLicenseXmlFile();
						const string fileName = "License.xml";
						// License.xml is first written to a temporary folder because AddFile takes
						// a path on disk.
						var folderPath = Path.Combine(Path.GetTempPath(), "ZipTempDirectory");

						// Ensure the temporary directory exists
						Directory.CreateDirectory(folderPath);

						var filePath = Path.Combine(folderPath, fileName);

						// Save the XML document to the filePath
						licenseXml.Save(filePath);

						// Add the file to the zip
						zip.AddFile(filePath, "");

						// The added file is read while Save runs, so the temporary folder may only
						// be deleted after Save.
						zip.Save();

						// Delete the temporary directory after saving and creating zip
						Directory.Delete(folderPath, true);
					}

					ExportState = ERequestState.Success;
				}
				else
				{
					Logger.Error(CultureInfo.InvariantCulture, "ViewFiles: exporting setting failed, system '{0}' directories not found!", systemDirectory.FullName);
					ExportState = ERequestState.Failed;
				}

				ExportStatus = LanguageStore.Instance.GetString("ViewFiles.ExportDone");
			}
			catch (Exception e)
			{
				ExportStatus = LanguageStore.Instance.GetString("ViewFiles.ExportFailed") + Environment.NewLine + e.Message;
				Logger.Error(CultureInfo.InvariantCulture, "ViewFiles: exporting setting and profiles failed!", e);
				ExportState = ERequestState.Failed;
				throw;
			}
		}


		/// <summary>
		/// A null measurement only sets a status text and leaves ExportState unchanged; otherwise
		/// the CSV is written first, and its returned output path receives flat PDF and Screenshots
		/// subfolders.
		/// </summary>
		public void Export(Measurement measurement)
		{
			if (measurement == null)
			{
				ExportStatus = LanguageStore.Instance.GetString("ViewFiles.ExportNothingToDo");
				return;
			}

			ExportState = ERequestState.InProgress;
			try
			{
				ExportStatus = LanguageStore.Instance.GetString("ViewFiles.ExportStart");

				// ExportRaw is read from the manager's ViewFiles instance rather than from this
				// object's own property.
				csvExporter = new FileIoCsvExport(measurement, viewModelManager.ViewFiles.ExportRaw);
				var outputPath = csvExporter.StoreFile(measurement, ExportPath);

				// Add PDF files to export path (flat list, no sub directories)
				var pdfDirectory = new DirectoryInfo(Path.Combine(measurement.MeasurementStorageDirectory,"PDF"));
				if (pdfDirectory.Exists)
				{
					var destPdfDirectory = new DirectoryInfo(Path.Combine(outputPath, "PDF"));
					destPdfDirectory.Create();
					var pdfFiles = pdfDirectory.GetFiles("*.pdf", SearchOption.TopDirectoryOnly);
					foreach (var pdfFile in pdfFiles)
					{
						// Existing files of the same name are overwritten, so repeating an export
						// to the same place replaces the earlier copies.
						pdfFile.CopyTo(Path.Combine(destPdfDirectory.FullName, pdfFile.Name), overwrite: true);
					}
				}

				// Add Screenshot JPG files to export directory (flat list, no sub directories)
				// Screenshots are stored in a specific Screenshots sub directory of the saved measurement.
				// In Monitor use case no sub directory SavedData/Screenshots will be used but the general directory to keep the code simple
				var screenshotDirectory = new DirectoryInfo(Path.Combine(measurement.MeasurementStorageDirectory, "Screenshots"));
				if (screenshotDirectory.Exists)
				{
					var destScreenshotDirectory = new DirectoryInfo(Path.Combine(outputPath, "Screenshots"));
					destScreenshotDirectory.Create();
					var screenshotFiles = screenshotDirectory.GetFiles("*.jpg", SearchOption.TopDirectoryOnly);
					foreach (var screenshotFile in screenshotFiles)
					{
						screenshotFile.CopyTo(Path.Combine(destScreenshotDirectory.FullName, screenshotFile.Name), overwrite: true);
					}
				}

				ExportStatus = LanguageStore.Instance.GetString("ViewFiles.ExportDone");
				ExportState = ERequestState.Success;
			}
			catch (Exception e)
			{
				ExportStatus = LanguageStore.Instance.GetString("ViewFiles.ExportFailed") + Environment.NewLine + e.Message;
				Logger.Error(CultureInfo.InvariantCulture, "ViewFiles: exporting measurement failed!", e);
				ExportState = ERequestState.Failed;
				throw;
			}
		}

		/// <summary>
		/// Clears only the text; ExportState keeps its last value.
		/// </summary>
		public void ResetExport()
		{
			ExportStatus = string.Empty;
		}

		///////////////////////////////////////////////////////////////////////////
		// IDisposable implementation
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Builds a Features root with one child per license feature, named by the feature and
		/// holding its Active value; a feature name that is not a valid XML name makes XElement
		/// throw, which ExportSettingProfiles then reports as a failed export.
		/// </summary>
		private static XDocument CreateLicenseXmlFile()
		{
			var features = LicenseAPI.Features;

			// Create the root element
			var document = new XDocument(
				new XElement("Features"));

			// Iterate over each feature and add it as a child element to the root
			if (document.Root != null)
			{
				foreach (var feature in features)
				{
					document.Root.Add(new XElement(feature.Name, feature.Active));
				}
			}

			return document;
		}


		///////////////////////////////////////////////////////////////////////////
		// Internal and protected methods
		internal void CalculateFreeSpace()
		{
			//Make sure we have the correct measurement in instrument and monitor mode
			var am = ActiveMeasurement;
			if ((am != null) && am.IsJustLive && (am.BytesPerMinute > 0))
			{
				applicationSettings.BytesPerMinute = am.BytesPerMinute;
			}

			if ((applicationSettings.BytesPerMinute > 0) && (LocalDisk != null))
			{
				LocalDisk.Refresh(); // Do not use cached information, return new info when its available.

				var bytesLeftToUse = LocalDisk.FreeSpaceBytes - 100000000; // 100 MB reserved for unexpected problems
				// Math.Max clamps to zero when less than the reserve is free.
				timeLeftOnDisk = new TimeSpan(Math.Max(0, bytesLeftToUse / applicationSettings.BytesPerMinute * TimeSpan.TicksPerMinute));
				var mbFree = LocalDisk.FreeSpaceMb;
				var mbTotal = LocalDisk.SizeMb;
				diskSpaceUsedPercentage = 100 - ((mbFree / mbTotal) * 100);
			}
		}

		/// <summary>
		/// Each flag is cleared before its export runs, so an export that throws is not retried on
		/// every later call.
		/// </summary>
		protected internal override void ExecuteCommands()
		{
			base.ExecuteCommands();

			// Application profile might be Monitor or NovaScope
			if (requestExportLogs)
			{
				requestExportLogs = false;
				ExportLogs();
			}

			if (requestExportSettingProfiles)
			{
				requestExportSettingProfiles = false;
				ExportSettingProfiles();
			}
		}

		protected internal override void UpdateUi()
		{
			// Update only in timer otherwise no progress will be visible.
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				isRunning = false;
			}
		}

		///////////////////////////////////////////////////////////////////////////
		// Private methods
		private static string CreateLocalRootName(string path)
		{
			if (path.StartsWith(FactorySettings.Instance.MeasurementRootDirectory, StringComparison.OrdinalIgnoreCase))
			{
				var relative = path[FactorySettings.Instance.MeasurementRootDirectory.Length..];
				path = string.Format(CultureInfo.CurrentCulture, "{0}", relative).TrimEnd('\\');
			}
			else if (path.IndexOf(":\\", StringComparison.CurrentCultureIgnoreCase) == 1)
			{
				var relative = path[2..];
				path = string.Format(CultureInfo.CurrentCulture, "{0}", relative).TrimEnd('\\');
			}

			return path + "\\";
		}

		/// <summary>
		/// Only rewrites paths in restricted mode: with a root of C:\M, C:\M\run1 becomes local
		/// data storage\run1, and E:\run1 on a disk named USB becomes USB\run1. Other paths, and
		/// every path in other modes, are returned unchanged.
		/// </summary>
		private static string CreateRootName(LogicalDisk disk, string path)
		{
			if (FactorySettings.Instance.IsNovaScopeApplication && ApplicationType.TypeOfApplication != EApplicationType.Monitor)
			{
				if (path.StartsWith(FactorySettings.Instance.MeasurementRootDirectory, StringComparison.OrdinalIgnoreCase))
				{
					var relative = path[FactorySettings.Instance.MeasurementRootDirectory.Length..];
					path = string.Format(CultureInfo.CurrentCulture, "local data storage{0}", relative).TrimEnd('\\');
				}
				else if (path.IndexOf(":\\", StringComparison.CurrentCultureIgnoreCase) == 1)
				{
					var driveName = disk?.DriveName ?? string.Empty;
					var relative = path[2..];
					path = string.Format(CultureInfo.CurrentCulture, "{0}{1}", driveName, relative).TrimEnd('\\');
				}
			}

			return path;
		}

		private List<MeasurementFile> DoTransferOrCheck(EFileTransferAction fileTransferAction, EFileTransferDirection fileTransferDirection, bool onlyGetOverwrites, bool forceOverwrite)
		{
			var retval = new List<MeasurementFile>();
			var forward = fileTransferDirection == EFileTransferDirection.LocalToRemote;
			var canTransfer = forward ? CanTransferLocalToRemote : CanTransferRemoteToLocal;
			if (!canTransfer)
			{
				Logger.Error(CultureInfo.InvariantCulture, "ViewFiles: DoTransfer({0}, {1}) was called while not allowed!", fileTransferAction, fileTransferDirection);
				return retval;
			}

			// The selection is copied so later UI changes to it cannot alter what gets queued.
			var source = forward ? new List<MeasurementFile>([.. SelectedLocalSources]) : new List<MeasurementFile>([.. SelectedRemoteSources]);
			var target = forward ? RemotePath : LocalPath;
			// Whether the disk on the receiving side is local decides the storage form there:
			// measurement folders on a local disk, .nsc archives elsewhere.
			var targetIsLocal = forward ? remoteLogicalDisk?.IsLocalDisk == true : localLogicalDisk?.IsLocalDisk == true;

			if (!onlyGetOverwrites)
			{
				// Set before queuing so the CanTransfer properties block a second request at once;
				// the background loop recomputes it after each item.
				TransferInProgress = true;
			}

			foreach (var file in source)
			{
				if (onlyGetOverwrites || !forceOverwrite)
				{
					// Example: for the identifier run1 and target E:\ on a disk that is not local,
					// this checks E:\run1.nsc; on a local disk it checks the folder E:\run1.
					var exists = targetIsLocal ? Directory.Exists(target + @"\" + file.Identifier) : File.Exists(target + @"\" + file.Identifier + ".nsc");
					if (exists)
					{
						retval.Add(file);
						continue;
					}
				}

				// It is only required to perform one transfer at a time and to ensure that multiple transfers can be aborted.
				if (!onlyGetOverwrites)
				{
					backgroundTransfers.Enqueue(new TransferTask
					{
						Action = fileTransferAction,
						Source = file,
						Target = target,
						TargetIsLocal = targetIsLocal
					});
				}
			}

			return retval;
		}

		/// <summary>
		/// Reloads the list from disk and clears the selection, since the old items may no longer
		/// exist.
		/// </summary>
		private void UpdateLocalSources()
		{
			LocalDisk?.Refresh(); // Do not use cached information, return new info when its available.

			// Files can be temporarly locked.
			LocalSources.Clear();
			SelectedLocalSources.Clear();
			var files = LoadMeasurementData(localPath);
			foreach (var file in files)
			{
				LocalSources.Add(file);
			}
		}

		private void UpdateRemoteSources()
		{
			RemoteDisk?.Refresh(); // Do not use cached information, return new info when its available.

			// Files can be temporarly locked.
			RemoteSources.Clear();
			SelectedRemoteSources.Clear();
			var files = LoadMeasurementData(remotePath);
			foreach (var file in files)
			{
				RemoteSources.Add(file);
			}
		}

		/// <summary>
		/// Runs one queued transfer on the background thread: an archive going to a local disk is
		/// unzipped, a folder going to a disk that is not local is zipped, and anything else is
		/// copied as it is. Move deletes the source only after the chosen branch has finished
		/// without an exception.
		/// </summary>
		private void BackgroundTransfer(EFileTransferAction fileTransferAction, MeasurementFile source, string target, bool targetIsLocal)
		{
			try
			{
				Logger.Info(CultureInfo.InvariantCulture,
				            "ViewFiles: Started background {0} for '{1}' on Thread-{2}, priority {3}",
				            fileTransferAction.ToString(),
				            Measurement.AnonymizePath(source.Identifier, source.PatientName, source.PatientIdentification),
				            Thread.CurrentThread.ManagedThreadId,
				            Thread.CurrentThread.Priority);

				// Both operands are plain booleans, so this gives the same result as a conditional
				// and.
				if (source.IsCompressedArchive & targetIsLocal)
				{
					// Measurement (nsc) to directory
					source.Unzip(target);
					if (fileTransferAction == EFileTransferAction.CopyAnonymously)
					{
						Measurement.Anonymize(Path.Combine(target, source.Identifier));
					}

					// Remove cached data (particularly the timestamp of the measurement on file)
					lock (CacheLock)
					{
						// Drops the cache entry for the unpacked Measurement.xml so the next
						// listing parses the new folder instead of trusting an old snapshot.
						Cache.Remove(target + @"\" + source.Identifier + @"\Measurement.xml");
					}
				}
				else if (!source.IsCompressedArchive && !targetIsLocal)
				{
					if (fileTransferAction == EFileTransferAction.CopyAnonymously)
					{
						// First copy to _NSCtemp directory
						var actualTarget = Path.Combine(target, "_NSCtemp");

						var tmp = Path.Combine(actualTarget, source.Identifier);
						try
						{
							source.CopyTo(actualTarget);

							// Then archive though anonymising; needed de-anonymize in the original
							var anonSource = MeasurementFile.CreateFrom(Path.Combine(Measurement.Anonymize(tmp), "Measurement.xml"));
							anonSource?.Zip(target, true);
							anonSource?.Delete();
						}
						finally
						{
							// Runs on failure too, so no temporary folder is left in the target.
							if (Directory.Exists(actualTarget))
							{
								Directory.Delete(actualTarget, true);
							}
						}
					}
					else
					{
						// Directory to measurement (nsc); check whether the file is deleted after the use
						source.Zip(target, true);
					}

					lock (CacheLock)
					{
						// Drops the cache entry for the written archive, which may replace an
						// older archive of the same name.
						Cache.Remove(target + @"\" + source.Identifier + ".nsc");
					}
				}
				else
				{
					// Nsc to Nsc or directory to directory; no zipping/unzipping required
					source.CopyTo(target);
					if (fileTransferAction == EFileTransferAction.CopyAnonymously)
					{
						Measurement.Anonymize(Path.Combine(target, source.Identifier));
					}
				}

				if (fileTransferAction == EFileTransferAction.Move)
				{
					source.Delete();
				}
			}
			catch (UnauthorizedAccessException e)
			{
				// Access and I/O errors show a message and drop every remaining queued transfer;
				// other exceptions reach the loop in BackgroundTransferThread, which only logs
				// them.
				Logger.Error(CultureInfo.InvariantCulture, "ViewFiles: File transfer failed!", e);
				viewModelManager.ViewManager.ShowExceptionWindow(LanguageStore.Instance.GetString("ViewFiles.TransferFailed"),
				                                                 LanguageStore.Instance.GetString("ViewFiles.TransferFailedMessage"));
				// Should we ask to continue other files?
				backgroundTransfers.Clear();
			}
			catch (IOException e)
			{
				Logger.Error(CultureInfo.InvariantCulture, "ViewFiles: File transfer failed!" + e.Message, e);
				viewModelManager.ViewManager.ShowExceptionWindow(LanguageStore.Instance.GetString("ViewFiles.TransferFailed"),
				                                                 LanguageStore.Instance.GetString("ViewFiles.TransferFailedMessage"));
				// Should we ask to continue other files?
				backgroundTransfers.Clear();
			}

			// Update UI
			UpdateSources();
		}

		/// <summary>
		/// Only this thread dequeues, so the Count check followed by Dequeue cannot race another
		/// consumer; with the 250 ms sleep at most one transfer starts per iteration.
		/// </summary>
		private void BackgroundTransferThread()
		{
			while (isRunning)
			{
				try
				{
					if (backgroundTransfers.Count > 0)
					{
						var task = (TransferTask)backgroundTransfers.Dequeue();
						if (task != null)
						{
							BackgroundTransfer(task.Action, task.Source, task.Target, task.TargetIsLocal);
						}
					}

					// Recomputed after every iteration, so the flag drops to false once the queue
					// is empty.
					TransferInProgress = backgroundTransfers.Count > 0;
				}
				catch (Exception e)
				{
					Logger.Error(CultureInfo.InvariantCulture, "BackgroundTransferThread: " + e.Message);
				}

				Thread.Sleep(250);
			}
		}

		/// <summary>
		/// Waits at most FactorySettings.LockTimeout for the cache lock; on timeout it logs and
		/// returns null, so that file is left out of the listing.
		/// </summary>
		private static MeasurementFile CacheMeasurementFile(string dataFile)
		{
			var retval = default(MeasurementFile);

			if (Monitor.TryEnter(CacheLock, FactorySettings.LockTimeout))
			{
				try
				{
					// Ensure the cache is up-to-date
					if (!Cache.ContainsKey(dataFile))
					{
						var measurement = MeasurementFile.CreateFrom(dataFile);
						if (measurement != null)
						{
							Cache.Add(dataFile, new CachedMeasurementFile(measurement));
						}
					}
					else if (!Cache[dataFile].IsValid)
					{
						var measurement = MeasurementFile.CreateFrom(dataFile);
						if (measurement != null)
						{
							Cache[dataFile] = new CachedMeasurementFile(measurement);
						}
					}

					// Obtain the cached data and return it to the caller
					retval = Cache.TryGetValue(dataFile, out var cached) ? cached.MeasurementFile : null;
				}
				finally
				{
					// Exit lock
					Monitor.Exit(CacheLock);
				}
			}
			else
			{
				Logger.Error(CultureInfo.InvariantCulture, "MeasurementFile: CacheMeasurementFile() failed to obtain lock!");
			}

			return retval;
		}

		/// <summary>
		/// Removes entries whose file no longer exists; the keys are copied first because removing
		/// from a dictionary while enumerating its keys throws.
		/// </summary>
		private static void CacheCleanup()
		{
			if (Monitor.TryEnter(CacheLock, FactorySettings.LockTimeout))
			{
				try
				{
					// Check if the cached entries are still up-to-date and otherwise delete them
					var modifiableList = new List<string>(Cache.Keys);
					foreach (var filepath in modifiableList)
					{
						if (!File.Exists(filepath))
						{
							Cache.Remove(filepath);
						}
					}
				}
				finally
				{
					// Exit lock
					Monitor.Exit(CacheLock);
				}
			}
			else
			{
				Logger.Error(CultureInfo.InvariantCulture, "MeasurementFile: CacheCleanup() failed to obtain lock!");
			}
		}

		///////////////////////////////////////////////////////////////////////////
		// Event handlers
		private void NetworkSettingsChanged(object sender, EventArgs e)
		{
			// Only on start-up and since IP address can change
			networkSettingsRef.Update();

			// Acts only while the file server is not marked activated: it picks a free drive
			// letter, or disconnects and reuses the letter mapped before, and connects when both
			// letter and server path are non-empty.
			var networkSettings = networkSettingsRef.Setting;

			if (!networkSettings.IsFileServerActivated)
			{
				// Drive is already mapped and the completely new one is needed
				var driveLetter = DriveHelper.GetFreeDriveLetter(true);
				if (!string.IsNullOrEmpty(MappedDriveLetter))
				{
					DriveHelper.DisconnectNetworkDrive(MappedDriveLetter, true);
					driveLetter = MappedDriveLetter;
					MappedDriveLetter = string.Empty;
				}

				// FileServerPath can be invalid
				if (!string.IsNullOrEmpty(driveLetter) && !string.IsNullOrEmpty(networkSettings.FileServerPath))
				{
					networkSettings.FileServerResult = DriveHelper.ConnectNetworkDrive(driveLetter,
						  networkSettings.FileServerPath,
						  networkSettings.FileServerUserName,
						  networkSettings.FileServerPassword,
						  networkSettings.IsDHCP);
					MappedDriveLetter = driveLetter;
				}
				else
				{
					// Calling Source=network with empty address is a Microsoft bug causing a dialog to appear after a timeout. We cannot access Monitor here either.
					// Only the "UserManagementScreen" requires non-empty results; The "UserManagementScreen" must be able to detect and present empty values.
					networkSettings.FileServerResult = 0;
				}

				// Set result
				networkSettings.IsFileServerActivated = true;
				networkSettingsRef.Setting = networkSettings;
			}
		}
	}
}
