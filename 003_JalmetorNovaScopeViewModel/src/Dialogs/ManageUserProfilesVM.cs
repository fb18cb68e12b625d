using System.Windows.Input;

namespace Jalmetor.NovaScope.ViewModel.Dialogs
{
    /// <summary>
    /// User profile dialog, opened by ViewMeasurement when the active profile is corrupt.
    /// </summary>
    public sealed class ManageUserProfilesVM : ViewModelBase
    {
        public ManageUserProfilesVM(IViewManager viewManager)
            : base(DialogNames.ManageUserProfiles, viewManager)
        {
            Close = new RelayCommandAlways(_ => ViewManager.CloseDialog());
        }

        public ICommand Close { get; }
    }
}
