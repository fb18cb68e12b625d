using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;
using Jalmetor.NovaScope.ViewModel.Dialogs;
using Jalmetor.NovaScope.ViewModel.Navigation;
using Jalmetor.NovaScope.ViewModel.Pages;
using Jalmetor.NovaScope.ViewModel.StateMachine;
using Jalmetor.NovaScope.ViewModel.Views;
using Jalmetor.NovaScope.Settings.His;
using System.ComponentModel;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel.Pages.CRT;
using Jalmetor.NovaScope.ViewModel.Pages.SystemSettingsSoftwareVModels;
using Jalmetor.NovaScope.Debug;
// ReSharper disable ConvertToAutoProperty
// ReSharper disable ClassCanBeSealed.Global

namespace Jalmetor.NovaScope.ViewModel
{
	/// <summary>
	/// Manager class that sits in between the models and the views. It has references to all viewmodels and drives the states
	/// of the software. It also is responsible for updating the hardware periodically with a timer.
	/// </summary>
	public class ViewModelManager : INotifyPropertyChanged
	{
		#region Constants

		public const string SystemSettingsTag = "SystemSettings";
		public const string UserSettingsTag = "UserSettings";
		public const string ViewSettingsTag = "ViewSettings";

		#endregion


		#region Variables

		private readonly IDictionary<string, SettingsTab> settingsTabs = new Dictionary<string, SettingsTab>();
		private readonly object syncRoot = new object();

		private readonly IDictionary<string, ViewModelBase> viewModels = new Dictionary<string, ViewModelBase>();
		private readonly IDictionary<string, NavigationPage> viewModelsOld = new Dictionary<string, NavigationPage>();

		private readonly List<ViewBase> views = new List<ViewBase>();
		private readonly EncryptedDriveManager encryptedDriveManager;
		private readonly SettingReference<GeneralSystemSettings> generalSystemSettingsRef;
		private DebugWindow? debugWindow;
		private GeneralSystemSettings generalSystemSettings;

		
		private IViewModelBase? servicedViewModel;
		private StateMachine.StateMachine? stateMachine;
		private DispatcherTimer? uiUpdateTimer;
		

		#endregion


		#region Constructor

		public ViewModelManager()
		{
			SettingsManager = SettingsManager.Instance;
			LanguageStore.Instance.AttachRegionalSettings(SettingsManager.GetSetting<RegionalSettings>("RegionalSettings"));


			//Instantiate views
			ViewHardware = new ViewHardware(this, SettingsManager.GetSetting<DeviceIdentificationResults>("DeviceIdentificationResult"));
			ViewMeasurement = new ViewMeasurement(this);
			ViewFiles = new ViewFiles(this,
				SettingsManager.GetSetting<GeneralInstrumentSettings>("GeneralInstrumentSettings"),
				SettingsManager.GetSetting<NetworkSettings>("NetworkSettings"),
				SettingsManager.GetSetting<DeviceIdentificationResults>("DeviceIdentificationResult")
				);
			// Overrides the local path ViewFiles took from its settings, so measurement files
			// always start from the factory measurement root.
			ViewFiles.LocalPath = FactorySettings.Instance.MeasurementRootDirectory;
			ViewStateInformation = new ViewStateInformation(this, SettingsManager.GetSetting<MeasurementSettings>("MeasurementSettings"));
			ViewHis = new ViewHis(SettingsManager.GetSetting<Hl7ConnectionSettings>("HL7Settings"));
			

			// Only these four views take part in ExecuteCommands and the UI timer; ViewHis is
			// never added, so it gets neither call.
			views.Add(ViewFiles);
			views.Add(ViewHardware);
			views.Add(ViewMeasurement);
			
			views.Add(ViewStateInformation);
			generalSystemSettingsRef = SettingsManager.GetSetting<GeneralSystemSettings>("GeneralSystemSettings");
			// A private copy of the stored settings; DebugOnNewFrameRateSetpoint compares against
			// this copy and writes it back through the reference.
			generalSystemSettings = new GeneralSystemSettings(generalSystemSettingsRef.Setting);

			// Owned here and shared with EncryptionVM and MainMenuVM; StopManager disposes it.
			encryptedDriveManager = new EncryptedDriveManager();

			//Create login manager
			LoginManager = new LoginManager(SettingsManager.GetSetting<LoginSettings>("LoginSettings"), SettingsManager.GetSetting<DeviceIdentificationResults>("DeviceIdentificationResult"));
		}

		#endregion


		#region Property getters and setters.between (use for easy typing)

		public IViewModelBase? ServicedViewModel
		{
			get { return servicedViewModel; }
			set
			{
				servicedViewModel = value;
				// Raised on every assignment, even when the same view model is assigned again.
				ServicedViewModelChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Static, so it reads ViewFiles through the static members of its type, not through this
		/// instance's ViewFiles property.
		/// </summary>
		public static bool IsTestingServiceEnabled => ViewFiles.IsProductionKeyEnabled;
		/// <summary>
		/// Locked only while the production key is enabled and no maintenance key is present.
		/// </summary>
		public static bool IsDeviceLocked => ViewFiles.IsProductionKeyEnabled && !(ViewFiles.IsMaintenanceKeyPresent);

		//From model manager
		public IHardware HwManager { get; private set; } = null!;
		public ModelManager ModelManager { get; private set; } = null!;

		//From settings manager
		public SettingsManager SettingsManager { get; }

		//Own
		public UpdateTimer UpdateTimer { get; private set; } = null!;

		private MeasurementDataVM MeasurementDataVM { get; set; } = null!;
		private MeasurementSettingsVM MeasurementSettingsVM { get; set; } = null!;

		//Needed by all viewmodels so that they can connect to the other viewmodels and nagivate. Do not call the ViewManager class directly but always through this.

		public ViewFiles ViewFiles { get; }
		public ViewHardware ViewHardware { get; }
		public ViewMeasurement ViewMeasurement { get; }
		public ViewStateInformation ViewStateInformation { get; set; }
		public ViewHis ViewHis { get; }


		//Needed by the main window for initialization at startup

		public bool IsInitialized { get; private set; }

		//Needed by main window to check if software has been properly shut down

		public bool IsShuttingDown { get; private set; }

		//Needed by mainWindow to quit software
		public bool ShutdownRequest { get; set; }

		//Needed by all viewmodels that move between dialogs through the static navigation class

		public IViewManager ViewManager { get; set; } = null!;

		//Needed to set the data context of the main window
		public ViewModelManager ViewModel => this;

		public LoginManager LoginManager { get; }
		#endregion

		#region Property changed
		public event PropertyChangedEventHandler? PropertyChanged;
		public event EventHandler? ServicedViewModelChanged;
		public event EventHandler<EventArgs>? CommandsExecuted;
		#endregion

		#region Commands

		#region Executor

		internal void ExecuteCommands()
		{
			foreach (ViewBase view in views)
			{
				view.ExecuteCommands();
			}

			CommandsExecuted?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#endregion

		/// <summary>
		/// Builds the view models lazily on first lookup. Pages in viewModelsOld win over
		/// viewModels under the same name, and an unknown page returns null.
		/// </summary>
		public IViewModelBase? GetViewModel(string page)
		{
			if (viewModels.Count == 0)
			{
				// If this runs before StartManager, HwManager is still null and the
				// MeasurementSettingsVM construction throws.
				AddViewModels();
			}

			if (viewModelsOld.TryGetValue(page, out NavigationPage? oldPage))
			{
				return oldPage;
			}

			if (viewModels.TryGetValue(page, out ViewModelBase? viewModel))
			{
				return viewModel;
			}
			return null;
		}

		#region Private methods

		/// <summary>
		/// Keyed by PageName; a second view model with the same page name throws, so AddViewModels
		/// must run only once.
		/// </summary>
		private void AddViewModel(ViewModelBase viewModel)
		{
			viewModels.Add(viewModel.PageName, viewModel);
		}

		/// <summary>
		/// Needs HwManager and ViewManager already set, and sets MeasurementDataVM and
		/// MeasurementSettingsVM, which the active measurement handler uses.
		/// </summary>
		private void AddViewModels()
		{
			//Add all the different viewmodels

			//Main application pages
			AddViewModel(new MainWindowVM(ViewManager, this, ViewMeasurement, SettingsManager.GetSetting<NetworkSettings>("NetworkSettings"), SettingsManager.GetSetting<DeviceIdentificationResults>("DeviceIdentificationResult")));

			//Dialogs
			AddViewModel(new LicenseMenuVM(ViewManager, ViewFiles));

			//Settings pages
			EncryptionVM encryptionVM = new EncryptionVM(ViewManager,
				ViewFiles,
				encryptedDriveManager,
				SettingsManager.GetSetting<EncryptionSettings>("EncryptionSettings"),
				ViewHis
				);
			AddViewModel(encryptionVM);
			AddViewModel(new MainMenuVM(ViewManager, SettingsManager.GetSetting<GeneralSystemSettings>("GeneralSystemSettings"), this, encryptedDriveManager, SettingsManager.GetSetting<EncryptionSettings>("EncryptionSettings")));
			CompanyInfoVM companyLogoVM = new CompanyInfoVM(ViewManager, ViewFiles);
			MaintenanceVM maintenanceVM = new MaintenanceVM(ViewManager);
			AddViewModel(companyLogoVM);
			// The three tab view models are passed in so the settings page can switch them; only
			// CompanyInfoVM and EncryptionVM are also registered as pages.
			AddViewModel(new SystemSettingsSoftwareVM(ViewManager, companyLogoVM, encryptionVM, maintenanceVM));
			AddViewModel(new HardwareConnectionVM(ViewManager, ViewHardware));

			AddViewModel(new SelectMeasurementVM(ViewManager, SettingsManager.GetSetting<RegionalSettings>("RegionalSettings"), SettingsManager.GetSetting<MeasurementSettings>("MeasurementSettings"), ViewFiles));
			AddViewModel(new GraphPanelReviewVM(ViewManager, SettingsManager.GetSetting<MeasurementSettings>("MeasurementSettings"), ViewMeasurement));
			AddViewModel(new CrtReviewVM(ViewManager, ViewMeasurement));

			//Dialogs
			MeasurementDataVM = new MeasurementDataVM(ViewManager, ViewMeasurement);
			AddViewModel(MeasurementDataVM);
			MeasurementSettingsVM = new MeasurementSettingsVM(ViewManager, HwManager.Instrument.Ecg, HwManager.Instrument.ExpansionBoard);
			AddViewModel(MeasurementSettingsVM);




			AddViewModel(new DirectoryBrowserVM(ViewManager, ViewFiles));
			AddViewModel(new DeleteDirectory(ViewManager, ViewFiles));
			AddViewModel(new SelectMarkerTextVM(ViewManager, ViewMeasurement));

			AddViewModel(new MarkerListVM(ViewManager, ViewMeasurement));
			AddViewModel(new ExportDataVM(ViewManager, ViewFiles, ViewMeasurement));
			AddViewModel(new ExportLogsVM(ViewManager, ViewFiles));
			AddViewModel(new ExportSettingProfilesVM(ViewManager, ViewFiles));
			AddViewModel(new RecordingListVM(ViewManager, ViewMeasurement));



			//Special dialogs, emergency error, non-modal dialog etc.
			AddViewModel(new ConfirmationDialogVM(ViewManager, string.Empty, string.Empty, "/Icons/NoIcon.png"));
		}

		#endregion
		/// <summary>
		/// Order matters: ModelManager gives HwManager, the view models need HwManager, the state
		/// machine must exist before the update timer binds to its callbacks.
		/// </summary>
		public void StartManager()
		{
			//Timeout and acquire lock. If fails it could be a problem with the timeout (process hangs) so the software must be restarted
			if (Monitor.TryEnter(syncRoot, FactorySettings.LockTimeout))
			{
				try
				{
					IsShuttingDown = false;
					ModelManager = new ModelManager(SettingsManager);
					HwManager = ModelManager.HwManager;
					ViewMeasurement.AttachHardware();

					ModelManager.ActiveMeasurementChanged += ModelManagerActiveMeasurementChanged;

					// The dictionary is emptied first so a restart, or an earlier GetViewModel call,
					// does not leave page names that would be added twice.
					viewModels.Clear();
					AddViewModels();

					var activeStateResult = SettingsManager.GetSetting<ApplicationStateResults>("ApplicationStateResults");
					var hardwareStatus = SettingsManager.GetSetting<HardwareStatusResults>("HardwareStatusResults");
					stateMachine = new StateMachine.StateMachine(this, activeStateResult, hardwareStatus);
					ViewStateInformation.StateMachine = stateMachine;
					// Starts the HIS listener with the HL7 settings (only with the HIS licence).
					ViewHis.Init();
					StartUpdateTimer();
					StartUserInterfaceUpdateTimer();

					// The debug window's switches reach the handlers below through DebugData; the
					// main window shows it (ShowDebugWindow).
					debugWindow = new DebugWindow();
					debugWindow.Closing += DebugWindowClosing;
					DebugData.Instance.CodeEnable.HwStartStop += DebugOnHwStartStop;
					DebugData.Instance.CodeEnable.UpdateStartStop += DebugOnUpdateStartStop;
					DebugData.Instance.CodeEnable.SimulateRestart += DebugOnRestart;
					DebugData.Instance.FrameRate.NewSetPoint += DebugOnNewFrameRateSetpoint;
					DebugData.Instance.ActionButtonClicked += DebugOnActionButtonClicked;
					// Left false if the lock times out or any step throws; the lock is still
					// released in finally.
					IsInitialized = true;
				}
				finally
				{
					Monitor.Exit(syncRoot);
				}
			}
			else
			{
				Logger.Error( CultureInfo.InvariantCulture, "ViewModelManager: StartManager() failed to obtain lock!");
			}
		}

		/// <summary>
		/// Runs at most once per start: IsShuttingDown makes repeat calls do nothing until
		/// StartManager resets it.
		/// </summary>
		public void StopManager()
		{
			//Timeout and acquire lock. If fails it could be a problem with the timeout (process hangs) so the software must be restarted
			if (Monitor.TryEnter(syncRoot, FactorySettings.LockTimeout))
			{
				try
				{
					if (!IsShuttingDown)
					{
						IsShuttingDown = true;
						// ModelManager is null only when StartManager never got as far as creating
						// it.
						if (ModelManager != null!)
						{
							ModelManager.ActiveMeasurementChanged -= ModelManagerActiveMeasurementChanged;
						}

						// Timers stop first so no state machine callback or UI refresh runs
						// against hardware being torn down.
						StopUpdateTimer();
						StopUserInterfaceUpdateTimer();

						// Closed on its own thread; a hidden debug window would keep the program
						// running.
						debugWindow?.Dispatcher.Invoke(debugWindow.Close);

						//Store software state
						stateMachine!.OnExit();

						//Stop any measuring that is going on
						ViewMeasurement.DoStopMeasurement(true);

						
						// Dispose encrypted drives(s)
						encryptedDriveManager.Dispose();

						// Flushes the data and log drives after the encrypted drives are released
						// and before the hardware is cut.
						DriveHelper.Sync(new[] { FactorySettings.Instance.DataDrive, FactorySettings.Instance.LogDrive });


						HwManager.Disconnect();



						Logger.Info( CultureInfo.InvariantCulture, "ViewModelManager: software stopped.");
					}
				}
				finally
				{
					Monitor.Exit(syncRoot);
				}
			}
			else
			{
				Logger.Error(CultureInfo.InvariantCulture, "ViewModelManager: StopManager() failed to obtain lock!");
			}
		}

		/// <summary>
		/// Forwards a new active measurement to every holder; null is passed on as well and is
		/// logged as "(null)".
		/// </summary>
		private void ModelManagerActiveMeasurementChanged(object? sender, ActiveMeasurementChangedEventArgs e)
		{
			if (e.ActiveMeasurement != ViewMeasurement.ActiveMeasurement)
			{
				ViewMeasurement.ActiveMeasurement = e.ActiveMeasurement;
				ViewFiles.ActiveMeasurement = e.ActiveMeasurement;
				MeasurementSettingsVM.ActiveMeasurement = e.ActiveMeasurement;
				MeasurementDataVM.ActiveMeasurement = e.ActiveMeasurement;

				string activeMeasurement = "(null)";
				if (e.ActiveMeasurement != null)
				{
					activeMeasurement = e.ActiveMeasurement.MeasurementIdentifier;
				}

				Logger.Info( CultureInfo.InvariantCulture, "ViewModelManager: new ActiveMeasurement '{0}' received from ModelManager", activeMeasurement);
			}
		}

		private void StartUserInterfaceUpdateTimer()
		{
			// A timer left from an earlier start is unhooked and stopped so only one timer drives
			// UiUpdateTimer_Tick.
			if (uiUpdateTimer != null!)
			{
				uiUpdateTimer.Tick -= UiUpdateTimer_Tick;
				uiUpdateTimer.Stop();
			}

			// Priority and interval come from the settings copy taken in the constructor, so later
			// changes apply only on the next start.
			uiUpdateTimer = new DispatcherTimer(generalSystemSettings.UiUpdatePriority)
			{
				Interval = new TimeSpan(0, 0, 0, 0, generalSystemSettings.UiUpdateIntervalMsec)
			};
			uiUpdateTimer.Tick += UiUpdateTimer_Tick;
			uiUpdateTimer.Start();
		}

		private void StopUserInterfaceUpdateTimer()
		{
			uiUpdateTimer!.Tick -= UiUpdateTimer_Tick;
			uiUpdateTimer.Stop();
		}

		/// <summary>
		/// Runs on the dispatcher thread: first every main view, then only those view models whose
		/// IsActive is true.
		/// </summary>
		private void UiUpdateTimer_Tick(object? sender, EventArgs e)
		{
			//Update main app pages and all dialogs opened over them
			foreach (var view in views)
			{
				view.UpdateUi();
			}

			//Update dialogs
			foreach (var keyValuePair in viewModels)
			{
				var viewModel = keyValuePair.Value;
				if (viewModel.IsActive)
				{
					viewModel.UpdateUI();
				}
			}
		}

		private void StartUpdateTimer()
		{
			// Stops any running timer so a second start never leaves two timers calling the state
			// machine.
			StopUpdateTimer();

			UpdateTimer = new UpdateTimer(SettingsManager.GetSetting<GeneralSystemSettings>("GeneralSystemSettings"),
				stateMachine!.OnDuringLow,
				stateMachine.OnDuringMedium,
				stateMachine.OnDuringHigh
				);

			UpdateTimer.Start();
		}

		private void StopUpdateTimer()
		{
			if (UpdateTimer != null)
			{
				UpdateTimer.Stop();
				// Dropping the reference makes a later StopUpdateTimer a no-op.
				UpdateTimer = null!;
			}
		}

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}


		#region Debug

		public void ShowDebugWindow()
		{
			debugWindow?.Show();
			debugWindow?.Activate();
		}

		/// <summary>
		/// Runs after the window's own Closing, which cancels and only hides it: once the manager
		/// is shutting down the window really closes.
		/// </summary>
		private void DebugWindowClosing(object? sender, CancelEventArgs e)
		{
			e.Cancel = !IsShuttingDown;
		}

		private void DebugOnHwStartStop(bool enable)
		{
			if (enable)
			{
				HwManager.Connect();
			}
			else
			{
				HwManager.Disconnect();
			}
		}

		private void DebugOnNewFrameRateSetpoint(int frameRateHz)
		{
			if (generalSystemSettings.FrameRateHz != frameRateHz)
			{
				generalSystemSettings.FrameRateHz = frameRateHz;

				// Written back through the reference, then copied again so the local copy stays
				// separate from the stored setting.
				generalSystemSettingsRef.Setting = generalSystemSettings;
				generalSystemSettings = new GeneralSystemSettings(generalSystemSettingsRef.Setting);
			}
		}

		private void DebugOnUpdateStartStop(bool enable)
		{
			if (enable)
			{
				// Throws if StopManager has already cleared UpdateTimer.
				UpdateTimer.Start();
			}
			else
			{
				UpdateTimer.Stop();
			}
		}

		private void DebugOnRestart()
		{
			ViewHardware.ResetHardware = true;
		}

		private void DebugOnActionButtonClicked(string actionButtonContent)
		{
		}

		#endregion
	}
}
