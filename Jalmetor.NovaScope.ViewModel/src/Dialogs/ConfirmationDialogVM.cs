/*
 * Plain confirmation dialog that keeps the base Yes/No commands and registers under the
 * ConfirmationDialog page name. It only adds a title, message and icon source, all fixed at
 * construction, with private setters and no change notification.
 */
namespace Jalmetor.NovaScope.ViewModel.Dialogs
{
    public sealed class ConfirmationDialogVM : ConfirmationDialogBaseVM
    {
        #region Initialization

        public ConfirmationDialogVM(IViewManager viewManager, string title, string message, string iconSource)
            : base(DialogNames.ConfirmationDialog, viewManager)
        {
            this.Title = title;
            this.Message = message;
            this.IconSource = iconSource;
        }

        #endregion Initialization

        #region Properties

        public string Title { get; private set; }

        public string Message { get; private set; }

        public string IconSource { get; private set; }

        #endregion Properties
    }
}
