/*
 * Builds the XML node for a cold pressor maneuver: an element named after the maneuver type with a
 * Results child that collects one element per step.
 */
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results
{
    public class ColdPressorManeuverResults : ManeuverResults
    {
        #region Constructor placeholder

        public ColdPressorManeuverResults()
            : base(EGATManeuver.ColdPressorTest)
        {
        }

        #endregion Constructor placeholder

        internal XElement CreateSettingsNode()
        {
            var maneuversNode = new XElement(ManeuverType.ToString());

            var stepsNode = new XElement(GATSettings.XmlNames.Results.ToString());
            maneuversNode.Add(stepsNode);

            foreach (var stepResult in ManeuverStepResults)
            {
                // Only steps whose runtime type is exactly ColdPressorManeuverStepResults are
                // written; every other entry is skipped without notice.
                if (stepResult.GetType() == typeof(ColdPressorManeuverStepResults))
                {
                    var cpImStepResults = (ColdPressorManeuverStepResults)stepResult;
                    stepsNode.Add(cpImStepResults.CreateSettingsNode());
                }
            }

            return maneuversNode;
        }
    }
}
