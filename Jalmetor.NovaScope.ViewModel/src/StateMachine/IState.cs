/*
 * Contract for a state: an Id naming the application state it stands for, entry and exit hooks,
 * and three during-hooks named high, medium and low.
 */
using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.ViewModel.StateMachine
{
    internal interface IState
    {
        #region Properties
        EApplicationState Id { get; }
        #endregion Properties

        #region Methods
        public void OnEntry();
        public void OnExit();
        public void OnDuringHigh();
        public void OnDuringMedium();
        public void OnDuringLow();
        #endregion Methods
    }
}
