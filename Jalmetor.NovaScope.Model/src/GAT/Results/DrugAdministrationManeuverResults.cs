/*
 * Builds the XML node for a drug administration maneuver: an element named after the maneuver type
 * with a Results child collecting the elements written by each step.
 */
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results
{
    public class DrugAdministrationManeuverResults : ManeuverResults
    {
        #region Constructor placeholder

        public DrugAdministrationManeuverResults()
            : base(EGATManeuver.DrugsAdministrationTest)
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
                // Only entries of exactly this step type are written; anything else in the list,
                // including a subclass, is skipped.
                if (stepResult.GetType() == typeof(DrugAdministrationManeuverStepResults))
                {
                    var daImStepResults = (DrugAdministrationManeuverStepResults)stepResult;
                    stepsNode.Add(daImStepResults.CreateSettingsNode());
                }
            }

            return maneuversNode;
        }
    }
}
