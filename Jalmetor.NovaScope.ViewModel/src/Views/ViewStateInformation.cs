/*
 * Saves a snapshot of the application state to a state file and, on the first Idle entry after
 * start-up, reads the previous snapshot back to resume an interrupted Live or Recording
 * measurement. The state machine calls Update on every state entry, on every exit (passing null)
 * and on each medium-priority tick. Update writes nothing until IsChecked is set, and IsChecked is
 * set only by the restore check inside Recover. After that it writes whenever the tracked fields
 * differ from the last written copy, and also on a fixed number of calls. WriteFinalIdleState ends
 * tracking and leaves a plain Idle record behind.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.ViewModel.StateMachine;

namespace Jalmetor.NovaScope.ViewModel.Views
{
    /// <summary>
    /// The view describing the application state of the instrument and a means to restore it.
    /// </summary>
    public sealed class ViewStateInformation : ViewBase
    {
        private readonly GeneralSystemSettings generalSystemSettings;
        private readonly SettingReference<MeasurementSettings> measurementSettingsRef;
        /// <summary>
        /// One object serves two roles: Recover reads the stored values from it, and Update then
        /// overwrites it with live values.
        /// </summary>
        private readonly StateInformation state;

        /// <summary>
        /// Starts true and is cleared only by WriteFinalIdleState. Both Update and Recover do
        /// nothing once it is false.
        /// </summary>
        private bool isTracking;
        /// <summary>
        /// Counts tracked Update calls so that a write is forced periodically. Without this, the
        /// stored DateTime would only change when one of the compared fields changed.
        /// </summary>
        private int updateCount;
        private int writeCount;
        /// <summary>
        /// Copy of the last snapshot written to disk, used only for comparison. Null forces the
        /// next Update to write.
        /// </summary>
        private StateInformation written;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewStateInformation"/> class.
        /// </summary>
        /// <param name="viewModelManager">The view model manager.</param>
        /// <param name="measurementSettingsRef">The setting reference to the measurement settings.</param>
        public ViewStateInformation(ViewModelManager viewModelManager, SettingReference<MeasurementSettings> measurementSettingsRef)
            : base(viewModelManager)
        {
            this.measurementSettingsRef = measurementSettingsRef;
            generalSystemSettings = SettingsManager.Instance.GetSettingOnly<GeneralSystemSettings>("GeneralSystemSettings");
            state = new StateInformation(FactorySettings.Instance.SystemStateFilePath);
            isTracking = true;
        }

        /// <summary>
        /// Must be assigned before Recover runs, because Recover switches states through it. The
        /// StateMachine constructor assigns it before its first SetState.
        /// </summary>
        internal StateMachine.StateMachine StateMachine { get; set; }

        /// <summary>
        /// Set by the first IsRestoreRequired call, whether or not the read succeeds. It is what
        /// allows Update to start writing.
        /// </summary>
        private bool IsChecked { get; set; }

        /// <summary>
        /// Only these four fields are compared. A change in location, identifier, application,
        /// restart flag or time alone waits for the periodic invalidation in Update.
        /// </summary>
        private bool IsInvalidated =>
            this.written == null ||
            this.state.CurrentState != this.written.CurrentState ||
            this.state.HasMeasurement != this.written.HasMeasurement ||
            this.state.IsOpen != this.written.IsOpen ||
            this.state.IsRunning != this.written.IsRunning;

        protected internal override void UpdateUi()
        {
        }

        /// <summary>
        /// The check runs once per instance, and every later call returns false. A failed or empty
        /// read also returns false.
        /// </summary>
        private bool IsRestoreRequired()
        {
            var result = false;

            if (!IsChecked)
            {
                IsChecked = true;

                if (this.state.Read())
                {
                    // Only Live or Recording states are checked against the age limit. Any other
                    // stored state, Review included, makes this return false.
                    if (this.state.CurrentState == EApplicationState.Live || this.state.CurrentState == EApplicationState.Recording)
                    {
                        var regionalSettings = SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings");

                        // Age is truncated to whole seconds. For example, with a limit of 300, a
                        // snapshot 120 s old is restored and one 400 s old is not.
                        var elapsedS = (int)(regionalSettings.CurrentTimeZoneNow - this.state.DateTime).TotalSeconds;
                        // A negative limit accepts a snapshot of any age.
                        if (this.generalSystemSettings.StateRecoveryMaxTimeSec < 0 || elapsedS <= this.generalSystemSettings.StateRecoveryMaxTimeSec)
                        {
                            result = true;
                        }
                        else
                        {
                            Logger.Info(CultureInfo.InvariantCulture, "StateInformation: stored state '{0}' is {1} seconds old, no need to restore (threshold = {2} seconds).",
                                this.state.CurrentState, elapsedS, this.generalSystemSettings.StateRecoveryMaxTimeSec);
                        }
                    }
                    else
                    {
                        Logger.Info(CultureInfo.InvariantCulture, "StateInformation: stored state '{0}' requires no actions.", this.state.CurrentState);
                    }
                }
            }

            return result;
        }

        internal void Invalidate()
        {
            this.written = null;
        }

        /// <summary>
        /// The parameter shadows the field, so this.state always refers to the field. A null state
        /// comes from StateMachine.OnExit.
        /// </summary>
        internal void Update(IState state)
        {
            if (isTracking && IsChecked)
            {
                var regionalSettings = SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings");

                this.state.DateTime = regionalSettings.CurrentTimeZoneNow;
                this.state.CurrentApplicationId = SettingsManager.Instance.ActiveApplication;

                if (state != null && ViewModelManager != null)
                {
                    this.state.CurrentState = state.Id;
                    this.state.HasMeasurement = ViewModelManager.ViewMeasurement.HasActiveMeasurement;

                    // Without an active measurement only the flags are cleared. Location,
                    // identifier and restart flag keep their earlier values.
                    if (this.state.HasMeasurement)
                    {
                        this.state.IsOpen = ViewModelManager.ViewMeasurement.IsOpen;
                        this.state.IsRunning = ViewModelManager.ViewMeasurement.IsRunning;

                        // Refreshes the setting reference so that the directory read next is
                        // current.
                        if (this.measurementSettingsRef.IsChanged)
                        {
                            this.measurementSettingsRef.Update();
                        }

                        this.state.MeasurementLocation = this.measurementSettingsRef.Setting.MeasurementDirectory;
                        this.state.MeasurementIdentifier = ViewModelManager.ViewMeasurement.MeasurementIdentifier;
                        this.state.IsMeasurementRestarted = ViewModelManager.ViewMeasurement.IsMeasurementRestarted;
                    }
                    else
                    {
                        this.state.IsOpen = false;
                        this.state.IsRunning = false;
                    }
                }
                else
                {
                    // Resets to Idle defaults. DateTime and CurrentApplicationId, which were set
                    // just above, are left unchanged.
                    this.state.Initialize();
                }

                // The post-increment makes this true on every eleventh tracked call, counting from
                // zero. The counter goes 0 through 10, then resets and forces a write.
                if (this.updateCount++ == 10)
                {
                    this.updateCount = 0;
                    Invalidate();
                }

                if (IsInvalidated)
                {
                    this.state.Write();
                    // The copy does not carry the file. It exists only for the IsInvalidated
                    // comparison.
                    this.written = new StateInformation(this.state);
                    this.writeCount++;
                }
            }
        }

        internal void Recover()
        {
            if (StateMachine == null)
            {
                Logger.Error("ViewStateInformation.Recover: StateMachine was null");

                return;
            }

            if (ViewModelManager == null)
            {
                Logger.Error("ViewStateInformation.Recover: ViewModelManager was null");

                return;
            }

            // IsRestoreRequired fills this.state from the file, and the switch below reads those
            // stored values.
            if (isTracking && IsRestoreRequired())
            {
                // Integer division gives whole seconds. For example, 4500 ms gives four 1 s
                // sleeps, and anything under 1000 ms gives no wait. The loop stops early once the
                // state machine has left HwDetection. It blocks the calling thread.
                var time = generalSystemSettings.StateRecoveryWaitTimeMsec / 1000;

                while (StateMachine.CurrentState == EApplicationState.HwDetection && time > 0)
                {
                    Thread.Sleep(1000);

                    --time;
                }

                // wait while UI loads otherwise we lose some pages!
                Thread.Sleep(100);

                switch (state.CurrentState)
                {
                    case EApplicationState.Live:
                    case EApplicationState.Recording:
                        {
                            if (state.IsOpen)
                            {
                                // Live measurements of the CRT application are logged and left
                                // unrestored.
                                if (state.CurrentApplicationId == EApplication.CRT)
                                {
                                    Logger.Info(CultureInfo.InvariantCulture, "StateInformation: not restoring Live state because it was CRT: '{0}'", state.MeasurementIdentifier);

                                    return;
                                }
                                else
                                {
                                    Logger.Info(CultureInfo.InvariantCulture, "StateInformation: restoring Live state for '{0}'",
                                        ViewModelManager.ViewMeasurement.AnonymizeIdentifier(state.MeasurementIdentifier));

                                    // switch to selected application
                                    SettingsManager.Instance.SelectApplication(state.CurrentApplicationId);

                                    // switch to selected measurement folder too!
                                    var measurementSettings = new MeasurementSettings(this.measurementSettingsRef.Setting);
                                    // The stored folder replaces the current measurement
                                    // directory, so the restart looks for the measurement where it
                                    // was recorded.
                                    measurementSettings.MeasurementDirectory = state.MeasurementLocation;
                                    this.measurementSettingsRef.Setting = measurementSettings;

                                    // navigate to default Live page
                                    var applicationConfigSettings = SettingsManager.Instance.GetSettingOnly<ApplicationConfigSettings>("ApplicationConfigSettings");

                                    var initialLivePage = applicationConfigSettings.InitialLivePage;
                                    ViewModelManager.ViewManager.NavigateTo(initialLivePage);

                                    // open measurement
                                    ViewModelManager.ViewMeasurement.IsOpen = true;

                                    // All stored values are copied out before SetState below. That
                                    // call exits Idle, and the exit calls Update(null), which
                                    // resets this.state to Idle defaults.
                                    ViewModelManager.ViewMeasurement.MeasurementIdentifier = state.MeasurementIdentifier;
                                    ViewModelManager.ViewMeasurement.IsMeasurementRestarted = state.IsMeasurementRestarted;

                                    // activate measurement
                                    ViewModelManager.ViewMeasurement.RequestRestart(state.MeasurementLocation, state.MeasurementIdentifier, state.IsRunning);

                                    // switch to Live state
                                    this.StateMachine.SetState(new LiveState(this.StateMachine));

                                    // navigate to default Live page
                                    ViewModelManager.ViewManager.NavigateTo(initialLivePage);
                                }
                            }
                            else
                            {
                                // A stored Live or Recording state without an open measurement is
                                // logged only.
                                Logger.Info(CultureInfo.InvariantCulture, "StateInformation: not restoring incomplete Live state for '{0}'",
                                                                        ViewModelManager.ViewMeasurement.AnonymizeIdentifier(state.MeasurementIdentifier));
                            }
                        }

                        break;

                    // Review is never selected by IsRestoreRequired, which returns true only for
                    // Live or Recording.
                    case EApplicationState.Review:
                        {
                            Logger.Info(CultureInfo.InvariantCulture, "StateInformation: restoring Review state for '{0}'",
                                ViewModelManager.ViewMeasurement.AnonymizeIdentifier(state.MeasurementIdentifier));

                            // open folder as measurement
                            var measurementFileName = Path.Combine(state.MeasurementLocation, state.MeasurementIdentifier, "Measurement.xml");

                            // switch to selected application
                            SettingsManager.Instance.SelectApplication(state.CurrentApplicationId);

                            ViewModelManager.ViewMeasurement.IsOpen = true;

                            // The file is expected at location/identifier/Measurement.xml. A null
                            // result ends recovery without a state change.
                            var measurementFile = MeasurementFile.CreateFrom(measurementFileName);
                            if (measurementFile == null)
                            {
                                Logger.Error("ViewStateInformation.Recover: measurementFile was null");

                                return;
                            }

                            ViewModelManager.ViewMeasurement.RequestLoad(measurementFile);

                            // switch to Review state
                            this.StateMachine.SetState(new ReviewState(this.StateMachine));

                            // The review page depends on the application now active after
                            // SelectApplication.
                            if (SettingsManager.Instance.ActiveApplication == EApplication.CRT)
                            {
                                ViewModelManager.ViewManager.NavigateTo(PageNames.CrtReview);

                                return;
                            }

                            ViewModelManager.ViewManager.NavigateTo(PageNames.GraphPanelReview);
                        }

                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Tracking is cleared first, so later Update and Recover calls do nothing. The Idle
        /// defaults are then written unconditionally, so the next start finds nothing to restore.
        /// </summary>
        internal void WriteFinalIdleState()
        {
            isTracking = false;
            this.state.Initialize();
            this.state.Write();
        }
    }
}
