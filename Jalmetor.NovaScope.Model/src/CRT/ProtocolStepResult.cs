using System;
using System.Collections.Generic;
using System.Linq;


namespace Jalmetor.NovaScope.Model.CRT
{
    /// <summary>
    /// Groups protocol steps whose reference and actual AV delays both lie within 0.1 ms of this
    /// result's delays, so mean and spread are taken over comparable steps.
    /// </summary>
    public class ProtocolStepResult
    {
        // This value decides on when a new sample of a protocol step can be added
        private const double MaxDelayComparingError = 0.1; // in ms
        private double meanPressureDiff;
        private double semPressureDiff;
        private double standardDeviation;

        /// <summary>
        /// Class to hold the protocol step results related to a certain reference pressure/actual pressure combination
        /// </summary>
        public ProtocolStepResult(double referenceAvDelay, double actualAvDelay)
        {
            ReferenceAvDelay = referenceAvDelay;
            ActualAvDelay = actualAvDelay;

            StepsDone = new List<ProtocolStep>();
        }

        public double ReferenceAvDelay { get; }

        public double ActualAvDelay { get; }

        public List<ProtocolStep> StepsDone { get; }

        public List<ProtocolStep> IncludedStepsDone
        {
            get
            {
                // Only steps flagged IncludeInConclusion count; a fresh list is built on every
                // get, so callers may change it without touching StepsDone.
                return new List<ProtocolStep>(StepsDone).Where(p => p.IncludeInConclusion).ToList();
            }
        }

        // because of potential missing values, these values need to be calculated when needed
        public double MeanPressureDiff
        {
            get
            {
                // Recomputed on each read because steps can be added or excluded at any time after
                // construction.
                Calc();
                return meanPressureDiff;
            }
        }

        public double StandardDeviation
        {
            get
            {
                // With fewer than two included steps Calc leaves this field unchanged, so it still
                // holds the last value computed with two or more steps, or 0.
                Calc();
                return standardDeviation;
            }
        }

        public double SemPressureDiff
        {
            get
            {
                Calc();
                return semPressureDiff;
            }
        }

        public void AddProtocolStep(ProtocolStep step)
        {
            StepsDone.Add(step);
        }

        /// <summary>
        /// Determines whether the step can be added to this result. Differences between the
        /// reference and actual delay are checked, to make sure that a correct average is calculated
        /// </summary>
        public bool CanAddStep(ProtocolStep step)
        {
            if (step == null)
            {
                return false;
            }
            // Both delays must match within the tolerance; for example 100.05 against 100.0
            // passes, but 100.1 does not, because the check is strict.
            return Math.Abs(ReferenceAvDelay - step.ReferenceAvDelay) < MaxDelayComparingError &&
                Math.Abs(ActualAvDelay - step.ActualAvDelay) < MaxDelayComparingError;
        }

        private void Calc()
        {
            // The mean must be computed first, because CalcSem reads meanPressureDiff.
            CalcMean();
            CalcSem();
        }

        private void CalcMean()
        {
            var stepsForConc = IncludedStepsDone;
            switch (stepsForConc.Count)
            {
                case 0: // if no values are available, set impossible mean
                    meanPressureDiff = -1.0;
                    break;
                case 1: // if only one value is available, that is the mean

                    meanPressureDiff = stepsForConc[0].PressureDifference;
                    break;
                default:
                    {
                        double sum = 0.0;
                        foreach (ProtocolStep step in stepsForConc)
                        {
                            sum += step.PressureDifference;
                        }

                        meanPressureDiff = sum / stepsForConc.Count;
                    }

                    break;
            }
        }

        private void CalcSem()
        {
            var stepsForConc = IncludedStepsDone;
            switch (stepsForConc.Count)
            {
                case 0: // if no values are available, set impossible sem
                    semPressureDiff = -1.0;
                    break;
                case 1: // if only one value is available, there is no spread
                    semPressureDiff = 0;
                    break;
                default:
                    {
                        double errorSumSquared = 0.0;
                        foreach (ProtocolStep step in stepsForConc)
                        {
                            errorSumSquared += Math.Pow(step.PressureDifference - meanPressureDiff, 2);
                        }

                        // Sample standard deviation with an n - 1 divisor; for example,
                        // differences of 2 and 4 give a mean of 3, a squared sum of 2, an SD of
                        // about 1.414 and an SEM of 1.0.
                        standardDeviation = Math.Sqrt(errorSumSquared / (stepsForConc.Count - 1));
                        semPressureDiff = standardDeviation / Math.Sqrt(stepsForConc.Count);
                    }

                    break;
            }
        }
    }
}
