using Jalmetor.NovaScope.ViewModel.Views;

namespace Jalmetor.NovaScope.ViewModel.Dialogs
{
    /// <summary>
    /// Export dialog whose specific step asks the measurement view to export.
    /// </summary>
    public sealed class ExportDataVM : ExportDialogVM
    {
        private readonly ViewMeasurement viewMeasurement;
        public ExportDataVM(IViewManager viewManager, ViewFiles viewFiles, ViewMeasurement viewMeasurement)
            : base(DialogNames.ExportData, viewManager, viewFiles)
        {
            this.viewMeasurement = viewMeasurement;
        }

        /// <summary>
        /// Runs after the base class sets ExportRaw and before it marks the export as requested.
        /// </summary>
        protected override void DoSpecificExport()
        {
            viewMeasurement.RequestExport();
        }
    }
}
