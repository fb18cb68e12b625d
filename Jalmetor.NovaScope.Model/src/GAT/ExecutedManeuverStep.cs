/*
 * Holds one executed step's type, description, time value and descriptive value, which
 * ExecutedManeuver writes to and reads from XML.
 */
using Jalmetor.NovaScope.General.Enums.GAT;

namespace Jalmetor.NovaScope.Model.GAT
{
    public class ExecutedManeuverStep
    {
        public EGATManeuverStepType StepType { get; set; }
        public string Description { get; set; } = string.Empty;
        public long TimeInTicks { get; set; }
        public string ValueUsedForStepDescription { get; set; } = string.Empty;
    }
}
