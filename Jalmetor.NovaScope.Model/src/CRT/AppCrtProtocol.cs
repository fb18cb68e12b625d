/*
 * Loads and saves the results of an AV-delay optimization protocol as XML, and holds them in a
 * ProtocolResults object. Load reads each recorded step under AllSteps and rebuilds its beat
 * samples at fixed spacing around the step's changeover time. It wraps each step in a ProtocolStep
 * and files it into ProtocolResults. Load then recomputes the curve fit and statistics, so derived
 * values are never read back from the file. Save writes the same step data plus the current fit
 * results. Save's beat timestamps are ignored by Load.
 */
using Jalmetor.NovaScope.General.Enums;
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;


namespace Jalmetor.NovaScope.Model.CRT
{
    /// <summary>
    /// Implements the application model contract, but only Init, Load, Save and
    /// ConnectLiveMeasurement do any work here.
    /// </summary>
    public class AppCrtProtocol : IAppModel, IDisposable
    {
        #region Properties

        /// <summary>
        /// Set only by Load, from the PacingDetect element, falling back to 16.0 when the attribute
        /// does not parse. Save writes it back unchanged.
        /// </summary>
        public double VvDelay { get; private set; }

        #region Protocol

        /// <summary>
        /// The constructor, Init and Load (when AllSteps is present) each replace this object, so
        /// callers should re-read the property rather than keep the reference.
        /// </summary>
        public ProtocolResults ProtocolResults { get; private set; }

        #endregion Protocol

        public const string AppName = "CRT";

        public EApplication AppType { get; }

        public XElement ApplicationDataNode { get; set; }

        /// <summary>
        /// Only stored by ConnectLiveMeasurement; nothing in this class reads it.
        /// </summary>
        public Measurement ActiveMeasurement { get; private set; }

        #endregion Properties

        #region Constructors

        public AppCrtProtocol()
        {
            AppType = EApplication.CRT;

            // initial data object, will be overridden when loaded
            ProtocolResults = new ProtocolResults();
        }
        #endregion Constructors


        #region Public Methods

        public void ConnectLiveMeasurement(Measurement measurement)
        {
            ActiveMeasurement = measurement;
        }

        public void Init()
        {
            // initial data object, will be overridden when loaded
            ProtocolResults = new ProtocolResults();
        }

        /// <summary>
        /// Start, Stop and Update are no-ops for this application.
        /// </summary>
        public void Start()
        {
            // do nothing
        }

        public void Stop()
        {
            // do nothing
        }

        /// <summary>
        /// Reads in three parts: PacingDetect, AllSteps and ProtocolResult. Any part that is absent
        /// leaves the matching state as it was, except IsProtocolFinished, which becomes true.
        /// </summary>
        public void Load(XElement node)
        {
            // A null node returns before anything is touched, so CalculateStatistics is not run
            // either.
            if (node == null) return;

            var pacingDetect = node.Element(PacingDetectXNodeName);
            if (pacingDetect != null)
            {
                VvDelay = pacingDetect.Attribute(VvDelayXAttributeName).ParseDouble(16.0);
            }

            var allSteps = node.Element(AllStepsXNodeName);
            // Existing results are discarded only when the file actually carries an AllSteps
            // element.
            if (allSteps != null)
            {
                // delete any old values
                ProtocolResults = new ProtocolResults();
                foreach (var stepResult in allSteps.Elements(StepResultXNodeName))
                {
                    // Both delays default to 120.0 when their attribute does not parse.
                    double referenceAvDelay = stepResult.Attribute(ReferenceAvDelayXAttributeName).ParseDouble(120.0);
                    double actualAvDelay = stepResult.Attribute(ActualAvDelayXAttributeName).ParseDouble(120.0);
                    var psr = new ProtocolStepResult(referenceAvDelay, actualAvDelay);
                    foreach (var step in stepResult.Elements(StepXNodeName))
                    {
                        bool referenceFirst = step.Attribute(ReferenceFirstXAttributeName).ParseBoolean(true);
                        // in case of protocol result from NS5 or older is loaded, the timestamp may be double-formatted (about 175816582452.0)
                        double changeoverTimestamp = double.NaN;
                        // A DateTime with zero ticks serves as the "not a date" sentinel, so a
                        // date at tick zero would also take the numeric fallback.
                        DateTime changeoverDateTime = step.Attribute(ChangeoverTimestampXAttributeName).ParseDateTime(new DateTime(0));
                        if (changeoverDateTime.Ticks != 0)
                        {
                            changeoverTimestamp = TimeConverter.DateTimeToAbsoluteTime(changeoverDateTime);
                        }
                        else
                        {
                            // Fallback for numeric timestamps, parsed with the invariant culture.
                            // A missing attribute yields a null string, for which TryParse returns
                            // false, giving NaN.
                            if (!double.TryParse(
                                    step.Attribute(ChangeoverTimestampXAttributeName)?.Value, NumberStyles.Any, CultureInfo.InvariantCulture,
                                    out changeoverTimestamp))
                            {
                                changeoverTimestamp = double.NaN;
                            }
                        }

                        bool includeInConclusion = step.Attribute(IncludeInConclusionXAttributeName).ParseBoolean(true);
                        var beatsBefore = step.Elements(BeatBeforeXNodeName);
                        var pressuresBefore = new ResultData<ResultSample>();
                        // Beats are spaced a fixed 10000 apart instead of using their saved times.
                        double optimizationPeriod = 10000.0;
                        // Places the last before-beat 5000 ahead of the changeover. For example,
                        // with 3 beats and changeover T the samples land at T-25000, T-15000 and
                        // T-5000. A NaN changeover makes every timestamp NaN.
                        double timestamp = changeoverTimestamp + 5000.0 - beatsBefore.Count() * optimizationPeriod;
                        foreach (var beatBefore in beatsBefore)
                        {
                            bool isBeatValid = false;
                            // An explicit isValid attribute wins; otherwise validity is inferred
                            // from whether the pressure parses to a number.
                            if (beatBefore.Attribute(IsValidXAttributeName) != null)
                            {
                                isBeatValid = beatBefore.Attribute(IsValidXAttributeName).ParseBoolean(false);
                            }
                            else
                            {
                                isBeatValid = !double.IsNaN(beatBefore.Attribute(PressureXAttributeName).ParseDouble(0.0));
                            }
                            // Samples are keyed by the synthetic timestamp, which is what later
                            // splits them into before and after the changeover.
                            var resultSample = new ResultSample(timestamp, isBeatValid);
                            resultSample.SYS = beatBefore.Attribute(PressureXAttributeName).ParseDouble(double.NaN);
                            pressuresBefore.Add(timestamp, resultSample);
                            timestamp += optimizationPeriod;
                        }

                        var beatsAfter = step.Elements(BeatAfterXNodeName);
                        var pressuresAfter = new ResultData<ResultSample>();
                        // After-beats start 5000 past the changeover and advance by the same
                        // period, e.g. T+5000, T+15000 and so on.
                        timestamp = changeoverTimestamp + 5000.0;
                        foreach (var beatAfter in beatsAfter)
                        {
                            bool isBeatValid = false;
                            if (beatAfter.Attribute(IsValidXAttributeName) != null)
                            {
                                isBeatValid = beatAfter.Attribute(IsValidXAttributeName).ParseBoolean(false);
                            }
                            else
                            {
                                isBeatValid = !double.IsNaN(beatAfter.Attribute(PressureXAttributeName).ParseDouble(double.NaN));
                            }
                            var resultSample = new ResultSample(timestamp, isBeatValid);
                            resultSample.SYS = beatAfter.Attribute(PressureXAttributeName).ParseDouble(0.0);
                            pressuresAfter.Add(timestamp, resultSample);
                            timestamp += optimizationPeriod;
                        }

                        // The constructor hands the before and after buffers to the reference or
                        // actual delay depending on referenceFirst.
                        var protocolStep = new ProtocolStep(
                            this,
                            referenceAvDelay, actualAvDelay,
                            referenceFirst,
                            changeoverTimestamp,
                            pressuresBefore,
                            pressuresAfter,
                            includeInConclusion);
                        psr.AddProtocolStep(protocolStep);
                        // ProtocolResults decides which step result receives the step. A step
                        // already present is not added again.
                        ProtocolResults.AddProtocolStep(protocolStep);
                    }
                }
            }

            var protocolResult = node.Element(ProtocolResultXNodeName);
            if (protocolResult != null)
            {
                // Defaults to finished when the attribute does not parse.
                ProtocolResults.IsProtocolFinished = protocolResult.Attribute(IsFinishedXAttributeName).ParseBoolean(true);
            }
            else
            {
                ProtocolResults.IsProtocolFinished = true;
            }
            // Rebuilds the curve fit, optimum and confidence interval from the included steps;
            // this is why the saved CurveFit values are never read.
            ProtocolResults.CalculateStatistics();
        }

        /// <summary>
        /// Appends to the given node without clearing it, so calling it twice on one node
        /// duplicates every element. The node must not be null.
        /// </summary>
        public void Save(XElement node)
        {
            XElement pacingDetect = new XElement(PacingDetectXNodeName);

            node.Add(pacingDetect);

            // Both pacing flags are always written as false.
            pacingDetect.Add(new XAttribute(UsePacingSpikesXAttributeName, false.ToString(CultureInfo.InvariantCulture)));
            pacingDetect.Add(new XAttribute(IsBiVentricularXAttributeName, false.ToString(CultureInfo.InvariantCulture)));
            pacingDetect.Add(new XAttribute(VvDelayXAttributeName, VvDelay.ToString(CultureInfo.InvariantCulture)));

            XElement allSteps = new XElement(AllStepsXNodeName);
            node.Add(allSteps);
            foreach (var psr in ProtocolResults.StepResults)
            {
                XElement stepResult = new XElement(StepResultXNodeName);
                allSteps.Add(stepResult);

                stepResult.Add(new XAttribute(ReferenceAvDelayXAttributeName, psr.ReferenceAvDelay.ToString(CultureInfo.InvariantCulture)));
                stepResult.Add(new XAttribute(ActualAvDelayXAttributeName, psr.ActualAvDelay.ToString(CultureInfo.InvariantCulture)));
                foreach (var step in psr.StepsDone)
                {
                    XElement stepElement = new XElement(StepXNodeName);
                    stepResult.Add(stepElement);

                    // convert timestamps (absolute, in s, starting at midnight) to normal timestamps (datetime), needed for absolute time (seconds)
                    string normalDateString = TimeConverter.AbsoluteTimeToDateTime(step.ChangeoverTimestamp).ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.ffff");

                    // The changeover is stored as a UTC date string with four fractional second
                    // digits, which Load parses back as a DateTime.
                    stepElement.Add(new XAttribute(ChangeoverTimestampXAttributeName, normalDateString));
                    // The averages are informational; Load recomputes them from the beats.
                    stepElement.Add(new XAttribute(PressureAvgBeforeXAttributeName, step.AveragePressureBeforeChangeover.ToString(CultureInfo.InvariantCulture)));
                    stepElement.Add(new XAttribute(PressureAvgAfterXAttributeName, step.AveragePressureAfterChangeover.ToString(CultureInfo.InvariantCulture)));
                    stepElement.Add(new XAttribute(ReferenceFirstXAttributeName, step.ReferenceFirst.ToString(CultureInfo.InvariantCulture)));
                    stepElement.Add(new XAttribute(IncludeInConclusionXAttributeName, step.IncludeInConclusion.ToString(CultureInfo.InvariantCulture)));

                    // using source data of either reference or actual delay, depending on referenceFirst
                    foreach (var pressSampleBefore in step.PressureSamplesBeforeChangeover)
                    {
                        var beatBefore = new XElement(BeatBeforeXNodeName);
                        stepElement.Add(beatBefore);

                        // A bool passed to XAttribute is written in XML form as lowercase true or
                        // false.
                        beatBefore.Add(new XAttribute(IsValidXAttributeName, pressSampleBefore.IsValid));
                        beatBefore.Add(new XAttribute(PressureXAttributeName, pressSampleBefore.SYS.ToString(CultureInfo.InvariantCulture)));

                        // save absolute time in s as date/time format
                        var normalDate = TimeConverter.AbsoluteTimeToDateTime(pressSampleBefore.Timestamp).ToUniversalTime();

                        // Load does not read this attribute; it rebuilds beat times from the
                        // changeover and the beat order.
                        beatBefore.Add(new XAttribute(BeatTimeStampXAttributeName, normalDate.ToString("yyyy-MM-dd HH:mm:ss.ffff")));
                    }

                    // using source data of either reference or actual delay, depending on referenceFirst
                    foreach (var pressSampleAfter in step.PressureSamplesAfterChangeover)
                    {
                        var beatAfter = new XElement(BeatAfterXNodeName);
                        stepElement.Add(beatAfter);

                        beatAfter.Add(new XAttribute(IsValidXAttributeName, pressSampleAfter.IsValid));
                        beatAfter.Add(new XAttribute(PressureXAttributeName, pressSampleAfter.SYS.ToString(CultureInfo.InvariantCulture)));

                        // save absolute time in s as date/time format
                        var normalDate = TimeConverter.AbsoluteTimeToDateTime(pressSampleAfter.Timestamp).ToUniversalTime();

                        beatAfter.Add(new XAttribute(BeatTimeStampXAttributeName, normalDate.ToString("yyyy-MM-dd HH:mm:ss.ffff")));
                    }
                }
            }
            XElement protocolResult = new XElement(ProtocolResultXNodeName);
            node.Add(protocolResult);

            protocolResult.Add(new XAttribute(IsFinishedXAttributeName, ProtocolResults.IsProtocolFinished));
            // Everything under this element is derived output, recomputed by CalculateStatistics
            // on Load.
            protocolResult.Add(new XAttribute("data", "Will be recalculated when loaded; saved only for convenience..."));

            var curveFit = new XElement(CurveFitXNodeName);
            protocolResult.Add(curveFit);

            curveFit.Add(new XAttribute("formula", "pressure = a*x^2 + b*x + c"));
            // ProtocolResults builds a second-order CurveFit, whose coefficient array always has
            // three entries (index 2 is the squared term). Before a successful fit they are all
            // zero.
            curveFit.Add(new XAttribute("a", ProtocolResults.CurveFit.Coefficients[2]));
            curveFit.Add(new XAttribute("b", ProtocolResults.CurveFit.Coefficients[1]));
            curveFit.Add(new XAttribute("c", ProtocolResults.CurveFit.Coefficients[0]));

            var curveOptimum = new XElement(CurveOptimumXNodeName);
            protocolResult.Add(curveOptimum);

            // These are NaN whenever no valid fit exists, and then the attribute text is NaN.
            curveOptimum.Add(new XAttribute(AvDelayXAttributeName, ProtocolResults.OptimalAVDelay));
            curveOptimum.Add(new XAttribute(ScatterXAttributeName, ProtocolResults.Scatter));
            curveOptimum.Add(new XAttribute(CurvatureXAttributeName, ProtocolResults.Curvature));
            curveOptimum.Add(new XAttribute(ConfidenceInterval95MinXAttributeName, ProtocolResults.ConfidenceInterval95Min));
            curveOptimum.Add(new XAttribute(ConfidenceInterval95MaxXAttributeName, ProtocolResults.ConfidenceInterval95Max));
        }

        public void Update()
        {
        }

        #endregion Public Methods

        #region Private Methods

        private const string PacingDetectXNodeName = "PacingDetect";
        private const string UsePacingSpikesXAttributeName = "usePacingSpikes";
        private const string IsBiVentricularXAttributeName = "isBiVentricular";
        private const string VvDelayXAttributeName = "vvDelay_ms";

        private const string AllStepsXNodeName = "AllSteps";
        private const string StepResultXNodeName = "StepResult";
        private const string ReferenceAvDelayXAttributeName = "referenceAvDelay_ms";
        private const string ActualAvDelayXAttributeName = "actualAvDelay_ms";
        private const string StepXNodeName = "Step";
        private const string ChangeoverTimestampXAttributeName = "changeoverTimestamp";
        private const string PressureAvgBeforeXAttributeName = "avgSYSBefore_mmHg";
        private const string PressureAvgAfterXAttributeName = "avgSYSAfter_mmHg";
        private const string ReferenceFirstXAttributeName = "ReferenceFirst";
        private const string IncludeInConclusionXAttributeName = "IncludeInConclusion";
        private const string BeatBeforeXNodeName = "BeatBefore";
        private const string BeatAfterXNodeName = "BeatAfter";
        private const string IsValidXAttributeName = "isValid";
        private const string BeatTimeStampXAttributeName = "beatTimeStamp";
        private const string PressureXAttributeName = "SYS_mmHg";

        private const string ProtocolResultXNodeName = "ProtocolResult";
        private const string IsFinishedXAttributeName = "IsFinished";
        private const string CurveFitXNodeName = "CurveFit";
        private const string CurveOptimumXNodeName = "CurveOptimum";
        private const string AvDelayXAttributeName = "avDelay_ms";
        private const string ScatterXAttributeName = "scatter";
        private const string CurvatureXAttributeName = "curvature";
        private const string ConfidenceInterval95MinXAttributeName = "confidenceInterval95Min";
        private const string ConfidenceInterval95MaxXAttributeName = "confidenceInterval95Max";

        #endregion Private Methods

        #region IDisposable Support

        /// <summary>
        /// Only records that Dispose ran; no resources are released.
        /// </summary>
        private bool disposedValue = false;

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// These three hardware-related members are no-ops for this application.
        /// </summary>
        public void CheckAndUpdateEcgAmplificationStage()
        {
        }

        public void EnablePhysiocal()
        {
        }

        public void DisablePhysiocal()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        #endregion IDisposable Support
    }
}
