/*
 * A dialog page registered under the analog I/O calibration dialog name whose only behavior is a
 * Close command that asks the view manager to close the dialog.
 */
using System.Security.AccessControl;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Jalmetor.NovaScope.ViewModel.Dialogs;

namespace Jalmetor.NovaScope.ViewModel.Navigation.Dialog
{
    public sealed class HardwareMaintenanceAnalogIO: NavigationPage
    {
        public HardwareMaintenanceAnalogIO(ViewModelManager viewModelManager):
            base(DialogNames.AnalogIOCalibration, viewModelManager)
        {
            Close = new RelayCommandAlways(_ => { ViewManager.CloseDialog(); });
        }

        public ICommand Close { get; private set; }
    }
}
