using System.Xml.Linq;

using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results;

/// <summary>
/// Results of the tilt table maneuver. The steps are written under a Results child of an
/// element named after the maneuver type.
/// </summary>
public class TiltTableManeuverResults : ManeuverResults
{
    public TiltTableManeuverResults()
        : base(EGATManeuver.TiltTableTest)
    {
    }
    internal XElement CreateSettingsNode()
    {
        XElement maneuver = new XElement(ManeuverType.ToString());

        // The container is added before the loop, so it exists even when no step matches.
        XElement stepRoot = new(GATSettings.XmlNames.Results.ToString());
        maneuver.Add(stepRoot);
        foreach (ManeuverStepResults maneuverStepResults in ManeuverStepResults)
        {
            // Exact type comparison. Any step that is not precisely TiltTableManeuverStepResults
            // is skipped without an error.
            if (maneuverStepResults.GetType() == typeof(TiltTableManeuverStepResults))
            {
                TiltTableManeuverStepResults tiltTableManeuverStepResults = (TiltTableManeuverStepResults)maneuverStepResults;
                stepRoot.Add(tiltTableManeuverStepResults.CreateSettingsNode());
            }
        }

        return maneuver;
    }
}
