/*
 * The print settings dialog forwards user actions to the PrintWindowVM found in its DataContext.
 * Button clicks call the view model's properties and scaling routines, and the range radio buttons
 * set its PrintRange value. Once loaded, the window subscribes to the view model's RequestClose,
 * so the view model can close the dialog itself. When DataContext is not a PrintWindowVM, the
 * handlers that use it do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Jalmetor.NovaScope.Settings.LanguageStore;
using System.Windows.Markup;

namespace Jalmetor.NovaScope.View.Print
{
	/// <summary>
	/// Interaction logic for PrintWindow.xaml
	/// </summary>
	public sealed partial class PrintWindow
	{
		public PrintWindow()
		{
			InitializeComponent();
			Language = XmlLanguage.GetLanguage(LanguageStore.Instance.CurrentCulture.IetfLanguageTag);
			// Subscribing on Loaded rather than here allows DataContext to be assigned after
			// construction.
			Loaded += PrintWindow_Loaded;
		}

		/// <summary>
		/// DataContext is read again on each access, so the click handlers follow a replaced
		/// DataContext, but the RequestClose subscription does not.
		/// </summary>
		private PrintWindowVM CurrentPrintSettings => DataContext as PrintWindowVM;

		private void PrintWindow_Loaded(object sender, RoutedEventArgs e)
		{
			var dataContext = DataContext as PrintWindowVM;
			if (dataContext != null) { dataContext.RequestClose += () => Close(); }
		}

		private void Properties_Click(object sender, RoutedEventArgs e)
		{
			CurrentPrintSettings?.PrintProperties(this);
		}

		private void Scaling_Click(object sender, RoutedEventArgs e)
		{
			// Passes the four scaling controls themselves rather than their current values.
			CurrentPrintSettings?.ScalingClick(MmPerSecond, SecondsPerPage, AspectRatio, FitToPage);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Each range button only sets the matching enum value.
		/// </summary>
		private void RadioButtonPrintCompleteMeasurementChecked(object sender, RoutedEventArgs e)
		{
			// The null check stops an exception when a button is checked before a PrintWindowVM is
			// assigned.
			if (CurrentPrintSettings != null) CurrentPrintSettings.PrintRange = EPrintRange.All;
		}

		private void RadioButtonPrintCurrentScreenChecked(object sender, RoutedEventArgs e)
		{
			if (CurrentPrintSettings != null) CurrentPrintSettings.PrintRange = EPrintRange.CurrentScreen;
		}

		private void RadioPrintAllRegionsChecked(object sender, RoutedEventArgs e)
		{
			if (CurrentPrintSettings != null) CurrentPrintSettings.PrintRange = EPrintRange.AllAvailableRegions;
		}

		private void RadioPrintRegionChecked(object sender, RoutedEventArgs e)
		{
			if (CurrentPrintSettings != null) CurrentPrintSettings.PrintRange = EPrintRange.SelectedRegion;
		}
	}
}
