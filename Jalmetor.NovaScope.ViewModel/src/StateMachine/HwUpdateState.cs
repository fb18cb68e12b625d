using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.ViewModel.StateMachine
{
    /// <summary>
    /// Class describing the state where the software updates the hardware firmware.
    /// </summary>
    internal class HwUpdateState : State
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HwUpdateState"/> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        public HwUpdateState(StateMachine stateMachine)
            : base(EApplicationState.HwUpdating, stateMachine)
        {
        }

        /// <summary>
        /// Called when this instance enters this state.
        /// </summary>
        public override void OnEntry()
        {
            // no-op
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
            // no-op
        }

        /// <summary>
        /// Called at medium priority when this instance is the active state.
        /// </summary>
        public override void OnDuringMedium()
        {
            // Polled every medium tick until the driver leaves the Update state.
            DoHardwareUpdate();
        }

        /// <summary>
        /// Called at low priority when this instance is the active state.
        /// </summary>
        public override void OnDuringLow()
        {
            // no-op
        }

        private void DoHardwareUpdate()
        {
            // While the driver still reports Update, nothing is done and the state stays.
            if (this.StateMachine.ViewModelManager.HwManager.CommunicateState != ECommunicateState.Updating)
            {
                if (this.StateMachine.ViewModelManager.HwManager.CommunicateState == ECommunicateState.Error)
                {
                    // force user to accept the new firmware or restart (require power-cycle)
                    var hardwareStatusResults = new HardwareStatusResults(this.StateMachine.HwStatusRef.Setting);
                    // After an update error the user must confirm before Idle can be entered.
                    hardwareStatusResults.ConfirmationRequired = true;

                    // Replaces the setting only when the flag was not already set, so it is not
                    // reassigned each tick.
                    if (hardwareStatusResults.ConfirmationRequired != this.StateMachine.HwStatusRef.Setting.ConfirmationRequired)
                    {
                        this.StateMachine.HwStatusRef.Setting = hardwareStatusResults;
                    }
                }

                // Leaves for Idle only after user acceptance, whether the update ended with an
                // error or not.
                if (this.StateMachine.ViewModelManager.ViewHardware.AcceptHardware)
                {
                    this.StateMachine.SetState(new IdleState(this.StateMachine));
                    this.StateMachine.ViewModelManager.ViewManager.NavigateTo(PageNames.MainMenu);
                }
            }

            // else, keep polling the HwManager until the update has finished
        }
    }
}
