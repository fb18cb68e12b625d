/*
 * Holds one tilt table step's results as a shared multiple-value signal block plus a description,
 * and converts them to and from one XML element. It has the same shape as the hand grip step
 * except for the element name. Writing lets the block build the element before the description is
 * added; parsing replaces the block and fills it from the same element.
 */
using Jalmetor.NovaScope.Settings.Gat;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;

namespace Jalmetor.NovaScope.Model.GAT.Results
{
    public class TiltTableManeuverStepResults : ManeuverStepResults
    {
        public TiltTableManeuverStepResults() 
        {
            CommonMultipleValuesOfSignalManeuverStepResults = new CommonMultipleValuesOfSignalManeuverStepResults();
        }

        public CommonMultipleValuesOfSignalManeuverStepResults CommonMultipleValuesOfSignalManeuverStepResults { get; set; }

        #region Parsing and creating of settings xml.

        internal XElement CreateSettingsNode()
        {
            // The element name comes from TiltTableResults as spelled. Changing that enum
            // member changes the element name written here.
            XElement step = CommonMultipleValuesOfSignalManeuverStepResults.CreateSettingsNode(GATSettings.XmlNames.TiltTableResults.ToString(), CommonMultipleValuesOfSignalManeuverStepResults);
            // Description must not be null here, because XAttribute rejects a null value. It
            // starts as an empty string from the base class.
            step.Add(new XAttribute(GATSettings.XmlNames.Description.ToString(), Description));
            return step;
        }


        internal void ParseSettingsNode(XElement elem)
        {
            // A fresh block is created first, so no values from an earlier state survive the
            // parse.
            CommonMultipleValuesOfSignalManeuverStepResults = new CommonMultipleValuesOfSignalManeuverStepResults();
            Description = elem.Attribute(GATSettings.XmlNames.Description.ToString()).ParseString(string.Empty);
            CommonMultipleValuesOfSignalManeuverStepResults.ParseSettingsNode(elem, CommonMultipleValuesOfSignalManeuverStepResults);
        }


        #endregion
    }
}
