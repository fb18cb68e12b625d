/*
 * Export dialog for log files; its only specific step asks ViewFiles to start a log export.
 */
namespace Jalmetor.NovaScope.ViewModel.Dialogs
{
    public sealed class ExportLogsVM : ExportDialogVM
    {
        public ExportLogsVM(IViewManager viewManager, Views.ViewFiles viewFiles)
            : base(DialogNames.ExportLogs, viewManager, viewFiles)
        {

        }

        protected override void DoSpecificExport()
        {
            ViewFiles.RequestExportLogs();
        }
    }
}
