/*
 * Copies ArmCuffPressure samples into the single PAirway algorithm signal. The base module first
 * calls InitializeAlgorithms to register the input and output, then Connect resolves the input
 * into DataIn and calls ModuleMeasurementActions to create storage when the output is licensed.
 * CalculateModule runs on the base module's task and reads straight from the SafeDataBuffer in
 * DataIn. It forwards each sample only while EnableSignal is true.
 */
using System.Windows;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Model.Algorithms
{
    /// <summary>
    /// Passes ArmCuffPressure samples through to the PAirway algorithm signal with gaps filled;
    /// samples are discarded unless EnableSignal is set.
    /// </summary>
    public class CalcPAirway : CalcModule
    {
        /// <summary>
        /// Stays null until InitializeAlgorithms runs, so later methods check it before use.
        /// </summary>
        private AlgorithmSignal algoSignal;
        private DeviceIdentificationResults deviceIdentificationResults;

        public CalcPAirway(AlgorithmManager algorithmManager) : base(algorithmManager, ESignalSourceIdentifier.GAT)
        {
            this.deviceIdentificationResults =
                SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>(
                    "DeviceIdentificationResult");
            this.EnableSignal = false;
        }

        public bool EnableSignal { get; set; }

        protected override void InitializeAlgorithms()
        {
            // Returning early also stops the input from being registered twice, since
            // AddRequiredInputSignal appends without checking for duplicates.
            if (this.Algorithms.Count > 0)
                return; // Only called once; when measurement model has been created. Not when signal library is updated.

            // Add the required input signals to the base container:
            this.AddRequiredInputSignal(ESignalIdentifier.ArmCuffPressure,
                new ContinuousDataBuffer(0.005, maxMissingSamplesToInterpolate: 10, defaultValue: 0));

            // Algorithm signals:

            this.algoSignal = new AlgorithmSignal(this, ESignalIdentifier.PAirway);
            this.Algorithms.Add(this.algoSignal);
        }

        protected override void ModuleMeasurementActions()
        {
            // The null-conditional yields false when InitializeAlgorithms never created the
            // signal, so no storage is made.
            if (this.algoSignal?.Licensed ?? false)
            {
                // The storage file name is built from the measurement directory and the signal's
                // short name.
                LargeListContainer largeList = new(DataFileName.Create(this.Measurement.MeasurementStorageDirectory,
                        EDataType.Algorithm, EAxis.AxisX, this.algoSignal.ShortName))
                    { TimeConverter = new TimeConverter() };
                this.algoSignal.Initialize(largeList);
                this.Measurement.AddAlgorithmSignals(largeList, new[] { this.algoSignal });
            }
        }

        protected override void CalculateModule(System.Threading.CancellationToken ct, bool calcAllSamples)
        {
            // Finding the input by identifier gives null when Connect could not resolve it and
            // left DataIn empty.
            var impSignal = this.DataIn.Find(s => s.ModelSignal?.SignalIdentifier == ESignalIdentifier.ArmCuffPressure);
            if (this.algoSignal == null || impSignal == null)
                return;

            // With 1000 queued samples and calcAllSamples false, 400 are handled now and the rest
            // wait for the next activation.
            for (int counter = 0; impSignal.BufferSize > 0 && (counter < this.MaxCalcPerInterrupt || calcAllSamples) && !ct.IsCancellationRequested; counter++)
            {
                // A failed dequeue, such as a lock timeout, still uses up one loop iteration.
                if (impSignal.TryDequeueSample(out Point sample))
                {
                    if (this.EnableSignal)
                    {
                        this.algoSignal.EnqueueSample(sample);
                    }
                }
            }
        }
    }
}
