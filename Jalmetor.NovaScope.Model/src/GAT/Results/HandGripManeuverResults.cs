using System.Xml.Linq;

using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results;

/// <summary>
/// Results of the handgrip maneuver. Only steps whose exact runtime type is
/// HandGripManeuverStepResults are written to XML.
/// </summary>
public class HandGripManeuverResults : ManeuverResults
{
    public HandGripManeuverResults()
        : base(EGATManeuver.HandGripTest)
    {
    }
    internal XElement CreateSettingsNode()
    {
        XElement maneuver = new XElement(ManeuverType.ToString());

        // The step container is added even when no step matches, so the output always holds an
        // empty Results element at least.
        XElement stepRoot = new(GATSettings.XmlNames.Results.ToString());
        maneuver.Add(stepRoot);
        foreach (ManeuverStepResults maneuverStepResults in ManeuverStepResults)
        {
            // Exact type match, not "is". Steps of any other type, derived types included, are
            // skipped silently rather than failing.
            if (maneuverStepResults.GetType() == typeof(HandGripManeuverStepResults))
            {
                HandGripManeuverStepResults handGripManeuverStepResults = (HandGripManeuverStepResults)maneuverStepResults;
                stepRoot.Add(handGripManeuverStepResults.CreateSettingsNode());
            }
        }

        return maneuver;
    }
}
