/*
 * Holds one executed maneuver (its executed steps, begin and end times and cached results) and
 * converts it to and from XML. ParseSettingsNode takes the maneuver name from the element's own
 * name, builds the matching ManeuverResults subclass from the Results child, then reads the times,
 * the HRV child and the ExecutedSteps sibling. CreateSettingsNode goes the other way: the concrete
 * results type builds the node, and HRV, times and steps are then added to it. Times are kept in
 * memory as long absolute time values, written as UTC date strings, and on reading fall back to a
 * plain number when no date can be parsed. ManeuverResults has to be assigned, by parsing or by a
 * caller, before CreateSettingsNode runs.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Settings.Gat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;


namespace Jalmetor.NovaScope.Model.GAT
{
    /// <summary>
    /// contains the steps which have actually been executed
    /// </summary>
    public class ExecutedManeuver
    {
        /// <summary>
        /// Backing field for ManeuverResults; it stays null until parsing or a caller assigns it,
        /// and the property getter throws while it is null.
        /// </summary>
        private ManeuverResults? maneuverResults;

        /// <summary>
        /// Steps in the order they were read or added; ParseSettingsNode replaces the whole list
        /// once the HRV node has been found.
        /// </summary>
        public List<ExecutedManeuverStep> ExecutedManeuverSteps { get; internal set; } = [];
        public Dictionary<double, double[]> Periodogram { get; internal set; } = [];


        /// <summary>
        /// create new Executed Maneuver with all the intern parsing etc. but without creating the results instance
        /// </summary>
        /// <param name="elem">xelement node which contains all node required for the executed maneuver</param>
        public ExecutedManeuver(XElement elem)
        {
            // The field starts out null. If parsing then finds no Results child, it stays null,
            // and every later read of ManeuverResults throws.
            ManeuverResults = null;
            ParseSettingsNode(elem);
        }

        /// <summary>
        /// standard constructor
        /// </summary>
        public ExecutedManeuver()
        {
        }

        /// <summary>
        /// which stand test is it?
        /// </summary>
        public EGATManeuver Name { get; set; }
        /// <summary>
        /// Cache for all maneuver results for later use
        /// </summary>
        public ManeuverResults ManeuverResults
        {
            // Reading this property never returns null: it throws NullReferenceException instead,
            // so callers must not use it to test whether results exist.
            get => maneuverResults ?? throw new NullReferenceException("ManeuverResults was never set"); set => maneuverResults = value; }

        /// <summary>
        /// marks the maneuver as "not all steps are there", so some are missing because the plot is still running
        /// </summary>
        public bool IsWholeManeuverPrinted { get; set; }

        /// <summary>
        /// mark the maneuver that the user actively wants to hide it
        /// </summary>
        public bool HideManeuver { get; set; }

        /// <summary>
        /// Time when this maneuver begun
        /// </summary>
        public long BeginTime { get; set; }

        /// <summary>
        /// Time when this maneuver ended
        /// </summary>
        public long EndTime { get; set; }

        /// <summary>
        /// create the xml representation of this maneuver
        /// </summary>
        /// <returns>the setting node</returns>
        public XElement CreateSettingsNode()
        {
            XElement maneuverNode = new(Name.ToString());

            if (ManeuverResults == null)
            {
                Logger.Error("ExecutedManeuver.CreateSettingNode: ManeuverResults is null");
                throw new NullReferenceException("ManeuverResults is null");
            }

            // Matching uses the exact runtime type, so a subclass of one of these types matches no
            // branch. If no branch matches, the bare element named after Name is kept.
            if (ManeuverResults.GetType() == typeof(ValsalvaManeuverResults))
                maneuverNode = ((ValsalvaManeuverResults)ManeuverResults).CreateSettingsNode();

            else if (ManeuverResults.GetType() == typeof(TiltTableManeuverResults))
                maneuverNode = ((TiltTableManeuverResults)ManeuverResults).CreateSettingsNode();

            else if (ManeuverResults.GetType() == typeof(StandManeuverResults))
                maneuverNode = ((StandManeuverResults)ManeuverResults).CreateSettingsNode();

            else if (ManeuverResults.GetType() == typeof(HandGripManeuverResults))
                maneuverNode = ((HandGripManeuverResults)ManeuverResults).CreateSettingsNode();

            else if (ManeuverResults.GetType() == typeof(DrugAdministrationManeuverResults))
                maneuverNode = ((DrugAdministrationManeuverResults)ManeuverResults).CreateSettingsNode();

            else if (ManeuverResults.GetType() == typeof(DeepBreathingManeuverResults))
                maneuverNode = ((DeepBreathingManeuverResults)ManeuverResults).CreateSettingsNode();

            else if (ManeuverResults.GetType() == typeof(ColdPressorManeuverResults))
                maneuverNode = ((ColdPressorManeuverResults)ManeuverResults).CreateSettingsNode();

            else if (ManeuverResults.GetType() == typeof(CarotidSinusMassageManeuverResults))
                maneuverNode = ((CarotidSinusMassageManeuverResults)ManeuverResults).CreateSettingsNode();

            // The first descendant is the first child element in document order, the Results
            // element that ParseSettingsNode expects. If the results node has no child element,
            // the HRV node and the time attributes are skipped without error.
            maneuverNode.Descendants().FirstOrDefault()?.Add(ManeuverResults.HRVResults.CreateSettingsNode());

            // Calculate actual DateTime values from BeginTime and EndTime
            DateTime beginDateTime = TimeConverter.AbsoluteTimeToDateTime(BeginTime);
            // Times are converted back to DateTime here so they can be stored as readable date
            // strings.
            DateTime endDateTime = TimeConverter.AbsoluteTimeToDateTime(EndTime);

            // Convert to UTC for storage in XML
            if (beginDateTime != DateTime.MinValue)
            {
                beginDateTime = beginDateTime.ToUniversalTime();
            }
            if (endDateTime != DateTime.MinValue)
            {
                endDateTime = endDateTime.ToUniversalTime();
            }

            // Store absolute DateTime (primary, precise - stored in UTC)
            maneuverNode.Descendants().FirstOrDefault()?.SetAttributeValue(GATSettings.XmlNames.BeginTime.ToString(), beginDateTime.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
            maneuverNode.Descendants().FirstOrDefault()?.SetAttributeValue(GATSettings.XmlNames.EndTime.ToString(), endDateTime.ToString("yyyy-MM-dd HH:mm:ss.ffff"));

            // ExecutedSteps is a direct child of the maneuver node and a sibling of Results,
            // because ParseSettingsNode looks it up on the outer element.
            XElement stepsNode = new(GATSettings.XmlNames.ExecutedSteps.ToString());
            maneuverNode.Add(stepsNode);
            foreach (ExecutedManeuverStep step in ExecutedManeuverSteps)
            {
                XElement innerStepNode = new(GATSettings.XmlNames.Step.ToString());
                stepsNode.Add(innerStepNode);
                innerStepNode.SetAttributeValue(GATSettings.XmlNames.Description.ToString(), step.Description);
                // The step type is written as its enum name, which ParseSettingsNode reads back
                // with ParseEnum and UserControlled as the default.
                innerStepNode.SetAttributeValue(GATSettings.XmlNames.StepType.ToString(), step.StepType.ToString());
                
                // Store absolute DateTime (primary, precise - stored in UTC)
                DateTime stepDateTime = TimeConverter.AbsoluteTimeToDateTime(step.TimeInTicks);
                // Convert to UTC for storage
                DateTime stepDateTimeUtc = stepDateTime.ToUniversalTime();
                // Only the UTC date string goes under Time; no TimeInTicks attribute is written,
                // and the parser uses that attribute only when Time yields no date.
                innerStepNode.SetAttributeValue(GATSettings.XmlNames.Time.ToString(), 
                    stepDateTimeUtc.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
                
                innerStepNode.SetAttributeValue(GATSettings.XmlNames.ValueUsedForStepDescription.ToString(), step.ValueUsedForStepDescription);
            }
            return maneuverNode;
        }

        /// <summary>
        /// Rebuilds Name, ManeuverResults, BeginTime, EndTime, the HRV results and
        /// ExecutedManeuverSteps from a node made by CreateSettingsNode. Each step depends on the
        /// one before: Name selects the results type, and the times, HRV and steps are read only
        /// after a known maneuver has been set up.
        /// </summary>
        internal void ParseSettingsNode(XElement elem)
        {
            XElement? maneuverNode = elem.Element(GATSettings.XmlNames.Results.ToString());
            // The element name must match an EGATManeuver member exactly; otherwise Enum.Parse
            // throws and nothing else is read.
            Name = (EGATManeuver)Enum.Parse(typeof(EGATManeuver), elem.Name.ToString());
            if (maneuverNode != null)
            {
                switch (Name)
                {
                    case EGATManeuver.Valsalva:
                        ValsalvaManeuverResults valsalvaResults = new()
                        {
                            ValsalvaRatio = maneuverNode.Attribute(GATSettings.XmlNames.ValsalvaRatio.ToString()).ParseDouble(double.NaN),
                        };
                        // The recovery time is expected as four colon-separated integers: hours,
                        // minutes, seconds, milliseconds. For example "0:1:30:250" becomes 1 min
                        // 30.25 s. With fewer than four parts the indexing below throws
                        // IndexOutOfRangeException, and a non-numeric part makes Convert.ToInt32
                        // throw.
                        string[] valsalvaRecoveryTimeStr = maneuverNode.Attribute(GATSettings.XmlNames.PressureRecoveryTime.ToString()).ParseString(string.Empty).Split(':');
                        valsalvaResults.PressureRecoveryTime = new TimeSpan(0, Convert.ToInt32(valsalvaRecoveryTimeStr[0]), Convert.ToInt32(valsalvaRecoveryTimeStr[1]), Convert.ToInt32(valsalvaRecoveryTimeStr[2]), Convert.ToInt32(valsalvaRecoveryTimeStr[3]));
                        // Assigned before the loop because the loop adds to
                        // ManeuverResults.ManeuverStepResults through the getter, which would
                        // throw on a null field.
                        ManeuverResults = valsalvaResults;
                        // readin the executed steps
                        foreach (var innerNode in maneuverNode.Elements().Where(x => x.Name == GATSettings.XmlNames.ValsalvaResults.ToString()))
                        {
                            // Only children named ValsalvaResults become step results, in document
                            // order; other children such as HRV are skipped by the filter.
                            ValsalvaManeuverStepResults temp = new();
                            temp.ParseSettingsNode(innerNode);
                            ManeuverResults.ManeuverStepResults.Add(temp);
                        }
                        break;

                    case EGATManeuver.DeepBreathingTest:
                        // Missing attributes give NaN for the ratio and false for the breath-cycle
                        // flag rather than failing.
                        ManeuverResults = new DeepBreathingManeuverResults
                        {
                            RespiratorySinusArrhythmiaRatio = maneuverNode.Attribute(GATSettings.XmlNames.RespiratorySinusArrhythmiaRatio.ToString()).ParseDouble(double.NaN),
                            AreThereAtLeastFiveBreathCycles = maneuverNode.Attribute(GATSettings.XmlNames.AreThereAtLeastFiveBreathCycles.ToString()).ParseBoolean(false)
                        };
                        // readin the executed steps
                        foreach (var innerNode in maneuverNode.Elements().Where(x => x.Name == GATSettings.XmlNames.DeepBreathingResults.ToString()))
                        {
                            DeepBreathingManeuverStepResults temp = new();
                            temp.ParseSettingsNode(innerNode);
                            ManeuverResults.ManeuverStepResults.Add(temp);
                        }
                        break;
                    case EGATManeuver.ColdPressorTest:
                        // This and the following maneuver types read no attributes of their own
                        // here; only their step results are collected.
                        ManeuverResults = new ColdPressorManeuverResults();
                        // readin the executed steps
                        foreach (var innerNode in maneuverNode.Elements().Where(x => x.Name == GATSettings.XmlNames.ColdPressorResults.ToString()))
                        {
                            ColdPressorManeuverStepResults temp = new();
                            temp.ParseSettingsNode(innerNode);
                            ManeuverResults.ManeuverStepResults.Add(temp);
                        }
                        break;
                    case EGATManeuver.HandGripTest:
                        ManeuverResults = new HandGripManeuverResults();
                        // readin the executed steps
                        foreach (var innerNode in maneuverNode.Elements().Where(x => x.Name == GATSettings.XmlNames.HandGripResults.ToString()))
                        {
                            HandGripManeuverStepResults temp = new();
                            temp.ParseSettingsNode(innerNode);
                            ManeuverResults.ManeuverStepResults.Add(temp);
                        }
                        break;
                    case EGATManeuver.StandTest:
                        ManeuverResults = new StandManeuverResults();
                        // readin the executed steps
                        foreach (var innerNode in maneuverNode.Elements().Where(x => x.Name == GATSettings.XmlNames.StandResults.ToString()))
                        {
                            StandManeuverStepResults temp = new();
                            temp.ParseSettingsNode(innerNode);
                            ManeuverResults.ManeuverStepResults.Add(temp);
                        }
                        break;
                    case EGATManeuver.TiltTableTest:
                        ManeuverResults = new TiltTableManeuverResults();
                        // readin the executed steps
                        foreach (var innerNode in maneuverNode.Elements().Where(x => x.Name == GATSettings.XmlNames.TiltTableResults.ToString()))
                        {
                            TiltTableManeuverStepResults temp = new();
                            temp.ParseSettingsNode(innerNode);
                            ManeuverResults.ManeuverStepResults.Add(temp);
                        }
                        break;
                    case EGATManeuver.DrugsAdministrationTest:
                        ManeuverResults = new DrugAdministrationManeuverResults();
                        // readin the executed steps
                        foreach (var innerNode in maneuverNode.Elements().Where(x => x.Name == GATSettings.XmlNames.DrugAdministrationResults.ToString()))
                        {
                            DrugAdministrationManeuverStepResults temp = new();
                            temp.ParseSettingsNode(innerNode);
                            ManeuverResults.ManeuverStepResults.Add(temp);
                        }
                        break;
                    case EGATManeuver.CarotidSinusMassageTest:
                        ManeuverResults = new CarotidSinusMassageManeuverResults();
                        // readin the executed steps
                        foreach (var innerNode in maneuverNode.Elements().Where(x => x.Name == GATSettings.XmlNames.CarotidSinusMassageResults.ToString()))
                        {
                            CarotidSinusMassageManeuverStepResults temp = new();
                            temp.ParseSettingsNode(innerNode);
                            ManeuverResults.ManeuverStepResults.Add(temp);
                        }
                        break;

                    case EGATManeuver.Idle:
                    case EGATManeuver.Unknown:
                    default:
                        // Idle, Unknown and any other value cannot be restored. Name is already
                        // set when this throws, but the results, times and steps are not touched.
                        throw new ArgumentException($"Name was not found {Name}", nameof(Name));
                }
                // Read start time info - use absolute DateTime if available (primary, precise)
                DateTime absoluteBeginDateTime = maneuverNode.Attribute(GATSettings.XmlNames.BeginTime.ToString()).ParseDateTime(DateTime.MinValue);
                // A date string is preferred. If the attribute is missing or does not parse as a
                // date, the same attribute is read as a plain number, and 0 is used when that
                // fails too.
                if (absoluteBeginDateTime != DateTime.MinValue)
                {
                    // The converted value is cast to long, dropping any fractional part.
                    BeginTime = (long)TimeConverter.DateTimeToAbsoluteTime(absoluteBeginDateTime);
                }
                // Backward compatibility: fallback to a numeric time value if no date is stored
                else 
                {
                    BeginTime = maneuverNode.Attribute(GATSettings.XmlNames.BeginTime.ToString()).ParseLong(0L);
                }

                // Read end time info - use absolute DateTime if available (primary, precise)
                DateTime absoluteEndDateTime = maneuverNode.Attribute(GATSettings.XmlNames.EndTime.ToString()).ParseDateTime(DateTime.MinValue);
                // End time follows the same date-first, number-second rule as the begin time.
                if (absoluteEndDateTime != DateTime.MinValue)
                {
                    EndTime = (long)TimeConverter.DateTimeToAbsoluteTime(absoluteEndDateTime);
                }
                // Backward compatibility: fallback to a numeric time value if no date is stored
                else
                {
                    EndTime = maneuverNode.Attribute(GATSettings.XmlNames.EndTime.ToString()).ParseLong(0L);
                }
                // The HRV node is expected inside Results, where CreateSettingsNode places it.
                XElement? hrvNode = maneuverNode.Element(GATSettings.XmlNames.HRV.ToString());
                if (hrvNode == null)
                {
                    Logger.Error("ExecutedManeuver.ParseSettingsNode: hrvNode was null");
                    // Returning here leaves HRVResults unparsed and ExecutedManeuverSteps
                    // unchanged, even though results and times are already set.
                    return;
                }
                ManeuverResults.HRVResults.ParseSettingsNode(hrvNode);
                // A new list is created so that parsing again replaces the steps instead of
                // appending to them.
                ExecutedManeuverSteps = new List<ExecutedManeuverStep>();
                // Read from the outer element, not from Results, matching where CreateSettingsNode
                // adds it.
                XElement? executedStepsNode = elem.Element(GATSettings.XmlNames.ExecutedSteps.ToString());
                if (executedStepsNode == null)
                {
                    Logger.Error("ExecutedManeuver.ParseSettingsNode: executedStepsNode was null");
                    return;
                }
                foreach (var innerNode in executedStepsNode.Elements().Where(x => x.Name == GATSettings.XmlNames.Step.ToString()))
                {
                    ExecutedManeuverStep innerManeuverStep = new()
                    {
                        Description = innerNode.Attribute(GATSettings.XmlNames.Description.ToString()).ParseString(string.Empty),
                        StepType = innerNode.Attribute(GATSettings.XmlNames.StepType.ToString()).ParseEnum(EGATManeuverStepType.UserControlled)
                    };
                    // Parse step time - prefer absolute DateTime if available
                    XAttribute? absoluteTimeAttr = innerNode.Attribute(GATSettings.XmlNames.Time.ToString());
                    // TimeInTicks starts at 0 and is set here only when Time holds a parseable
                    // date.
                    if (absoluteTimeAttr != null)
                    {
                        DateTime absoluteStepDateTime = absoluteTimeAttr.ParseDateTime(DateTime.MinValue);
                        if (absoluteStepDateTime != DateTime.MinValue)
                        {
                            innerManeuverStep.TimeInTicks = (long)TimeConverter.DateTimeToAbsoluteTime(absoluteStepDateTime);
                        }
                    }
                    // Fallback to relative time if absolute time not available
                    if (innerManeuverStep.TimeInTicks == 0)
                    {
                        innerManeuverStep.TimeInTicks = innerNode.Attribute(GATSettings.XmlNames.TimeInTicks.ToString()).ParseLong(0L);
                    }
                    // Missing values become empty strings, matching the property's default.
                    innerManeuverStep.ValueUsedForStepDescription = innerNode.Attribute(GATSettings.XmlNames.ValueUsedForStepDescription.ToString()).ParseString(string.Empty);
                    ExecutedManeuverSteps.Add(innerManeuverStep);
                }
            }
            else 
            {
                // Without a Results child only Name has been set, so ManeuverResults is still
                // unset and the times and steps keep their previous values.
                Logger.Error($"Can't find node {GATSettings.XmlNames.Results} in {Name}. Parsing aborted.");
            }
        }
    }
}
