/*
 * Builds the XML node for a deep breathing maneuver: an element named after the maneuver type with
 * a Results child. That child holds one element per deep breathing step and, as attributes, the
 * respiratory sinus arrhythmia ratio and the five-breath-cycle flag.
 */
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results
{
    public class DeepBreathingManeuverResults : ManeuverResults
    {
        #region Constructor placeholder

        public DeepBreathingManeuverResults()
            : base(EGATManeuver.DeepBreathingTest)
        {
            // These defaults mean nothing is computed yet: a NaN ratio, no breath cycles and an
            // empty expected count.
            RespiratorySinusArrhythmiaRatio = double.NaN;
            AreThereAtLeastFiveBreathCycles = false;
            MaxBreathCycles = false;
            DetectedBreathCycles = 0;
            ExpectedBreathCycles = string.Empty;
        }

        #endregion Constructor placeholder

        #region Public Properties

        public double RespiratorySinusArrhythmiaRatio { get; set; }

        public bool AreThereAtLeastFiveBreathCycles { get; set; }
        public bool MaxBreathCycles { get; set; }
        public int DetectedBreathCycles { get; set; }
        public string ExpectedBreathCycles { get; set; }

        #endregion Public Properties

        internal XElement CreateSettingsNode()
        {
            var maneuversNode = new XElement(ManeuverType.ToString());

            var stepsNode = new XElement(GATSettings.XmlNames.Results.ToString());
            maneuversNode.Add(stepsNode);

            foreach (var stepResult in ManeuverStepResults)
            {
                // This is an exact type match, so other step types are not written.
                if (stepResult.GetType() == typeof(DeepBreathingManeuverStepResults))
                {
                    var dbImStepResults = (DeepBreathingManeuverStepResults)stepResult;
                    stepsNode.Add(dbImStepResults.CreateSettingsNode());
                }
            }

            // These attributes go on the Results child, not on the maneuver element. The double
            // and the bool are written through XmlConvert, giving text such as NaN or false.
            stepsNode.Add(
                new XAttribute(
                    GATSettings.XmlNames.RespiratorySinusArrhythmiaRatio.ToString(),
                    RespiratorySinusArrhythmiaRatio));

            stepsNode.Add(
                new XAttribute(
                    GATSettings.XmlNames.AreThereAtLeastFiveBreathCycles.ToString(),
                    AreThereAtLeastFiveBreathCycles));

            return maneuversNode;
        }
    }
}
