/*
 * Builds the XML node for a carotid sinus massage maneuver. The node is an element named after the
 * maneuver type, with a Results child into which each matching step result writes its own element.
 */
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results
{
    public class CarotidSinusMassageManeuverResults : ManeuverResults
    {
        #region Constructor placeholder

        public CarotidSinusMassageManeuverResults()
            : base(EGATManeuver.CarotidSinusMassageTest)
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
                // The test is an exact runtime type match, so any other step type, including a
                // subclass of this one, is left out of the node.
                if (stepResult.GetType() == typeof(CarotidSinusMassageManeuverStepResults))
                {
                    var csmImStepResults = (CarotidSinusMassageManeuverStepResults)stepResult;
                    stepsNode.Add(csmImStepResults.CreateSettingsNode());
                }
            }

            return maneuversNode;
        }
    }
}
