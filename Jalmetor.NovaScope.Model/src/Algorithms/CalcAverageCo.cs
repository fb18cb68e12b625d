/*
 * Turns the CO input into a walking average: while averaging is on, each CO sample's Y goes
 * through a WalkingAverage and the result is written to one output signal at the same X. Start and
 * Stop switch this on and off. ModuleMeasurementActions must give the output its storage before
 * results are kept, and CalculateModule drains the input buffer on each pass.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.LargeList;

namespace Jalmetor.NovaScope.Model.Algorithms
{
    /// <summary>
    /// Takes Co, Start, Update and Stop, created from Task Backup
    /// </summary>
    public class CalcAverageCo : CalcModule
    {
        private const ESignalIdentifier CoAlgorithmIdentifier = ESignalIdentifier.CO;
        private AlgorithmSignal algoSignal;
        private WalkingAverage avgCo;
        /// <summary>
        /// Controls output only: while false, input samples are still dequeued and dropped.
        /// </summary>
        private bool running;

        public CalcAverageCo(AlgorithmManager algorithmManager) : base(algorithmManager, ESignalSourceIdentifier.AverageCO)
        {
            // to be used as input in Task
        }

        /// <summary>
        /// A new WalkingAverage is created each time, so averaging restarts with no history from an
        /// earlier run.
        /// </summary>
        public void Start()
        {
            avgCo = new WalkingAverage();
            running = true;
        }

        public void Stop()
        {
            running = false;
        }

        public override bool CheckLicense(ESignalIdentifier signalIdentifier)
        {
            return true;
        }

        protected override void InitializeAlgorithms()
        {
            // Prevents the input and output from being added a second time on repeated
            // initialization.
            if (Algorithms.Count > 0)
            {
                return;
            }

            AddRequiredInputSignal(CoAlgorithmIdentifier, null);

            // The output identifier is the module's AverageCO source identifier cast to
            // ESignalIdentifier.
            algoSignal = new AlgorithmSignal(this, (ESignalIdentifier)AlgorithmModuleType);
            Algorithms.Add(algoSignal);
        }

        protected override void ModuleMeasurementActions()
        {
            if ((algoSignal == null) || (!algoSignal.Licensed))
            {
                return;
            }

            var outputLlc = new LargeListContainer(DataFileName.Create(Measurement.MeasurementStorageDirectory,
                EDataType.Algorithm, EAxis.AxisX, algoSignal.ShortName)) { TimeConverter = new TimeConverter() };

            // Creates the output's storage list and buffer; before this, EnqueueSample on the
            // signal does nothing.
            algoSignal.Initialize(outputLlc);

            Measurement.AddAlgorithmSignals(outputLlc, algoSignal);
        }

        protected override void CalculateModule(CancellationToken ct, bool calcAllSamples)
        {
            // get the sma input buffer
            var dataBufferIn = DataIn.FirstOrDefault(s => s.ModelSignal?.SignalIdentifier == CoAlgorithmIdentifier);

            // perform checks whether other signals are already initialized
            if (algoSignal == null || dataBufferIn == null)
            {
                return;
            }

            // Stops when the buffer is empty, on cancellation, or after MaxCalcPerInterrupt
            // samples unless calcAllSamples asks for the whole backlog.
            for (int i = 0; dataBufferIn.BufferSize > 0 && (i < MaxCalcPerInterrupt || calcAllSamples) && !ct.IsCancellationRequested; i++)
            {
                if (dataBufferIn.TryDequeueSample(out var sample))
                {
                    if (running)
                    {
                        if (avgCo == null)
                        {
                            Logger.Error("CalcAverageCo.CalculateModule: wa was null");
                        }
                        else
                        {
                            // Keeps the input sample's X, so each averaged value sits at the time
                            // of the CO sample just added.
                            var result = new Point(sample.X, avgCo.Add(sample.Y));
                            algoSignal.EnqueueSample(result);
                        }
                    }
                }
            }
        }
    }
}
