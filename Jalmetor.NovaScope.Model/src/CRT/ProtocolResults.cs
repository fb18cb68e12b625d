using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalmetor.NovaScope.Model.CRT
{
    // Container for all data related to the protocol results
    public class ProtocolResults
    {
        #region Constructors

        /// <summary>
        /// Uses an order-2 fit, so the optimum is the parabola vertex.
        /// </summary>
        public ProtocolResults()
        {
            StepResults = new List<ProtocolStepResult>();

            CurveFit = new CurveFit(2);
            IsProtocolFinished = false;
        }

        #endregion Constructors

        #region Properties

        public List<ProtocolStepResult> StepResults { get; private set; }
        public List<ProtocolStep> StepResultSteps { get { return StepResults.SelectMany(psr => psr.StepsDone).ToList(); } }
        /// <summary>
        /// Only step results with at least one included step feed the curve and statistics.
        /// </summary>
        public List<ProtocolStepResult> IncludedStepResults { get { return StepResults.Where(sr => sr.IncludedStepsDone.Count > 0).ToList(); } }
        public bool HasPoints { get { return StepResults.Count > 0; } }
        public bool IsProtocolFinished { get; set; }
        public CurveFit CurveFit { get; }

        // result calculations
        public double OptimalAVDelay { get; private set; }

        public double Curvature { get; private set; }
        public double Scatter { get; private set; }
        public double ConfidenceInterval95Min { get; private set; }
        public double ConfidenceInterval95Max { get; private set; }

        public bool CanDeleteLastProtocolStepAddition { get { return lastStepResultAdditionIndex >= 0; } }

        #endregion Properties

        /// <summary>
        /// Adds a ProtocolStep, identifying the fitting ProtocolStepResult to add it to.
        /// </summary>
        /// <param name="step">the protocol step to add</param>
        public void AddProtocolStep(ProtocolStep step)
        {
            // A repeated step only moves the undo index to its existing group. It is never added
            // twice.
            if (StepResultSteps.Contains(step))
            {
                // get index of existing result, we don't want one protocol step in more than one protocol step result
                lastStepResultAdditionIndex = StepResults.FindIndex(psr => psr.StepsDone.Contains(step));
                return;
            }
            // The step joins the first group that accepts it, otherwise it starts a new group.
            var protocolStepResultIndex = StepResults.FindIndex(psr => psr.CanAddStep(step));
            if (protocolStepResultIndex < 0)
            {
                var newStepResult = new ProtocolStepResult(step.ReferenceAvDelay, step.ActualAvDelay);
                StepResults.Add(newStepResult);
                newStepResult.AddProtocolStep(step);
                lastStepResultAdditionIndex = StepResults.Count - 1;
            }
            else
            {
                StepResults[protocolStepResultIndex].AddProtocolStep(step);
                lastStepResultAdditionIndex = protocolStepResultIndex;
            }
        }

        /// <summary>
        /// Calculates the curve fit and resulting optimal delay (actualAvDelay) and statistics.
        /// </summary>
        public void CalculateStatistics()
        {
            // All results start as NaN, so outputs stay NaN whenever the fit cannot be made, for
            // example with fewer than 3 included delays.
            Scatter = double.NaN;
            OptimalAVDelay = double.NaN;
            Curvature = double.NaN;
            ConfidenceInterval95Min = double.NaN;
            ConfidenceInterval95Max = double.NaN;

            CurveFit.ClearSourcePoints();

            if (IncludedStepResults.Count > 0)
            {
                // using polynomial curve fit err on side of stability, we use pol degree 2; degree 3 was too sensitive
                double stdDeviationSum = 0.0;
                double includedStepsSum = 0.0;
                double minimumActualAvDelay = IncludedStepResults[0].ActualAvDelay;
                double maximumActualAvDelay = IncludedStepResults[0].ActualAvDelay;

                foreach (var sr in IncludedStepResults)
                {
                    CurveFit.AddSourcePoint(sr.ActualAvDelay, sr.MeanPressureDiff);
                    stdDeviationSum += sr.StandardDeviation * sr.StandardDeviation;
                    includedStepsSum += sr.IncludedStepsDone.Count;

                    if (sr.ActualAvDelay < minimumActualAvDelay) { minimumActualAvDelay = sr.ActualAvDelay; }
                    if (sr.ActualAvDelay > maximumActualAvDelay) { maximumActualAvDelay = sr.ActualAvDelay; }
                }

                // Scatter is the RMS of the per-group standard deviations. With deviations of 3
                // and 4, it is sqrt((9+16)/2) ≈ 3.54.
                Scatter = Math.Sqrt(stdDeviationSum / IncludedStepResults.Count);
                CurveFit.FitCurve();

                if (CurveFit.HasValidCurve)
                {
                    // optimum = -coefficients[1] / (2*coefficients[2])  = -b / 2a)
                    double a = CurveFit.Coefficients[2];
                    double b = CurveFit.Coefficients[1];
                    // This is the vertex x = -b/2a. When a is positive the curve has a minimum,
                    // not a maximum.
                    OptimalAVDelay = -b / (2.0 * a);
                    Curvature = a;

                    // The count is deliberately one more than the number of groups, so 6 groups
                    // give s=7.
                    double numMeasurements = IncludedStepResults.Count + 1;  // fencepost error: 7 steps -> 6 xy points

                    // on average 1 step = 1 xy data point
                    double stepsPerPoint = includedStepsSum / IncludedStepResults.Count;

                    // maximum and minimum AV delays
                    double range = maximumActualAvDelay - minimumActualAvDelay;

                    // calculate ratio of the chosen optimum to the (max and min) range of av delay, skew factor
                    double skewFactor = Math.Abs(2.0 * ((maximumActualAvDelay + minimumActualAvDelay) / 2.0 - OptimalAVDelay) / range);

                    double error = CalculateStandardErrorOfOptimum(stepsPerPoint, numMeasurements, range, Scatter, Curvature, skewFactor);

                    // 1.96 standard errors give the two-sided 95% normal interval.
                    ConfidenceInterval95Min = OptimalAVDelay - 1.96 * error;
                    ConfidenceInterval95Max = OptimalAVDelay + 1.96 * error;
                }
            }
        }

        /// <summary>
        /// Applies the initial intrinsic rhythm by keeping only the step results with delays smaller than the intrinsic rhythm delay.
        /// </summary>
        /// <param name="intrinsicRhythmDelay">the intrinsic rhythm delay</param>
        public void ApplyIntrinsicRhythm(double intrinsicRhythmDelay)
        {
            // Keeps only delays below the intrinsic delay. Statistics are not recalculated here.
            StepResults = StepResults.Where(psr => psr.ActualAvDelay < intrinsicRhythmDelay).ToList();
        }

        /// <summary>
        /// Calculates the statistical "error" of the optimal AV delay. It should reflect the magnitude of uncertainty involved in the
        /// calculation of this optimum.
        /// </summary>
        /// <param name="r">
        ///   steps per point: the average number of steps (measurements) contributing to each data point.
        /// </param>
        /// <param name="s">
        ///   (number of measurements, in this case xy points)
        ///    This adds slightly conservative estimate of 1 point to both axes. However it reduces the standard error so smaller spread of
        ///    points "helps" the resulting estimate more than for larger spread.
        /// </param>
        /// <param name="w">
        ///   Maximum - Minimum (of the AV delays used in the measurements); the difference of the largest AvDelay minus the smallest AV delay.
        /// </param>
        /// <param name="ms">
        ///   Mean or average error for each measurement - scatter; an estimate of how badly the measurements are fitted by the polynomial model
        /// </param>
        /// <param name="a">
        ///   the quadratic coefficient of the curve model
        /// </param>
        /// <param name="e">
        ///    The relative position within the measured AV delays, specifically the ratio of the chosen optimum to the range of delays.
        ///    0 if chosen optimum was placed exactly between min and max AV delays used, 1 if it lies on min or max.
        /// </param>
        /// <returns>the standard error of the optimal AV delay</returns>
        private static double CalculateStandardErrorOfOptimum(double r, double s, double w, double ms, double a, double e)
        {
            // Only the size of the curvature matters for the error.
            a = Math.Abs(a);
            try
            {
                // Double division never throws, so zero w, a or r*s gives Infinity or NaN rather
                // than reaching the catch. s=2 makes s*s-4 zero.
                return (Math.Sqrt(3.0) / (Math.Sqrt(r * s)) * (1.0 / w) * ((s - 1.0) / Math.Sqrt(s * s - 1.0)) * (ms / a) * Math.Sqrt(1.0 + 15.0 * (s - 1.0) * (s - 1.0) * e * e / (s * s - 4.0)));
            }
            catch (DivideByZeroException)
            {
                return double.NaN;
            }
        }

        private int lastStepResultAdditionIndex = -1; // used for 'delete protocol step addition'
    }
}
