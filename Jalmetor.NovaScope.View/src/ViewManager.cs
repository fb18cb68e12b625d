/*
 * Manages which page fills the main window and the stack of modal dialogs opened over it, and
 * marshals all of this work onto the WPF UI thread through the two Dispatch overloads. NavigateTo
 * loads a page's XAML, binds it to the view model that ViewModelManager returns for the same name,
 * and uses the page's Loaded and Unloaded events to switch that view model's IsActive flag and its
 * function-key subscription. Every dialog that goes through the private ShowDialog is pushed onto
 * activeDialogs before it is shown modally, and DialogClosed pops it again. CloseDialog always
 * acts on the top of that stack. WindowContentChanged and NumberOfOpenDialogs change notifications
 * let bindings follow each page and dialog change.
 */
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.View.Dialogs;
using Jalmetor.NovaScope.ViewModel;
using Jalmetor.NovaScope.ViewModel.Dialogs;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View
{
    internal partial class ViewManager : INotifyPropertyChanged, IViewManager
    {
        /// <summary>
        /// Shared with the print view model; its PrintingModeActive flag is true only while
        /// ShowPrintWindow runs.
        /// </summary>
        private readonly ViewModel.Views.ViewMeasurement viewMeasurement;
        private readonly ViewModelManager viewModelManager;
        private UserControl? activePage = null;
        private Print.PrintWindowVM? printWindowData = null;
        /// <summary>
        /// Pushed and popped together with activeDialogViewModels, so both stacks keep the same
        /// depth and their tops belong to the innermost open dialog.
        /// </summary>
        private readonly Stack<DialogWindow> activeDialogs = new Stack<DialogWindow>();
        /// <summary>
        /// Holds null for dialogs whose window has no view model DataContext, such as the login
        /// dialogs, which set only Content.
        /// </summary>
        private readonly Stack<IViewModelBase?> activeDialogViewModels = new Stack<IViewModelBase?>();
        /// <summary>
        /// Stays empty until the first NavigateTo, which is what makes WindowContent return null
        /// before any page is loaded.
        /// </summary>
        private string activePageName = string.Empty;

        /// <summary>
        /// The events start with empty handlers, so they can be raised without a null check, as
        /// OnNavigationStateChanged does.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged = (sender, e) => { };
        public event EventHandler WindowContentChanged = (sender, e) => { };
        public event EventHandler TakingScreenshotEvent = (sender, e) => { };

        public ViewManager(ViewModelManager viewModelManager)
        {
            this.viewModelManager = viewModelManager;
            this.viewMeasurement = viewModelManager.ViewMeasurement;

            // The manager gets this instance before StartManager runs, so it already has a view
            // manager while starting.
            this.viewModelManager.ViewManager = this;
            this.viewModelManager.StartManager();
            // Subscribes to a static event, which HandleTakingScreenshotEvent forwards through
            // this instance's own event.
            Screenshot.TakingScreenshotEvent += HandleTakingScreenshotEvent;
        }

        public UserControl? WindowContent
        {
            get { return String.IsNullOrEmpty(activePageName) ? null : activePage; }
        }

        public IViewModelBase? ActiveViewModel { get; private set; }

        public int NumberOfOpenDialogs { get { return this.activeDialogs.Count; } }

        public void NavigateTo(string pageName)
        {
            // Navigating to the page that is already shown does nothing; a new name, or the first
            // navigation, reloads the page.
            if (String.IsNullOrEmpty(activePageName) || !activePageName.Equals (pageName))
            {
                Dispatch(() =>
                {
                    Logger.Info(CultureInfo.InvariantCulture, "Navigation: loading page '{0}'", pageName);

                    // The old page's handlers and function-key subscription are removed by hand
                    // before the new view model is bound, instead of waiting for its Unloaded
                    // event, so two pages never receive function keys at once.
                    PageClosed(activePage, EventArgs.Empty);

                    activePageName = pageName;
                    ActiveViewModel = viewModelManager.GetViewModel(pageName);

                    // LoadComponent builds a new control instance from the relative XAML path on
                    // each navigation.
                    var pageControl = (UserControl?)Application.LoadComponent(new Uri(pageName, UriKind.Relative));

                    activePage = pageControl;
                    activePage.DataContext = ActiveViewModel;
                    // Loaded later activates the view model and subscribes it to function keys;
                    // Unloaded undoes this through PageClosed.
                    activePage.Loaded += PageReadyForInput;
                    activePage.Unloaded += PageClosed;

                    // NOTE: FORCE GC CLEANUP OF OLD PAGE
                    GC.Collect();
                    // The collect, wait, collect sequence also reclaims objects that only became
                    // unreachable after their finalizers ran.
                    GC.WaitForPendingFinalizers();
                    GC.Collect();

                    // Listeners re-read WindowContent after this event.
                    OnNavigationStateChanged();
                });
            }
        }

        public bool ShowDialog(string dialogName, object dialogArguments)
        {
            // An empty dialog name returns false without dispatching. With no dispatcher, Dispatch
            // returns default, which is also false.
            return
                !string.IsNullOrEmpty(dialogName)
                && this.Dispatch(() =>
                {
                    var dialog = new DialogWindow();
                    dialog.Title = dialogName;
                    dialog.Owner = Application.Current.MainWindow;

                    var newControl = this.GetUserControl(dialogName);
                    // A control whose XAML already sets a DataContext keeps it. Otherwise it gets
                    // the view model registered under the dialog name, or the current page's view
                    // model as a fallback.
                    if (newControl?.DataContext == null)
                    {
                        // NOTE: get the view model that's linked with the dialog name, or the default one
                        var viewModel = viewModelManager.GetViewModel(dialogName) ?? this.ActiveViewModel;
                        if (viewModel != null && newControl != null)
                        {
                            // DialogArguments are reset to null in DialogClosed, so they only live
                            // while the dialog is open.
                            viewModel.DialogArguments = dialogArguments;

                            newControl.DataContext = viewModel;
                            dialog.DataContext = viewModel;
                            dialog.Content = newControl;
                        }
                        else if (newControl == null)
                        {
                            Logger.Error("ViewManager.ShowDialog: newControl is null");
                        }
                    }
                    else
                    {
                        if (newControl.DataContext is IViewModelBase viewModel)
                        {
                            viewModel.DialogArguments = dialogArguments;
                        }

                        dialog.DataContext = newControl.DataContext;
                        dialog.Content = newControl;
                    }

                    var result = this.ShowDialog(dialog);
                    // A dialog closed without DialogResult being set returns null, which counts as
                    // false here.
                    return result.HasValue && result.Value;
                })
            ;
        }

        public void CloseDialog(bool? dialogResult)
        {
            // The stack is checked on the calling thread; the dialog itself is closed on the UI
            // thread.
            if (this.activeDialogs.Count > 0)
            {
                Dispatch(() =>
                {
                    try
                    {
                        // Only the topmost dialog is closed. The stack entry is popped later in
                        // DialogClosed, not here.
                        var dialog = this.activeDialogs.Peek();
                        Logger.Info($"Navigation: Closing dialog of type {dialog.Content?.GetType()}");
                        // On a modal window, this value becomes the return value of its ShowDialog
                        // call.
                        dialog.DialogResult = dialogResult;
                        dialog.Close();
                    }
                    catch (InvalidOperationException)
                    {
                        // NOTE: let's pray this can only happen when closing the app..
                    }
                });
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "Navigation: CloseDialog() no dialog to close!");
            }
        }

        public void ShowPrintWindow(bool printDefault = false)
        {
            Dispatch(() =>
            {
                // Printing mode stays on for the whole call, including the time the print window
                // is open modally.
                viewMeasurement.PrintingModeActive = true;

                // The print window is not pushed onto activeDialogs, so it does not change
                // NumberOfOpenDialogs.
                printWindowData = new Print.PrintWindowVM(
                    this,
                    viewModelManager.ViewFiles,
                    viewMeasurement,
                    viewModelManager.ViewHis,
                    viewModelManager.LoginManager,
                    printDefault
                );

                var dialog = new Print.PrintWindow();
                dialog.Title = "PrintWindow.xaml";
                dialog.Owner = Application.Current.MainWindow;
                dialog.DataContext = printWindowData;
                dialog.Closed += DialogClosed;
                dialog.Loaded += DialogReadyForInput;

                // With printDefault true, the window is created but never shown. Only IsClosed is
                // called on its view model before printing mode is turned off.
                if (!printDefault)
                {
                    Logger.Info(CultureInfo.InvariantCulture, "Navigation: showing dialog '{0}'", dialog.Title);
                    var result = dialog.ShowDialog();
                    Logger.Info(CultureInfo.InvariantCulture, "Navigation: closed dialog '{0}' (result: {1})", dialog.Title, result?.ToString() ?? String.Empty);
                }

                if (printWindowData is not null)
                {
                    printWindowData.IsClosed();
                }

                printWindowData = null;

                viewMeasurement.PrintingModeActive = false;
            });
        }

        public void ShowInformationWindow(string title, string message)
        {
            Dispatch(() =>
            {
                // The information and exception windows differ only in title and icon; both use
                // InformationDialog as content and ignore the dialog result.
                var dialog = new DialogWindow();
                dialog.Title = "InformationDialog.xaml";
                // The title set here is the XAML name used in the log lines; the visible caption
                // comes through ConfirmationDialogVM.
                dialog.DataContext = new ConfirmationDialogVM(this, title, message, "/Icons/NoIcon.png");
                dialog.Content = new InformationDialog();
                dialog.Owner = Application.Current.MainWindow;

                this.ShowDialog(dialog);
            });
        }

        public void ShowExceptionWindow(string title, string message)
        {
            Dispatch(() =>
            {
                var dialog = new DialogWindow();
                dialog.Title = "ExceptionDialog.xaml";
                dialog.DataContext = new ConfirmationDialogVM(this, title, message, "/Icons/WarningIcon.png");
                dialog.Content = new InformationDialog();
                dialog.Owner = Application.Current.MainWindow;

                this.ShowDialog(dialog);
            });
        }

        public bool ShowConfirmationWindow(string title, string message)
        {
            return
                this.Dispatch(() =>
                {
                    // Returns true only when the dialog was closed with DialogResult true.
                    var dialog = new DialogWindow();
                    dialog.Title = "ConfirmationDialog.xaml";
                    dialog.DataContext = new ConfirmationDialogVM(this, title, message, "/Icons/NoIcon.png");
                    dialog.Content = new ConfirmationDialog();
                    dialog.Owner = Application.Current.MainWindow;

                    var result = this.ShowDialog(dialog);
                    return result.HasValue && result.Value;
                })
            ;
        }

        public bool ShowLoginWindow()
        {
            return
                this.Dispatch(() =>
                {
                    var dialog = new DialogWindow();
                    dialog.Title = "LoginDialog.xaml";
                    // LoginDialog gets the managers directly instead of a window DataContext, so
                    // the view-model stack holds null for this dialog.
                    dialog.Content = new LoginDialog(viewModelManager, this);
                    dialog.Owner = Application.Current.MainWindow;

                    var result = this.ShowDialog(dialog);
                    return result.HasValue && result.Value;
                })
            ;
        }
        /// <summary>
        /// The content is created on the UI thread, or on the calling thread only when there is no
        /// dispatcher. Its values are read after the modal dialog has closed.
        /// </summary>
        public bool ShowHisAdditionalInformationWindow(out string operatorId, out string reason)
        {
            var content = this.Dispatch(() => new HisAdditionalInformationDialog(this)) ?? new HisAdditionalInformationDialog(this);

            // A second, separate dispatch shows the dialog. With no dispatcher it returns false,
            // and the out values are then read from content that was never shown.
            bool result =
                this.Dispatch(() =>
                {
                    var dialog = new DialogWindow();
                    dialog.Title = "HisAdditionalInformationDialog.xaml";
                    dialog.Content = content;
                    dialog.Owner = Application.Current.MainWindow;

                    var result = this.ShowDialog(dialog);
                    return result.HasValue && result.Value;
                })
            ;

            // Read on the calling thread after the modal dialog has returned.
            operatorId = content.OperatorId;
            reason = content.Reason;

            return result;
        }

        public void ShowLoginForgotWindow(ELoginUserType loginType)
        {
            // The dialog result is computed but discarded, since this method returns void.
            this.Dispatch(() =>
                {
                    var dialog = new DialogWindow();
                    dialog.Title = "LoginDialog.xaml";
                    dialog.Content = new LoginPasswordForgotDialog(viewModelManager, this, loginType);
                    dialog.Owner = Application.Current.MainWindow;

                    var result = this.ShowDialog(dialog);
                    return result.HasValue && result.Value;
                })
            ;
        }

        public bool ShowLoginChangePasswordWindow(ELoginUserType userTypeToChangePasswordFor)
        {
            return
                this.Dispatch(() =>
                {
                    var dialog = new DialogWindow();
                    dialog.Title = "LoginChangePasswordDialog.xaml";
                    dialog.Content = new LoginChangePasswordDialog(viewModelManager, this, userTypeToChangePasswordFor);
                    dialog.Owner = Application.Current.MainWindow;

                    var result = this.ShowDialog(dialog);
                    // GetValueOrDefault gives the same result as HasValue && Value: null counts as
                    // false.
                    return result.GetValueOrDefault();
                })
            ;
        }

        public bool ShowShutdownWindow()
        {
            return this.Dispatch(() =>
            {
                // Both texts are looked up by key in the language store.
                var caption = Settings.LanguageStore.LanguageStore.Instance.GetString("Shutdown.Caption", null);
                var message = Settings.LanguageStore.LanguageStore.Instance.GetString("Shutdown.AreYouSureToShutdown", null);

                var dialog = new DialogWindow();
                dialog.Title = "ShutdownDialog.xaml";
                dialog.DataContext = new ConfirmationDialogVM(this, caption, message, "/Icons/ShutdownIcon.png");
                dialog.Content = new ConfirmationDialog();
                dialog.Owner = Application.Current.MainWindow;

                var result = this.ShowDialog(dialog);
                return result.GetValueOrDefault();
            });
        }

        /// <summary>
        /// With showDialog false, the view model manager is stopped and the main window is closed
        /// without asking.
        /// </summary>
        public void ExitApplication(bool showDialog)
        {
            bool applicationShutdown = false;

            if (showDialog)
            {
                if (
                    this.Dispatch(() =>
                    {
                        // Checked on the UI thread because activeDialogs is only changed there.
                        // With no dispatcher this gives false, so the plain confirmation path is
                        // taken.
                        return this.activeDialogs.Any(x => x.Content.GetType() == typeof(LoginDialog));
                    })
                )
                {
                    Logger.Info("Navigation: Shutdown was requested, showing shutdown window");
                    // While a login dialog is open, an accepted shutdown only closes the current
                    // top dialog with result false. applicationShutdown stays false, so the
                    // application is not stopped here.
                    if (this.ShowShutdownWindow())
                    {
                        Logger.Info("Navigation: Shutdown was accepted, closing the login window");
                        this.CloseDialog(false);
                        Logger.Info("Navigation: Shutdown was accepted, closed this window");
                    }
                }
                else
                {
                    // Without a login dialog, the user's answer alone decides whether the
                    // application stops.
                    applicationShutdown = this.ShowShutdownWindow();
                }
            }

            if (!showDialog || applicationShutdown == true)
            {
                // The manager is stopped on the calling thread before the main window is closed on
                // the UI thread.
                viewModelManager.StopManager();

                Dispatch(() =>
                {
                    Application.Current.MainWindow?.Close();
                });
            }
        }

        public void TakeScreenShot(string path, string filename)
        {
            Dispatch(() =>
            {
                // Runs on the UI thread, where the window contents can be accessed.
                Screenshot.TakeScreenshot(path, filename);
            });
        }

        /// <summary>
        /// Runs the action inline when already on the UI thread; otherwise Invoke blocks the caller
        /// until the action has finished there. With no Application or dispatcher, the action is
        /// skipped silently.
        /// </summary>
        public void Dispatch(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                return;

            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Same as Dispatch(Action), but returns the function's value. When no dispatcher exists it
        /// returns default: false for bool and null for reference types, which callers above rely
        /// on.
        /// </summary>
        public T? Dispatch<T>(Func<T> func)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                return default;

            if (dispatcher.CheckAccess())
            {
                return func();
            }
            else
            {
                return dispatcher.Invoke(func);
            }
        }

        private void HandleTakingScreenshotEvent(object? sender, EventArgs e)
        {
            // The original sender is passed through unchanged.
            TakingScreenshotEvent(sender, e);
        }
        
        private UserControl? GetUserControl(string pageName)
        {
            // Creates a new control instance on each call, so a dialog never reuses the content of
            // an earlier one.
            return (UserControl?)Application.LoadComponent(new Uri(pageName, UriKind.Relative));
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Only called with "NumberOfOpenDialogs".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnNavigationStateChanged()
        {
            WindowContentChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles Loaded for pages: marks the page's view model active and subscribes it to the
        /// static MainWindow.FunctionKeyPressed event, so function keys reach the loaded page.
        /// PageClosed removes both.
        /// </summary>
        private void PageReadyForInput(object? sender, EventArgs e)
        {
            var pageControl = (sender as UserControl);

            if (pageControl != null)
            {
                var pageVM = (pageControl.DataContext as IViewModelBase);
                if (pageVM != null)
                {
                    pageVM.IsActive = true;

                    MainWindow.FunctionKeyPressed += pageVM.FunctionKeyPressed;
                }
            }

            OnNavigationStateChanged();
        }

        /// <summary>
        /// Undoes PageReadyForInput. It runs twice for a page (by hand on navigation and from
        /// Unloaded), so it is harmless to repeat; a null sender does nothing.
        /// </summary>
        private void PageClosed(object? sender, EventArgs e)
        {
            if (sender is UserControl pageControl)
            {
                pageControl.Loaded -= PageReadyForInput;
                pageControl.Unloaded -= PageClosed;

                if (pageControl.DataContext is IViewModelBase pageVM)
                {
                    pageVM.IsActive = false;

                    MainWindow.FunctionKeyPressed -= pageVM.FunctionKeyPressed;
                }
            }
        }

        /// <summary>
        /// Central modal display used by every public dialog method except ShowPrintWindow. The
        /// dialog is pushed before the blocking ShowDialog call, because DialogClosed pops it while
        /// the window closes, before this method returns. Dialogs opened from inside an open dialog
        /// stack on top and close in reverse order.
        /// </summary>
        private bool? ShowDialog(DialogWindow dialog)
        {
            var dialogViewModel = dialog.DataContext as IViewModelBase;

            this.activeDialogs.Push(dialog);
            this.activeDialogViewModels.Push(dialogViewModel);

            // Handlers are attached before the window is shown, so the first Loaded is not missed.
            dialog.Closed += DialogClosed;
            dialog.Loaded += DialogReadyForInput;

            this.OnPropertyChanged("NumberOfOpenDialogs");

            Logger.Info(
                CultureInfo.InvariantCulture,
                "Navigation: showing dialog '{0}' (number of dialogs is {1})",
                dialog.Title,
                this.activeDialogs.Count
            );

            var result = dialog.ShowDialog();

            Logger.Info(
                CultureInfo.InvariantCulture,
                "Navigation: closed dialog '{0}' (result: {1})",
                dialog.Title,
                result?.ToString() ?? ""
            );

            return result;
        }

        /// <summary>
        /// Activates the view model of the dialog's content control, then gives the window keyboard
        /// focus.
        /// </summary>
        private void DialogReadyForInput(object? sender, EventArgs e)
        {
            var dialogWindow = sender as DialogWindow;

            if (dialogWindow != null)
            {
                var pageControl = dialogWindow.Content as UserControl;
                if (pageControl != null)
                {
                    var pageVM = (pageControl.DataContext as IViewModelBase);
                    if (pageVM != null)
                    {
                        pageVM.IsActive = true;
                    }
                }

                dialogWindow.Focus();
            }

            OnNavigationStateChanged();
        }

        /// <summary>
        /// Detaches its handlers and clears the content and data contexts, so the closed window
        /// keeps no reference to the view model.
        /// </summary>
        private void DialogClosed(object? sender, EventArgs e)
        {
            var dialog = (sender as DialogWindow);

            if (dialog != null)
            {
                dialog.Loaded -= DialogReadyForInput;
                dialog.Closed -= DialogClosed;

                var control = (dialog.Content as UserControl);

                if (control != null)
                {
                    var viewModel = (control.DataContext as IViewModelBase);
                    if (viewModel != null)
                    {
                        viewModel.DialogArguments = null;
                        // A dialog that reused the page's view model, through the fallback in
                        // ShowDialog, must not deactivate the page still shown underneath.
                        if (viewModel != this.ActiveViewModel)
                        {
                            viewModel.IsActive = false;
                        }
                    }
                    control.DataContext = null;
                }

                dialog.Content = null;
                dialog.DataContext = null;

                var topDialog = this.activeDialogs.Count > 0 ? this.activeDialogs.Peek() : null;
                // The stacks are popped only when the closing dialog is on top. Any other dialog
                // is logged and leaves both stacks unchanged.
                if (dialog == topDialog)
                {
                    this.activeDialogs.Pop();
                    this.activeDialogViewModels.Pop();
                }
                else
                {
                    Logger.Error(
                        CultureInfo.InvariantCulture,
                        "Navigation: unexpected dialog '{0}' closed, top of stack: '{1}'",
                        dialog,
                        topDialog?.ToString() ?? ""
                    );
                }

                this.OnPropertyChanged("NumberOfOpenDialogs");

                this.OnNavigationStateChanged();
            }
        }
    }
}
