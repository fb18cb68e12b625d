/*
 * Drives the main window: it shows whatever content the view manager currently holds, and briefly
 * sets BlinkScreen while a screenshot is taken. When the window becomes active, the NovaScope
 * application of the Nova type starts the web server. Every other setup runs the licence check
 * instead, which can end the application. On deactivation the web server is stopped where it was
 * started, and the view files are disposed. While the server is in use, any network-setting change
 * restarts it through WebServerStart.
 */
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.General;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalmetor.Algorithms.License;
using Jalmetor.NovaScope.ViewModel.Dialogs;
using Jalmetor.NovaScope.ViewModel.Views;
using Logger = Jalmetor.NovaScope.Logging.Logger;

namespace Jalmetor.NovaScope.ViewModel.Pages
{
    public sealed class MainWindowVM : ViewModelBase
    {
        private const string VersionFileName = "version.txt";
        private readonly SettingReference<DeviceIdentificationResults> deviceIdRef;
        private readonly SettingReference<NetworkSettings> networkSettingsRef;
        private readonly ViewModelManager viewModelManager;

        private bool blinkScreen;
        private ViewMeasurement viewMeasurement;
        private NovaScopeWebServer webServer;

        public MainWindowVM(IViewManager viewManager, ViewModelManager viewModelManager, ViewMeasurement viewMeasurement, SettingReference<NetworkSettings> networkSettingsRef, SettingReference<DeviceIdentificationResults> deviceIdRef)
                : base(PageNames.MainWindow, viewManager)
        {
            this.viewModelManager = viewModelManager;
            this.viewMeasurement = viewMeasurement;

            this.networkSettingsRef = networkSettingsRef;
            this.deviceIdRef = deviceIdRef;
            NavigateToHardwareConnection = new RelayCommandAlways(_ => ViewManager.NavigateTo(PageNames.HardwareConnection));
            OpenDebugWindow = new RelayCommandAlways(_ => viewModelManager.ShowDebugWindow());
            
            // These subscriptions relay view manager events into this view model's bindable
            // properties.
            ViewManager.WindowContentChanged += WindowContentChanged;
            ViewManager.TakingScreenshotEvent += HandleTakingScreenshotEvent;
        }

        public override bool IsActive
        {
            get { return base.IsActive; }
            set
            {
                base.IsActive = value;
                if (base.IsActive)
                {
                    // The same condition decides the web server start here and its stop on
                    // deactivation, so the two stay paired.
                    if (FactorySettings.Instance.IsNovaScopeApplication && ApplicationType.TypeOfApplication == NovaScope.General.Enums.EApplicationType.Nova)
                    {
                        WebServerStart(false);
                    }
                    else
                    {
                        try
                        {
                            // A null Basic licence also counts as not Trial, so the licence menu
                            // is shown. Only Continue closes it with true; any other way out ends
                            // the application.
                            if (LicenseAPI.License.Basic?.LicenseType != ELicenseType.Trial
                                && !ViewManager.ShowDialog(DialogNames.LicenseMenu, null))
                            {
                                ViewManager.ExitApplication(false);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error(CultureInfo.InvariantCulture, $"Initial license checking went wrong: {e.Message}, inner message: {e.InnerException?.Message}", e.Message);
                            ViewManager.ExitApplication(false);
                        }
                    }
                    // An empty name refreshes every binding after activation.
                    OnPropertyChanged(string.Empty);
                }
                else
                {
                    if (FactorySettings.Instance.IsNovaScopeApplication && ApplicationType.TypeOfApplication == NovaScope.General.Enums.EApplicationType.Nova)
                    {
                        WebServerStop();
                    }
                    // Disposed on every deactivation, whichever branch ran at activation.
                    viewModelManager.ViewFiles.Dispose();
                }
            }
        }

        public object WindowContent => ViewManager.WindowContent;

        public bool BlinkScreen
        {
            get { return blinkScreen; }
            private set
            {
                if (blinkScreen != value)
                {
                    blinkScreen = value;
                    OnPropertyChanged(nameof(BlinkScreen));
                }
            }
        }

        public ICommand NavigateToHardwareConnection { get; private set; }

        public ICommand OpenDebugWindow { get; private set; }

        private void WindowContentChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(WindowContent));
        }

        private void HandleTakingScreenshotEvent(object sender, EventArgs e)
        {
            // The flash runs on a background task, so the 200 ms sleep does not block the
            // handler's thread. BlinkScreen is true for roughly that long.
            new Task(() =>
            {
                BlinkScreen = true;
                Thread.Sleep(200);
                BlinkScreen = false;
            }).Start();
        }

        private void WebServerStart(bool force)
        {
            try
            {
                // only Novascope can start the webservice
                if (networkSettingsRef?.Setting != null)
                {
                    networkSettingsRef.Update();
                    // Removing the handler before adding it keeps a single subscription, however
                    // many times this method runs.
                    networkSettingsRef.SettingChanged -= WebServerSettingsChanged;
                    networkSettingsRef.SettingChanged += WebServerSettingsChanged;
                    // Any running server is stopped first, so a settings change replaces the old
                    // server instead of adding a second one.
                    WebServerStop();
                    // The server runs when the web service is enabled or when force is true.
                    // Creation or Run failures are caught below, which leaves webServer null.
                    if (networkSettingsRef.Setting.WebServiceEnable | force)
                    {
                        webServer = new NovaScopeWebServer(networkSettingsRef.Setting.WebServiceURI, deviceIdRef);
                        webServer.TempDirectory = FactorySettings.Instance.TempDirectory;
                        webServer.Run();
                    }
                    else
                    {
                        Logger.Info(CultureInfo.InvariantCulture, $"NovaScope: web service not started.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(CultureInfo.InvariantCulture, "NovaScope: Failed to start the web service, continuing without it...", ex.Message);
                webServer = null;
            }
        }

        private void WebServerSettingsChanged(object sender, EventArgs e)
        {
            // webserver always restart, so it doesn't matter if the service is switched on or of.
            WebServerStart(false);
        }

        /// <summary>
        /// Stops, disposes and clears the server. With no server running it does nothing, so it can
        /// be called before every start.
        /// </summary>
        private void WebServerStop()
        {
            if (webServer != null)
            {
                webServer.Stop();
                webServer.Dispose();
                webServer = null;
            }
        }
    }
}
