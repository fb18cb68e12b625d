namespace Jalmetor.NovaScope.Model
{
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.HardwareInterface.NIBPM;
    using Jalmetor.NovaScope.Model.Algorithms;
    using System;
    using System.Diagnostics;

    public class FlowCalibration
    {
        private readonly Measurement measurement;
        private readonly INibpm nibpmInstrument;
        private readonly Stopwatch stablePressureTimeout;
        private readonly TimeSpan timeOutStablePressure = TimeSpan.FromMinutes(2);
        private bool physiocalBefore;

        /// <summary>
        /// Initialize the Rfolow calibration down below
        /// </summary>
        /// <param name="measurement"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public FlowCalibration(Measurement measurement)
        {
            this.measurement = measurement ?? throw new ArgumentNullException(nameof(measurement));
            var nibpm = measurement.Instrument?.Nibpm;

            if (nibpm == null)
            {
                throw new ArgumentNullException(nameof(measurement.Instrument));
            }

            this.nibpmInstrument = nibpm;

            this.stablePressureTimeout = new Stopwatch();
            this.RestartStablePressureTimeout();
        }

        /// <summary>
        /// Gets the average cardiac output.  Currently the last value of the average CO and if that isn't availabke NaN
        /// </summary>
        public double AverageCardiacOutput
        {
            get
            {
                if (this.AverageCO?.LargeList.SourceDataCount > 0)
                {
                    var averageCardiacOutput = (double)this.AverageCO!.LargeList.GetSourceValue(this.AverageCO.LargeList.SourceDataCount - 1);
                    if (this.measurement.IsFlowCalibrated)
                    {
                        if (this.measurement.FlowCalibrationFactor != null)
                        {
                            averageCardiacOutput /= this.measurement.FlowCalibrationFactor.Value / 100.0;
                        }
                    }


                    return averageCardiacOutput;
                }

                return double.NaN;
            }
        }

        /// <summary>
        /// Get whether the CalcAveragCo module is presnt or not
        /// </summary>
        public bool CanUseExternalMeasurement => this.CalcAverageCO != null && this.AverageCO != null;

        /// <summary>
        /// Gets whether the system is waiting for the stable pressure.
        /// Whithin a timeout
        /// </summary>
        public bool IsWaitingForStablePressure
        {
            get
            {
                if (this.stablePressureTimeout.Elapsed > this.timeOutStablePressure)
                {
                    if (this.stablePressureTimeout.IsRunning)
                    {
                        this.stablePressureTimeout.Stop();
                    }

                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Get the calcAvergeCo module from the algorithm manager
        /// </summary>
        private CalcAverageCo? CalcAverageCO
        {
            get
            {
                var algorithmManager = this.measurement.AlgorithmManager;

                return algorithmManager?.FindModule(ESignalSourceIdentifier.GenericDevice2) as CalcAverageCo;
            }
        }

        /// <summary>
        /// Get the average CO Algorithms signal from the calculation module
        /// </summary>
        private AlgorithmSignal? AverageCO => this.CalcAverageCO?.Algorithms.Find(signal => signal.SignalIdentifier == ESignalSourceIdentifier.GenericDevice2);

        /// <summary>
        /// Restart the timeout used for waiting for a stable pressure
        /// </summary>
        public void RestartStablePressureTimeout()
        {
            this.stablePressureTimeout.Restart();
        }

        /// <summary>
        /// Measure externally the <see cref="AverageCardiacOutput"/>
        /// </summary>
        public void StartExternalMeasurement()
        {
            this.physiocalBefore = this.nibpmInstrument.PhysiocalEnabled;
            this.nibpmInstrument.PhysiocalEnabled = false;
            this.nibpmInstrument.IsCuffSwitchingEnabled = false;

            this.CalcAverageCO?.Start();

            this.measurement.AddUserMarker(
                message: "FlowCal: begin",
                isNew: true,
                type: EMarkerType.Generated);
        }

        public void StopExternalMeasurement(bool addMarker)
        {
            this.CalcAverageCO?.Stop();

            if (addMarker)
            {
                this.measurement.AddUserMarker(
                    message: "FlowCal: end",
                    isNew: true,
                    type: EMarkerType.Generated);
            }

            if (this.physiocalBefore)
            {
                this.nibpmInstrument.PhysiocalEnabled = this.physiocalBefore;
            }
        }
    }
}
