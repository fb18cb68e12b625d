/*
 * Pairs a reference AV delay with an actual AV delay measured across one changeover. The
 * referenceFirst flag decides which delay's samples come before the changeover and which come
 * after. All pressure values are computed on demand from the two AvDelayStep objects. An event is
 * raised whenever the stored inclusion flag changes.
 */
using System;
using System.Collections.ObjectModel;

namespace Jalmetor.NovaScope.Model.CRT
{
    public class ProtocolStep
    {
        #region Events

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event EventHandler IncludeInConclusionChanged = (_, _) => { };

        #endregion Events

        #region Properties

        public double ReferenceAvDelay { get { return referenceDelayStep.AvDelay; } }

        public double ActualAvDelay { get { return actualDelayStep.AvDelay; } }

        public bool ReferenceFirst { get; }

        /// <summary>
        /// Both delay steps are built with the same changeover, so reading it from the actual step
        /// loses nothing.
        /// </summary>
        public double ChangeoverTimestamp { get { return actualDelayStep.ChangeoverTimestamp; } }

        public ReadOnlyCollection<ResultSample> PressureSamplesBeforeChangeover
        {
            get { return ReferenceFirst ? referenceDelayStep.OptimizationValues : actualDelayStep.OptimizationValues; }
        }

        public ReadOnlyCollection<ResultSample> PressureSamplesAfterChangeover
        {
            get { return ReferenceFirst ? actualDelayStep.OptimizationValues : referenceDelayStep.OptimizationValues; }
        }

        public double AveragePressureBeforeChangeover { get { return ReferenceFirst ? referenceDelayStep.AverageOptimizationValue : actualDelayStep.AverageOptimizationValue; } }

        public double AveragePressureAfterChangeover { get { return ReferenceFirst ? actualDelayStep.AverageOptimizationValue : referenceDelayStep.AverageOptimizationValue; } }

        /// <summary>
        /// Always gives actual minus reference, whatever the order. For example, with reference 120
        /// mmHg and actual 125 mmHg the result is +5 either way. It is NaN when either side has no
        /// samples.
        /// </summary>
        public double PressureDifference { get { return ReferenceFirst ? AveragePressureAfterChangeover - AveragePressureBeforeChangeover : AveragePressureBeforeChangeover - AveragePressureAfterChangeover; } }

        // steps without a valid pressure difference between reference and actual delays are not included in the conclusion
        public bool IncludeInConclusion
        {
            // The stored flag can be true while this returns false, because a NaN difference
            // forces exclusion.
            get { return includeInConclusion && !double.IsNaN(PressureDifference); }
            set
            {
                // The event fires only when the stored flag changes, not when the NaN rule alone
                // changes the result.
                if (includeInConclusion != value)
                {
                    includeInConclusion = value;
                    IncludeInConclusionChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion Properties

        #region Constructors

        public ProtocolStep(AppCrtProtocol appCrtProtocol, double referenceAvDelay, double actualAvDelay, bool referenceFirst, double timestampChangeover, ResultData<ResultSample> beatsBefore, ResultData<ResultSample> beatsAfter, bool includeInConclusion)
        {
            ReferenceFirst = referenceFirst;
            // The delay recorded first gets the before-changeover buffer and is marked
            // preDelayChange; the other gets the after buffer.
            if (ReferenceFirst)
            {
                referenceDelayStep = new AvDelayStep(appCrtProtocol, referenceAvDelay, true, timestampChangeover, beatsBefore);
                actualDelayStep = new AvDelayStep(appCrtProtocol, actualAvDelay, false, timestampChangeover, beatsAfter);
            }
            else
            {
                actualDelayStep = new AvDelayStep(appCrtProtocol, actualAvDelay, true, timestampChangeover, beatsBefore);
                referenceDelayStep = new AvDelayStep(appCrtProtocol, referenceAvDelay, false, timestampChangeover, beatsAfter);
            }

            appCrtModelAndHwAccess = appCrtProtocol;
            this.includeInConclusion = includeInConclusion;
        }

        #endregion Constructors

        #region Private Fields

        private readonly AppCrtProtocol appCrtModelAndHwAccess;

        private AvDelayStep actualDelayStep;
        private AvDelayStep referenceDelayStep;
        private bool includeInConclusion = false;

        #endregion Private Fields
    }
}
