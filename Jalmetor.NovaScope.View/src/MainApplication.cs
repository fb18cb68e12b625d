/*
 * Runs the WPF application's startup and shutdown. Startup sets the working directory, then runs
 * single-instance and settings checks, which end the process with a distinct negative exit code on
 * failure. It then prepares data folders and the default profile and can reset settings when a
 * marker file is present. After the checks it hooks global exception and assembly events, counts
 * the start, and applies the default window style and language. It then waits for the
 * ViewModelManager to initialize and shows MainWindow bound to the main view model. A window close
 * is first cancelled and passed to the view model manager as a shutdown request; once that manager
 * reports it is shutting down, the next close runs DoShutdown exactly once under a lock.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.FileVersionConverters;
using Jalmetor.NovaScope.ViewModel;

namespace Jalmetor.NovaScope.View
{
    [SuppressMessage(
        "Microsoft.Maintainability",
        "CA1506:AvoidExcessiveClassCoupling")]
    public partial class MainApplication : Application
    {
        /// <summary>
        /// Guards DoShutdown so two callers cannot run its body at the same time.
        /// </summary>
        private readonly object shuttingDownLock = new();

        private MainWindow? mainWindow;

        /// <summary>
        /// Set once inside DoShutdown; after that, further DoShutdown calls do nothing.
        /// </summary>
        private volatile bool shuttingDown;

        /// <summary>
        /// Created in Application_Startup; the ViewManager is built on the ViewModelManager.
        /// </summary>
        private ViewManager? viewManager;
        private ViewModelManager? viewModelManager;

        #region Event Handlers

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void Application_Startup(
            object sender,
            StartupEventArgs e)
        {
            Logger.Info(
                CultureInfo.InvariantCulture,
                "=================================================");
            // Makes relative paths used later resolve against this assembly's folder.
            Directory.SetCurrentDirectory(
                Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location) ?? "");
            // These checks run before the global exception handlers below are attached, so they
            // handle their own failures and end the process themselves.
            this.PerformStartupChecks();

            Current.DispatcherUnhandledException +=
                this.CurrentDispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException +=
                this.TaskSchedulerUnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException +=
                this.CurrentDomainUnhandledException;
            AppDomain.CurrentDomain.AssemblyResolve +=
                this.CurrentDomainAssemblyResolve;
            AppDomain.CurrentDomain.AssemblyLoad +=
                this.CurrentDomainAssemblyLoad;
            this.Dispatcher.UnhandledException +=
                this.HandleDispatcherUnhandledException;
            // The start counter is read, incremented and written back at once, so every start that
            // reaches this point is counted even if later startup fails.
            SystemCounters.Instance.Read(FactorySettings.Instance.SystemCountersFilePath);
            SystemCounters.Instance.Get("NovaScopeStarts").Increment();
            SystemCounters.Instance.Write();

            // setting default style for Window
            FrameworkElement.StyleProperty.OverrideMetadata(
                typeof(Window),
                new FrameworkPropertyMetadata
                {
                    DefaultValue = this.FindResource(typeof(Window))
                });

            // inserting language specific inputlanguage on each framwork element
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                    XmlLanguage.GetLanguage(
                        CultureInfo.CurrentCulture.IetfLanguageTag)));

            BradaLin.VirtualKeyboardBs.Culture = CultureInfo.CurrentCulture;

            this.viewModelManager = new ViewModelManager();
            this.viewManager = new ViewManager(this.viewModelManager);
            // Polls on the UI thread every 100 ms until the view model manager reports it is
            // initialized; there is no timeout, so startup blocks for as long as initialization
            // takes.
            while (!this.viewModelManager.IsInitialized)
            {
                Thread.Sleep(100);
            }

            this.mainWindow = new MainWindow();

            // This view model is the window's DataContext, is activated after Show, and is
            // deactivated again in DoShutdown.
            var vmb = this.viewModelManager.GetViewModel(PageNames.MainWindow);
            this.mainWindow.DataContext = vmb;
            Current.MainWindow = this.mainWindow;

            // The window's language comes from the LanguageStore culture, which can differ from
            // CultureInfo.CurrentCulture used for the default set above.
            this.mainWindow.Language =
                XmlLanguage.GetLanguage(
                    Settings.LanguageStore.LanguageStore.Instance.CurrentCulture.IetfLanguageTag);

            // Subscribed before Show so every close attempt passes through the shutdown handshake.
            this.mainWindow.Closing += this.MainWindow_OnClosing;
            // Any exception from Show is swallowed; startup still goes on and activates the view
            // model.
            try
            {
                this.mainWindow.Show();
            }
                #pragma warning disable RCS1075
                catch (Exception)
            #pragma warning restore RCS1075
            {
                /* ignored */
            }

            vmb.IsActive = true;
        }

        /// <summary>
        /// Exit codes: -1 another instance is running, -2 invalid factory settings, -3
        /// FactorySettingsException, -100 any other exception. Environment.Exit ends the process,
        /// so no code after a failure runs.
        /// </summary>
        private void PerformStartupChecks()
        {
            try
            {
                // The process list includes this process, so a count above one means another
                // instance with the same name is running.
                if (Process.GetProcessesByName(
                        Assembly.GetExecutingAssembly().GetName().Name).Length > 1)
                {
                    // The logger may not be usable this early, so each error path checks it before
                    // logging, while the message box is always shown.
                    if (Logger.IsAvailable)
                    {
                        Logger.Error(
                            CultureInfo.InvariantCulture,
                            "NovaScope: Already running, should not be started twice!");
                    }

                    MessageBox.Show(
                        "NOVAScope Already running, should not be started twice!",
                        "NOVAScope failed to start!",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);

                    Environment.Exit(-1); // return fail
                }

                if (!FactorySettings.Instance.IsOk)
                {
                    if (Logger.IsAvailable)
                    {
                        Logger.Error(
                            CultureInfo.InvariantCulture,
                            "NovaScope: ApplicationSettings invalid, cannot start!");
                    }

                    MessageBox.Show(
                        "NOVAScope ApplicationSettings invalid, cannot start!",
                        "NOVAScope failed to start!",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);

                    Environment.Exit(-2); // return fail
                }

                // This value also allows ClearTempDir to delete the temp directory at shutdown.
                FactorySettings.Instance.IsNovaScopeApplication = false;

                // SpecialFolder.ApplicationData is the current user's roaming application data
                // folder; data goes to NOVAScope there and system files to NOVAScope\System.
                var commonAppData =
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                FactorySettings.Instance.SystemDirectory =
                    Path.Combine(commonAppData, "NOVAScope", "System");
                FactorySettings.Instance.DataDirectory =
                    Path.Combine(
                        commonAppData,
                        "NOVAScope");

                // Runs after the system and data directories above have been assigned.
                FactorySettings.Instance.CheckAndInitAllLocations();

                //
                // Create the DefaultUser profile with its basic settings file
                //
                var profileDir = Path.Combine(
                    FactorySettings.Instance.UserProfilesDirectory,
                    "DefaultUser");

                Directory.CreateDirectory(profileDir);

                var defaultUserProfilePath =
                    Path.Combine(profileDir, "ProfileSettings.xml");

                // The template from the application root is copied only when the profile file is
                // missing, so an existing user's settings are kept.
                if (!File.Exists(defaultUserProfilePath))
                {
                    Logger.Info(
                        CultureInfo.InvariantCulture,
                        "NovaScope: Create new DefaultUser profile.");
                    File.Copy(
                        Path.Combine(
                            NovaScopeEnvironment.ApplicationRootPath,
                            "ProfileSettings.xml"),
                        defaultUserProfilePath,
                        true);
                }

                // Check and convert files to the current version
                FileVersionConverter.ConvertSystemFilesAndProfiles(
                    FactorySettings.Instance.SystemDirectory,
                    FactorySettings.Instance.UserProfilesDirectory);

                //
                // When ReplaceSettings.txt is present, the system and instrument
                // settings are reset and all profiles are removed.
                //
                if (File.Exists(NovaScopeEnvironment.ApplicationRootPath +
                                "\\ReplaceSettings.txt"))
                {
                    // Reset when the marker file exists: system and instrument settings are
                    // overwritten with the shipped copies, the whole profile directory is deleted
                    // recursively, and DefaultUser is recreated from the template. The marker is
                    // then renamed by copy and delete so this block runs once; if any step throws,
                    // the general catch exits with -100 and the marker stays in place.
                    MessageBox.Show(
                        "New NOVAScope version installed." + "\r\n" + "\r\n" +
                        "Some settings-file formats have been changed." + "\r\n" +
                        "Unfortunately, all profiles have to be removed," + "\r\n" +
                        "and old measurements may not work anymore." + "\r\n" + "\r\n" +
                        "We're sorry for the inconvenience.",
                        "New settings files",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);

                    Logger.Info(
                        CultureInfo.InvariantCulture,
                        "NovaScope: Copying SystemSettings and InstrumentSettings to systems directory.");
                    File.Copy(
                        Path.Combine(
                            NovaScopeEnvironment.ApplicationRootPath,
                            "SystemSettings.xml"),
                        Path.Combine(
                            FactorySettings.Instance.SystemDirectory,
                            "SystemSettings.xml"),
                        true);

                    File.Copy(
                        Path.Combine(
                            NovaScopeEnvironment.ApplicationRootPath,
                            "InstrumentSettings.xml"),
                        Path.Combine(
                            FactorySettings.Instance.SystemDirectory,
                            "InstrumentSettings.xml"),
                        true);

                    Logger.Info(
                        CultureInfo.InvariantCulture,
                        "NovaScope: Removing all profiles.");
                    Directory.Delete(
                        FactorySettings.Instance.UserProfilesDirectory,
                        true);

                    Logger.Info(
                        CultureInfo.InvariantCulture,
                        "NovaScope: Create new DefaultUser profile.");
                    Directory.CreateDirectory(
                        Path.Combine(
                            FactorySettings.Instance.UserProfilesDirectory,
                            "DefaultUser"));

                    File.Copy(
                        Path.Combine(
                            NovaScopeEnvironment.ApplicationRootPath,
                            "ProfileSettings.xml"),
                        Path.Combine(
                            FactorySettings.Instance.UserProfilesDirectory,
                            @"DefaultUser\ProfileSettings.xml"),
                        true);

                    // Rename the file to prevent it getting here again.
                    File.Copy(
                        Path.Combine(
                            NovaScopeEnvironment.ApplicationRootPath,
                            "ReplaceSettings.txt"),
                        Path.Combine(
                            NovaScopeEnvironment.ApplicationRootPath,
                            "ReplaceSettings.done.txt"),
                        true);

                    File.Delete(
                        Path.Combine(
                            NovaScopeEnvironment.ApplicationRootPath,
                            "ReplaceSettings.txt"));
                }
            }
            catch (FactorySettingsException ex)
            {
                // The settings exception's own message is shown unchanged; the general catch below
                // prefixes its message instead.
                if (Logger.IsAvailable)
                {
                    Logger.Error(
                        CultureInfo.InvariantCulture,
                        "NovaScope failed to start: ",
                        ex);
                }

                MessageBox.Show(
                    ex.Message,
                    "NOVAScope failed to start!",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                Environment.Exit(-3); // return fail
            }
                #pragma warning disable RCS1075
                catch (Exception ex)
            #pragma warning restore RCS1075
            {
                if (Logger.IsAvailable)
                {
                    Logger.Error(
                        CultureInfo.InvariantCulture,
                        "NovaScope failed to start: ",
                        ex);
                }

                MessageBox.Show(
                    "NOVAScope failed to start: " + ex.Message,
                    "NOVAScope failed to start!",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                Environment.Exit(-100); // return fail
            }

            // Reached only when every check passed, since each failure path ends the process.
            Logger.Info(
                CultureInfo.InvariantCulture,
                "NovaScope: OK, starting NovaScope[" +
                VersionInformation.Version + "]");
        }

        /// <summary>
        /// Marking the exception handled lets the UI thread keep running after it is logged.
        /// </summary>
        private void CurrentDispatcherUnhandledException(
            object sender,
            DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Error("NovaScope: Application.Current.DispatcherUnhandledException");
            this.HandleUnhandledException(e.Exception);
            e.Handled = true;
        }

        private void TaskSchedulerUnobservedTaskException(
            object? sender,
            UnobservedTaskExceptionEventArgs e)
        {
            Logger.Error("NovaScope: TaskScheduler.UnobservedTaskException");
            this.HandleUnhandledException(e.Exception);
            // Marks the task exception observed after it is logged.
            e.SetObserved();
        }

        /// <summary>
        /// This event cannot stop termination; a non-Exception object becomes null and nothing is
        /// logged.
        /// </summary>
        private void CurrentDomainUnhandledException(
            object sender,
            UnhandledExceptionEventArgs e)
        {
            Logger.Error("NovaScope: AppDomain.CurrentDomain.UnhandledException");
            this.HandleUnhandledException(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Unlike the handler above, this one leaves Handled unchanged.
        /// </summary>
        private void HandleDispatcherUnhandledException(
            object sender,
            DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Error("NovaScope: Dispatcher.UnhandledException");
            this.HandleUnhandledException(e.Exception);
        }

        /// <summary>
        /// Logs the outer type and source, the message of the exception and of each inner exception
        /// (an exception with one inner gives two message lines), and the outer stack trace only.
        /// Nothing is logged when the logger is unavailable or the exception is null.
        /// </summary>
        private void HandleUnhandledException(Exception? e)
        {
            if (Logger.IsAvailable && e != null)
            {
                var ex = e;
                var message = $"NovaScope: Unhandled {ex.GetType()}." + "\r\n";
                message += $"Source: {ex.Source}." + "\r\n";
                while (ex != null)
                {
                    message += ex.Message + "\r\n";
                    ex = ex.InnerException;
                }

                message += e.StackTrace + "\r\n\r\n";

                Logger.Error(message);
            }
        }

        private void CurrentDomainAssemblyLoad(
            object sender,
            AssemblyLoadEventArgs args)
        {
            // Reads Logger.IsAvailable and discards the result; nothing else happens on assembly
            // load.
            _ = Logger.IsAvailable;
        }

        private Assembly? CurrentDomainAssemblyResolve(
            object sender,
            ResolveEventArgs args)
        {
            // Failed resolves are logged except for names containing one of these three
            // substrings.
            if (!args.Name.Contains("System.WorkflowServices") &&
                !args.Name.Contains("System.ServiceModel.Web") &&
                !args.Name.Contains("XmlSerializers"))
            {
                if (Logger.IsAvailable)
                {
                    Logger.Info(
                        CultureInfo.InvariantCulture,
                        "NovaScope: Assembly resolve failed: {0}",
                        args.Name);
                }
            }

            // Always returns null, so the runtime's normal load failure goes ahead.
            return null;
        }

        private void MainWindow_OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // While the manager is not shutting down, the close is cancelled and only a shutdown
            // request is raised; a close after IsShuttingDown turns true is allowed and runs
            // DoShutdown.
            if (this.viewModelManager!.IsShuttingDown == false)
            {
                e.Cancel = true;
                this.viewModelManager.ShutdownRequest = true;
            }
            else
            {
                this.DoShutdown();
            }
        }

        private void DoShutdown()
        {
            // If the lock is not obtained within FactorySettings.LockTimeout, nothing is shut down
            // and only an error is logged.
            if (Monitor.TryEnter(this.shuttingDownLock, FactorySettings.LockTimeout))
            {
                try
                {
                    if (!this.shuttingDown)
                    {
                        this.shuttingDown = true;

                        // Order matters: temp files, counters and view model deactivation come
                        // first while logging still works, then logging is disabled and flushed,
                        // and the log drive is synced last.
                        this.ClearTempDir();

                        SystemCounters.Instance.Write();
                        var vmb = (IViewModelBase)this.mainWindow?.DataContext!;
                        vmb.IsActive = false;

                        Logger.Info(
                            CultureInfo.InvariantCulture,
                            ">>>>>>>>> Flushing and closing down now <<<<<<<<<");
                        Logger.IsEnabled = false; // Other threads can not write anymore!

                        Logger.Flush();
                        DriveHelper.Sync(new [] { FactorySettings.Instance.LogDrive });
                    }
                }
                finally
                {
                    Monitor.Exit(this.shuttingDownLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "NovaScope: DoShutdown() failed to obtain lock!");
            }
        }

        /// <summary>
        /// The temp directory is deleted recursively only when IsNovaScopeApplication is false,
        /// which PerformStartupChecks sets, and only when the directory exists.
        /// </summary>
        private void ClearTempDir()
        {
            if (FactorySettings.Instance.IsNovaScopeApplication == false
                && Directory.Exists(FactorySettings.Instance.TempDirectory))
            {
                Directory.Delete(FactorySettings.Instance.TempDirectory, true);
            }
        }
        #endregion
    }
}
