/*
 * Converts a list of executed maneuvers to and from XML: ParseSettingsNode appends one
 * ExecutedManeuver per child element, and CreateSettingsNode writes each back under a new root
 * element in list order.
 */
using System.Xml.Linq;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT;

public class AllExecutedManeuvers
{
    public AllExecutedManeuvers() => ExecutedManeuvers = [];

    public IList<ExecutedManeuver> ExecutedManeuvers { get; }

    public void ParseSettingsNode(XElement settingsRootNode)
    {
        // Children are taken regardless of their name, and entries already in the list are kept.
        var executedManeuvers = settingsRootNode.Elements();
        foreach (var executedManeuver in executedManeuvers)
        {
            var maneuver = new ExecutedManeuver(executedManeuver);
            ExecutedManeuvers.Add(maneuver);
        }
    }

    internal XElement CreateSettingsNode()
    {
        var settingsRoot = new XElement(GATSettings.XmlNames.AllExecutedManeuvers.ToString());
        foreach (var executedManeuver in ExecutedManeuvers) settingsRoot.Add(executedManeuver.CreateSettingsNode());

        return settingsRoot;
    }
}
