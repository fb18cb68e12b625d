/*
 * Holds one Valsalva step row, made of its common single values plus a pulse pressure, and
 * converts it to and from an XML element whose attribute names match in both directions.
 */
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results
{
    public class ValsalvaManeuverStepResults : ManeuverStepResults
    {
        public ValsalvaManeuverStepResults()
        {
            CommonSingleValuesOfSignalManeuverStepResults = new CommonSingleValuesOfSignalManeuverStepResults();
            // NaN marks a pulse pressure that has not been computed yet.
            PulsePressure = double.NaN;
        }

        public CommonSingleValuesOfSignalManeuverStepResults CommonSingleValuesOfSignalManeuverStepResults { get; set; }

        public double PulsePressure { get; set; }

        internal XElement CreateSettingsNode()
        {
            // The shared helper builds the element named ValsalvaResults from the common values,
            // and the description and pulse pressure are added as attributes afterward.
            var element = CommonSingleValuesOfSignalManeuverStepResults.CreateSettingsNode(
                GATSettings.XmlNames.ValsalvaResults.ToString(),
                CommonSingleValuesOfSignalManeuverStepResults);
            element.Add(new XAttribute(GATSettings.XmlNames.Description.ToString(), Description));
            element.Add(new XAttribute(GATSettings.XmlNames.PulsePressure.ToString(), PulsePressure));
            return element;
        }

        internal void ParseSettingsNode(XElement elem)
        {
            // A new common-values object is created before parsing, so values from an earlier
            // object do not carry over into this row.
            CommonSingleValuesOfSignalManeuverStepResults = new CommonSingleValuesOfSignalManeuverStepResults();
            Description = elem.Attribute(GATSettings.XmlNames.Description.ToString()).ParseString(string.Empty);
            CommonSingleValuesOfSignalManeuverStepResults.ParseSettingsNode(elem,
                CommonSingleValuesOfSignalManeuverStepResults);
            // NaN is passed as the fallback for the pulse pressure, matching the constructor's
            // starting value.
            PulsePressure = elem.Attribute(GATSettings.XmlNames.PulsePressure.ToString()).ParseDouble(double.NaN);
        }
    }
}
