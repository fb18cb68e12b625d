namespace Jalmetor.NovaScope.ViewModel.Pages
{
    using System.Windows.Input;

    /// <summary>
    /// The viewmodel for the model main settings view.
    /// </summary>
    public sealed class SystemSettingsVM : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemSettingsVM"/> class.
        /// </summary>
        /// <param name="viewManager">The view manager.</param>
        public SystemSettingsVM(IViewManager viewManager)
            : base(PageNames.SystemSettings, viewManager)
        {
            // These commands are always enabled and only navigate to the matching settings page.
            this.RegionalSettings = new RelayCommand(
                _ => true,
                _ => this.ViewManager.NavigateTo(PageNames.SystemSettingsRegional));
            this.SoftwareSettings = new RelayCommand(
                _ => true,
                _ => this.ViewManager.NavigateTo(PageNames.SystemSettingsSoftware));
            this.HardwareSettings = new RelayCommand(
                _ => true,
                _ => this.ViewManager.NavigateTo(PageNames.SystemSettingsHardware));
            this.MainMenu = new RelayCommand(
                _ => true,
                _ => this.ViewManager.NavigateTo(PageNames.MainMenu));
        }

        /// <summary>
        /// Gets the regional config command.
        /// </summary>
        public ICommand RegionalSettings { get; private set; }

        /// <summary>
        /// Gets the software config command.
        /// </summary>
        public ICommand SoftwareSettings { get; private set; }

        /// <summary>
        /// Gets the hardware config command.
        /// </summary>
        public ICommand HardwareSettings { get; private set; }

        /// <summary>
        /// Gets the main menu command.
        /// </summary>
        public ICommand MainMenu { get; private set; }
    }
}
