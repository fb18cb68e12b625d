/*
 * Holds one carotid sinus massage step, made of single signal values plus an RR interval value,
 * and turns it into and out of one XML element. Writing lets the shared single-values object build
 * the element, then adds Description and RRInterval attributes to it. Reading takes those two
 * attributes and hands the same element back to the shared object for the signal values.
 */
using System;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results
{
    public class CarotidSinusMassageManeuverStepResults : ManeuverStepResults
    {
        #region Constructor placeholder

        public CarotidSinusMassageManeuverStepResults()
        {
            // initialize properties
            CommonSingleValuesOfSignalManeuverStepResults = new CommonSingleValuesOfSignalManeuverStepResults();

            // NaN marks an RR interval that has not been set; XAttribute writes it as the text
            // NaN.
            RRIntervals = double.NaN;
        }

        #endregion Constructor placeholder

        #region Public Properties

        public CommonSingleValuesOfSignalManeuverStepResults CommonSingleValuesOfSignalManeuverStepResults { get; set; }

        public double RRIntervals { get; set; }

        #endregion Public Properties

        internal XElement CreateSettingsNode()
        {
            var elem = CommonSingleValuesOfSignalManeuverStepResults.CreateSettingsNode(
                GATSettings.XmlNames.CarotidSinusMassageResults.ToString(), CommonSingleValuesOfSignalManeuverStepResults);

            elem.Add(new XAttribute(GATSettings.XmlNames.Description.ToString(), Description));
            elem.Add(new XAttribute(GATSettings.XmlNames.RRInterval.ToString(), RRIntervals));

            return elem;
        }

        internal void ParseSettingsNode(XElement elem)
        {
            // A fresh object is created before parsing so values from an earlier load never mix
            // with the new ones; the parse call fills the instance it is given, which is this new
            // one.
            CommonSingleValuesOfSignalManeuverStepResults = new CommonSingleValuesOfSignalManeuverStepResults();

            Description = elem.Attribute(GATSettings.XmlNames.Description.ToString()).ParseString(string.Empty);
            RRIntervals = elem.Attribute(GATSettings.XmlNames.RRInterval.ToString()).ParseDouble(double.NaN);

            CommonSingleValuesOfSignalManeuverStepResults
                .ParseSettingsNode(elem, CommonSingleValuesOfSignalManeuverStepResults);
        }
    }
}
