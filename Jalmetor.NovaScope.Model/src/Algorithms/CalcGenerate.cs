/*
 * Produces test signals from the clock instead of from input data: a constant of 100, a sine wave
 * and a block wave, each created only when its setting is on. InitializeAlgorithms adds the
 * enabled signals and ModuleMeasurementActions gives them one shared storage container. Each
 * CalculateModule call then appends enough samples to keep the generated X position about 500 time
 * units ahead of the current time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Math = System.Math;

namespace Jalmetor.NovaScope.Model.Algorithms
{
    /// <summary>
    /// Generates test signals: a constant, a sine wave and a block wave, as enabled in the settings.
    /// </summary>
    public class CalcGenerate : CalcModule
    {
        private readonly int intervalIn0Point1Ms;
        private readonly double period;
        private int blockWaveCount;
        private AlgorithmSignal blockWaveSignal;
        private AlgorithmSignal constantSignal;
        private AlgorithmSignal sineWaveSignal;
        private int stepCount;
        /// <summary>
        /// -1 means generation has not started; the first calculation sets both to the current
        /// time.
        /// </summary>
        private double startPos = -1;
        private double xPos = -1;

        public CalcGenerate(AlgorithmManager algorithmManager) : base(algorithmManager, ESignalSourceIdentifier.Generate)
        {
            // Sample spacing in X units, by integer division: a frequency of 100 gives 100, and
            // 300 gives 33.
            intervalIn0Point1Ms = 10000 / GeneralSystemSettings.GenSignalOutputFrequency;
            // One sine or block cycle, in the same X units as the sample spacing.
            period = 10 * GeneralSystemSettings.GenSignalPeriod;
        }

        public override bool CheckLicense(ESignalIdentifier signalIdentifier)
        {
            return true;
        }

        protected override void InitializeAlgorithms()
        {
            if (Algorithms.Count > 0)
            {
                return;
            }

            if (GeneralSystemSettings.GenerateConstant)
            {
                constantSignal = new AlgorithmSignal(this, ESignalIdentifier.Constant);
                Algorithms.Add(constantSignal);
            }

            if (GeneralSystemSettings.GenerateSine)
            {
                sineWaveSignal = new AlgorithmSignal(this, ESignalIdentifier.SineWave);
                Algorithms.Add(sineWaveSignal);
            }

            if (GeneralSystemSettings.GenerateBlock)
            {
                blockWaveSignal = new AlgorithmSignal(this, ESignalIdentifier.BlockWave);
                Algorithms.Add(blockWaveSignal);
            }

            Logger.Info("CalcGenerate: generating Constant={0}, Sine={1}, Block={2}", GeneralSystemSettings.GenerateConstant, GeneralSystemSettings.GenerateSine, GeneralSystemSettings.GenerateBlock);
        }

        protected override void ModuleMeasurementActions()
        {
            if (constantSignal == null && sineWaveSignal == null && blockWaveSignal == null)
            {
                return;
            }

            // A single container named after the class holds the X axis shared by all generated
            // signals.
            var outputLlc = new LargeListContainer(DataFileName.Create(Measurement.MeasurementStorageDirectory,
                EDataType.Algorithm, EAxis.AxisX, GetType().Name)) { TimeConverter = new TimeConverter() };

            var signalsToAdd = new List<Signal>();
            Algorithms.Where(algoSignal => algoSignal.Licensed).ToList()
                .ForEach(algoSignal =>
                {
                    algoSignal.Initialize(outputLlc);
                    signalsToAdd.Add(algoSignal);
                });

            Measurement.AddAlgorithmSignals(outputLlc, signalsToAdd.ToArray());
        }

        protected override void CalculateModule(CancellationToken ct, bool calcAllSamples)
        {
            // no license
            if (constantSignal == null && sineWaveSignal == null && blockWaveSignal == null)
            {
                return;
            }

            var timeNow = TimeConverter.DateTimeToAbsoluteTime(Settings.SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow);
            // Counts calls, wrapping from 99 to 0; the sine offset is 0 below 30, 60 below 60 and
            // 90 otherwise.
            stepCount++;
            if (stepCount > 99)
            {
                stepCount = 0;
            }

            if (xPos == -1)
            {
                xPos = timeNow;
                startPos = timeNow;
            }

            // numSamples works out to (timeNow - xPos + 500) / interval. With spacing 100, the
            // first call gives 5 samples and puts xPos 500 ahead. A call 200 units later gives
            // (200 - 500 + 500) / 100 = 2. Once xPos is 500 or more ahead, nothing is added.
            var intervalError = (timeNow - xPos) / 10;

            var numSamples = (int)(10 * (intervalError + 50) / intervalIn0Point1Ms);

            for (int step = 0; step < numSamples; step++)
            {
                xPos += intervalIn0Point1Ms;
                constantSignal?.EnqueueSample(new Point(xPos, 100));

                if (sineWaveSignal != null)
                {
                    // Phase in cycles since the first sample, so one full sine wave spans period X
                    // units.
                    var angle = (xPos - startPos) / period;
                    var sineOffset = stepCount < 30 ? 0 : (stepCount < 60 ? 60 : 90);
                    sineWaveSignal.EnqueueSample(new Point(xPos, sineOffset + 50 * Math.Sin(angle * 2 * Math.PI)));
                }

                if (blockWaveSignal != null)
                {
                    // Counts samples within one cycle. With period 10000 and spacing 100 there are
                    // 100 per cycle: counts below 50 give 0 and the rest give 100.
                    blockWaveCount = (blockWaveCount + 1) % (int)(period / intervalIn0Point1Ms);
                    var yValue = blockWaveCount < (int)(period / intervalIn0Point1Ms / 2) ? 0 : 100;

                    blockWaveSignal.EnqueueSample(new Point(xPos, yValue));
                }

                // Checked after each sample, so a cancelled pass keeps the samples already
                // enqueued and leaves xPos where it stopped.
                if (ct.IsCancellationRequested)
                {
                    return;
                }
            }
        }
    }
}
