/*
 * Holds one hand grip step's results as a shared multiple-value signal block plus a description,
 * and converts them to and from one XML element. Writing lets the block build the element and then
 * adds the Description attribute to it; parsing replaces the block and has it read from the same
 * element.
 */
using System.Xml.Linq;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results;

public class HandGripManeuverStepResults : ManeuverStepResults
{
    public HandGripManeuverStepResults()
    {
        CommonMultipleValuesOfSignalManeuverStepResults = new CommonMultipleValuesOfSignalManeuverStepResults();
    }

    public CommonMultipleValuesOfSignalManeuverStepResults CommonMultipleValuesOfSignalManeuverStepResults { get; set; }

    #region Parsing and creating of settings xml.

    internal XElement CreateSettingsNode()
    {
        // The helper creates the element under the HandGripResults name. Description is added
        // afterwards, so Description must not be null (XAttribute rejects null), and the helper
        // must not already have added an attribute of that name, or XElement.Add throws.
        XElement step = CommonMultipleValuesOfSignalManeuverStepResults.CreateSettingsNode(GATSettings.XmlNames.HandGripResults.ToString(), CommonMultipleValuesOfSignalManeuverStepResults);
        step.Add(new XAttribute(GATSettings.XmlNames.Description.ToString(), Description));
        return step;
    }
    internal void ParseSettingsNode(XElement elem)
    {
        // Replacing the block before parsing keeps values from an earlier parse or edit out of the
        // new result.
        CommonMultipleValuesOfSignalManeuverStepResults = new CommonMultipleValuesOfSignalManeuverStepResults();
        Description = elem.Attribute(GATSettings.XmlNames.Description.ToString()).ParseString(string.Empty);
        CommonMultipleValuesOfSignalManeuverStepResults.ParseSettingsNode(elem, CommonMultipleValuesOfSignalManeuverStepResults);

    }
    #endregion
}
