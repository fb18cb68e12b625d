using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.ViewModel.Views;

namespace Jalmetor.NovaScope.ViewModel.StateMachine
{
    /// <summary>
    /// Class describing the state where the system is ready to do something.
    /// </summary>
    internal class IdleState : State
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IdleState"/> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        public IdleState(StateMachine stateMachine)
            : base(EApplicationState.Idle, stateMachine)
        {
        }

        /// <summary>
        /// Called when this instance enters this state.
        /// </summary>
        public override void OnEntry()
        {
            // check if we need to restore Live/Review (crash or forced restart)
            this.StateMachine.ViewModelManager.ViewStateInformation?.Recover();
        }

        /// <summary>
        /// Called when this instance exits this state.
        /// </summary>
        public override void OnExit()
        {
            // no-op
        }

        /// <summary>
        /// Called at high priority when this instance is the active state.
        /// </summary>
        public override void OnDuringHigh()
        {
            this.StateMachine.ViewModelManager.ModelManager.Update(false);
        }

        /// <summary>
        /// Called at medium priority when this instance is the active state.
        /// </summary>
        public override void OnDuringMedium()
        {
            var viewMeasurement = this.StateMachine.ViewModelManager.ViewMeasurement;

            // Prepare takes priority; both requests can be set but only Live is entered.
            if (viewMeasurement.PrepareMeasurement)
            {
                this.StateMachine.SetState(new LiveState(this.StateMachine));
            }
            else if (viewMeasurement.LoadMeasurement)
            {
                this.StateMachine.SetState(new ReviewState(this.StateMachine));
            }
        }

        /// <summary>
        /// Called at low priority when this instance is the active state.
        /// </summary>
        public override void OnDuringLow()
        {
            // no-op
        }
    }
}
