/*
 * Drives the main menu page: it exposes navigation commands, commands that mount and unmount the
 * encrypted containers, and a version string that is built once in the constructor. The
 * constructor wires the commands and subscribes to the measurement view model and the drive
 * manager, and their events later re-raise command availability and container properties. Mount
 * and unmount each run as a task that sets IsEncryptionBusy around the drive call, which keeps
 * both commands disabled until the call returns. Notifications go through OnPropertyChanged, which
 * fires only while the page is active.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Settings;

using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LanguageStore = Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.ViewModel
{
	public sealed class MainMenuVM : ViewModelBase
	{
		public MainMenuVM(IViewManager viewManager, SettingReference<GeneralSystemSettings> generalSystemSettingsRef, ViewModelManager viewModelManager,
			EncryptedDriveManager encryptedDriveManager, SettingReference<EncryptionSettings> encryptionSettingsRef) : base(PageNames.MainMenu, viewManager)
		{
			this.viewModelManager = viewModelManager;
			this.encryptedDriveManager = encryptedDriveManager;
			this.encryptionSettingsRef = encryptionSettingsRef;

			//
			// Init userinterface commands
			//
			ReviewMeasurement = new RelayCommand(p => viewModelManager.ViewMeasurement.CanLoad, p => ViewManager.NavigateTo(PageNames.SelectMeasurement));


			SystemSettings = new RelayCommand(l => true, p => ViewManager.NavigateTo(PageNames.SystemSettingsSoftware));

			// Both encryption commands check the same busy flag, so neither can start while a
			// mount or unmount task is running; the tasks re-raise CanExecuteChanged each time the
			// flag changes.
			MountAll = new RelayCommand(p => IsEncryptionBusy == false, p => DoMountAll());
			UnmountAll = new RelayCommand(p => IsEncryptionBusy == false, p => DoUnmountAll());

			// These subscriptions keep ReviewMeasurement's enabled state and the two container
			// properties current; nothing in this class removes them.
			this.viewModelManager.ViewMeasurement.PropertyChanged += ViewMeasurement_PropertyChanged;
			this.encryptedDriveManager.MountChangedEvent += EncryptedMountChangedEvent;

			SettingsManager.Instance.SelectApplication(General.Enums.EApplication.NovaScope);
			Version = "DEBUG";
			// Looks up the version text stored under the "NOVAScope" key; when the key is absent,
			// FirstOrDefault yields a default pair whose Value is null, so Version stays "DEBUG"
			// apart from the licence prefix below.
			var keyValue = FactorySettings.Instance.VersionInformation.FirstOrDefault(kvp => kvp.Key == "NOVAScope").Value;
			if (!string.IsNullOrEmpty(keyValue))
			{
				// The match keeps its leading "V", and with IgnoreCase a "v" also matches; for
				// "X_b3.V2.1.7" the match is "V2.1.7". The optional \S+ part stops at the first
				// whitespace, and only the first match is used because the loop breaks after one
				// assignment.
				var versionRegex = new Regex(@"V(?<versionnr>\d+\.\d+(\.\S+)?)", RegexOptions.IgnoreCase);
				var versions = versionRegex.Matches(keyValue);
				foreach (Match versionNr in versions)
				{
					Version = versionNr.Value;
					break;
				}

				// A suffix such as "_b3" just before ".V" is inserted before the last dot. The
				// example above becomes "V2.1_b3.7". Without a version match there is no dot, and
				// "DEBUG" stays as it is.
				var fixRegex = new Regex(@"(?<fixnr>_[a-zA-Z0-9]+)\.V", RegexOptions.IgnoreCase);
				var fixes = fixRegex.Matches(keyValue);
				foreach (Match fixNr in fixes)
				{
					var index = Version.LastIndexOf('.');
					if (index >= 0)
					{
						// Groups[1] is the fixnr group, the only group in the pattern, so the ".V"
						// is not inserted; a two-part version "V2.1" becomes "V2_b3.1".
						Version = Version.Insert(index, fixNr.Groups[1].Value);
					}
					break;
				}
			}

			// The licence text is prefixed for every type except Trial, including when Basic is
			// null. In that case the prefix is empty and only the spaces remain.
			if (Jalmetor.Algorithms.License.LicenseAPI.License.Basic?.LicenseType != Jalmetor.Algorithms.License.ELicenseType.Trial)
			{
				Version = string.Format("{0}   {1}", Jalmetor.Algorithms.License.LicenseAPI.License.Basic?.LicenseText, Version);
			}
		}

		public override bool IsActive
		{
			get => base.IsActive;

			set
			{
				base.IsActive = value;

				// base.IsActive is set first because OnPropertyChanged drops notifications while
				// the page is inactive; the empty name makes WPF re-read every binding on the
				// page.
				if (base.IsActive && DeviceDetection.Instance.IsUsbMousePresent)
				{
					// Causes focus to get set properly for the scrollbar etc.
					OnPropertyChanged(string.Empty);
				}
			}
		}

		public string Version { get; }

		public bool HasUnmountedContainers => encryptedDriveManager.HasUnmountedContainers;

		public bool HasMountedContainers => encryptedDriveManager.HasMountedContainers;

		/// <summary>
		/// Set only inside the mount and unmount tasks, away from the UI thread; the UI learns of
		/// the change through OnPropertyChanged, which dispatches the notification.
		/// </summary>
		public bool IsEncryptionBusy { get; private set; }

		public RelayCommand ReviewMeasurement { get; }

		public ICommand SystemSettings { get; private set; }

		public RelayCommand MountAll { get; }
		public RelayCommand UnmountAll { get; }

		#region PRIVATE MEMBERS
		// Context
		private readonly EncryptedDriveManager encryptedDriveManager;
		private readonly SettingReference<EncryptionSettings> encryptionSettingsRef;
		private readonly ViewModelManager viewModelManager;

		#region USERINTERFACE COMMANDS FUNCTIONALITY 

		#endregion USERINTERFACE COMMANDS FUNCTIONALITY 

		private void DoMountAll()
		{
			encryptionSettingsRef.Update();
			// An empty password returns before any task is created, so IsEncryptionBusy does not
			// change in this case.
			if (string.IsNullOrEmpty(encryptionSettingsRef.Setting.Password))
			{
				var errorTitle = LanguageStore.LanguageStore.Instance.GetFormattedString("SoftwareEncryption.MountErrorTitle");
				var noPasswordMessage = LanguageStore.LanguageStore.Instance.GetString("SoftwareEncryption.NoPasswordError");
				ViewManager.ShowExceptionWindow(errorTitle, noPasswordMessage);

				return;
			}

			// CanExecuteChanged is raised through ViewManager.Dispatch because RelayCommand raises
			// it on the calling thread, and this code runs inside the task.
			var mountTask = new Task(() =>
			{
				IsEncryptionBusy = true;
				OnPropertyChanged(nameof(IsEncryptionBusy));
				ViewManager.Dispatch(() => MountAll.OnCanExecuteChanged());
				ViewManager.Dispatch(() => UnmountAll.OnCanExecuteChanged());
				bool success = encryptedDriveManager.Mount(encryptionSettingsRef.Setting.Password);
				if (!success)
				{
					string errorTitle = LanguageStore.LanguageStore.Instance.GetFormattedString("SoftwareEncryption.MountErrorTitle");
					var errorMessage = LanguageStore.LanguageStore.Instance.GetString("SoftwareEncryption.MountAllError");
					ViewManager.ShowExceptionWindow(errorTitle, errorMessage);
				}

				IsEncryptionBusy = false;
				OnPropertyChanged(nameof(IsEncryptionBusy));
				ViewManager.Dispatch(() => MountAll.OnCanExecuteChanged());
				ViewManager.Dispatch(() => UnmountAll.OnCanExecuteChanged());
			});
			mountTask.Start();
		}

		private void DoUnmountAll()
		{
			// Follows the same busy-flag sequence as DoMountAll, with no password check; a failure
			// shows the unmount error texts.
			var unmountTask = new Task(() =>
			{
				IsEncryptionBusy = true;
				OnPropertyChanged(nameof(IsEncryptionBusy));
				ViewManager.Dispatch(() => MountAll.OnCanExecuteChanged());
				ViewManager.Dispatch(() => UnmountAll.OnCanExecuteChanged());
				bool success = encryptedDriveManager.Unmount();
				if (!success)
				{
					string errorTitle = LanguageStore.LanguageStore.Instance.GetFormattedString("SoftwareEncryption.UnmountErrorTitle");
					var errorMessage = LanguageStore.LanguageStore.Instance.GetString("SoftwareEncryption.UnmountAllError");
					ViewManager.ShowExceptionWindow(errorTitle, errorMessage);
				}
				IsEncryptionBusy = false;
				OnPropertyChanged(nameof(IsEncryptionBusy));
				ViewManager.Dispatch(() => MountAll.OnCanExecuteChanged());
				ViewManager.Dispatch(() => UnmountAll.OnCanExecuteChanged());
			});
			unmountTask.Start();
		}

		private void EncryptedMountChangedEvent(object? sender, EventArgs e)
		{
			OnPropertyChanged(nameof(HasUnmountedContainers));
			OnPropertyChanged(nameof(HasMountedContainers));
			OnPropertyChanged("ButtonBarAvailable");
		}
		#endregion


		private void ViewMeasurement_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only CanLoad affects ReviewMeasurement, so other property changes of the measurement
			// view model are ignored.
			if (e.PropertyName == nameof(viewModelManager.ViewMeasurement.CanLoad))
			{
				Dispatch(() => ReviewMeasurement.OnCanExecuteChanged());
			}
		}
	}
}
