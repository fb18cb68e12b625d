/*
 * Holds the beat samples recorded around one changeover for a single AV delay. It exposes a window
 * of up to eight samples on one side of the changeover. The preDelayChange flag picks the samples
 * before the changeover; otherwise the samples after it are used.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Jalmetor.NovaScope.Model.CRT
{
    public class AvDelayStep
    {
        public AvDelayStep(AppCrtProtocol appCrtProtocol, double avDelay, double initialAvDelay, bool preDelayChange)
        {
            AvDelay = avDelay;
            this.preDelayChange = preDelayChange;

            OptimizationValueBuffer = new ResultData<ResultSample>();
            ChangeoverTimestamp = double.NaN;
        }

        /// <summary>
        /// Used when loading: the given buffer replaces the empty one built by the chained
        /// constructor.
        /// </summary>
        public AvDelayStep(AppCrtProtocol appCrtProtocol, double avDelay, bool preDelayChange, double timestampChangeover, ResultData<ResultSample> optimizationValues)
            : this(appCrtProtocol, avDelay, 0.0, preDelayChange)
        {
            ChangeoverTimestamp = timestampChangeover;
            OptimizationValueBuffer = optimizationValues;
        }

        public double AvDelay { get; private set; }

        public int BeatsToGo { get; }

        public ResultData<ResultSample> OptimizationValueBuffer { get; }

        // absolute time in s (capture timestamps) as double value, value not valid when set to new changeover, when valid delta time for optimization to wait starts
        public double ChangeoverTimestamp { get; set; }

        /// <summary>
        /// Builds a fresh read-only list on every call. It is empty while the changeover is NaN, so
        /// loaded steps without a timestamp yield no samples.
        /// </summary>
        public ReadOnlyCollection<ResultSample> OptimizationValues
        {
            get
            {
                if (double.IsNaN(ChangeoverTimestamp))
                {
                    return new ReadOnlyCollection<ResultSample>(new List<ResultSample>());
                }
                else
                {
                    if (preDelayChange)
                        return new ReadOnlyCollection<ResultSample>(OptimizationValueBuffer.GetValuesBeforeTimestamp(ChangeoverTimestamp, NrBeatsPerDelayStep));
                    else
                        return new ReadOnlyCollection<ResultSample>(OptimizationValueBuffer.GetValuesAfterTimestamp(ChangeoverTimestamp, NrBeatsPerDelayStep));
                }
            }
        }

        /// <summary>
        /// The average is taken over the same windowed samples, and only its systolic value is
        /// used.
        /// </summary>
        public double AverageOptimizationValue { get { return ResultSample.Average(OptimizationValues).SYS; } }


        public const int NrBeatsPerDelayStep = 8;

        private readonly bool preDelayChange;
    }
}
