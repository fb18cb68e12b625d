using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.ViewModel.Graph;
using Jalmetor.NovaScope.ViewModel.Views;

namespace Jalmetor.NovaScope.ViewModel.StateMachine
{
    /// <summary>
    /// Class describing the state where the system is reviewing a measurement.
    /// </summary>
    internal class ReviewState : State
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReviewState"/> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        public ReviewState(StateMachine stateMachine)
            : base(EApplicationState.Review, stateMachine)
        {
        }

        /// <summary>
        /// Called when this instance enters this state.
        /// </summary>
        public override void OnEntry()
        {
            // Entered from Idle on a load request and from Recover after RequestLoad.
            this.StateMachine.ViewModelManager.ViewMeasurement.DoLoadMeasurement();
        }

        /// <summary>
        /// Called when this instance exits this state.
        /// </summary>
        public override void OnExit()
        {
            // Clears the graph tool before leaving so it is not left active in Idle.
            this.StateMachine.ViewModelManager.ViewMeasurement.GraphContainerData.Tool = EGraphTool.None;
            this.StateMachine.ViewModelManager.ViewMeasurement.DoExitMeasurement();
        }

        /// <summary>
        /// Called at high priority when this instance is the active state.
        /// </summary>
        public override void OnDuringHigh()
        {
            // if printing, don't update
            if (this.StateMachine.ViewModelManager.ViewMeasurement.PrintingModeActive)
            {
                return;
            }

            this.StateMachine.ViewModelManager.ViewMeasurement.Update();
            this.StateMachine.ViewModelManager.ModelManager.Update(false);
        }

        /// <summary>
        /// Called at medium priority when this instance is the active state.
        /// </summary>
        public override void OnDuringMedium()
        {
            // Exit is checked before the UI update, so the last tick does not redraw.
            if (this.StateMachine.ViewModelManager.ViewMeasurement.ExitReview)
            {
                this.StateMachine.SetState(new IdleState(this.StateMachine));
            }
            else
            {
                this.StateMachine.ViewModelManager.ViewMeasurement.GraphContainerData.UpdateUI();
            }
        }

        /// <summary>
        /// Called at low priority when this instance is the active state.
        /// </summary>
        public override void OnDuringLow()
        {
        }
    }
}
