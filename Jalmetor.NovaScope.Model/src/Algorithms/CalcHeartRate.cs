/*
 * Builds one heart-rate trace from whichever ECG, arterial-pressure or SpO2 heart-rate input is
 * usable, plus two companion traces that record the source and the input signal identifier behind
 * each sample. On each calculation pass, SelectSignal picks a source, either by strict priority or
 * by a rule that avoids needless switching, depending on a system setting. When the source
 * changes, SelectSignal replaces the input buffer held in DataIn, and CopySamples then drains that
 * buffer into the three output signals. InitializeAlgorithms must create the output signals before
 * ModuleMeasurementActions attaches them to storage and fills the source table. lastValidTimestamp
 * and previousSource carry over between passes so that output timestamps never go backwards when
 * the source switches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Model.Algorithms
{
    public sealed class CalcHeartRate : CalcModule
    {
        /// <summary>
        /// Gets its four entries in ModuleMeasurementActions; until then IsAvailable reports every
        /// source as unavailable.
        /// </summary>
        private readonly Dictionary<EHeartRateSource, HeartRateSource> sources = new Dictionary<EHeartRateSource, HeartRateSource>();

        /// <summary>
        /// Fixed at construction and used only to find the signal behind the AP entry of the source
        /// table.
        /// </summary>
        private readonly ESignalIdentifier inputSignalIdAp;
        private HeartRateSource hrInput;
        /// <summary>
        /// Rebuilt on every source switch and the only buffer CopySamples reads.
        /// </summary>
        private SafeDataBuffer hrInputDataBuffer;
        private HeartRateSignal hrOutput;
        private AlgorithmSignal hrOutputSource;
        private AlgorithmSignal hrOutputSourceSignalId;
        /// <summary>
        /// X of the last sample written to the output. Later samples with a smaller X are dropped,
        /// and closing a trace moves this value forward.
        /// </summary>
        private double lastValidTimestamp;

        /// <summary>
        /// Compared with the current source to detect the switch to None, so the closing NaN sample
        /// is written only once per switch.
        /// </summary>
        private EHeartRateSource previousSource;
        private int previousSourceSignalId;

        public CalcHeartRate(AlgorithmManager algorithmManager)
            : base(algorithmManager, ESignalSourceIdentifier.HeartRate)
        {
            // Select modelflow or beat-by-beat input
            inputSignalIdAp = GeneralSystemSettings.CalcHrUseHrModelflow
                ? ESignalIdentifier.HrMF
                : ESignalIdentifier.HrAP;
            Logger.Info(CultureInfo.InvariantCulture, $"CalcHeartRate: AP input signal = 0x{(int)inputSignalIdAp:x2} ({inputSignalIdAp.ToString()})");
        }

        public AlgorithmSignal HrSource
        {
            get
            {
                if (hrOutputSource == null)
                {
                    // Until InitializeAlgorithms creates the signal, the measurement's existing
                    // HrSource signal is used. The result is null if that signal is missing
                    // or is not an AlgorithmSignal.
                    return Measurement.Signals.FirstOrDefault(s => s.SignalIdentifier == ESignalIdentifier.HrSource) as AlgorithmSignal;
                }
                return hrOutputSource;
            }
        }

        /// <summary>
        /// Same fallback as HrSource, applied to the signal-identifier trace.
        /// </summary>
        public AlgorithmSignal HrSourceSignalId
        {
            get
            {
                if (hrOutputSourceSignalId == null)
                {
                    return Measurement.Signals.FirstOrDefault(s => s.SignalIdentifier == ESignalIdentifier.HrSourceSignal) as AlgorithmSignal;
                }
                return hrOutputSourceSignalId;
            }
        }

        /// <summary>
        /// Returns true for every identifier, so no license gates this module.
        /// </summary>
        public override bool CheckLicense(ESignalIdentifier signalIdentifier)
        {
            return true;
        }

        protected override void InitializeAlgorithms()
        {
            // The guard stops repeated initialization from adding the three output signals a
            // second time.
            if (Algorithms.Count == 0)
            {
                hrOutput = new HeartRateSignal(this);
                hrOutputSource = new AlgorithmSignal(this, ESignalIdentifier.HrSource);
                hrOutputSourceSignalId = new AlgorithmSignal(this, ESignalIdentifier.HrSourceSignal);

                Algorithms.Add(hrOutput);
                Algorithms.Add(hrOutputSource);
                Algorithms.Add(hrOutputSourceSignalId);
            }
        }

        protected override void ModuleMeasurementActions()
        {
            var instrument = this.Measurement.Instrument;
            var signals = Measurement.Signals;

            // HrSource and HrSourceSignalId can also resolve through the measurement's signals, so
            // these checks cover both the created signals and the fallback.
            if (hrOutput == null)
            {
                Logger.Error("CalcHeartRate:ModuleMeasurementActions: hrOutput was null");
                throw new NullReferenceException("CalcHeartRate:ModuleMeasurementActions: hrOutput was null");
            }

            if (HrSource == null)
            {
                Logger.Error("CalcHeartRate:ModuleMeasurementActions: HrSource was null");
                throw new NullReferenceException("CalcHeartRate:ModuleMeasurementActions: HrSource was null");
            }

            if (HrSourceSignalId == null)
            {
                Logger.Error("CalcHeartRate:ModuleMeasurementActions: HrSourceSignalId was null");
                throw new NullReferenceException("CalcHeartRate:ModuleMeasurementActions: HrSourceSignalId was null");
            }

            #region Initialize heart rate sources

            // The None entry has no device and no signal, so IsAvailable(None) is false and
            // selecting None gives a buffer over null.
            sources.Add(EHeartRateSource.None, new HeartRateSource(null, null));
            // A missing instrument leaves the device null and the source unavailable.
            // FirstOrDefault gives null when the measurement has no matching signal.
            sources.Add(EHeartRateSource.Ecg, new HeartRateSource(instrument?.Ecg, signals.FirstOrDefault(s => s.SignalIdentifier == ESignalIdentifier.EcgHR)));
            sources.Add(EHeartRateSource.AP, new HeartRateSource(instrument?.Nibpm, signals.FirstOrDefault(s => s.SignalIdentifier == inputSignalIdAp)));
            sources.Add(EHeartRateSource.SpO2, new HeartRateSource(instrument?.SpO2, signals.FirstOrDefault(s => s.SignalIdentifier == ESignalIdentifier.SpO2HR)));

            #endregion Initialize heart rate sources

            // The heart-rate trace gets its own container, and the file name is derived from the
            // class name.
            var outputContainer = new LargeListContainer(DataFileName.Create(Measurement.MeasurementStorageDirectory, EDataType.Algorithm, EAxis.AxisX, GetType().Name))
                                      {
                                          TimeConverter = new TimeConverter()
                                      };

            hrOutput.Initialize(outputContainer);

            var outputContainerSrc = new LargeListContainer(DataFileName.Create(Measurement.MeasurementStorageDirectory, EDataType.Algorithm, EAxis.AxisX, GetType().Name + "_src"))
                                         {
                                             TimeConverter = new TimeConverter()
                                         };

            // The source trace and the signal-identifier trace share the "_src" container.
            HrSource.Initialize(outputContainerSrc);
            HrSourceSignalId.Initialize(outputContainerSrc);

            Measurement.AddAlgorithmSignals(outputContainer, hrOutput);
            Measurement.AddAlgorithmSignals(outputContainerSrc, HrSource, HrSourceSignalId);
        }

        protected override void CalculateModule(CancellationToken ct, bool calcAllSamples)
        {
            // Selection runs first, so copying reads from the buffer of the source chosen in the
            // same pass.
            SelectSignal();
            CopySamples(calcAllSamples);
        }

        #region Utility methods

        private static bool IsDeviceAvailable(IHwDeviceFunctionality device)
        {
            // The property pattern is false for a null device.
            var res = device is { IsAvailable: true };
            if (res)
            {
                var statusList = device.StatusList;
                // An available device also needs a status list that has a last status.
                res = statusList != null && statusList.LastStatus != null;
            }

            return res;
        }

        private bool IsHeartRateAvailable(Signal signal)
        {
            switch (signal?.AsILargeListDouble?.GetLastSamplePoint())
            {
                // Needs a last point with X at least 0 and a rate of at least 1. For example,
                // (12.5, 0) fails, and a null signal or list gives null and falls to default.
                case { X: >= 0, Y: >= 1 }:
                    return true;

                default:
                    return false;
            }
        }

        private bool IsAvailable(EHeartRateSource source)
        {
            if (sources.Count == 0)
            {
                return false;
            }

            // Both the device and the latest signal sample must pass.
            bool res = IsDeviceAvailable(sources[source].Device);

            res = res && IsHeartRateAvailable(sources[source].Signal);

            return res;
        }

        #endregion Utility methods

        private void CopySamples(bool calcAllSamples)
        {
            // Nothing is copied until SelectSignal has chosen a source at least once.
            if (hrInput == null)
            {
                return;
            }

            var inputBuffer = hrInputDataBuffer;

            if (inputBuffer == null)
            {
                return;
            }

            var outputSignal = hrOutput;
            var outputSource = hrOutputSource;
            var outputSourceSignalId = hrOutputSourceSignalId;

            if (outputSignal == null || outputSource == null || outputSourceSignalId == null)
            {
                return;
            }

            // on a transition to the 'none' source, close the previous trace with an invalid sample
            if (outputSignal.CurrentSource == EHeartRateSource.None && previousSource != EHeartRateSource.None)
            {
                // For example, if the last valid sample was at 5000, the NaN gap marker goes at
                // 6000. The source traces then record None and the identifier of the None entry,
                // which is Undefined.
                lastValidTimestamp += 1000;
                previousSource = outputSignal.CurrentSource;

                var p = new Point(lastValidTimestamp, double.NaN);
                outputSignal.EnqueueSample(p);

                var s0 = new Point(lastValidTimestamp, (int) outputSignal.CurrentSource);
                var si0 = new Point(lastValidTimestamp, (int) outputSignal.CurrentSourceSignalId);
                outputSource.EnqueueSample(s0);
                outputSourceSignalId.EnqueueSample(si0);
            }

            int samplesCopied = 0;

            // At most MaxCalcPerInterrupt samples are copied per pass, unless calcAllSamples asks
            // for the whole buffer.
            while (inputBuffer.BufferSize > 0 && (samplesCopied < MaxCalcPerInterrupt || calcAllSamples))
            {
                // A sample dropped below for being out of order is still removed from the buffer,
                // but it does not count toward the limit.
                var p = inputBuffer.DequeueSample();

                // ensure timestamp of source(i) is always larger than timestamp of source(i-1)
                if (p.X < lastValidTimestamp)
                {
                    // out-of-order sample compared to prev. source(i-1)
                    continue;
                }

                // Copy heart rate samples to output buffer
                outputSignal.EnqueueSample(p);

                // Also copy heart rate source and signal identifier to output buffer
                var source = new Point(p.X, (int) outputSignal.CurrentSource);
                // The companion traces reuse the heart-rate sample's X, so the three traces stay
                // aligned point for point.
                var signalId = new Point(p.X, (int) outputSignal.CurrentSourceSignalId);
                outputSource.EnqueueSample(source);
                outputSourceSignalId.EnqueueSample(signalId);

                previousSource = outputSignal.CurrentSource;
                previousSourceSignalId = (int) outputSignal.CurrentSourceSignalId;
                // Only accepted samples advance the ordering threshold.
                lastValidTimestamp = p.X;

                samplesCopied++;
            }
        }

        /// <summary>
        /// Select the heart rate signal out of ECG, AP (CNAP) and SpO2, with ECG having the priority, then AP and then SpO2.
        /// 1) ECG available -> use it
        /// 2) No ECG but AP available -> use it
        /// 3) No ECG nor AP but SpO2 available -> use it
        /// 4) No heart rate available -> use none
        /// </summary>
        private void SelectSignal()
        {
            if (hrOutput == null)
            {
                Logger.Error("CalcHeartRate.SelectSignal: hrOutput was null");
                throw new NullReferenceException("CalcHeartRate.SelectSignal: hrOutput was null");
            }

            var bestSource = hrOutput.CurrentSource;

            // The best-source rule always follows priority; the better-source rule keeps the
            // current source unless a switch condition in SelectBetter is met.
            bestSource = GeneralSystemSettings.CalcHrUseBestSource ? SelectBest(bestSource) : SelectBetter(bestSource);

            // The input is rebuilt only on an actual change, so an unchanged source keeps its
            // buffer and read position.
            if (hrOutput.CurrentSource != bestSource)
            {
                // Reset signals in measurement to cause InjectManager to update inject values
                DataIn.Clear();

                hrInput = sources[bestSource];

                // A source without a list-backed signal, such as None, gets an empty buffer over
                // null.
                hrInputDataBuffer = hrInput.Signal?.AsILargeListDouble == null
                    ? new SafeDataBuffer(null)
                    : new SafeDataBuffer(
                          hrInput.Signal,
                          hrInput.Signal.AsILargeListDouble.SourceDataCount - 1);

                hrOutput.CurrentSource = bestSource;
                hrOutput.CurrentSourceSignalId = hrInput?.Signal != null ? hrInput.Signal.SignalIdentifier : ESignalIdentifier.Undefined;

                // Added after the Clear above, so DataIn holds only the current source's buffer.
                DataIn.Add(hrInputDataBuffer);
            }
        }

        /// <summary>
        /// ECG has priority over everything
        /// then AP
        /// then SpO2
        /// </summary>
        private EHeartRateSource SelectBest(EHeartRateSource bestSource)
        {
            // The incoming value is ignored. For example, if ECG is lost while AP and SpO2 are
            // both available, AP is chosen; if none is available, the result is None.
            if (IsAvailable(EHeartRateSource.Ecg))
            {
                bestSource = EHeartRateSource.Ecg;
            }
            else if (IsAvailable(EHeartRateSource.AP))
            {
                bestSource = EHeartRateSource.AP;
            }
            else if (IsAvailable(EHeartRateSource.SpO2))
            {
                bestSource = EHeartRateSource.SpO2;
            }
            else
            {
                bestSource = EHeartRateSource.None;
            }

            return bestSource;
        }

        /// <summary>
        /// Don't change each time another peripheral device becomes available
        /// ECG is used whenever it is available
        /// </summary>
        private EHeartRateSource SelectBetter(EHeartRateSource bestSource)
        {
            // Any case not matched below returns the current source unchanged. For example, on
            // SpO2 with AP newly available, the source stays SpO2. On AP after AP is lost, it
            // stays AP rather than falling back to SpO2 or None.
            if (IsAvailable(EHeartRateSource.Ecg))
            {
                bestSource = EHeartRateSource.Ecg;
            }
            else if (hrOutput?.CurrentSource is EHeartRateSource.None or EHeartRateSource.Ecg && IsAvailable(EHeartRateSource.AP))
            {
                // switch to AP when currently using no source or ECG
                bestSource = EHeartRateSource.AP;
            }
            else if (hrOutput?.CurrentSource == EHeartRateSource.None && IsAvailable(EHeartRateSource.SpO2))
            {
                bestSource = EHeartRateSource.SpO2;
            }

            return bestSource;
        }

        /// <summary>
        /// Pairs a device with its heart-rate signal; either one may be null, which makes the
        /// source unavailable.
        /// </summary>
        private sealed class HeartRateSource
        {
            public HeartRateSource(IHwDeviceFunctionality device, Signal signal)
            {
                Device = device;
                Signal = signal;
            }

            public IHwDeviceFunctionality Device { get; }

            public Signal Signal { get; }
        }
    }
}
