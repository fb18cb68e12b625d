using System.Globalization;

using Jalmetor.NovaScope.Debug;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.ViewModel.Views;

namespace Jalmetor.NovaScope.ViewModel.StateMachine
{
    /// <summary>
    /// Class describing the finite state machine (FSM).
    /// </summary>
    internal class StateMachine
    {
        /// <summary>
        /// Null only while the constructor runs its first SetState; CurrentState dereferences it
        /// without a check.
        /// </summary>
        private IState currentState;

        /// <summary>
        /// Initializes a new instance of the <see cref="StateMachine"/> class.
        /// </summary>
        /// <param name="viewModelManager">The view model manager.</param>
        /// <param name="appStateRef">The setting reference to the application state setting.</param>
        /// <param name="hwStatusRef">The setting reference to the hardware status setting.</param>
        public StateMachine(ViewModelManager viewModelManager,
            SettingReference<ApplicationStateResults> appStateRef, SettingReference<HardwareStatusResults> hwStatusRef)
        {
            this.ViewModelManager = viewModelManager;

            this.AppStateRef = appStateRef;
            this.HwStatusRef = hwStatusRef;

            // Starts at the main menu in Idle; Idle entry at this point may already attempt a
            // recovery, which needs this state machine handed over first.
            this.ViewModelManager.ViewStateInformation.StateMachine = this;
            this.ViewModelManager.ViewManager.NavigateTo(PageNames.MainMenu);
            this.SetState(new IdleState(this));
        }

        internal EApplicationState CurrentState => this.currentState.Id;

        /// <summary>
        /// Gets the view model manager.
        /// </summary>
        internal ViewModelManager ViewModelManager { get; set; }

        /// <summary>
        /// Gets or sets the application state reference.
        /// </summary>
        internal SettingReference<ApplicationStateResults> AppStateRef { get; set; }

        /// <summary>
        /// Gets or sets the hardware status reference.
        /// </summary>
        internal SettingReference<HardwareStatusResults> HwStatusRef { get; set; }

        /// <summary>
        /// Called when this instance enters this state.
        /// </summary>
        public void OnEntry()
        {
            if (this.currentState != null)
            {
                DebugData.Instance.DebugState.CurrentState = this.currentState.GetType().Name;

                this.currentState.OnEntry();

                // Records the new state after entry, so a restored Live or Review is saved once it
                // is active.
                this.ViewModelManager.ViewStateInformation.Update(this.currentState);
            }
        }

        /// <summary>
        /// Called when this instance exits this state.
        /// </summary>
        public void OnExit()
        {
            if (this.currentState != null)
            {
                this.currentState.OnExit();

                // Saves an Idle placeholder between exit and entry; the entry Update replaces it.
                this.ViewModelManager.ViewStateInformation.Update(null);
            }
        }

        /// <summary>
        /// Called at high priority when this instance is the active state.
        /// </summary>
        public void OnDuringHigh()
        {
            if (this.currentState != null)
            {
                this.currentState.OnDuringHigh();
            }

            // shutting down?
            if (this.ViewModelManager.ShutdownRequest)
            {
                this.ViewModelManager.ShutdownRequest = false;
                this.ViewModelManager.ViewManager.ExitApplication(false);
            }

            ExecuteCommands();
        }

        /// <summary>
        /// Called at medium priority when this instance is the active state.
        /// </summary>
        public void OnDuringMedium()
        {
            // testing
            if (DebugData.Instance.DebugState.ResetState)
            {
                this.ViewModelManager.ViewMeasurement.ResetState();
                this.SetState(new IdleState(this));

                DebugData.Instance.DebugState.ResetState = false;
            }

            DebugData.Instance.DebugState.PendingTransition = this.ViewModelManager.ViewMeasurement.StateTransitionRequest.ToString();

            // propagate state machine updates to views
            this.ViewModelManager.ViewStateInformation.Update(this.currentState);
            this.ViewModelManager.ViewHardware.UpdateSystemUptime();

            ViewFiles.RequestReadingKeyFeatures();

            // State logic runs last, after the views are updated for this tick.
            if (this.currentState != null)
            {
                this.currentState.OnDuringMedium();
            }
        }

        /// <summary>
        /// Called at low priority when this instance is the active state.
        /// </summary>
        public void OnDuringLow()
        {
            if (this.currentState != null)
            {
                this.currentState.OnDuringLow();
            }

            ViewModelManager.ViewFiles.CalculateFreeSpace();

            // system uptime counter
            SystemCounters.Instance.Get("UptimeMinutes").Increment();
        }

        /// <summary>
        /// Sets the state.
        /// </summary>
        /// <param name="newState">The new state.</param>
        public void SetState(IState newState)
        {
            // Order matters: the old state exits first, then the new one becomes current, is
            // published to the setting and is entered. Leaving out OnExit would skip stopping a
            // measurement.
            this.OnExit();

            Logger.Info(CultureInfo.InvariantCulture, "StateMachine: {0} -> {1}", this.currentState, newState);
            this.currentState = newState;

            // A new results object is assigned so the reference sees the change; it is updated
            // before OnEntry so the new state is visible during entry.
            var applicationStateResults = new ApplicationStateResults(this.AppStateRef.Setting);
            applicationStateResults.State = this.currentState.Id;
            this.AppStateRef.Setting = applicationStateResults;

            this.OnEntry();
        }

        /// <summary>
        /// Executes the commands.
        /// </summary>
        private void ExecuteCommands()
        {
            this.ViewModelManager.ExecuteCommands();
        }
    }
}
