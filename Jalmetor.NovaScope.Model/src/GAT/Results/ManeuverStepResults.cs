/*
 * Base for one step's results; Description starts empty, not null.
 */
namespace Jalmetor.NovaScope.Model.GAT.Results;

public class ManeuverStepResults
{
    public string Description { get; set; } = string.Empty;
}
