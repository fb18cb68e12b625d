/*
 * Holds one drug administration step as multiple-value signal statistics plus Description, and
 * maps it to and from one XML element named by DrugAdministrationResults.
 */
using System;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results
{
    public class DrugAdministrationManeuverStepResults : ManeuverStepResults
    {
        #region Constructor placeholder

        public DrugAdministrationManeuverStepResults()
        {
            // initialize properties
            CommonMultipleValuesOfSignalManeuverStepResults = new CommonMultipleValuesOfSignalManeuverStepResults();
        }

        #endregion Constructor placeholder

        #region Public Properties

        public CommonMultipleValuesOfSignalManeuverStepResults CommonMultipleValuesOfSignalManeuverStepResults { get; set; }

        #endregion Public Properties

        internal XElement CreateSettingsNode()
        {
            // The shared object builds the element with Duration and the four signal children.
            // Description is then added as an attribute, whose name must differ from Duration
            // because XElement.Add throws on a duplicate.
            var elem = CommonMultipleValuesOfSignalManeuverStepResults.CreateSettingsNode(
                GATSettings.XmlNames.DrugAdministrationResults.ToString(), CommonMultipleValuesOfSignalManeuverStepResults);

            elem.Add(new XAttribute(GATSettings.XmlNames.Description.ToString(), Description));

            return elem;
        }

        internal void ParseSettingsNode(XElement elem)
        {
            // A fresh object replaces the old one so nothing from a previous load remains before
            // the element is parsed.
            CommonMultipleValuesOfSignalManeuverStepResults = new CommonMultipleValuesOfSignalManeuverStepResults();
            Description = elem.Attribute(GATSettings.XmlNames.Description.ToString()).ParseString(string.Empty);
            CommonMultipleValuesOfSignalManeuverStepResults.ParseSettingsNode(elem, CommonMultipleValuesOfSignalManeuverStepResults);
        }
    }
}
