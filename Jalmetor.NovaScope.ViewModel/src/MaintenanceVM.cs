/*
 * Backs the software maintenance settings page with one always-enabled command, which opens the
 * export-logs dialog through the view manager.
 */
using System.Windows;
using Jalmetor.NovaScope.ViewModel.Dialogs;

namespace Jalmetor.NovaScope.ViewModel
{
	public class MaintenanceVM : ViewModelBase
	{
		public MaintenanceVM(IViewManager viewManager) : base(PageNames.SystemSettingsSoftwareMaintenance, viewManager)
		{
			ExportLogs = new RelayCommandAlways(p => ViewManager.ShowDialog(DialogNames.ExportLogs));
		}

		public RelayCommandAlways ExportLogs { get; private set; }
	}
}
