/*
 * Keeps a maneuver step's duration and the average, SD, maximum and minimum of four signals, HR,
 * SBP, MAP and DBP, and maps them to and from XML. Writing puts the duration as an attribute on an
 * element whose name the caller chooses, then adds one child element per signal carrying four
 * attributes. Reading works on an element of that shape: the duration first, then each signal
 * child found by name. Both methods act on the instance passed in rather than on this, so the step
 * classes pass the same object they call on.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results
{
    public class CommonMultipleValuesOfSignalManeuverStepResults
    {
        #region Constructor placeholder

        /// <summary>
        /// Every signal object exists from the start, so the parser can assign their fields
        /// directly, and a missing signal element leaves whatever defaults
        /// MultipleValuesOfSignalResults provides.
        /// </summary>
        public CommonMultipleValuesOfSignalManeuverStepResults()
        {
            // initialize properties
            Duration = new TimeSpan(0, 0, 0, 0, 0);
            HR = new MultipleValuesOfSignalResults();
            SBP = new MultipleValuesOfSignalResults();
            MAP = new MultipleValuesOfSignalResults();
            DBP = new MultipleValuesOfSignalResults();
        }

        #endregion Constructor placeholder

        /// <summary>
        /// Starts at zero; the parser overwrites it from the Duration attribute.
        /// </summary>
        public TimeSpan Duration { get; set; }

        public MultipleValuesOfSignalResults HR { get; set; }

        public MultipleValuesOfSignalResults SBP { get; set; }

        public MultipleValuesOfSignalResults MAP { get; set; }

        public MultipleValuesOfSignalResults DBP { get; set; }

        /// <summary>
        /// elementName sets the outer element's name, so each maneuver step type gets its own tag
        /// around the same content.
        /// </summary>
        internal XElement CreateSettingsNode(string elementName, CommonMultipleValuesOfSignalManeuverStepResults commonMultipleValuesOfSignalManeuverStepResults)
        {
            var elemMain = new XElement(elementName);

            var duration = commonMultipleValuesOfSignalManeuverStepResults.Duration;
            // Written as hours:minutes:seconds:milliseconds, e.g. 1 min 5.25 s gives 00:01:05:250.
            // Milliseconds carry no padding, so 7 ms gives 00:00:00:7. TimeSpan.Hours runs 0 to
            // 23, and the day part is not part of the text.
            elemMain.Add(
                new XAttribute(
                    GATSettings.XmlNames.Duration.ToString(),
                    $"{duration.Hours:00}:{duration.Minutes:00}:{duration.Seconds:00}:{duration.Milliseconds}"));

            var elemHr = new XElement(GATSettings.XmlNames.HR.ToString());
            // Each double goes through XmlConvert inside XAttribute, so the text is
            // culture-invariant and NaN is written as NaN.
            elemHr.Add(new XAttribute(GATSettings.XmlNames.Average.ToString(), commonMultipleValuesOfSignalManeuverStepResults.HR.Average));
            elemHr.Add(new XAttribute(GATSettings.XmlNames.SD.ToString(), commonMultipleValuesOfSignalManeuverStepResults.HR.SD));
            elemHr.Add(new XAttribute(GATSettings.XmlNames.Max.ToString(), commonMultipleValuesOfSignalManeuverStepResults.HR.Max));
            elemHr.Add(new XAttribute(GATSettings.XmlNames.Min.ToString(), commonMultipleValuesOfSignalManeuverStepResults.HR.Min));
            elemMain.Add(elemHr);

            var elemSbp = new XElement(GATSettings.XmlNames.SBP.ToString());
            elemSbp.Add(new XAttribute(GATSettings.XmlNames.Average.ToString(), commonMultipleValuesOfSignalManeuverStepResults.SBP.Average));
            elemSbp.Add(new XAttribute(GATSettings.XmlNames.SD.ToString(), commonMultipleValuesOfSignalManeuverStepResults.SBP.SD));
            elemSbp.Add(new XAttribute(GATSettings.XmlNames.Max.ToString(), commonMultipleValuesOfSignalManeuverStepResults.SBP.Max));
            elemSbp.Add(new XAttribute(GATSettings.XmlNames.Min.ToString(), commonMultipleValuesOfSignalManeuverStepResults.SBP.Min));
            elemMain.Add(elemSbp);

            var elemMap = new XElement(GATSettings.XmlNames.MAP.ToString());
            elemMap.Add(new XAttribute(GATSettings.XmlNames.Average.ToString(), commonMultipleValuesOfSignalManeuverStepResults.MAP.Average));
            elemMap.Add(new XAttribute(GATSettings.XmlNames.SD.ToString(), commonMultipleValuesOfSignalManeuverStepResults.MAP.SD));
            elemMap.Add(new XAttribute(GATSettings.XmlNames.Max.ToString(), commonMultipleValuesOfSignalManeuverStepResults.MAP.Max));
            elemMap.Add(new XAttribute(GATSettings.XmlNames.Min.ToString(), commonMultipleValuesOfSignalManeuverStepResults.MAP.Min));
            elemMain.Add(elemMap);

            var elemDbp = new XElement(GATSettings.XmlNames.DBP.ToString());
            elemDbp.Add(new XAttribute(GATSettings.XmlNames.Average.ToString(), commonMultipleValuesOfSignalManeuverStepResults.DBP.Average));
            elemDbp.Add(new XAttribute(GATSettings.XmlNames.SD.ToString(), commonMultipleValuesOfSignalManeuverStepResults.DBP.SD));
            elemDbp.Add(new XAttribute(GATSettings.XmlNames.Max.ToString(), commonMultipleValuesOfSignalManeuverStepResults.DBP.Max));
            elemDbp.Add(new XAttribute(GATSettings.XmlNames.Min.ToString(), commonMultipleValuesOfSignalManeuverStepResults.DBP.Min));
            elemMain.Add(elemDbp);

            return elemMain;
        }

        internal void ParseSettingsNode(XElement elem, CommonMultipleValuesOfSignalManeuverStepResults commonMultipleValuesOfSignalManeuverStepResults)
        {
            // The text must split on colons into at least four integer parts. Fewer parts make the
            // indexing throw, and a non-numeric part makes Convert.ToInt32 throw; both happen
            // before the try block, so the exception reaches the caller.
            var durationAttribute = elem.Attribute(GATSettings.XmlNames.Duration.ToString())
                .ParseString(string.Empty);
            var durationAttributeArray = durationAttribute.Split(':');
            // The parts map to hours, minutes, seconds and milliseconds with zero days, the
            // inverse of the writer: 00:01:05:250 becomes 1 min 5.25 s.
            commonMultipleValuesOfSignalManeuverStepResults.Duration = new TimeSpan(
                0,
                Convert.ToInt32(durationAttributeArray[0]),
                Convert.ToInt32(durationAttributeArray[1]),
                Convert.ToInt32(durationAttributeArray[2]),
                Convert.ToInt32(durationAttributeArray[3]));

            // Descendants searches at any depth, and FirstOrDefault takes the first match in
            // document order, or null when there is none.
            var hrElement = elem.Descendants(GATSettings.XmlNames.HR.ToString()).FirstOrDefault();

            try
            {
                // A missing HR child is treated as an error. The throw jumps to the catch, which
                // logs it, so SBP, MAP and DBP are not read either and keep their current values;
                // Duration has already been set by then.
                if (hrElement == null)
                {
                    throw new NullReferenceException("CommonMultipleValuesOfSignalManeuverStepResults.ParseSettingsNode: hrElement is null");
                }

                // Each attribute is read with NaN passed as the fallback value to ParseDouble.
                commonMultipleValuesOfSignalManeuverStepResults.HR.Average =
                    hrElement.Attribute(GATSettings.XmlNames.Average.ToString()).ParseDouble(double.NaN);
                commonMultipleValuesOfSignalManeuverStepResults.HR.SD =
                    hrElement.Attribute(GATSettings.XmlNames.SD.ToString()).ParseDouble(double.NaN);
                commonMultipleValuesOfSignalManeuverStepResults.HR.Max =
                    hrElement.Attribute(GATSettings.XmlNames.Max.ToString()).ParseDouble(double.NaN);
                commonMultipleValuesOfSignalManeuverStepResults.HR.Min =
                    hrElement.Attribute(GATSettings.XmlNames.Min.ToString()).ParseDouble(double.NaN);

                var sbpElement = elem.Descendants(GATSettings.XmlNames.SBP.ToString()).FirstOrDefault();

                // Unlike HR, a missing SBP, MAP or DBP child is tolerated, and only that signal
                // keeps its existing values.
                if (sbpElement != null)
                {
                    commonMultipleValuesOfSignalManeuverStepResults.SBP.Average =
                        sbpElement.Attribute(GATSettings.XmlNames.Average.ToString()).ParseDouble(double.NaN);
                    commonMultipleValuesOfSignalManeuverStepResults.SBP.SD =
                        sbpElement.Attribute(GATSettings.XmlNames.SD.ToString()).ParseDouble(double.NaN);
                    commonMultipleValuesOfSignalManeuverStepResults.SBP.Max =
                        sbpElement.Attribute(GATSettings.XmlNames.Max.ToString()).ParseDouble(double.NaN);
                    commonMultipleValuesOfSignalManeuverStepResults.SBP.Min =
                        sbpElement.Attribute(GATSettings.XmlNames.Min.ToString()).ParseDouble(double.NaN);
                }

                var mapElement = elem.Descendants(GATSettings.XmlNames.MAP.ToString()).FirstOrDefault();

                if (mapElement != null)
                {
                    commonMultipleValuesOfSignalManeuverStepResults.MAP.Average =
                        mapElement.Attribute(GATSettings.XmlNames.Average.ToString()).ParseDouble(double.NaN);
                    commonMultipleValuesOfSignalManeuverStepResults.MAP.SD =
                        mapElement.Attribute(GATSettings.XmlNames.SD.ToString()).ParseDouble(double.NaN);
                    commonMultipleValuesOfSignalManeuverStepResults.MAP.Max =
                        mapElement.Attribute(GATSettings.XmlNames.Max.ToString()).ParseDouble(double.NaN);
                    commonMultipleValuesOfSignalManeuverStepResults.MAP.Min =
                        mapElement.Attribute(GATSettings.XmlNames.Min.ToString()).ParseDouble(double.NaN);
                }

                var dbpElement = elem.Descendants(GATSettings.XmlNames.DBP.ToString()).FirstOrDefault();

                if (dbpElement != null)
                {
                    commonMultipleValuesOfSignalManeuverStepResults.DBP.Average =
                        dbpElement.Attribute(GATSettings.XmlNames.Average.ToString()).ParseDouble(double.NaN);
                    commonMultipleValuesOfSignalManeuverStepResults.DBP.SD =
                        dbpElement.Attribute(GATSettings.XmlNames.SD.ToString()).ParseDouble(double.NaN);
                    commonMultipleValuesOfSignalManeuverStepResults.DBP.Max =
                        dbpElement.Attribute(GATSettings.XmlNames.Max.ToString()).ParseDouble(double.NaN);
                    commonMultipleValuesOfSignalManeuverStepResults.DBP.Min =
                        dbpElement.Attribute(GATSettings.XmlNames.Min.ToString()).ParseDouble(double.NaN);
                }
            }
            catch (Exception exception)
            {
                // Any exception from the block is only logged. The method returns normally,
                // leaving the object partly filled with whatever was assigned before the failure.
                Logger.Error("Error while Parsing the Settings Node: " + exception.Message);
            }
        }
    }
}
