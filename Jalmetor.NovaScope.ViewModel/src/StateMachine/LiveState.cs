using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.ViewModel.Views;

namespace Jalmetor.NovaScope.ViewModel.StateMachine
{
    /// <summary>
    /// Class describing the state where the system is in live measurement.
    /// </summary>
    internal class LiveState : State
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LiveState"/> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        public LiveState(StateMachine stateMachine)
            : base(EApplicationState.Live, stateMachine)
        {
        }

        /// <summary>
        /// Called when this instance enters this state.
        /// </summary>
        public override void OnEntry()
        {
            // Entered both from Idle on request and from Recover when restoring a Live session.
            this.StateMachine.ViewModelManager.ViewMeasurement.DoPrepareMeasurement();
        }

        /// <summary>
        /// Called when this instance exits this state.
        /// </summary>
        public override void OnExit()
        {
            // Every way out of Live stops the measurement.
            this.StateMachine.ViewModelManager.ViewMeasurement.DoStopMeasurement(true);
        }

        /// <summary>
        /// Called at high priority when this instance is the active state.
        /// </summary>
        public override void OnDuringHigh()
        {
            this.StateMachine.ViewModelManager.ViewMeasurement.Update();
            this.StateMachine.ViewModelManager.ModelManager.Update(false);
        }

        /// <summary>
        /// Called at medium priority when this instance is the active state.
        /// </summary>
        public override void OnDuringMedium()
        {
            if (this.StateMachine.ViewModelManager.ViewMeasurement.StopMeasurement)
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
            var viewMeasurement = this.StateMachine.ViewModelManager.ViewMeasurement;
            var activeMeasurement = this.StateMachine.ViewModelManager.ViewMeasurement.ActiveMeasurement;

            // When time is up, the measurement is stopped, loaded for review and the user is told;
            // the load request is handled once Idle is entered.
            if (activeMeasurement != null && activeMeasurement.TimeUp)
            {
                viewMeasurement.RequestStop();
                // Stopped here too; leaving Live calls DoStopMeasurement(true) again in OnExit.
                viewMeasurement.DoStopMeasurement(true);
                viewMeasurement.RequestLoad();

                this.StateMachine.SetState(new IdleState(this.StateMachine));

                // Navigated after SetState so Idle entry does not change the page away from
                // review.
                this.StateMachine.ViewModelManager.ViewManager.NavigateTo(PageNames.GraphPanelReview);
                this.StateMachine.ViewModelManager.ViewManager.ShowInformationWindow(Jalmetor.NovaScope.Settings.LanguageStore.LanguageStore.Instance.GetString("GraphPanelReview.LoadedReviewData", null),
                    Jalmetor.NovaScope.Settings.LanguageStore.LanguageStore.Instance.GetString("GraphPanelReview.LoadedReviewDataReason", null));
            }
        }
    }
}
