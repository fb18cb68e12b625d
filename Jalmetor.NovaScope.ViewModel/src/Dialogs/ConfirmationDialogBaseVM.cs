/*
 * Base view model for yes/no dialogs. The constructor wires Yes to close the dialog with true and
 * No to close it with false. Derived dialogs can replace either command through the protected
 * setters.
 */
using System.Windows.Input;

namespace Jalmetor.NovaScope.ViewModel.Dialogs
{
    public abstract class ConfirmationDialogBaseVM : ViewModelBase
    {
        protected ConfirmationDialogBaseVM(string pageName, IViewManager viewManager)
            : base(pageName, viewManager)
        {
            this.Yes = new RelayCommandAlways(_ => this.ViewManager.CloseDialog(true));
            this.No = new RelayCommandAlways(_ => this.ViewManager.CloseDialog(false));
        }

        public ICommand Yes { get; protected set; }

        public ICommand No { get; protected set; }
    }
}
