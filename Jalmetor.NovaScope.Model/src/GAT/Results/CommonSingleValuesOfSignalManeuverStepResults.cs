/*
 * Keeps a step's duration and single HR, SBP, MAP and DBP values and maps them to and from one XML
 * element whose name the caller chooses. Every value is held as an attribute on that element. As
 * in the multiple-value class, both methods work on the instance passed as argument.
 */
using System;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results
{
    public class CommonSingleValuesOfSignalManeuverStepResults
    {
        #region Constructor placeholder

        public CommonSingleValuesOfSignalManeuverStepResults()
        {
            // initialize properties
            Duration = new TimeSpan(0, 0, 0, 0, 0);
            // NaN stands for a value not yet measured or read; it survives the round trip as the
            // text NaN.
            HR = double.NaN;
            SBP = double.NaN;
            MAP = double.NaN;
            DBP = double.NaN;

        }

        #endregion Constructor placeholder

        #region Public Properties

        public TimeSpan Duration { get; set; }

        public double HR { get; set; }

        public double SBP { get; set; }

        public double MAP { get; set; }

        public double DBP { get; set; }
        public double PulsePressure { get; set; }

        #endregion Public Properties

        /// <summary>
        /// All values sit as attributes on the one element, so the calling step classes add their
        /// own attributes to it with names that must not repeat these; XElement.Add throws on a
        /// duplicate name.
        /// </summary>
        internal XElement CreateSettingsNode(string elementName, CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResults)
        {
            var elemMain = new XElement(elementName);

            var duration = commonSingleValuesOfSignalManeuverStepResults.Duration;
            // Same duration text as the multiple-value class, e.g. 00:01:05:250 for 1 min 5.25 s.
            elemMain.Add(
                new XAttribute(
                    GATSettings.XmlNames.Duration.ToString(),
                    $"{duration.Hours:00}:{duration.Minutes:00}:{duration.Seconds:00}:{duration.Milliseconds}"));

            elemMain.Add(new XAttribute(GATSettings.XmlNames.HR.ToString(), commonSingleValuesOfSignalManeuverStepResults.HR));
            elemMain.Add(new XAttribute(GATSettings.XmlNames.SBP.ToString(), commonSingleValuesOfSignalManeuverStepResults.SBP));
            elemMain.Add(new XAttribute(GATSettings.XmlNames.MAP.ToString(), commonSingleValuesOfSignalManeuverStepResults.MAP));
            elemMain.Add(new XAttribute(GATSettings.XmlNames.DBP.ToString(), commonSingleValuesOfSignalManeuverStepResults.DBP));

            return elemMain;
        }

        internal void ParseSettingsNode(XElement elem, CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResults)
        {
            // With fewer than four colon-separated parts or a non-integer part, the indexing or
            // Convert.ToInt32 throws. There is no try block here, so the caller gets the exception
            // and the signal values are not read.
            var durationAttribute = elem.Attribute(GATSettings.XmlNames.Duration.ToString())
                .ParseString(string.Empty);
            var durationAttributeArray = durationAttribute.Split(':');
            commonSingleValuesOfSignalManeuverStepResults.Duration = new TimeSpan(
                0,
                Convert.ToInt32(durationAttributeArray[0]),
                Convert.ToInt32(durationAttributeArray[1]),
                Convert.ToInt32(durationAttributeArray[2]),
                Convert.ToInt32(durationAttributeArray[3]));

            commonSingleValuesOfSignalManeuverStepResults.HR =
                elem.Attribute(GATSettings.XmlNames.HR.ToString()).ParseDouble(double.NaN);
            commonSingleValuesOfSignalManeuverStepResults.SBP =
                elem.Attribute(GATSettings.XmlNames.SBP.ToString()).ParseDouble(double.NaN);
            commonSingleValuesOfSignalManeuverStepResults.MAP =
                elem.Attribute(GATSettings.XmlNames.MAP.ToString()).ParseDouble(double.NaN);
            commonSingleValuesOfSignalManeuverStepResults.DBP =
                elem.Attribute(GATSettings.XmlNames.DBP.ToString()).ParseDouble(double.NaN);
        }
    }
}
