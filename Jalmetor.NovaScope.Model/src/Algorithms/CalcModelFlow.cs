/*
 * Runs a ModelFlow model over one continuous pressure input, one sample at a time, and turns the
 * model's outputs into timed samples for up to thirty derived signals. InitializeAlgorithms
 * registers the input buffer and the output signals once. ModuleMeasurementActions sorts the
 * licensed outputs into seven storage containers and adds them to the measurement. CalculateModule
 * then takes input samples one by one, refreshes patient data and calibration, steps the model and
 * enqueues its outputs. Each output is timestamped by looking back into a history of input
 * x-values by the delay that output reports, so the history must be recorded before the model is
 * stepped.
 */
using Jalmetor.Algorithms.ModelFlow;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using EGender = Jalmetor.NovaScope.General.Enums.EGender;
using ModelFlowGender = Jalmetor.Algorithms.ModelFlow.EGender;

namespace Jalmetor.NovaScope.Model.Algorithms
{
    /// <summary>
    /// A calculation module that keeps one stateful ModelFlowAPI instance for its whole life;
    /// CalcModelFlow is called on it for each input sample in turn.
    /// </summary>
    public class CalcModelFlow : CalcModule
    {
        /// <summary>
        /// Fixed in the constructor and used as the only required input in InitializeAlgorithms.
        /// </summary>
        private readonly ESignalIdentifier inputSignalId;
        /// <summary>
        /// Holds all model state between samples; Reset and the first InitializeAlgorithms call
        /// InitModel on it to start over.
        /// </summary>
        private readonly ModelFlowAPI modelFlow = new();
        /// <summary>
        /// The x-value of every dequeued input sample, oldest first, so the last element belongs to
        /// the sample just passed to the model. EnqueueNewSample reads backwards from the end by a
        /// delay, and CalculateModule trims the front once it grows past three times
        /// maxDelayInSamples.
        /// </summary>
        private readonly List<double> previousXValues = new();
        /// <summary>
        /// NaN means no calibration is pending. UpdatePressureCalibration sets both values, and
        /// they return to NaN once a calibration marker has been written.
        /// </summary>
        private double calibrateDia = double.NaN;
        private double calibrateSys = double.NaN;
        /// <summary>
        /// The last DeltaSYSreBAP_mmHg value that produced a calibration marker; CalculateModule
        /// compares each new model output against it to detect a new calibration result.
        /// </summary>
        private double deltaSySreBap = double.NaN;
        /// <summary>
        /// The largest output delay seen so far, starting at 500 samples. It only ever grows
        /// through Math.Max, and Reset leaves it unchanged; it sets how much x history is kept.
        /// </summary>
        private int maxDelayInSamples = 500;

        /// <summary>
        /// Picks the input signal and logs the model version and the chosen input; no model work
        /// happens here.
        /// </summary>
        public CalcModelFlow(AlgorithmManager algorithmManager) : base(algorithmManager, ESignalSourceIdentifier.ModelFlow)
        {
            // The configured input is used only when its numeric value is above zero, so a setting
            // of 0 falls back to FinAP.
            this.inputSignalId = (int)algorithmManager.Measurement.ModelFlowInputSignalId > 0 ? algorithmManager.Measurement.ModelFlowInputSignalId : ESignalIdentifier.FinAP;
            // Log them
            Logger.Info(CultureInfo.InvariantCulture, "CalcModelFlow: ModelFlow version = {0}", this.modelFlow.Version);
            // Writes the identifier as hex padded to at least two digits, followed by its enum
            // name.
            Logger.Info(CultureInfo.InvariantCulture, "CalcModelFlow: ModelFlow input signal = 0x{0:x2} ({1})", (int)this.inputSignalId, this.inputSignalId.ToString());
        }

        /// <summary>
        /// Reset the module
        /// </summary>
        internal override void Reset()
        {
            // The base reset runs first. Clearing the x history then stops timestamps from before
            // the reset from being paired with outputs after it, and InitModel drops the model's
            // internal state. The calibration fields, deltaSySreBap and maxDelayInSamples keep
            // their values.
            base.Reset();
            this.previousXValues.Clear();
            this.modelFlow.InitModel();
        }

        /// <summary>
        /// Registers the input and the output signals. A non-empty Algorithms list serves as the
        /// marker that this has already run, so later calls neither reinitialize the model nor
        /// duplicate signals.
        /// </summary>
        protected override void InitializeAlgorithms()
        {
            // Algorithms are initialized only once, otherwise the data is cleared. The measurement can be reloaded with AdjustDataSourceToAlgorithms
            if (this.Algorithms.Count > 0)
                return;

            // Initialize modelflow algorithm.
            this.modelFlow.InitModel();

            // Inputs
            AddRequiredInputSignal(this.inputSignalId, new ContinuousDataBuffer(0.005, 10, 0d));

            // Thirty output signals are registered. CalculateModule matches each one by
            // identifier, so the order of this list only affects the order in which signals
            // receive samples for the same input sample.
            this.Algorithms.AddRange(new List<AlgorithmSignal>()
            {
                new AlgorithmSignal(this, ESignalIdentifier.ReBAP),
                new AlgorithmSignal(this, ESignalIdentifier.ReAoP),
                new AlgorithmSignal(this, ESignalIdentifier.Flow),
                new AlgorithmSignal(this, ESignalIdentifier.Physiocal),
                new AlgorithmSignal(this, ESignalIdentifier.NoBeat),
                new AlgorithmSignal(this, ESignalIdentifier.SysReBAP),
                new AlgorithmSignal(this, ESignalIdentifier.DiaReBAP),
                new AlgorithmSignal(this, ESignalIdentifier.MapReBAP),
                new AlgorithmSignal(this, ESignalIdentifier.SysFinAPModelFlow),
                new AlgorithmSignal(this, ESignalIdentifier.DiaFinAPModelFlow),
                new AlgorithmSignal(this, ESignalIdentifier.MapFinAPModelFlow),
                new AlgorithmSignal(this, ESignalIdentifier.IbiMF),
                new AlgorithmSignal(this, ESignalIdentifier.HrMF),
                new AlgorithmSignal(this, ESignalIdentifier.DpDtReBAP),
                new AlgorithmSignal(this, ESignalIdentifier.SPTI),
                new AlgorithmSignal(this, ESignalIdentifier.RPP),
                new AlgorithmSignal(this, ESignalIdentifier.DPTI),
                new AlgorithmSignal(this, ESignalIdentifier.DPTIPerSPTI),
                new AlgorithmSignal(this, ESignalIdentifier.SV),
                new AlgorithmSignal(this, ESignalIdentifier.CO),
                new AlgorithmSignal(this, ESignalIdentifier.LVET),
                new AlgorithmSignal(this, ESignalIdentifier.ZAo),
                new AlgorithmSignal(this, ESignalIdentifier.Cwk),
                new AlgorithmSignal(this, ESignalIdentifier.RP),
                new AlgorithmSignal(this, ESignalIdentifier.TPR),
                new AlgorithmSignal(this, ESignalIdentifier.MaxAortaArea),
                new AlgorithmSignal(this, ESignalIdentifier.BSA),

                new AlgorithmSignal(this, ESignalIdentifier.SVI),
                new AlgorithmSignal(this, ESignalIdentifier.CI),
                new AlgorithmSignal(this, ESignalIdentifier.TPRI)
            });
        }

        /// <summary>
        /// Creates one storage container per output group and attaches each licensed signal to the
        /// container of its group. It adds nothing to the measurement when no signal is licensed.
        /// </summary>
        protected override void ModuleMeasurementActions()
        {
            // For each group of modelFlow generated signals in the Algorithms list, a LargeListContainer must be linked.
            LargeListContainer aortaLargeListContainer = new(DataFileName.Create(this.Measurement.MeasurementStorageDirectory!, EDataType.Algorithm, EAxis.AxisX, "PressureWave_ReAO")) { TimeConverter = new TimeConverter() };
            // Every container gets a data file name built from the measurement storage directory,
            // the algorithm data type, the x axis and a fixed group name, plus its own
            // TimeConverter.
            LargeListContainer brachialLargeListContainer = new(DataFileName.Create(this.Measurement.MeasurementStorageDirectory!, EDataType.Algorithm, EAxis.AxisX, "PressureWave_ReBr")) { TimeConverter = new TimeConverter() };
            LargeListContainer flowLargeListContainer = new(DataFileName.Create(this.Measurement.MeasurementStorageDirectory!, EDataType.Algorithm, EAxis.AxisX, "PressureWave_ReFlow")) { TimeConverter = new TimeConverter() };
            LargeListContainer detectLargeListContainer = new(DataFileName.Create(this.Measurement.MeasurementStorageDirectory!, EDataType.Algorithm, EAxis.AxisX, "PressureWave_Detect")) { TimeConverter = new TimeConverter() };
            LargeListContainer derivedLargeListContainer = new(DataFileName.Create(this.Measurement.MeasurementStorageDirectory!, EDataType.Algorithm, EAxis.AxisX, "PressureWave_Derived1")) { TimeConverter = new TimeConverter() };
            LargeListContainer derived2LargeListContainer = new(DataFileName.Create(this.Measurement.MeasurementStorageDirectory!, EDataType.Algorithm, EAxis.AxisX, "PressureWave_Derived2")) { TimeConverter = new TimeConverter() };
            // The hemodynamics container holds the beat values and the indexed values.
            LargeListContainer hemoLargeListContainer = new(DataFileName.Create(this.Measurement.MeasurementStorageDirectory!, EDataType.Algorithm, EAxis.AxisX, "Advanced_Hemodynamics")) { TimeConverter = new TimeConverter() };

            // One collection per container, gathering the signals that will be registered against
            // it.
            Collection<Signal> aorta = new();
            Collection<Signal> brachial = new();
            Collection<Signal> flow = new();
            Collection<Signal> detection = new();
            Collection<Signal> derived = new();
            Collection<Signal> derived2 = new();
            Collection<Signal> hemodynamics = new();

            // Unlicensed signals are not initialized here and not added to any group.
            foreach (AlgorithmSignal algoSignal in this.Algorithms.Where(algoSignal => algoSignal.Licensed))
            {
                // When licensed, create a signal and add it to and algorithm container and create (virtual) path to export values
                switch (algoSignal.SignalIdentifier)
                {
                    // Each of the thirty identifiers registered in InitializeAlgorithms appears in
                    // exactly one case, so every licensed signal ends up in exactly one container.
                    // An identifier without a case would be skipped silently.
                    case ESignalIdentifier.ReAoP:
                        algoSignal.Initialize(aortaLargeListContainer);
                        aorta.Add(algoSignal);
                        break;

                    case ESignalIdentifier.ReBAP:
                        algoSignal.Initialize(brachialLargeListContainer);
                        brachial.Add(algoSignal);
                        break;

                    case ESignalIdentifier.Flow:
                        algoSignal.Initialize(flowLargeListContainer);
                        flow.Add(algoSignal);
                        break;

                    case ESignalIdentifier.Physiocal:
                    case ESignalIdentifier.NoBeat:
                        algoSignal.Initialize(detectLargeListContainer);
                        detection.Add(algoSignal);
                        break;

                    // These three go to the derived container, but CalculateModule only emits them
                    // when the model reports new hemodynamics data.
                    case ESignalIdentifier.SysReBAP:
                    case ESignalIdentifier.DiaReBAP:
                    case ESignalIdentifier.MapReBAP:
                        algoSignal.Initialize(derivedLargeListContainer);
                        derived.Add(algoSignal);
                        break;

                    // This container mixes beat-derived pressure and timing values. All of them
                    // are emitted when the model reports new pressure-derived data.
                    case ESignalIdentifier.IbiMF:
                    case ESignalIdentifier.HrMF:
                    case ESignalIdentifier.DpDtReBAP:
                    case ESignalIdentifier.SPTI:
                    case ESignalIdentifier.RPP:
                    case ESignalIdentifier.DPTI:
                    case ESignalIdentifier.DPTIPerSPTI:
                    case ESignalIdentifier.SysFinAPModelFlow:
                    case ESignalIdentifier.DiaFinAPModelFlow:
                    case ESignalIdentifier.MapFinAPModelFlow:
                        algoSignal.Initialize(derived2LargeListContainer);
                        derived2.Add(algoSignal);
                        break;

                    case ESignalIdentifier.SV:
                    case ESignalIdentifier.CO:
                    case ESignalIdentifier.SVI:
                    case ESignalIdentifier.CI:
                    case ESignalIdentifier.LVET:
                    case ESignalIdentifier.ZAo:
                    case ESignalIdentifier.Cwk:
                    case ESignalIdentifier.RP:
                    case ESignalIdentifier.TPR:
                    case ESignalIdentifier.BSA:
                    case ESignalIdentifier.TPRI:
                    case ESignalIdentifier.MaxAortaArea:
                        algoSignal.Initialize(hemoLargeListContainer);
                        hemodynamics.Add(algoSignal);
                        break;
                }
            }

            // Add only when any signal is available
            if (brachial.Count == 0 && aorta.Count == 0 && flow.Count == 0 && detection.Count == 0 && hemodynamics.Count == 0 && derived.Count == 0 && derived2.Count == 0)
                return;

            // Copies patient data into the model before the first calculation, so the values are
            // already in place when the pressure type is set.
            UpdateMeasurementProperties();

            // Add extra parameters
            this.modelFlow.PressureType = EPressureType.Finger;

            // Add all the derived physiological signals (finaps + advanced)
            Measurement.AddAlgorithmSignals(brachialLargeListContainer, brachial.ToArray());
            // All seven containers are added, including those whose arrays are empty. The early
            // return above only applies when every group is empty.
            Measurement.AddAlgorithmSignals(aortaLargeListContainer, aorta.ToArray());
            Measurement.AddAlgorithmSignals(flowLargeListContainer, flow.ToArray());
            Measurement.AddAlgorithmSignals(detectLargeListContainer, detection.ToArray());
            Measurement.AddAlgorithmSignals(derivedLargeListContainer, derived.ToArray());
            Measurement.AddAlgorithmSignals(derived2LargeListContainer, derived2.ToArray());
            Measurement.AddAlgorithmSignals(hemoLargeListContainer, hemodynamics.ToArray());
        }

        #region Private functions

        /// <summary>
        /// Drains input samples through the model. When calcAllSamples is false, each buffer gives
        /// up at most MaxCalcPerInterrupt samples per call. When it is true, dummy samples are
        /// appended first and the buffer is drained completely. The method returns as soon as
        /// cancellation is seen after a sample.
        /// </summary>
        protected override void CalculateModule(CancellationToken ct, bool calcAllSamples)
        {
            // Patient data is read again on every call, so edits made during a measurement reach
            // the model before the next sample.
            UpdateMeasurementProperties();

            // Do not calculate anything when a patient value is zero
            if (this.modelFlow.PatientData.Weight_kg == 0 || this.modelFlow.PatientData.Age_years == 0 || this.modelFlow.PatientData.Length_cm == 0)
                return;

            // Each input buffer is processed in turn; InitializeAlgorithms registers only one.
            foreach (ContinuousDataBuffer continuousDataBuffer in this.DataInContinuous)
            {
                // When calculate all samples (e.g. for export/report). Add superfluous data to the buffer
                if (calcAllSamples)
                {
                    // When this function is called during measurement, the internal buffer must be expanded to calculate the full buffer window.
                    // During measurement only SafeDataBufferWindow is filled
                    // Check for null in advance, to reduce lines in the loop
                    if (continuousDataBuffer.SafeDataBuffer == null)
                    {
                        // A buffer without a SafeDataBuffer cannot be extended, so it is logged
                        // and skipped, and the remaining buffers still run.
                        Logger.Error("CalcModelFlow.CalculateModel: continuousDataBuffer.SafeDataBuffer was null");
                        continue;
                    }

                    // Two hundred samples are appended after the last timestamp, each 5 ms later
                    // than the one before, with a constant value of 100. That is one extra second
                    // at 200 Hz, which pushes the model far enough to produce outputs for the real
                    // samples still held back by its delays.
                    double lastSampleTime = continuousDataBuffer.SafeDataBuffer.LastTimestamp;

                    // Add 200Hz interpolated data
                    for (int i = 0; i < 200; i++)
                    {
                        // Add 5 millisec till safe index is reached
                        lastSampleTime += TimeConverter.TimeSpanToRelativeTime(new TimeSpan(0, 0, 0, 0, 5));

                        // All values are interpolated, since this method is always called after in realtime module 'alldata inprogress' is exceeded at least.
                        // In other words, no new blood pressure is given in this range.
                        continuousDataBuffer.SafeDataBuffer.EnqueueSample(new Point(lastSampleTime, 100)); // Add dummy data
                    }
                }

                // The loop stops when the buffer is empty. It also stops when MaxCalcPerInterrupt
                // samples have been done in this call, unless calcAllSamples is set, in which case
                // only emptiness stops it. Cancellation is checked at the end of each pass and
                // leaves the whole method, so later buffers are not processed either.
                for (int samplesCalculated = 0; continuousDataBuffer.BufferSize > 0 && (samplesCalculated < MaxCalcPerInterrupt || calcAllSamples); samplesCalculated++)
                {
                    // Pop buffer from input signal of bloodpressure
                    Point sample = continuousDataBuffer.DequeueSample();
                    // The x-value is recorded before the model step, so that index Count - 1
                    // matches the sample the model has just consumed and delays can be counted
                    // back from it.
                    this.previousXValues.Add(sample.X);

                    //Update calibration.
                    UpdatePressureCalibration();

                    // Calculate next ModelFlow sample
                    this.modelFlow.CalcModelFlow(sample.Y);

                    // Output the preprocessed ModelFlow data.
                    ModelFlowOutputs output = this.modelFlow.Outputs;

                    // A change in the reported systolic delta means the model has applied a
                    // calibration. Because double.NaN.Equals(double.NaN) is true, a delta that
                    // stays NaN does not count as a change.
                    if (!output.PressureDerived.DeltaSYSreBAP_mmHg.Equals(this.deltaSySreBap))
                    {
                        // A marker is only written for a real, nonzero delta while a calibration
                        // from UpdatePressureCalibration is pending. If these checks fail,
                        // deltaSySreBap keeps its old value, so the same comparison is made again
                        // on the next sample.
                        if (!output.PressureDerived.DeltaSYSreBAP_mmHg.Equals(0) && !double.IsNaN(output.PressureDerived.DeltaSYSreBAP_mmHg) && !double.IsNaN(this.calibrateSys) && !double.IsNaN(this.calibrateDia))
                        {
                            // Storing the delta here means the same result does not produce a
                            // second marker on later samples.
                            this.deltaSySreBap = output.PressureDerived.DeltaSYSreBAP_mmHg;

                            // Add calibration marker
                            this.Measurement.AddPressureCalibrationMarker(this.calibrateSys, this.calibrateDia, this.deltaSySreBap);

                            // Resetting to NaN closes the pending calibration, so no further
                            // marker is written until UpdatePressureCalibration supplies new
                            // values.
                            this.calibrateSys = double.NaN;
                            this.calibrateDia = double.NaN;
                        }
                    }

                    // Determine max delay
                    this.maxDelayInSamples = Math.Max(this.maxDelayInSamples, output.Reconstructed.ReAoPDelay_samples);
                    // All three waveform delays feed into the maximum, so the x history always
                    // reaches back at least as far as the largest of them.
                    this.maxDelayInSamples = Math.Max(this.maxDelayInSamples, output.Reconstructed.ReBAPDelay_samples);
                    // Once the history is longer than three times the maximum delay, the oldest
                    // maxDelayInSamples entries are dropped. For example, with a maximum of 500
                    // the list is trimmed from 1501 to 1001 entries, which still covers any delay
                    // below about 1000 samples.
                    this.maxDelayInSamples = Math.Max(this.maxDelayInSamples, output.Reconstructed.FlowDelay_samples);

                    // Remove samples from list no longer needed to find x-values afterwards
                    if (this.previousXValues.Count > 3 * this.maxDelayInSamples)
                        this.previousXValues.RemoveRange(0, this.maxDelayInSamples);

                    // Add calculated values to signals
                    foreach (AlgorithmSignal algorithmSignal in this.Algorithms)
                    {
                        // The three reconstructed waveforms get a value for every input sample,
                        // each placed at its own reported delay.
                        switch (algorithmSignal.SignalIdentifier)
                        {
                            case ESignalIdentifier.ReAoP:
                                EnqueueNewSample(algorithmSignal, output.Reconstructed.ReAoP_mmHg, output.Reconstructed.ReAoPDelay_samples);
                                break;

                            case ESignalIdentifier.ReBAP:
                                EnqueueNewSample(algorithmSignal, output.Reconstructed.ReBAP_mmHg, output.Reconstructed.ReBAPDelay_samples);
                                break;

                            case ESignalIdentifier.Flow:
                                EnqueueNewSample(algorithmSignal, output.Reconstructed.Flow_l_per_min, output.Reconstructed.FlowDelay_samples);
                                break;
                        }
                    }

                    // Pressure derived values only updated when new data is available
                    if (output.PressureDerived.NewData)
                    {
                        // The delay is the current sample index minus the upstroke time converted
                        // to samples. For example, Index 1000, TimeUpstroke_s 4.8 and
                        // SampleTime_sec 0.005 give 1000 - 960 = 40 samples back. The cast to int
                        // truncates any fraction.
                        int delayInSamples = (int)(output.SampleIndex.Index - (output.PressureDerived.TimeUpstroke_s / output.SampleIndex.SampleTime_sec));
                        // Raising the maximum here keeps enough x history for beat values that
                        // refer to an upstroke far back.
                        this.maxDelayInSamples = Math.Max(this.maxDelayInSamples, delayInSamples);

                        foreach (AlgorithmSignal algorithmSignal in this.Algorithms)
                        {
                            switch (algorithmSignal.SignalIdentifier)
                            {
                                case ESignalIdentifier.Physiocal:
                                    // The detection flags are stored as 1 or 0 so they can share
                                    // the numeric signal path.
                                    EnqueueNewSample(algorithmSignal, output.Detection.DetectPhysiocalActive ? 1 : 0, delayInSamples);
                                    break;

                                case ESignalIdentifier.NoBeat:
                                    EnqueueNewSample(algorithmSignal, output.Detection.DetectNoBeat ? 1 : 0, delayInSamples);
                                    break;

                                case ESignalIdentifier.SysFinAPModelFlow:
                                    EnqueueNewSample(algorithmSignal, output.PressureDerived.SysFinAP_mmHg, delayInSamples);
                                    break;

                                case ESignalIdentifier.DiaFinAPModelFlow:
                                    EnqueueNewSample(algorithmSignal, output.PressureDerived.DiaFinAP_mmHg, delayInSamples);
                                    break;

                                case ESignalIdentifier.MapFinAPModelFlow:
                                    EnqueueNewSample(algorithmSignal, output.PressureDerived.MapFinAP_mmHg, delayInSamples);
                                    break;

                                case ESignalIdentifier.IbiMF:
                                    EnqueueNewSample(algorithmSignal, output.PressureDerived.IBI_ms, delayInSamples);
                                    break;

                                case ESignalIdentifier.HrMF:
                                    EnqueueNewSample(algorithmSignal, output.PressureDerived.HR_beats_per_min, delayInSamples);
                                    break;

                                case ESignalIdentifier.DpDtReBAP:
                                    EnqueueNewSample(algorithmSignal, output.PressureDerived.Dpdt_mmHg_per_s, delayInSamples);
                                    break;

                                case ESignalIdentifier.SPTI:
                                    EnqueueNewSample(algorithmSignal, output.PressureDerived.SPTI_mmHg_s, delayInSamples);
                                    break;

                                case ESignalIdentifier.RPP:
                                    EnqueueNewSample(algorithmSignal, output.PressureDerived.RPP_mmHg_per_min, delayInSamples);
                                    break;

                                case ESignalIdentifier.DPTI:
                                    EnqueueNewSample(algorithmSignal, output.PressureDerived.DPTI_mmHg_s, delayInSamples);
                                    break;

                                case ESignalIdentifier.DPTIPerSPTI:
                                    EnqueueNewSample(algorithmSignal, output.PressureDerived.DPTI_per_SPTI, delayInSamples);
                                    break;
                            }
                        }
                    }

                    // Hemodynamics values only updated when new data is available
                    if (output.Hemodynamics.NewData)
                    {
                        // Hemodynamics values carry their own upstroke time, so their delay is
                        // computed separately in the same way as the pressure-derived delay.
                        int delayInSamples = (int)(output.SampleIndex.Index - (output.Hemodynamics.TimeUpstroke_s / output.SampleIndex.SampleTime_sec));
                        this.maxDelayInSamples = Math.Max(this.maxDelayInSamples, delayInSamples);

                        foreach (AlgorithmSignal algorithmSignal in this.Algorithms)
                        {
                            switch (algorithmSignal.SignalIdentifier)
                            {
                                // The three ReBAP beat pressures are read from PressureDerived but
                                // are emitted only here, using the hemodynamics delay.
                                case ESignalIdentifier.SysReBAP:
                                    EnqueueNewSample(algorithmSignal, output.PressureDerived.SysReBAP_mmHg, delayInSamples);
                                    break;

                                case ESignalIdentifier.DiaReBAP:
                                    EnqueueNewSample(algorithmSignal, output.PressureDerived.DiaReBAP_mmHg, delayInSamples);
                                    break;

                                case ESignalIdentifier.MapReBAP:
                                    EnqueueNewSample(algorithmSignal, output.PressureDerived.MapReBAP_mmHg, delayInSamples);
                                    break;

                                case ESignalIdentifier.SV:
                                    EnqueueNewSample(algorithmSignal, output.Hemodynamics.SV_ml, delayInSamples);
                                    break;

                                case ESignalIdentifier.CO:
                                    EnqueueNewSample(algorithmSignal, output.Hemodynamics.CO_l_per_min, delayInSamples);
                                    break;

                                case ESignalIdentifier.LVET:
                                    EnqueueNewSample(algorithmSignal, output.Hemodynamics.LVET_ms, delayInSamples);
                                    break;

                                case ESignalIdentifier.ZAo:
                                    EnqueueNewSample(algorithmSignal, output.Hemodynamics.Zao_MU, delayInSamples);
                                    break;

                                case ESignalIdentifier.Cwk:
                                    EnqueueNewSample(algorithmSignal, output.Hemodynamics.Cwk_ml_per_mmHg, delayInSamples);
                                    break;

                                case ESignalIdentifier.RP:
                                    EnqueueNewSample(algorithmSignal, output.Hemodynamics.Rp_MU, delayInSamples);
                                    break;

                                case ESignalIdentifier.TPR:
                                    EnqueueNewSample(algorithmSignal, output.Hemodynamics.TPR_MU, delayInSamples);
                                    break;

                                case ESignalIdentifier.MaxAortaArea:
                                    EnqueueNewSample(algorithmSignal, output.Hemodynamics.MaxAortaArea_mm2, delayInSamples);
                                    break;

                                case ESignalIdentifier.BSA:
                                    // BSA and the indexed values come from output.Indexed and are
                                    // emitted alongside the other hemodynamics values.
                                    EnqueueNewSample(algorithmSignal, output.Indexed.BSA_m2, delayInSamples);
                                    break;

                                case ESignalIdentifier.SVI:
                                    EnqueueNewSample(algorithmSignal, output.Indexed.SVI_ml_per_m2, delayInSamples);
                                    break;

                                case ESignalIdentifier.CI:
                                    EnqueueNewSample(algorithmSignal, output.Indexed.CI_l_per_min_m2, delayInSamples);
                                    break;

                                case ESignalIdentifier.TPRI:
                                    EnqueueNewSample(algorithmSignal, output.Indexed.TPRI_MU_m2, delayInSamples);
                                    break;
                            }
                        }
                    }

                    // Check abort condition
                    if (ct.IsCancellationRequested)
                        return;
                }
            }
        }

        /// <summary>
        /// Copies the measurement's validated patient data and flow calibration factor into the
        /// model. CalculateModule relies on this to decide whether patient data is complete before
        /// processing.
        /// </summary>
        private void UpdateMeasurementProperties()
        {
            // Only Male and Female map across; any other gender value becomes Unspecified for the
            // model.
            this.modelFlow.PatientData.Gender = this.Measurement.PatientData.ValidatedGender.Value switch
            {
                EGender.Male => ModelFlowGender.Male,
                EGender.Female => ModelFlowGender.Female,
                _ => ModelFlowGender.Unspecified,
            };
            // The model takes age in years, so the age in months is divided by 12.
            this.modelFlow.PatientData.Age_years = this.Measurement.PatientData.ValidatedAgeInMonths.Value / 12;
            this.modelFlow.PatientData.Length_cm = this.Measurement.PatientData.ValidatedHeightInCm.Value;
            this.modelFlow.PatientData.Weight_kg = this.Measurement.PatientData.ValidatedWeightInKg.Value;
            // Passed on every call, so a changed factor takes effect on the next sample processed.
            this.modelFlow.CalibrateFlowFactor = this.Measurement.PatientData.ValidatedFlowCalibrationFactor.Value;
        }

        /// <summary>
        /// Sets the model's calibration mode from the measurement properties, called once before
        /// every model step. A pending calibration result takes priority, then an active arm cuff,
        /// and otherwise the model calibrates by itself.
        /// </summary>
        private void UpdatePressureCalibration()
        {
            if (this.Measurement.Properties.PressureCalibrationResult.CalcNow)
            {
                // Clearing the flag makes the result a one-shot: later samples fall through to the
                // other branches until CalcNow is set again.
                this.Measurement.Properties.PressureCalibrationResult.CalcNow = false;

                // Calculate!
                this.calibrateSys = this.Measurement.Properties.PressureCalibrationResult.AverageSYSInMmHg;
                // The averages are kept in the fields as well as passed to the model, so
                // CalculateModule can write them into a marker once the model reports the
                // resulting delta.
                this.calibrateDia = this.Measurement.Properties.PressureCalibrationResult.AverageDIAInMmHg;
                // Self-calibration is switched off while the model is told to apply the given
                // systolic and diastolic values now.
                this.modelFlow.CalibratePressureActive = false;
                this.modelFlow.CalibratePressureCalcNow = true;
                this.modelFlow.CalibratePressureSYSInMmHg = this.calibrateSys;
                this.modelFlow.CalibratePressureDIAInMmHg = this.calibrateDia;
            }
            else if (this.Measurement.Properties.PressureCalibrationResult.IsArmCuffActive)
            {
                // Update continuously in background
                this.modelFlow.CalibratePressureActive = false;
                // With the arm cuff active, both the model's self-calibration and its one-shot
                // calibration are switched off.
                this.modelFlow.CalibratePressureCalcNow = false;
            }
            else
            {
                // Let the algorithm calibrate
                this.modelFlow.CalibratePressureActive = true;
                // Without a pending result or an active arm cuff, the model's own calibration runs
                // and any earlier one-shot request is cleared.
                this.modelFlow.CalibratePressureCalcNow = false;
            }
        }

        /// <summary>
        /// Pairs a model value with the x-value of the input sample it belongs to, found by
        /// counting delayInSamples back from the newest entry in the history. The value is dropped
        /// when the history is not yet long enough.
        /// </summary>
        private void EnqueueNewSample(AlgorithmSignal algorithmSignal, double value, int delayInSamples)
        {

            // Include extra delay by filtering, note without delay samples can not be retrieved (SampleDelay == 0)
            delayInSamples = (int)(delayInSamples + this.modelFlow.SampleDelay);

            // Map the new sample to the correct algorithmSignal.
            if (this.previousXValues.Count > delayInSamples)
            {
                // For example, with 10 entries and a total delay of 3, the index is 6, which is
                // the fourth-newest x-value. A delay of 0 would select the newest entry.
                double x = this.previousXValues[this.previousXValues.Count - 1 - delayInSamples];

                // Check whether measurement indicates specific x as NaN as result of pressure calibration
                if (!this.AlgorithmManager.Measurement.SuppressSampleDueToPressureCalibration(x))
                {
                    // The value is stored as it is when the measurement does not suppress this x
                    // for pressure calibration.
                    algorithmSignal.EnqueueSample(new Point(x, value));
                }
                else
                {
                    // A suppressed x still gets a point, but with NaN as its value, so the signal
                    // keeps its timing while the value is marked as missing.
                    algorithmSignal.EnqueueSample(new Point(x, double.NaN));
                }
            }
        }

        #endregion
    }
}
