/*
 * A bare view model whose only member forwards the given page name and view manager to the
 * ViewModelBase constructor.
 */
using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.ViewModel.Dialogs.CRT
{
    public class InvalidAVDelaySettingsVM : ViewModelBase
    {
        #region Constructor

        public InvalidAVDelaySettingsVM(string pageName, IViewManager viewManager)  : base(pageName, viewManager)
        {
        }

        #endregion Constructor

    }
}
