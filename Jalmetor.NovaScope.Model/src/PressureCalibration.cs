/*
 * Coordinates a blood-pressure calibration of a measurement from arm-cuff readings, run either
 * manually through StartManual and StopManual or automatically on a background task. The automatic
 * task polls the Status getter every 200 ms; each read advances a state machine that waits for two
 * minutes since the last measurement, for stable pressure and for enough beats after a physiocal
 * before reporting ReadyToStart. It then disables physiocal and cuff switching, requests one or
 * two cuff measurements and receives their values through the cuff's MeasurementFinished event,
 * which writes them into the measurement's PressureCalibrationResult. RestartPhysiocal restores
 * the NIBPM settings afterwards, and Progress merges waiting and measuring progress into one
 * percentage.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface.ArmCuff;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.Model
{
    public class PressureCalibration : IDisposable
    {
        /// <summary>
        /// Beat thresholds of the Status state machine: 5 beats after a physiocal (1 for the CRT
        /// application), 50 beats before the next one, more than 32 beats after physiocal was
        /// enabled.
        /// </summary>
        private const int MinBeatsSincePreviousPhysiocal = 5;
        private const int MinBeatsSincePreviousPhysiocalCRT = 1;
        private const int MinBeatsToNextPhysiocal = 50;
        private const int MinBeatsSincePreviousPhysiocalEnable = 32;
        /// <summary>
        /// Progress added per 200 ms polling step; e.g. 56 steps, about 11 s, take
        /// calibrationProgress from 50 past 55.
        /// </summary>
        private const double ProgressPer200Ms = 0.09047619047619047;
        private readonly object calibrationLock = new();
        /// <summary>
        /// Restarted at construction and at each StartManual and StopManual;
        /// TimeSinceLastMeasurement takes the smaller of this and the cuff's own time.
        /// </summary>
        private readonly Stopwatch lastManualMeasurementEnd = new();
        private readonly Stopwatch stablePressureTimeout;
        private readonly TimeSpan timeBetweenCalibrations = TimeSpan.FromMinutes(2);
        private readonly TimeSpan timeOutStablePressure = TimeSpan.FromMinutes(2);
        private double calibrationProgress;

        private bool disposed;

        private bool isAutomaticActive;

        private bool isManualActive;

        private Measurement? measurement;

        private double measurementProgress;
        /// <summary>
        /// Counts cuff measurements finished in the current automatic run;
        /// ArmCuffMeasurementFinished uses it to choose the first or second reading slot.
        /// </summary>
        private int measurementsDone;
        private EArmCuffStartPressure startPressure;
        private ECalibrationStatus status;

        public PressureCalibration(Measurement? measurement)
        {
            this.measurement = measurement;
            lastManualMeasurementEnd.Restart();
            stablePressureTimeout = new Stopwatch();

            Status = ECalibrationStatus.None;
            RestartStablePressureTimeout();
            if (this.measurement?.Instrument?.ArmCuff is not null)
            {
                this.measurement!.Instrument!.ArmCuff.MeasurementFinished += ArmCuffMeasurementFinished;
            }
            
        }

        public PressureCalibrationResult? Result
        {
            get
            {
                // The result lives in the measurement's properties, so it is null when no
                // measurement was given or after Dispose cleared it.
                return measurement?.Properties.PressureCalibrationResult;
            }
        }

        public bool IsAutomaticActive
        {
            get
            {
                return isAutomaticActive;
            }

            private set
            {
                if (value != isAutomaticActive)
                {
                    isAutomaticActive = value;
                }
            }
        }

        public bool IsManualActive
        {
            get
            {
                return isManualActive;
            }

            private set
            {
                if (value != isManualActive)
                {
                    isManualActive = value;
                }
            }
        }

        public bool IsSingleMeasurement { get; set; }
        public bool OnContraLateralArm { get; set; }

        /// <summary>
        /// Sum of the waiting and measuring parts, truncated; e.g. 75 plus 12.4 shows as 87.
        /// </summary>
        public int Progress => (int)(calibrationProgress + measurementProgress);
        public bool CanStartManual => !IsAutomaticActive && !IsManualActive;
        public bool CanStartAutomatic => measurement?.Instrument?.ArmCuff is not null && measurement.Instrument.ArmCuff.IsConnected && !IsAutomaticActive;
        public bool CanStopAutomatic => measurement?.Instrument?.ArmCuff is not null && measurement.Instrument.ArmCuff.IsConnected && IsAutomaticActive;

        /// <summary>
        /// Requires both averages above zero and physiocal inactive; without a measurement or
        /// instrument the is-false pattern fails, so nothing can be committed.
        /// </summary>
        public bool CanCommit => Result is not null && Result.AverageDIAInMmHg > 0 && Result.AverageSYSInMmHg > 0 && measurement?.Instrument?.Nibpm.PhysiocalActive is false;

        public ECalibrationStatus Status
        {
            get
            {
                // Reading Status advances the state machine, so the polling loops in
                // PerformAutomaticCalibration drive the transitions just by reading it every 200
                // ms.
                switch (status) //all timing measurements are done to see if the target bloodpressure is stable and the physiocal has priority and is rotating therefor no cuff switch can be executed
                {
                    case ECalibrationStatus.Start:
                    case ECalibrationStatus.WaitingBeforeRecalibrate:
                        status = ECalibrationStatus.WaitingBeforeRecalibrate;
                        // Start collapses into WaitingBeforeRecalibrate, which moves on once more
                        // than two minutes passed since the last cuff or manual measurement; e.g.
                        // a cuff reading 30 s ago keeps it waiting about 90 s more, with the
                        // stable-pressure stopwatch restarted if stopped.
                        if (TimeSinceLastMeasurement > timeBetweenCalibrations)
                        {
                            status = ECalibrationStatus.WaitingForStablePressure;
                        }
                        else if (!stablePressureTimeout.IsRunning)
                        {
                            stablePressureTimeout.Restart();
                        }

                        break;

                    case ECalibrationStatus.WaitingForStablePressure:
                        // Proceeds when at least 50 beats remain before the next physiocal, or
                        // after two minutes on the stopwatch; with no measurement the beat test is
                        // false and only the timeout applies.
                        if (measurement?.Instrument?.Nibpm.BeatsToNextPhysiocal >= MinBeatsToNextPhysiocal || stablePressureTimeout.Elapsed > timeOutStablePressure)
                        {
                            stablePressureTimeout.Stop();
                            status = ECalibrationStatus.WaitingForBeatsAfterPhysiocal;
                        }
                        break;

                    case ECalibrationStatus.WaitingForBeatsAfterPhysiocalEnable:
                        // Needs more than 32 beats since physiocal was enabled, then continues
                        // with the wait for beats after the last physiocal.
                        if (measurement?.GetBeatsSinceLastPhysiocalEnable() > MinBeatsSincePreviousPhysiocalEnable)
                        {
                            status = ECalibrationStatus.WaitingForBeatsAfterPhysiocal;
                        }
                        break;

                    case ECalibrationStatus.WaitingForBeatsAfterPhysiocal:
                        // The CRT application needs 1 beat since the previous physiocal, any other
                        // application 5; reaching it makes the calibration ReadyToStart.
                        if (measurement?.Instrument?.Nibpm.BeatsSincePreviousPhysiocal >= (measurement?.ActiveApplication.AppType == EApplication.CRT ? MinBeatsSincePreviousPhysiocalCRT : MinBeatsSincePreviousPhysiocal))
                        {
                            status = ECalibrationStatus.ReadyToStart;
                        }
                        break;
                }

                return status;
            }

            private set
            {
                status = value;
            }
        }

        /// <summary>
        /// Takes the smaller of the cuff's time since its last measurement and the manual
        /// stopwatch; with no measurement or instrument the lifted comparison is false and the
        /// manual stopwatch is used.
        /// </summary>
        private TimeSpan TimeSinceLastMeasurement => measurement?.Instrument?.ArmCuff.TimeSinceLastMeasurement < lastManualMeasurementEnd.Elapsed ? measurement.Instrument.ArmCuff.TimeSinceLastMeasurement : lastManualMeasurementEnd.Elapsed;



        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~PressureCalibration()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        public void StartAutomatic(EArmCuffStartPressure startPressure)
        {
            // The flag is set before the task starts, so a second call cannot start a parallel
            // run; exceptions from the task body surface on that task, not in this caller.
            if (!IsAutomaticActive)
            {
                IsAutomaticActive = true;
                this.startPressure = startPressure;
                Task task = new(PerformAutomaticCalibration);
                task.Start();
            }
        }

        public void StopAutomatic()
        {
            if (measurement?.Instrument == null)
            {
                Logging.Logger.Error("PressureCalibration.StopAutomatic: measurement was null ");
                throw new NullReferenceException("ActiveMeasurement was null");
            }

            if (Result == null)
            {
                Logging.Logger.Error("PressureCalibration.StopAutomatic: result was null ");
                throw new NullReferenceException("result was null");
            }

            // Clearing the flag makes the polling task return at its next check, and its finally
            // block restores physiocal once more.
            IsAutomaticActive = false;
            measurement.Instrument.ArmCuff.Abort();
            RestartPhysiocal();
            Status = ECalibrationStatus.Interrupted;
            Result.Stop();
        }

        public void StartManual()
        {
            if (measurement?.Instrument == null)
            {
                Logging.Logger.Error("PressureCalibration.StartManual: measurement was null ");
                throw new NullReferenceException("ActiveMeasurement was null");
            }

            if (Result == null)
            {
                Logging.Logger.Error("PressureCalibration.StartManual: result was null ");
                throw new NullReferenceException("result was null");
            }

            // The begin marker is added only on the first call of a manual session; every call
            // still disables physiocal and cuff switching and starts a new Result reading.
            if (!IsManualActive)
            {
                _ = measurement.AddUserMarker(LanguageStore.Instance.GetString("GAT.MarkerBraCalBeginManual"), true, markerType: EMarkerType.Autogenerated);
                IsManualActive = true;
            }

            measurement.Instrument.Nibpm.PhysiocalEnabled = false;
            measurement.Instrument.Nibpm.IsCuffSwitchingEnabled = false;
            measurement.IsPressureCalibrationActive = true;
            Result.StartNew(false);
            lastManualMeasurementEnd.Restart();
        }

        public void StopManual()
        {
            if (Result == null)
            {
                Logging.Logger.Error("PressureCalibration.StopManual: result was null ");
                throw new NullReferenceException("result was null");
            }

            // Only an active manual session gets the end marker and Success status; physiocal
            // restore and Result.Stop run in every case.
            if (IsManualActive)
            {
                if (measurement == null)
                {
                    Logging.Logger.Error("PressureCalibration.StopManual: measurement was null ");
                    throw new NullReferenceException("ActiveMeasurement was null");
                }

                _ = measurement.AddUserMarker(LanguageStore.Instance.GetString("GAT.MarkerBraCalEndManual"), true, markerType: EMarkerType.Autogenerated);
                IsManualActive = false;
                Status = ECalibrationStatus.Success;
            }

            RestartPhysiocal();
            Result.Stop();
            lastManualMeasurementEnd.Restart();
        }

        public void RestartPhysiocal()
        {
            if (measurement?.Instrument == null)
            {
                Logging.Logger.Error("PressureCalibration.RestartPhysiocal: measurement was null ");
                throw new NullReferenceException("ActiveMeasurement was null");
            }

            measurement.Instrument.Nibpm.PhysiocalEnabled = measurement.ManualPhysiocalStatus;

            // Physiocal returns to ManualPhysiocalStatus, and cuff switching is re-enabled only
            // when the NIBPM uses neither Cuff1 nor Cuff2; for those two it stays as it is.
            if (measurement.Instrument.Nibpm.CuffUsage is not ECuffUsage.Cuff1 and not ECuffUsage.Cuff2)
            {
                measurement.Instrument.Nibpm.IsCuffSwitchingEnabled = true;
            }

            measurement.IsPressureCalibrationActive = false;
        }

        public void Reset(bool manual = false)
        {
            if (measurement?.Instrument == null)
            {
                Logging.Logger.Error("PressureCalibration.Reset: measurement was null ");
                throw new NullReferenceException("ActiveMeasurement was null");
            }

            measurement.Instrument.ArmCuff.Abort();
            // Clearing IsAutomaticActive ends a running automatic task at its next 200 ms check.
            IsAutomaticActive = false;
            IsManualActive = false;
            calibrationProgress = 0;
            measurementProgress = 0;
            measurementsDone = 0;

            // Start lets the state machine begin waiting on the next Status read; the getter never
            // advances None.
            Status = manual ? ECalibrationStatus.Start : ECalibrationStatus.None;
        }

        public void RestartStablePressureTimeout()
        {
            stablePressureTimeout.Restart();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Unsubscribes only when called through Dispose with an instrument; the error is
                // logged whenever that branch is not taken, including on finalization.
                if (disposing && measurement?.Instrument is not null)
                {
                    measurement.Instrument.ArmCuff.MeasurementFinished -= ArmCuffMeasurementFinished;
                    measurement = null;
                }
                else
                {
                    Logging.Logger.Error(CultureInfo.InvariantCulture, "Measurement: Dispose(false) was called, please call IDisposable.Dispose()!");
                }

                disposed = true;
            }
        }



        private void PerformAutomaticCalibration()
        {

            IsAutomaticActive = true;
            if (Result == null)
            {
                Logging.Logger.Error("PressureCalibration.PerformAutomaticCalibration: Result was null ");
                throw new NullReferenceException("Result was null");
            }


            if (measurement?.Instrument is null)
            {
                Logging.Logger.Error("PressureCalibration.PerformAutomaticCalibration: measurement was null ");
                throw new NullReferenceException("measurement was null");
            }

            // The lock keeps automatic runs from overlapping; if it cannot be taken within the
            // factory timeout, the run is only logged and the flag cleared.
            if (Monitor.TryEnter(calibrationLock, FactorySettings.LockTimeout))
            {
                try
                {
                    Result.Reset(0, 0);
                    measurementsDone = 0;
                    calibrationProgress = 0;
                    measurementProgress = 0;

                    // The first read turns Start into WaitingBeforeRecalibrate, or into
                    // WaitingForStablePressure if two minutes already passed, which skips the
                    // first loop.
                    Status = ECalibrationStatus.Start;

                    while (Status == ECalibrationStatus.WaitingBeforeRecalibrate) // Wait until time since previous measurement is enough
                    {
                        // Fills the first half of the bar by elapsed time; e.g. 60 s since the
                        // last measurement gives 50 * 60000 / 120000 = 25.
                        calibrationProgress = 50 * TimeSinceLastMeasurement.TotalMilliseconds / timeBetweenCalibrations.TotalMilliseconds;
                        Thread.Sleep(200);
                        if (!IsAutomaticActive)
                        {
                            // Early returns still pass through the finally block, which restores
                            // physiocal and releases the lock.
                            return;
                        }
                    }

                    while (Status != ECalibrationStatus.ReadyToStart) // Wait until enough beats after last physiocal
                    {
                        Thread.Sleep(200);
                        calibrationProgress += ProgressPer200Ms;
                        // Past 55 while waiting for beats, progress drops back to 50, so the bar
                        // cycles instead of completing.
                        if (calibrationProgress > 50 + 5)
                        {
                            calibrationProgress = 50;
                        }

                        if (!IsAutomaticActive)
                        {
                            return;
                        }
                    }

                    _ = measurement.AddUserMarker(LanguageStore.Instance.GetString("GAT.MarkerBraCalBeginAuto"), true, markerType: EMarkerType.Autogenerated);
                    measurement.Instrument.Nibpm.PhysiocalEnabled = false;
                    measurement.Instrument.Nibpm.IsCuffSwitchingEnabled = false; // Don't switch arm cuffs during calibration
                    measurement.IsPressureCalibrationActive = true;

                    Result.StartNew(false);
                    // Progress jumps to 55; measurementProgress then adds up to 40 for a single
                    // measurement or up to 20 for each of two, so the bar spans 55 to 95 either
                    // way.
                    calibrationProgress = 50 + 5;

                    // Runs once for a single measurement; otherwise it repeats until two
                    // measurements are done, or stops after the first if the cuff reports an
                    // error.
                    do
                    {
                        measurementProgress = 0;
                        Status = ECalibrationStatus.Running;
                        measurement.Instrument.ArmCuff.RequestArmMeasurement(startPressure);

                        while (measurement.Instrument.ArmCuff.IsMeasuring)
                        {
                            Thread.Sleep(200);
                            if (IsSingleMeasurement)
                            {
                                // For a single measurement the step is doubled and wraps from
                                // above 40 back to 20; for two measurements it wraps from above 20
                                // back to 10.
                                measurementProgress += 0.18095238095238095;
                                if (measurementProgress > 40)
                                {
                                    measurementProgress = 20;
                                }
                            }
                            else
                            {
                                measurementProgress += ProgressPer200Ms;
                                if (measurementProgress > 20)
                                {
                                    measurementProgress = 10;
                                }
                            }

                            if (!IsAutomaticActive)
                            {
                                return;
                            }
                        }

                        // Counted only after the cuff stops measuring, so the finished event of
                        // the first reading must arrive before this increment to be stored as the
                        // first value.
                        measurementsDone++;
                        calibrationProgress = IsSingleMeasurement ? 95 : 75;
                        measurementProgress = 0;
                    }
                    while (!IsSingleMeasurement && (measurementsDone < 2 && !measurement.Instrument.ArmCuff.InError));

                    calibrationProgress = 100;

                    // Success needs both systolic values above zero and no cuff error, and a
                    // failed run clears Result; a single measurement qualifies because its reading
                    // fills both slots.
                    Status = Result is not null && Result.FirstSYSInMmHg > 0 && Result.SecondSYSInMmHg > 0 && !measurement.Instrument.ArmCuff.InError ? ECalibrationStatus.Success : ECalibrationStatus.Failed;
                    if (Status == ECalibrationStatus.Failed)
                    {
                        Result.Reset(0, 0);
                    }
                }
                finally
                {
                    RestartPhysiocal();
                    Monitor.Exit(calibrationLock);
                }
            }
            else
            {
                Logging.Logger.Error(CultureInfo.InvariantCulture, "PressureCalibration: PerformCalibration() failed to obtain lock!");
            }

            IsAutomaticActive = false;
        }

        private void ArmCuffMeasurementFinished(object? sender, EventArgs<ArmCuffPressure> e)
        {
            if (Result == null)
            {
                Logging.Logger.Error("PressureCalibration.ArmCuffMeasurementFinished: Result was null ");
                throw new NullReferenceException("Result was null");
            }

            ArmCuffPressure pressure = e.Value;
            // A measurementsDone of zero stores the first pair, any other count the second; a
            // single measurement copies its reading into both pairs.
            if (measurementsDone == 0)
            {
                Result.FirstSYSInMmHg = pressure.SysInMmHg;
                Result.FirstDIAInMmHg = pressure.DiaInMmHg;
                if (IsSingleMeasurement)
                {
                    Result.SecondSYSInMmHg = pressure.SysInMmHg;
                    Result.SecondDIAInMmHg = pressure.DiaInMmHg;
                }
            }
            else
            {
                Result.SecondSYSInMmHg = pressure.SysInMmHg;
                Result.SecondDIAInMmHg = pressure.DiaInMmHg;
            }
        }
    }
}
