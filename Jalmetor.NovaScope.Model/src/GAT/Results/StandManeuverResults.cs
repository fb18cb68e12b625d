/*
 * Writes stand maneuver results to XML. The element is named after ManeuverType, and it keeps only
 * step entries whose runtime type is exactly StandManeuverStepResults. Each kept step builds its
 * own child through its own writer.
 */
using System.Xml.Linq;

using Jalmetor.NovaScope.General.Enums.GAT;

using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results;

/// <summary>
/// Results of the stand maneuver. The element is named after the maneuver type, with the steps
/// under a Results child.
/// </summary>
public class StandManeuverResults : ManeuverResults
{
    #region Constructor & destructor.
    public StandManeuverResults()
        : base(EGATManeuver.StandTest)
    {
    }
    #endregion

  
    #region Parsing and creating of settings xml.

    internal XElement CreateSettingsNode()
    {
        XElement maneuver = new(this.ManeuverType.ToString());

        // Added before the loop, so an empty or non-matching step list still yields an empty
        // Results child.
        XElement stepRoot = new(GATSettings.XmlNames.Results.ToString());
        maneuver.Add(stepRoot);
        foreach (ManeuverStepResults maneuverStepResults in this.ManeuverStepResults)
        {
            // The check is on the exact type, so entries of other step types, or of classes
            // derived from StandManeuverStepResults, are left out without any error.
            if (maneuverStepResults.GetType() == typeof(StandManeuverStepResults))
            {
                StandManeuverStepResults standManeuverStepResults = (StandManeuverStepResults)maneuverStepResults;
                stepRoot.Add(standManeuverStepResults.CreateSettingsNode());
            }
        }

        return maneuver;
    }
    #endregion
}
