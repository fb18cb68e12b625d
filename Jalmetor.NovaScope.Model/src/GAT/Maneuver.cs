/*
 * Runs one configured test maneuver as a series of steps on a background thread. Proceed starts
 * the thread. Every 200 ms the thread copies new airway-pressure samples into a rolling buffer and
 * calls DoManeuver, which hands the active step to a small handler. Each handler is a state
 * machine driven by the shared stepState, the step stopwatch and IsWaitingForProceed. Handlers end
 * a step through GoToNextStep, which resets that shared state, records a marker and an executed
 * step, and raises StepChanged. Going past the last step calls Abort, which stops the loop and
 * resets to step 0. The UI calls Proceed to end a waiting step and reads progress through
 * TimeRemaining and the pressure properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.HardwareInterface.ArmCuff;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.Algorithms;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.LanguageStore;
using static System.Globalization.CultureInfo;

namespace Jalmetor.NovaScope.Model.GAT
{
    /// <summary>
    /// The loop thread and UI callers (Proceed, Abort, IsBraCalPopupOpen) read and write the same
    /// fields, such as stepState, IsWaitingForProceed and the active step number, with no locking
    /// in this class.
    /// </summary>
    public class Maneuver
    {
        /// <summary>
        /// Feedback stage 1 waits for the airway pressure to drop below this value before it looks
        /// for the threshold crossing in stage 2.
        /// </summary>
        private const double PressureLowThreshold = 5;
        /// <summary>
        /// Once the buffer holds more than this many points, the oldest 500 are dropped; for
        /// example 1003 points become 503.
        /// </summary>
        private const int MaxLengthPressureList = 1000;

        private readonly SettingReference<GATSettings> gatSettingsRef;
        private readonly SettingReference<GeneralSystemSettings> systemSettingsRef;
        /// <summary>
        /// Points are appended by BufferAirwayPressures on every loop pass; AirwayPressureValue and
        /// GripForceValue read the Y of the newest point.
        /// </summary>
        private readonly List<Point> airwayPressureList = [];
        /// <summary>
        /// Offsets from the start of the step stopwatch, in ascending order. DoArmCuffMeasuring
        /// consumes them from the front, one per loop pass.
        /// </summary>
        private readonly List<TimeSpan> armCuffMeasureMoments = [];
        /// <summary>
        /// Target period of one loop pass in milliseconds; DoThread sleeps for whatever part of it
        /// the pass did not use.
        /// </summary>
        private readonly int interval = 200;
        /// <summary>
        /// Times the active step. The step handlers restart, reset or stop it, and TimeRemaining
        /// measures against it.
        /// </summary>
        private readonly Stopwatch stepStopWatch = new();
        private int activeStepNr;
        /// <summary>
        /// Holds the signal list picked by the feedback and grip-force steps, after its
        /// LastSampleAverageCount has been set to 5.
        /// </summary>
        private ILargeListDouble airwayPressureLargeList;
        private Thread gatThread;

        private bool isAborted;
        private bool isBraCalPopupOpen;
        private bool isRunning;
        private bool isWaitingForProceed;

        /// <summary>
        /// Read position in the airway-pressure signal list, moved forward by each
        /// BufferAirwayPressures call so samples are not copied twice.
        /// </summary>
        private int lastLargeListIndexInPressureList;
        /// <summary>
        /// Makes sure the missing-signal error is logged only once for each instance.
        /// </summary>
        private bool missingArmCuffLogged;
        /// <summary>
        /// Sub-state inside the active step's handler. GoToNextStep and Abort reset it to 0, so
        /// every step starts at its case 0.
        /// </summary>
        private int stepState;
        /// <summary>
        /// For steps with duration details, this tells whether DoStepTimeControlled has already
        /// started the stopwatch for the current step.
        /// </summary>
        private bool timeStepRestarted;

        public Maneuver()
        {
            this.ActiveStepNr = 0;
            this.PreviousStepNr = 0;
        }

        /// <summary>
        /// Subscribes to the measurement's running changes, then calls Abort. Because IsRunning is
        /// still false here, Abort records nothing; it only resets the step state, stops the arm
        /// cuff, raises StepChanged for step 0 and sets the airway signal module.
        /// </summary>
        public Maneuver(SettingReference<GATSettings> gatSettingsRef, EGATManeuver name,
            SettingReference<GeneralSystemSettings> systemSettingsRef, Measurement activeMeasurement) : this()
        {
            this.gatSettingsRef = gatSettingsRef;
            this.Name = name;
            this.systemSettingsRef = systemSettingsRef;
            this.ActiveMeasurement = activeMeasurement;

            this.ActiveMeasurement.IsRunningChangedEvent += this.ActiveMeasurement_IsRunningChangedEvent;
            this.Abort();
        }

        public EGATManeuver Name { get; }

        /// <summary>
        /// The setter acts only when the value changes. Turning it on clears both abort flags, and
        /// DoThread keeps looping only while it is true.
        /// </summary>
        public bool IsRunning
        {
            get => this.isRunning;
            private set
            {
                if (this.isRunning != value)
                {
                    this.isRunning = value;
                    if (this.isRunning)
                    {
                        this.IsAborted = false;
                        this.IsAbortedByUser = false;
                    }

                    this.OnPropertyChanged?.Invoke(this, new EventArgs<string>("IsRunning"));
                }
            }
        }

        /// <summary>
        /// Unlike IsRunning, this raises OnPropertyChanged on every set, even when the value is the
        /// same.
        /// </summary>
        public bool IsAborted
        {
            get => this.isAborted;
            private set
            {
                this.isAborted = value;
                this.OnPropertyChanged?.Invoke(this, new EventArgs<string>("IsAborted"));
            }
        }

        public bool IsAbortedByUser { get; private set; }

        public bool IsWaitingForProceed
        {
            get => this.isWaitingForProceed;

            private set
            {
                this.isWaitingForProceed = value;
                this.OnPropertyChanged?.Invoke(this, new EventArgs<string>("IsWaitingForProceed"));
            }
        }

        /// <summary>
        /// Public so the UI can report the calibration popup. DoStepTimeControlled does not advance
        /// while it is open, and ManageCalcPAirwaySignal turns the computed signal off while it is
        /// open.
        /// </summary>
        public bool IsBraCalPopupOpen
        {
            get => this.isBraCalPopupOpen;
            set
            {
                this.isBraCalPopupOpen = value;
                // Closing the calibration popup during a Valsalva feedback step asks the cuff for
                // pressure readings again.
                if (this.Name == EGATManeuver.Valsalva && value == false)
                {
                    // Reading ActiveStep here can move the step number past a calibration step
                    // that needs no work.
                    if (this.ActiveStep.StepType == EGATManeuverStepType.PressureFeedback ||
                        this.ActiveStep.StepType == EGATManeuverStepType.PressureFeedbackRest)
                    {
                        this.ArmCuff?.RequestOnlyPressureMeasurement();
                    }
                }
            }
        }

        public bool IsArmCuffMeasuring => this.ArmCuff?.IsMeasuring ?? false;

        /// <summary>
        /// The settings are looked up again on each read. A new, empty ManeuverSettings is returned
        /// when there is no settings reference or no entry for this maneuver name.
        /// </summary>
        public ManeuverSettings Settings =>
            this.gatSettingsRef == null
                ? new ManeuverSettings()
                : this.gatSettingsRef.Setting.ManeuverSettingsList.FirstOrDefault(ms => ms.ManeuverName == this.Name) ??
                  new ManeuverSettings();

        /// <summary>
        /// Returns a new copy of the list on each read, so Steps.Count is the number of configured
        /// steps and changing the list here has no effect on the settings.
        /// </summary>
        public List<ManeuverStepSettings> Steps => this.Settings.StepSettingsList.ToList();

        public int PreviousStepNr { get; private set; }

        public ManeuverStepSettings ActiveStep
        {
            // Reading this property has a side effect. When the current step is
            // StepCalibratePressure and the measurement is already calibrated, or calibration is not
            // enabled, ActiveStepNr is advanced past it and the following step is returned.
            get
            {
                if (0 <= this.ActiveStepNr && this.ActiveStepNr < this.Settings.StepSettingsList.Count &&
                    this.Settings.StepSettingsList[this.ActiveStepNr].StepName == EGATStepName.StepCalibratePressure)
                {
                    // A null ActiveMeasurement counts as calibration not enabled, so the step is
                    // skipped then too. Only one step is skipped; a second calibration step right
                    // after it would be returned.
                    if (this.ActiveMeasurement?.IsPressureCalibrated == true ||
                        this.ActiveMeasurement?.IsCalibrateEnabled != true)
                    {
                        this.ActiveStepNr++;
                    }
                }

                // An index outside the list, such as the one reached after the last step, gives a
                // new default ManeuverStepSettings rather than null.
                if (0 <= this.ActiveStepNr && this.ActiveStepNr < this.Settings.StepSettingsList.Count)
                {
                    return this.Settings.StepSettingsList[this.ActiveStepNr];
                }

                return new ManeuverStepSettings();
            }
        }

        /// <summary>
        /// Uses the same calibration-skip rule as ActiveStep but changes no state. It returns null
        /// when there is no following step.
        /// </summary>
        public ManeuverStepSettings NextStep
        {
            get
            {
                ManeuverStepSettings nextStep = null;
                var nextStepNr = this.ActiveStepNr + 1;
                if (0 <= nextStepNr && nextStepNr < this.Settings.StepSettingsList.Count &&
                    this.Settings.StepSettingsList[nextStepNr].StepName == EGATStepName.StepCalibratePressure)
                {
                    if (this.ActiveMeasurement?.IsPressureCalibrated == true ||
                        this.ActiveMeasurement?.IsCalibrateEnabled != true)
                    {
                        nextStepNr++;
                    }
                }

                if (0 <= nextStepNr && nextStepNr < this.Settings.StepSettingsList.Count)
                {
                    nextStep = this.Settings.StepSettingsList[nextStepNr];
                }

                return nextStep;
            }
        }

        /// <summary>
        /// Clamped at zero. For example, with a 30 s step, 12 s elapsed gives 18 s and 35 s elapsed
        /// gives 0.
        /// </summary>
        public TimeSpan TimeRemaining
        {
            get
            {
                var toGo = this.Duration - this.stepStopWatch.Elapsed;
                return toGo > TimeSpan.Zero ? toGo : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// For example, 18 s left of 30 s gives 60. Steps without duration details have a Duration
        /// of zero and give 0 here, which avoids dividing by zero.
        /// </summary>
        public int TimeRemainingPerc =>
            this.Duration.TotalMilliseconds == 0.0
                ? 0
                : (int)(100.0 * this.TimeRemaining.TotalMilliseconds / this.Duration.TotalMilliseconds);

        public Measurement ActiveMeasurement { get; }

        /// <summary>
        /// NaN while the buffer is empty. Every comparison with NaN is false, so the feedback
        /// stages cannot move on before real samples arrive.
        /// </summary>
        public double AirwayPressureValue =>
            this.airwayPressureList.Count > 0
                ? this.airwayPressureList[this.airwayPressureList.Count - 1].Y
                : double.NaN;

        public double GripForceValue =>
            this.airwayPressureList.Count > 0 ? this.airwayPressureList[this.airwayPressureList.Count - 1].Y : double.NaN;

        /// <summary>
        /// The max-grip step sets this to 100 on entry and raises it to any larger reading during
        /// the step.
        /// </summary>
        public double MaxGripPressure { get; private set; }

        private int ActiveStepNr
        {
            get => this.activeStepNr;
            set
            {
                if (this.activeStepNr != value)
                {
                    // Moving to Steps.Count, one past the last step, leaves PreviousStepNr
                    // unchanged, so it still names the last real step.
                    if (value != this.Steps.Count)
                    {
                        if (this.activeStepNr == 0 || value > 0)
                        // Always and only keep START (-1) and ACTIVE1 (0) to enable to present the ACTIVE1 text again (not no text at all!) when NEXT is clicked at the START step.
                        {
                            this.PreviousStepNr = this.activeStepNr;
                        }
                    }

                    this.activeStepNr = value;
                    // Reading ActiveStep here can skip a calibration step, which runs this setter
                    // once more. The flag is cleared on whichever step ends up active.
                    this.ActiveStep.MustDisplaySecondaryInstructions = false;
                }
            }
        }

        /// <summary>
        /// False when there is no arm cuff, so a missing cuff never holds a step open.
        /// </summary>
        private bool ArmCuffBusy => this.ArmCuff?.IsMeasuring ?? false;

        private IArmCuff ArmCuff => this.ActiveMeasurement?.Instrument?.ArmCuff;

        /// <summary>
        /// Zero for steps whose details carry no duration. DoManeuver then skips time control, and
        /// TimeRemainingPerc gives 0.
        /// </summary>
        private TimeSpan Duration =>
            this.ActiveStep.StepDetails is IDurationDetails duration
                ? duration.Duration.Value
                : default;

        /// <summary>
        /// Both events start with an empty handler, so they can be invoked without a null check.
        /// </summary>
        public event EventHandler<EventArgs<ManeuverStepSettings>> StepChanged =
            (_, _) => { };

        public event EventHandler<EventArgs<string>> OnPropertyChanged = (_, _) => { };

        /// <summary>
        /// Does two jobs. While running, it only clears IsWaitingForProceed, and the waiting step
        /// handler sees that on its next loop pass and moves on. While stopped, it starts the
        /// maneuver.
        /// </summary>
        public void Proceed()
        {
            this.IsWaitingForProceed = false;
            if (this.IsRunning == false)
            {
                if (this.systemSettingsRef == null)
                {
                    Logger.Error($"{nameof(Maneuver)}.{nameof(this.Proceed)}: systemSettingsRef is null");
                }
                else
                {
                    // Refreshes the system settings before the run, so later steps read current
                    // values such as the arm-cuff start pressure.
                    this.systemSettingsRef.Update();
                }

                this.IsRunning = true;
                this.StartThread();
                // Records the start entry as step 1. StartThread has just added the
                // executed-maneuver entry that RecordStep appends it to.
                var executedManeuver = this.RecordStep($"{this.ShortName}1: Start", $"{this.ShortName}1: Start", this.ActiveStep.StepType);
                if (executedManeuver != null)
                {
                    // The maneuver's begin time is taken from the timestamp of the start step
                    // recorded just above.
                    executedManeuver.BeginTime = executedManeuver.ExecutedManeuverSteps.Last().TimeInTicks;
                }

                // Moves from index 0 to the first real step. Because the index is now above 0,
                // GoToNextStep records and announces that step.
                this.GoToNextStep();
            }
        }

        /// <summary>
        /// Records an end step only when a run is in progress. The state reset below runs every
        /// time, so Abort also works as a reset when nothing is running.
        /// </summary>
        public void Abort(bool byUser = false)
        {
            if (this.IsRunning && this.ActiveMeasurement != null)
            {
                this.IsAborted = true;
                this.IsAbortedByUser = byUser;

                // The step number is counted from 1; at index 2 the label is the short name
                // followed by "3: User abort" or "3: Protocol done".
                var label = $"{this.ShortName}{this.ActiveStepNr + 1}: {(byUser ? "User abort" : "Protocol done")}";
                var executedManeuver = this.RecordStep(label, label, EGATManeuverStepType.UserControlled);
                if (executedManeuver != null)
                {
                    executedManeuver.EndTime = executedManeuver.ExecutedManeuverSteps.Last().TimeInTicks;
                }
            }

            // DoThread leaves its loop after the current pass once this is false.
            this.IsRunning = false;
            this.ArmCuff?.Abort();

            this.ActiveStepNr = 0;
            this.stepState = 0;
            this.timeStepRestarted = false;
            this.IsWaitingForProceed = false;
            // Physiocal is switched on only when the step-0 details allow it and the measurement's
            // manual physiocal status is also set.
            if (this.ActiveMeasurement?.Instrument != null)
            {
                this.ActiveMeasurement.Instrument.Nibpm.PhysiocalEnabled =
                    (this.ActiveStep.StepDetails?.IsPhysiocalEnabled ?? false) &&
                    this.ActiveMeasurement.ManualPhysiocalStatus;
            }

            this.StepChanged.Invoke(this, new EventArgs<ManeuverStepSettings>(this.ActiveStep));

            // Updated here as well because the loop, which normally does this on each pass, stops
            // once IsRunning is false.
            this.ManageCalcPAirwaySignal();
        }

        /// <summary>
        /// Called by the loop thread on each pass. Both the time control and the type handler below
        /// can end the step through GoToNextStep.
        /// </summary>
        public void DoManeuver()
        {
            if (this.ActiveMeasurement == null)
            {
                return;
            }

            // The computed airway signal is set before any step work, so it follows the step that
            // was active at the start of this pass.
            this.ManageCalcPAirwaySignal();
            //Do General step behaviour
            if (this.ActiveStep.StepDetails is IDurationDetails &&
                this.ActiveStep.StepType != EGATManeuverStepType.PressureFeedback)
            {
                // ActiveStep is read again for the switch below. If the time control just moved to
                // the next step, that step's handler also runs in this same pass. A step with
                // duration details and a handled type gets both, and they share the stopwatch and
                // IsWaitingForProceed.
                this.DoStepTimeControlled();
            }

            //Do Specific step behaviour
            switch (this.ActiveStep.StepType)
            {
                // Step types not listed here get no handling beyond the time control above.
                case EGATManeuverStepType.UserControlled:
                    this.DoStepUserControlled();
                    break;
                case EGATManeuverStepType.CalibratePressure:
                    this.DoCalibratePressure();
                    break;
                case EGATManeuverStepType.ArmCuffMeasuring:
                    this.DoArmCuffMeasuring();
                    break;
                case EGATManeuverStepType.PressureFeedback:
                    this.DoStepFeedback();
                    break;
                case EGATManeuverStepType.PressureFeedbackRest:
                    this.DoStepFeedbackRest();
                    break;
                case EGATManeuverStepType.DeepBreathing:
                    this.DoStepDeepBreathing();
                    break;
                case EGATManeuverStepType.MaxGripForce:
                    this.DoStepMaxGripForce();
                    break;
                case EGATManeuverStepType.ControlledGripForce:
                    this.DoStepControlledGripForce();
                    break;
            }
        }

        public override string ToString() => $"Maneuver: {this.Name}";

        /// <summary>
        /// Builds a new thread when there is none, or when the old one is neither running nor
        /// sleeping or waiting. The Background bit is masked out because background threads carry
        /// it in ThreadState. A new executed-maneuver entry is added only when a new thread is
        /// built.
        /// </summary>
        private void StartThread()
        {
            if (this.gatThread == null || ((this.gatThread.ThreadState & ~System.Threading.ThreadState.Background) != System.Threading.ThreadState.Running &&  (this.gatThread.ThreadState & ~System.Threading.ThreadState.Background) != System.Threading.ThreadState.WaitSleepJoin))
            {
                this.gatThread = new Thread(this.DoThread);
                this.gatThread.IsBackground = true;
                this.gatThread.Name = "ManeuverThread";
                // The thread object already exists at this point, but it is never started when
                // there is no measurement.
                if (this.ActiveMeasurement == null)
                {
                    Logger.Error($"{nameof(Maneuver)}.StartGat: {nameof(this.ActiveMeasurement)} was null");
                    throw new NullReferenceException($"{nameof(this.ActiveMeasurement)} was null");
                }

                if (this.ActiveMeasurement.AllExecutedManeuvers == null)
                {
                    this.ActiveMeasurement.AllExecutedManeuvers = new AllExecutedManeuvers();
                }

                // Idle and StabilizeAndCalibrate get no ExecutedManeuver entry.
                if (this.Name != EGATManeuver.Idle && this.Name != EGATManeuver.StabilizeAndCalibrate)
                {
                    // RecordStep finds this entry later as the last executed maneuver with this
                    // name.
                    this.ActiveMeasurement.AllExecutedManeuvers?.ExecutedManeuvers.Add(new ExecutedManeuver
                    {
                        Name = this.Name, ExecutedManeuverSteps = new List<ExecutedManeuverStep>()
                    });
                }

                this.gatThread.Start();
            }
            else if ((this.gatThread.ThreadState & ~System.Threading.ThreadState.Background) != System.Threading.ThreadState.Running &&
                     (this.gatThread.ThreadState & ~System.Threading.ThreadState.Background) != System.Threading.ThreadState.WaitSleepJoin)
            {
                this.gatThread.Start();
            }
        }

        /// <summary>
        /// Runs until IsRunning turns false. Each pass buffers new pressure samples first, so the
        /// step handlers see current values.
        /// </summary>
        private void DoThread()
        {
            var stopWatch = new Stopwatch();
            while (this.IsRunning)
            {
                stopWatch.Restart();
                this.BufferAirwayPressures();
                this.DoManeuver();

                var execTimeMs = (int)stopWatch.ElapsedMilliseconds;
                var sleepTime = this.interval - execTimeMs;
                // For example, a 60 ms pass sleeps 140 ms. A 1200 ms pass gives -1000, which is
                // below 10, and 1200 is above 1000, so the overrun is logged.
                if (sleepTime < 10 && execTimeMs > 5 * this.interval)
                {
                    Logger.Info(InvariantCulture,
                        "GATManeuver thread: loop took longer than expected! interval: {0}ms, loop took: {1}ms",
                        this.interval, execTimeMs);
                }

                // Thread.Sleep treats -1 as infinite and throws on other negative values, so the
                // sleep is held to at least 1 ms.
                Thread.Sleep(Math.Max(1, sleepTime));
            }
        }

        private void ManageCalcPAirwaySignal()
        {
            // Nothing happens when the algorithm manager has no module for the GAT source, or when
            // that module is not a CalcPAirway.
            if (this.ActiveMeasurement?.AlgorithmManager?.FindModule(ESignalSourceIdentifier.GAT) is
                CalcPAirway calcPAirway)
            {
                // The computed airway pressure signal is on only in Valsalva feedback steps while
                // the calibration popup is closed. This is re-evaluated on every loop pass and on
                // Abort.
                calcPAirway.EnableSignal = this.Name == EGATManeuver.Valsalva && !this.IsBraCalPopupOpen &&
                                           (this.ActiveStep.StepType == EGATManeuverStepType.PressureFeedback ||
                                            this.ActiveStep.StepType == EGATManeuverStepType.PressureFeedbackRest);
            }
        }

        /// <summary>
        /// On the first pass of a step it starts the stopwatch and sets the waiting flag. On later
        /// passes it advances once the duration has passed with the popup closed and the cuff idle.
        /// It also advances as soon as Proceed has cleared the waiting flag.
        /// </summary>
        private void DoStepTimeControlled()
        {
            if (this.timeStepRestarted)
            {
                // For example, a 10 s step whose cuff is still measuring at 10 s stays until the
                // cuff finishes, unless Proceed is called first.
                if ((this.stepStopWatch.Elapsed >= this.Duration && !this.IsBraCalPopupOpen && !this.ArmCuffBusy) ||
                    this.IsWaitingForProceed == false)
                {
                    this.GoToNextStep();
                }
            }
            else
            {
                this.stepStopWatch.Restart();
                this.IsWaitingForProceed = true;
                this.timeStepRestarted = true;
            }
        }

        /// <summary>
        /// The stopwatch is stopped, so TimeRemaining stops changing. Only Proceed, by clearing the
        /// waiting flag, ends this step.
        /// </summary>
        private void DoStepUserControlled()
        {
            switch (this.stepState)
            {
                case 0:
                    this.stepStopWatch.Stop();
                    this.IsWaitingForProceed = true;
                    this.stepState++;
                    break;
                default:
                    if (!this.IsWaitingForProceed)
                    {
                        this.GoToNextStep();
                    }

                    break;
            }
        }

        /// <summary>
        /// An already calibrated measurement moves on right away. Otherwise the step waits until
        /// either Proceed is called or the measurement reports calibrated on a later pass.
        /// </summary>
        private void DoCalibratePressure()
        {
            if (this.ActiveMeasurement == null)
            {
                Logger.Error($"{nameof(Maneuver)}.{nameof(this.DoCalibratePressure)}: {nameof(this.ActiveMeasurement)} was null");
                throw new NullReferenceException($"{nameof(this.ActiveMeasurement)} was null");
            }

            switch (this.stepState)
            {
                case 0:
                    if (this.ActiveMeasurement.IsPressureCalibrated)
                    {
                        this.GoToNextStep();
                    }
                    else
                    {
                        this.stepStopWatch.Stop();
                        this.IsWaitingForProceed = true;
                        this.stepState++;
                    }

                    break;
                default:
                    if (!this.IsWaitingForProceed || this.ActiveMeasurement.IsPressureCalibrated)
                    {
                        this.GoToNextStep();
                    }

                    break;
            }
        }

        /// <summary>
        /// The first pass plans the cuff request times and refreshes the system settings. Later
        /// passes send each planned request once its time has been reached.
        /// </summary>
        private void DoArmCuffMeasuring()
        {
            if (this.ActiveMeasurement == null)
            {
                Logger.Error($"{nameof(Maneuver)}.{nameof(this.DoArmCuffMeasuring)}: {nameof(this.ActiveMeasurement)} was null");
                throw new NullReferenceException($"{nameof(this.ActiveMeasurement)} was null");
            }

            switch (this.stepState)
            {
                case 0:
                    this.stepStopWatch.Restart();
                    this.IsWaitingForProceed = true;
                    this.DetermineArmCuffMeasurements();
                    this.systemSettingsRef?.Update();
                    this.stepState++;
                    break;
                default:
                    // At most one request is sent per pass, so moments that are already due go out
                    // on consecutive passes about 200 ms apart.
                    if (this.ArmCuff != null && this.armCuffMeasureMoments.Count > 0 &&
                        this.stepStopWatch.Elapsed >= this.armCuffMeasureMoments[0])
                    {
                        if (this.systemSettingsRef == null)
                        {
                            Logger.Error($"{nameof(Maneuver)}.{nameof(this.DoArmCuffMeasuring)}: {nameof(this.systemSettingsRef)} was null");
                            throw new NullReferenceException($"{nameof(this.systemSettingsRef)} was null");
                        }
                        // The start pressure comes from the system settings refreshed in case 0.
                        this.ArmCuff.RequestArmMeasurement(this.systemSettingsRef.Setting.ArmCuffStartPressure);
                        this.ActiveMeasurement.AddArmCuffMarker(true);
                        this.armCuffMeasureMoments.RemoveAt(0);
                    }

                    // The step ends once its duration has passed and the cuff is idle, or when
                    // Proceed is called. Planned moments not yet reached stay in the list until
                    // the next cuff step clears it.
                    if ((this.stepStopWatch.Elapsed >= this.Duration && !this.ArmCuffBusy) ||
                        this.IsWaitingForProceed == false)
                    {
                        this.GoToNextStep();
                    }

                    break;
            }
        }

        /// <summary>
        /// Leaves the list empty unless the step details enable the arm cuff with a positive
        /// interval.
        /// </summary>
        private void DetermineArmCuffMeasurements()
        {
            this.armCuffMeasureMoments.Clear();

            if (this.ActiveStep.StepDetails is ArmCuffStepDetails {ArmCuffEnable: true} details &&
                details.ArmCuffInterval != null)
            {
                if (details.ArmCuffInterval.Value.TotalSeconds > 0)
                {
                    var duration = (int)this.Duration.TotalSeconds;
                    var intervalInSeconds = (int)details.ArmCuffInterval.Value.TotalSeconds;
                    // Integer arithmetic throughout. A 300 s step with a 60 s interval gives 1 +
                    // (300 - 45) / 60 = 5. A 30 s step with the same interval gives 1 + (-15 / 60)
                    // = 1, because C# division truncates toward zero.
                    var total = 1 + ((duration - (intervalInSeconds * 3 / 4)) / intervalInSeconds);
                    if (details.ArmCuffCount.IsUsed)
                    {
                        // When a count is configured, it can only lower the number of
                        // measurements, never raise it.
                        total = Math.Min(total, details.ArmCuffCount.Value);
                    }

                    var startOffset = new TimeSpan(details.ArmCuffInterval.Value.Ticks / 2);
                    TimeSpan armCuffInterval = details.ArmCuffInterval.Value.Duration();
                    // The first request comes half an interval after the start, or the series is
                    // placed so the last request falls half an interval before the end. For 300 s,
                    // 60 s and 5 requests: 300 + 30 - 300 = 30, giving 30, 90, 150, 210 and 270 s.
                    // With the count capped at 2: 210 and 270 s.
                    var measureMoment = this.ActiveStep.ArmCuffStartAtBegin
                        ? startOffset
                        : this.Duration + startOffset - new TimeSpan(total * armCuffInterval.Ticks);
                    while (total > 0)
                    {
                        this.armCuffMeasureMoments.Add(measureMoment);
                        total--;
                        measureMoment += armCuffInterval;
                    }
                }
            }
        }

        /// <summary>
        /// Stages: 0 sets up the cuff and signal; 1 waits for low pressure; 2 waits for the
        /// threshold crossing, marks it and restarts the stopwatch; 3 waits for the pressure to
        /// fall below the threshold; any later state advances. Time control is skipped for this
        /// step type, so the duration alone never ends it.
        /// </summary>
        private void DoStepFeedback()
        {
            if (this.ActiveMeasurement == null)
            {
                Logger.Error($"{nameof(Maneuver)}.{nameof(this.DoArmCuffMeasuring)}: {nameof(this.ActiveMeasurement)} was null");
                throw new NullReferenceException($"{nameof(this.ActiveMeasurement)} was null");
            }
            if (this.ActiveStep.StepDetails is PressureFeedbackStepDetails details)
            {
                switch (this.stepState)
                {
                    case 0:
                        // Reset stops the stopwatch at zero, so TimeRemaining shows the full
                        // duration until the crossing in stage 2 starts it.
                        this.stepStopWatch.Reset();
                        if (this.ArmCuff != null)
                        {
                            this.ArmCuff.RequestOnlyPressureMeasurement();
                            try
                            {
                                // Matches only when the signal exists and also exposes a non-null
                                // large list.
                                if (this.ActiveMeasurement.AirwayPressureSignal is { AsILargeListDouble: { } largeListDouble })
                                {
                                    this.airwayPressureLargeList = largeListDouble;
                                    this.airwayPressureLargeList.LastSampleAverageCount = 5;
                                }
                                else
                                {
                                    // Caught just below and logged; stepState still advances, so
                                    // the step goes on without the selected list.
                                    throw new NullReferenceException($"{nameof(Maneuver)}.DoStepFeedBack: LargeListDoubleWasNull");
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("GAT, maneuver: " + ex.Message);
                            }
                        }
                        else
                        {
                            Logger.Error("GAT, maneuver: Arm cuff not set");
                        }

                        this.stepState++;

                        break;
                    case 1:
                        // NaN from an empty buffer fails this test, so the step stays here until
                        // samples arrive.
                        if (this.AirwayPressureValue < PressureLowThreshold)
                        // To ensure co-init transition period, this low pressure level must be present...
                        {
                            this.stepState++;
                        }

                        break;
                    case 2:
                        // Crossing the configured threshold marks the start. The marker time is
                        // copied onto the last step of the most recent Valsalva executed maneuver,
                        // if there is one.
                        if (this.AirwayPressureValue > details.PressureThreshold.Value)
                        {
                            // The marker text joins the localized short maneuver name with the
                            // localized start-exhale text. The returned time is stored as ticks
                            // below.
                            var timeInTicks =
                                this.ActiveMeasurement.AddUserMarker(
                                    $"{LanguageStore.Instance.GetString("ShortManeuverName." + this.Name.ToString())}" +
                                    ": '" + LanguageStore.Instance.GetString("GAT.StartValsalvaExhale") + "'",
                                    true,
                                    EMarkerType.Recording, double.NaN);
                            // The marker time replaces the timestamp of the newest step of the
                            // most recent Valsalva entry, which is the step recorded when this
                            // step became active.
                            var lastValsalvaManeuver = this.ActiveMeasurement.AllExecutedManeuvers?.ExecutedManeuvers
                                .LastOrDefault(em => em.Name == EGATManeuver.Valsalva);
                            var lastValsalvaStep = lastValsalvaManeuver?.ExecutedManeuverSteps.LastOrDefault();
                            if (lastValsalvaStep != null)
                            {
                                lastValsalvaStep.TimeInTicks = (long)timeInTicks;
                            }

                            this.stepStopWatch.Restart();
                            this.stepState++;
                        }

                        break;

                    case 3:
                        // Because the stopwatch was restarted at the crossing, TimeRemaining in
                        // this stage counts from the start of the exhale.
                        if (this.AirwayPressureValue < details.PressureThreshold.Value)
                        // To ensure co-init transition period, this low pressure level must be present...
                        {
                            this.stepStopWatch.Restart();
                            this.stepState++;
                        }

                        // For example, with a 15 s duration and pressure held above the threshold
                        // for 16 s, the secondary instructions flag is set. It stays set until the
                        // next step change clears it.
                        if (this.TimeRemaining.TotalSeconds <= 0)
                        {
                            this.ActiveStep.MustDisplaySecondaryInstructions = true;
                            break;
                        }

                        break;
                    // Reached on the pass after the pressure fell, so the step ends about one loop
                    // period after the drop.
                    default:
                        this.GoToNextStep();
                        break;
                }
            }
        }

        /// <summary>
        /// Asks the cuff for pressure readings once on entry. Leaving this step is left to the time
        /// control in DoManeuver or to Abort.
        /// </summary>
        private void DoStepFeedbackRest()
        {
            if (this.stepState == 0)
            {
                this.ArmCuff?.RequestOnlyPressureMeasurement();
                this.stepState++;
            }
        }

        /// <summary>
        /// Switches physiocal off on every pass; GoToNextStep sets it again from the next step's
        /// details.
        /// </summary>
        private void DoStepDeepBreathing()
        {
            if (this.ActiveMeasurement?.Instrument == null)
            {
                Logger.Error($"{nameof(Maneuver)}.{nameof(this.DoStepDeepBreathing)}: {nameof(this.ActiveMeasurement)} was null");
                throw new NullReferenceException($"{nameof(this.ActiveMeasurement)} was null");
            }
            this.ActiveMeasurement.Instrument.Nibpm.PhysiocalEnabled = false;
        }

        private void DoStepMaxGripForce()
        {
            if (this.ActiveMeasurement == null)
            {
                Logger.Error($"{nameof(Maneuver)}.{nameof(this.DoStepMaxGripForce)}: {nameof(this.ActiveMeasurement)} was null");
                throw new NullReferenceException($"{nameof(this.ActiveMeasurement)} was null");
            }
            if (this.ActiveStep.StepDetails is GripForceStepDetails details)
            {
                switch (this.stepState)
                {
                    case 0:
                        this.stepStopWatch.Reset();
                        // Starts at 100, so readings at or below 100 never replace it.
                        this.MaxGripPressure = 100;
                        if (this.ArmCuff != null)
                        {
                            this.ArmCuff.RequestOnlyPressureMeasurement();
                            // Unlike the feedback step, this exception is not caught here and
                            // propagates out of DoManeuver into the loop.
                            this.airwayPressureLargeList = this.ActiveMeasurement.GripForceSignal?.AsILargeListDouble ??
                                                           throw new NullReferenceException($"{nameof(Maneuver)}.{nameof(this.DoStepMaxGripForce)}: LargeListDoubleWasNull");
                            this.airwayPressureLargeList.LastSampleAverageCount = 5;
                        }
                        else
                        {
                            Logger.Error("GAT, maneuver: Arm cuff not set");
                        }

                        this.stepState++;
                        break;
                    case 1:
                        Logger.Info("DoStepMaxGripForce" + this.GripForceValue.ToString() + " " +
                                    this.MaxGripPressure.ToString());
                        // NaN from an empty buffer compares false, so it leaves the maximum
                        // unchanged.
                        if (this.GripForceValue > this.MaxGripPressure)
                        {
                            this.MaxGripPressure = this.GripForceValue;
                            Logger.Info("fixed");
                        }

                        if (this.stepStopWatch.Elapsed >= this.Duration)
                        {
                            this.stepState++;
                        }

                        break;
                    default:
                        this.GoToNextStep();
                        break;
                }
            }
        }

        /// <summary>
        /// Works like the max-grip step without tracking a maximum. It also switches physiocal off
        /// on entry, guarded against a missing NIBP module.
        /// </summary>
        private void DoStepControlledGripForce()
        {
            if (this.ActiveMeasurement == null)
            {
                Logger.Error($"{nameof(Maneuver)}.{nameof(this.DoStepControlledGripForce)}: {nameof(this.ActiveMeasurement)} was null");
                throw new NullReferenceException($"{nameof(this.ActiveMeasurement)} was null");
            }
            if (this.ActiveStep.StepDetails is GripForceStepDetails details)
            {
                switch (this.stepState)
                {
                    case 0:
                        this.stepStopWatch.Reset();
                        var instrument = this.ActiveMeasurement.Instrument;
                        if (instrument?.Nibpm != null)
                        {
                            this.ActiveMeasurement.Instrument.Nibpm.PhysiocalEnabled = false;
                        }
                        if (this.ArmCuff != null)
                        {
                            this.ArmCuff.RequestOnlyPressureMeasurement();
                            this.airwayPressureLargeList = this.ActiveMeasurement.GripForceSignal?.AsILargeListDouble ??
                                                           throw new NullReferenceException($"{nameof(Maneuver)}.{nameof(this.DoStepControlledGripForce)}: LargeListDoubleWasNull");
                            this.airwayPressureLargeList.LastSampleAverageCount = 5;
                        }
                        else
                        {
                            Logger.Error("GAT, maneuver: Arm cuff not set");
                        }

                        this.stepState++;
                        break;
                    case 1:
                        if (this.stepStopWatch.Elapsed >= this.Duration)
                        {
                            this.stepState++;
                        }
                        break;

                    default:
                        this.GoToNextStep();
                        break;
                }
            }
        }

        private void GoToNextStep()
        {
            // Goes through the ActiveStepNr setter, and PreviousStepNr is updated there.
            this.ActiveStepNr++;
            this.stepState = 0;
            this.timeStepRestarted = false;
            this.IsWaitingForProceed = false;

            // With 4 steps, moving from index 3 to 4 calls Abort, which records the protocol end
            // and resets to index 0. The record block below is then skipped because the index is
            // 0.
            if (this.ActiveStepNr >= this.Steps.Count && this.ActiveStepNr != 0)
            {
                this.Abort();
            }

            // Sets physiocal for the step now active: on only when its details allow it and the
            // manual physiocal status is set.
            if (this.ActiveMeasurement?.Instrument != null)
            {
                this.ActiveMeasurement.Instrument.Nibpm.PhysiocalEnabled =
                    (this.ActiveStep.StepDetails?.IsPhysiocalEnabled ?? false) && this.ActiveMeasurement.ManualPhysiocalStatus;
            }

            if (this.ActiveStepNr > 0) // Avoid call the first time the GAT is started
            {
                // Record first and announce second, so StepChanged listeners find the step already
                // logged in the executed maneuver.
                this.RecordActiveStep();
                this.StepChanged.Invoke(this, new EventArgs<ManeuverStepSettings>(this.ActiveStep));
            }
        }

        /// <summary>
        /// Looked up in the language store on every read, so it follows the current language.
        /// </summary>
        private string ShortName => LanguageStore.Instance.GetString("ShortManeuverName." + this.Name);

        /// <summary>
        /// Records the step that has just become active: a marker "&lt;short name&gt;&lt;step&gt;: '&lt;instructions&gt;'",
        /// steps counted from 1 (the start), and an executed step named after it, with the value its description
        /// shows (massage side, table angle, drug, breath cycle in ms).
        /// </summary>
        private void RecordActiveStep()
        {
            var step = this.ActiveStep;
            var key = $"{this.ShortName}{this.ActiveStepNr + 1}";
            // The value fills the localized step text. For example, inhale 4000 and exhale 6000
            // give "10000"; step types not listed get an empty string.
            var value = step.StepDetails switch
            {
                SinusMassageStepDetails massage => LanguageStore.Instance.GetString("ESide." + massage.Side),
                TiltTableStepDetails tilt => tilt.TableAngle.Value.ToString(InvariantCulture),
                DrugAdministrationStepDetails drug => drug.DrugName,
                DeepBreathingStepDetails breathing => (breathing.InhaleTime.Value + breathing.ExhaleTime.Value).ToString(InvariantCulture),
                _ => string.Empty
            };

            // The executed step gets the localized step text, while the marker shows the
            // configured instructions; both are prefixed with the short name and step number.
            this.RecordStep(
                LanguageStore.Instance.GetFormattedString("GAT.MarkerText", key, $"'{LanguageStore.Instance.GetFormattedString("GAT." + step.StepName, value)}'"),
                LanguageStore.Instance.GetFormattedString("GAT.MarkerText", key, $"'{step.Instructions}'"),
                step.StepType,
                value);
        }

        /// <summary>
        /// Adds a recording marker and, to this maneuver's executed maneuver, a step at the marker's time.
        /// </summary>
        private ExecutedManeuver RecordStep(string description, string markerLabel, EGATManeuverStepType stepType, string value = "")
        {
            if (this.ActiveMeasurement == null)
            {
                return null;
            }

            // When adding the marker gives NaN, the time base's current time is used, so the step
            // still gets a timestamp.
            var time = this.ActiveMeasurement.AddUserMarker(markerLabel, true, EMarkerType.Recording);
            if (double.IsNaN(time))
            {
                time = this.ActiveMeasurement.TimeBase.ActualTime;
            }

            // Steps go to the newest entry with this maneuver name. StartThread creates none for
            // Idle and StabilizeAndCalibrate, so for them only the marker is added unless such an
            // entry already exists.
            var executedManeuver = this.ActiveMeasurement.AllExecutedManeuvers?.ExecutedManeuvers.LastOrDefault(em => em.Name == this.Name);
            executedManeuver?.ExecutedManeuverSteps.Add(new ExecutedManeuverStep
            {
                Description = description,
                StepType = stepType,
                TimeInTicks = (long)time,
                ValueUsedForStepDescription = value
            });

            // Null when there is no measurement or no matching entry. The callers check for that
            // before setting begin or end times.
            return executedManeuver;
        }

        private void BufferAirwayPressures()
        {
            // Logged once per instance, then skipped silently on later passes.
            if (this.ActiveMeasurement?.AirwayPressureSignal == null)
            {
                if (!this.missingArmCuffLogged)
                {
                    Logger.Error($"{nameof(Maneuver)}: ActiveMeasurement or ArmCuffPressureSignal return null");
                    this.missingArmCuffLogged = true;
                }
            }
            else
            {
                var signalListPointsList = (this.ActiveMeasurement.AirwayPressureSignal.AsILargeListDouble ??
                                           throw new NullReferenceException(
                                               $"{nameof(Maneuver)}.{nameof(this.BufferAirwayPressures)}: LargeListDoubleWasNull"))
                    .GetLastSamplePoints(this.lastLargeListIndexInPressureList, out var samplesNotReturned);
                this.airwayPressureList.AddRange(signalListPointsList);

                // The read position moves by samplesNotReturned when it is positive, otherwise by
                // the number of points returned. For example, 12 points returned with 0 not
                // returned moves it forward by 12.
                this.lastLargeListIndexInPressureList += samplesNotReturned > 0
                    ? samplesNotReturned
                    : signalListPointsList.Count;

                //These pressure values have already been used
                if (this.airwayPressureList.Count > MaxLengthPressureList)
                {
                    // The oldest half of the limit is dropped at once, so trimming happens every
                    // few seconds rather than on each new point.
                    this.airwayPressureList.RemoveRange(0, 500);
                }
            }
        }

        /// <summary>
        /// Forwards the measurement's running change as a property change named "isRunning".
        /// </summary>
        private void ActiveMeasurement_IsRunningChangedEvent(object? sender, EventArgs e) =>
            this.OnPropertyChanged.Invoke(this, new EventArgs<string>("isRunning"));
    }
}
