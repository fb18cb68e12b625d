using System.Windows.Input;

namespace Jalmetor.NovaScope.ViewModel.Pages
{
    /// <summary>
    /// Regional settings page, reached from the system settings page and returning to it.
    /// </summary>
    public sealed class SystemSettingsRegionalVM : ViewModelBase
    {
        public SystemSettingsRegionalVM(IViewManager viewManager)
            : base(PageNames.SystemSettingsRegional, viewManager)
        {
            Close = new RelayCommandAlways(_ => ViewManager.NavigateTo(PageNames.SystemSettings));
        }

        public ICommand Close { get; }
    }
}
