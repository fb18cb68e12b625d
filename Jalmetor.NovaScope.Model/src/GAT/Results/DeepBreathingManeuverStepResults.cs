/*
 * Holds one deep breathing step, made of single signal values plus an RR interval value, and
 * converts it to and from an XML element named by DeepBreathingResults. The shared single-values
 * object builds the element and reads the signal attributes; this class adds and reads Description
 * and RRInterval on the same element.
 */
using System;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results
{
    public class DeepBreathingManeuverStepResults : ManeuverStepResults
    {
        /// <summary>
        /// The initializer and the constructor both set NaN, so an unset RR interval is NaN either
        /// way.
        /// </summary>
        public double RRIntervals { get; set; } = double.NaN;

        #region Constructor placeholder

        public DeepBreathingManeuverStepResults()
        {
            // initialize properties
            CommonSingleValuesOfSignalManeuverStepResults = new CommonSingleValuesOfSignalManeuverStepResults();

            RRIntervals = double.NaN;
            ResponsesDetected = 0;
        }

        #endregion Constructor placeholder

        #region Public Properties

        public CommonSingleValuesOfSignalManeuverStepResults CommonSingleValuesOfSignalManeuverStepResults { get; set; }

        public int ResponsesDetected { get; set; }

        #endregion Public Properties

        internal XElement CreateSettingsNode()
        {
            var elem = CommonSingleValuesOfSignalManeuverStepResults.CreateSettingsNode(
                GATSettings.XmlNames.DeepBreathingResults.ToString(), CommonSingleValuesOfSignalManeuverStepResults);

            elem.Add(new XAttribute(GATSettings.XmlNames.Description.ToString(), Description));
            elem.Add(new XAttribute(GATSettings.XmlNames.RRInterval.ToString(), RRIntervals));

            return elem;
        }

        internal void ParseSettingsNode(XElement elem)
        {
            // Replaced before parsing so earlier values are dropped; the parse call then fills
            // this new instance from the element's attributes.
            CommonSingleValuesOfSignalManeuverStepResults = new CommonSingleValuesOfSignalManeuverStepResults();

            Description = elem.Attribute(GATSettings.XmlNames.Description.ToString()).ParseString(string.Empty);
            RRIntervals = elem.Attribute(GATSettings.XmlNames.RRInterval.ToString()).ParseDouble(double.NaN);

            CommonSingleValuesOfSignalManeuverStepResults
                .ParseSettingsNode(elem, CommonSingleValuesOfSignalManeuverStepResults);
        }
    }

}
