using System.Windows.Input;

namespace Jalmetor.NovaScope.ViewModel.Pages
{
    /// <summary>
    /// Hardware settings page, reached from the system settings page and returning to it.
    /// </summary>
    public sealed class SystemSettingsHardwareVM : ViewModelBase
    {
        public SystemSettingsHardwareVM(IViewManager viewManager)
            : base(PageNames.SystemSettingsHardware, viewManager)
        {
            Close = new RelayCommandAlways(_ => ViewManager.NavigateTo(PageNames.SystemSettings));
        }

        public ICommand Close { get; }
    }
}
