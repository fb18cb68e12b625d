using System.Windows.Input;
using Jalmetor.NovaScope.ViewModel.Views;

namespace Jalmetor.NovaScope.ViewModel.Pages
{
    /// <summary>
    /// Hardware connection page, reached from the main window: shows the instrument's state
    /// through ViewHardware and returns to the main menu.
    /// </summary>
    public sealed class HardwareConnectionVM : ViewModelBase
    {
        public HardwareConnectionVM(IViewManager viewManager, ViewHardware viewHardware)
            : base(PageNames.HardwareConnection, viewManager)
        {
            ViewHardware = viewHardware;
            MainMenu = new RelayCommandAlways(_ => ViewManager.NavigateTo(PageNames.MainMenu));
        }

        public ViewHardware ViewHardware { get; }

        public ICommand MainMenu { get; }
    }
}
