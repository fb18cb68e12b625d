/*
 * Export dialog for setting profiles; when the base class runs an export, its only specific step
 * asks ViewFiles to export the profiles.
 */
using Jalmetor.NovaScope.ViewModel.Views;

namespace Jalmetor.NovaScope.ViewModel.Dialogs
{
    public sealed class ExportSettingProfilesVM : ExportDialogVM
    {
        public ExportSettingProfilesVM(IViewManager viewManager, ViewFiles viewFiles)
            : base(DialogNames.ExportSettingProfiles, viewManager, viewFiles)
        {


        }

        protected override void DoSpecificExport()
        {
            ViewFiles.RequestExportSettingProfiles();
        }
    }
}
