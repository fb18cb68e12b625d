/*
 * Holds the relative XAML paths used as page identifiers: view models pass them to ViewModelBase
 * as their page name and to ViewManager.NavigateTo. The values are static readonly strings, and
 * MainWindow is the only one visible outside the assembly.
 */
namespace Jalmetor.NovaScope.ViewModel
{
	/// <summary>
	/// Definitions for the commonly used pages
	/// </summary>
	public static class PageNames
	{
		public static readonly string MainWindow = "Pages/MainWindow.xaml";
		internal static readonly string SelectMeasurement = "Pages/SelectMeasurement.xaml";

		internal static readonly string SystemSettings = "Pages/SystemSettings.xaml";
		internal static readonly string SystemSettingsRegional = "Pages/SystemSettingsRegional.xaml";

		/// <summary>
		/// Target of the SystemSettings command in MainMenuVM.
		/// </summary>
		internal static readonly string SystemSettingsSoftware = "Pages/SystemSettingsSoftwarePcApp.xaml";

		internal static readonly string SystemSettingsSoftwareLicense = "Pages/SystemSettingsSoftwareViews/License.xaml";
		internal static readonly string SystemSettingsSoftwareCompanyInfo = "Pages/SystemSettingsSoftwareViews/CompanyInfo.xaml";
		internal static readonly string SystemSettingsSoftwareEncryption = "Pages/SystemSettingsSoftwareViews/Encryption.xaml";
		internal static readonly string SystemSettingsSoftwareMaintenance = "Pages/SystemSettingsSoftwareViews/MaintenancePcApp.xaml";

		internal static readonly string SystemSettingsHardware = "Pages/SystemSettingsHardware.xaml";

		internal static readonly string GraphPanelReview = "Pages/GraphPanelReview.xaml";

		internal static readonly string HardwareConnection = "Pages/HardwareConnection.xaml";

		/// <summary>
		/// MainMenuVM registers under this name, and MaintenanceVM uses
		/// SystemSettingsSoftwareMaintenance the same way.
		/// </summary>
		internal static readonly string MainMenu = "Pages/MainMenuPcApp.xaml";
		internal static readonly string LoadMeasurement = "LoadMeasurement.xaml";
		internal static readonly string CrtReview = "Pages/CRT/CrtReview.xaml";

	}
}
