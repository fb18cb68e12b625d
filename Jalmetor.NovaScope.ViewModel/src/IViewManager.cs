using System;
using System.Windows.Controls;
using Jalmetor.NovaScope.Model;

namespace Jalmetor.NovaScope.ViewModel
{
    /// <summary>
    /// Navigation, modal windows, screenshots and UI-thread dispatch used by view models. The Show
    /// methods returning bool report the window's outcome to the caller.
    /// </summary>
    public interface IViewManager
    {
        #region Events

        event EventHandler WindowContentChanged;
        event EventHandler TakingScreenshotEvent;
        #endregion Events

        #region Properties

        UserControl WindowContent { get; }
        IViewModelBase ActiveViewModel { get; }
        int NumberOfOpenDialogs { get; } 
        #endregion Properties

        #region Methods

        void ExitApplication(bool showDialog);
        void NavigateTo(string page);
        /// <summary>
        /// The default value is compiled into each caller, so changing it takes effect only where
        /// callers are rebuilt.
        /// </summary>
        void ShowPrintWindow(bool printDefault = false);
        void ShowInformationWindow(string title, string message);
        void ShowExceptionWindow(string title, string message);
        bool ShowConfirmationWindow(string title, string message);
        bool ShowLoginWindow();
        bool ShowHisAdditionalInformationWindow(out string operatorId, out string reason);
        void ShowLoginForgotWindow(ELoginUserType loginType);
        bool ShowShutdownWindow();
        bool ShowLoginChangePasswordWindow(ELoginUserType userTypeToChangePasswordFor);
        bool ShowDialog(string dialog, object? dataSource = null);
        /// <summary>
        /// The nullable result has the same type as WPF's Window.DialogResult.
        /// </summary>
        void CloseDialog(bool? dialogResult = null);
        void TakeScreenShot(string path, string filename);

        /// <summary>
        /// Force to use the UI Thread to invoke some actions from non-UI threads.
        /// </summary>
        void Dispatch(Action action);

        /// <summary>
        /// Force to use the UI Thread to invoke some actions FROM non-UI threads and possibly get returnValue.
        /// </summary>
        T Dispatch<T>(Func<T> func);
    }
    #endregion Methods
}
