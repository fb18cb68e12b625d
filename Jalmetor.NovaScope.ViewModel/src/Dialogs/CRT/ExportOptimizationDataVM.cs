/*
 * Adds nothing to ViewModelBase: its constructor only passes the caller's page name and view
 * manager on to the base class.
 */
using System.Runtime.CompilerServices;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Crt;
using Jalmetor.NovaScope.ViewModel.Navigation;

namespace Jalmetor.NovaScope.ViewModel.Dialogs.CRT
{
    public class ExportOptimizationDataVM : ViewModelBase
    {
        #region Constructor
        public ExportOptimizationDataVM(string pageName, IViewManager viewManager) : base(pageName, viewManager)
        {

        }

        #endregion Constructor
    }
}
