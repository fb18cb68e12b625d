/*
 * Confirmation dialog for deleting the directory selected in a ViewFiles instance. Its read-only
 * properties re-read ViewFiles.SelectedAllowedDirectory on every get, so they reflect whatever is
 * selected when bound. When nothing is selected they return null or 0. Confirming calls
 * ViewFiles.DeleteDirectory and then closes the dialog with true; declining closes it with false
 * and deletes nothing.
 */
using Jalmetor.NovaScope.ViewModel.Views;

namespace Jalmetor.NovaScope.ViewModel.Dialogs
{
    public sealed class DeleteDirectory : ConfirmationDialogBaseVM
    {
        #region Member variables

        private readonly ViewFiles viewFiles;

        #endregion Member variables

        #region Initialization

        public DeleteDirectory(IViewManager viewManager, ViewFiles viewFiles)
            : base(DialogNames.DeleteDirectory, viewManager)
        {
            this.viewFiles = viewFiles;

            // Replaces the base Yes so the deletion runs first; No is set again with the same
            // behavior the base gives it.
            this.Yes = new RelayCommandAlways(_ => this.DoConfirm());
            this.No = new RelayCommandAlways(_ => this.ViewManager.CloseDialog(false));
        }

        #endregion Initialization

        #region Properties

        public string SelectedDirectoryName
        {
            get
            {
                string rtn = null;

                if (this.viewFiles.SelectedAllowedDirectory != null)
                {
                    rtn = this.viewFiles.SelectedAllowedDirectory.Name;
                }

                return rtn;
            }
        }

        public int MeasurementCount
        {
            get
            {
                int count = 0;

                if (this.viewFiles.SelectedAllowedDirectory != null)
                {
                    count = this.viewFiles.SelectedAllowedDirectory.MeasurementCount;
                }

                return count;
            }
        }

        public int DirectoryCount
        {
            get
            {
                int count = 0;

                if (this.viewFiles.SelectedAllowedDirectory != null)
                {
                    count = this.viewFiles.SelectedAllowedDirectory.DirectoryCount;
                }

                return count;
            }
        }

        public int FileCount
        {
            get
            {
                int count = 0;

                if (this.viewFiles.SelectedAllowedDirectory != null)
                {
                    // A null FileCount becomes -1, so a selected directory whose file count is
                    // unknown can be told apart from the 0 returned when nothing is selected.
                    count = this.viewFiles.SelectedAllowedDirectory.FileCount ?? -1;
                }

                return count;
            }
        }

        #endregion Properties

        #region Methods: private

        private void DoConfirm()
        {
            // Runs before the close, so the true result is only reported after DeleteDirectory
            // returns; if it throws, CloseDialog is not reached.
            this.viewFiles.DeleteDirectory();
            this.ViewManager.CloseDialog(true);
        }

        #endregion Methods: private
    }
}
