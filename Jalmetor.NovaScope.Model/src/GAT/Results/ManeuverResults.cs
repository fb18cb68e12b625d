/*
 * Base for one maneuver's results: a fixed maneuver type, a list of step results and an HRV block,
 * all created non-null.
 */
using System.Collections.Generic;

using Jalmetor.NovaScope.General.Enums.GAT;


namespace Jalmetor.NovaScope.Model.GAT.Results;

public class ManeuverResults
{
    /// <summary>
    /// Internal, so only code in this assembly constructs it, and each subclass passes its own
    /// maneuver type.
    /// </summary>
    internal ManeuverResults(EGATManeuver maneuverType)
    {
        ManeuverType = maneuverType;
        ManeuverStepResults = new List<ManeuverStepResults>();
        HRVResults = new HRVResults();
    }

    public EGATManeuver ManeuverType { get; private set; }

    public HRVResults HRVResults { get; set; }

    public List<ManeuverStepResults> ManeuverStepResults { get; set; }
}
