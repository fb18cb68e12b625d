/*
 * Holds the results of one stand maneuver step and converts them to and from the attributes of a
 * single XML element. The shared single-value signal block builds that element. This class then
 * adds the description, three nadir/baseline pairs, the stand maneuver table value and five
 * doubles. Parsing reads the same attributes back and has a new block read its own attributes from
 * the same element. Unset doubles are NaN and unset pairs are null, and each has its own written
 * form.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results;

public class StandManeuverStepResults : ManeuverStepResults
{
    #region Constructor & destructor.

    /// <summary>
    /// With every pair null, a new object writes "-" to all six nadir/baseline attributes. It
    /// writes "NaN" text for the five doubles and Unknown for the table value.
    /// </summary>
    public StandManeuverStepResults() : base()
    {
        this.CommonSingleValuesOfSignalManeuverStepResults = new CommonSingleValuesOfSignalManeuverStepResults();
        this.NadirAndBaselineSbp = null;
        this.NadirAndBaselineMap = null;
        this.NadirAndBaselineDbp = null;
        this.StandManeuver = EStandManeuverTable.Unknown;
        this.RrAt15ThBeat = double.NaN;
        this.RrAt30ThBeat = double.NaN;
        this.Ratio = double.NaN;

        this.HrMaxMin = double.NaN;
        this.Hrr = double.NaN;
    }

    #endregion
    /// <summary>
    /// The writer builds its element and the parser reads its attributes, so both methods depend on
    /// this block being non-null.
    /// </summary>
    public CommonSingleValuesOfSignalManeuverStepResults CommonSingleValuesOfSignalManeuverStepResults { get; set; }

    public CommonSingleValuesOfSignalManeuverStepResults NadirBaselineStepResults { get; set; }

    public double RrAt15ThBeat { get; set; }

    public double RrAt30ThBeat { get; set; } = double.NaN;

    public double HrMaxMin { get; set; }

    public double Hrr { get; set; }

    /// <summary>
    /// Item1 (nadir) is written to the ...Sbpn attribute and Item2 (baseline) to the ...Sbpb
    /// attribute. The same mapping holds for MAP and DBP.
    /// </summary>
    public Tuple<double, double> NadirAndBaselineSbp { get; set; }
    
    public Tuple<double, double> NadirAndBaselineMap { get; set; }
    
    public Tuple<double, double> NadirAndBaselineDbp { get; set; }

    /// <summary>
    /// Written by member name and read back with case-insensitive Enum.Parse. Renaming a member
    /// therefore stops files written under the old name from being read.
    /// </summary>
    public EStandManeuverTable StandManeuver { get; set; }

    public double Ratio { get; set; }

    #region Parsing and creating of settings xml.

    /// <summary>
    /// The helper names the element StandResults, and this method adds 13 attributes to it. If any
    /// of their names matches one the helper already set, XElement.Add throws
    /// InvalidOperationException.
    /// </summary>
    internal XElement CreateSettingsNode()
    {
        XElement step = this.CommonSingleValuesOfSignalManeuverStepResults.CreateSettingsNode(GATSettings.XmlNames.StandResults.ToString(), this.CommonSingleValuesOfSignalManeuverStepResults);

        // Description must not be null here, since XAttribute rejects a null value.
        step.Add(new XAttribute(GATSettings.XmlNames.Description.ToString(), this.Description));
        // A null pair is written as "-". Values are formatted with the invariant culture, which
        // ParseDouble reads back. The NaN double attributes below are written by XAttribute, not
        // through this formatting.
        step.Add(new XAttribute(GATSettings.XmlNames.NadirAndBaselineSbpn.ToString(), this.NadirAndBaselineSbp == null ? "-" : NadirAndBaselineSbp.Item1.ToString(CultureInfo.InvariantCulture)));
        step.Add(new XAttribute(GATSettings.XmlNames.NadirAndBaselineMapn.ToString(), this.NadirAndBaselineMap == null ? "-" : NadirAndBaselineMap.Item1.ToString(CultureInfo.InvariantCulture)));
        step.Add(new XAttribute(GATSettings.XmlNames.NadirAndBaselineDbpn.ToString(), this.NadirAndBaselineDbp == null ? "-" : NadirAndBaselineDbp.Item1.ToString(CultureInfo.InvariantCulture)));
        // Baseline values come from Item2. For example, NadirAndBaselineSbp = (95.5, 120) writes
        // Sbpn="95.5" and Sbpb="120", and a null pair writes "-" to both.
        step.Add(new XAttribute(GATSettings.XmlNames.NadirAndBaselineSbpb.ToString(), this.NadirAndBaselineSbp == null ? "-" : NadirAndBaselineSbp.Item2.ToString(CultureInfo.InvariantCulture)));
        step.Add(new XAttribute(GATSettings.XmlNames.NadirAndBaselineMapb.ToString(), this.NadirAndBaselineMap == null ? "-" : NadirAndBaselineMap.Item2.ToString(CultureInfo.InvariantCulture)));
        step.Add(new XAttribute(GATSettings.XmlNames.NadirAndBaselineDbpb.ToString(), this.NadirAndBaselineDbp == null ? "-" : NadirAndBaselineDbp.Item2.ToString(CultureInfo.InvariantCulture)));
        step.Add(new XAttribute(GATSettings.XmlNames.StandManeuver.ToString(), this.StandManeuver.ToString()));
        // XAttribute converts these doubles through XmlConvert, so an unset value appears as the
        // text NaN.
        step.Add(new XAttribute(GATSettings.XmlNames.RrAt15ThBeat.ToString(), this.RrAt15ThBeat));
        step.Add(new XAttribute(GATSettings.XmlNames.RrAt30ThBeat.ToString(), this.RrAt30ThBeat));
        step.Add(new XAttribute(GATSettings.XmlNames.HrMaxMin.ToString(), this.HrMaxMin));
        step.Add(new XAttribute(GATSettings.XmlNames.Hrr.ToString(), this.Hrr));
        step.Add(new XAttribute(GATSettings.XmlNames.Ratio.ToString(), this.Ratio));


        return step;
    }

    /// <summary>
    /// Replaces every field, passing NaN as the fallback to each double read.
    /// </summary>
    internal void ParseSettingsNode(XElement elem)
    {
        this.CommonSingleValuesOfSignalManeuverStepResults = new CommonSingleValuesOfSignalManeuverStepResults();
        this.Description = elem.Attribute(GATSettings.XmlNames.Description.ToString()).ParseString(string.Empty);
        // Each pair is always rebuilt as a new Tuple, even when the element held "-". A parsed
        // object therefore never has a null pair, and a later write emits the formatted items
        // instead of "-".
        this.NadirAndBaselineSbp = new Tuple<double, double>(elem.Attribute(GATSettings.XmlNames.NadirAndBaselineSbpn.ToString()).ParseDouble(double.NaN), elem.Attribute(GATSettings.XmlNames.NadirAndBaselineSbpb.ToString()).ParseDouble(double.NaN));
        this.NadirAndBaselineMap = new Tuple<double, double> (elem.Attribute(GATSettings.XmlNames.NadirAndBaselineMapn.ToString()).ParseDouble(double.NaN), elem.Attribute(GATSettings.XmlNames.NadirAndBaselineMapb.ToString()).ParseDouble(double.NaN));
        this.NadirAndBaselineDbp = new Tuple<double, double>(elem.Attribute(GATSettings.XmlNames.NadirAndBaselineDbpn.ToString()).ParseDouble(double.NaN), elem.Attribute(GATSettings.XmlNames.NadirAndBaselineDbpb.ToString()).ParseDouble(double.NaN));
        // A missing attribute falls back to Unknown. Text that matches no member name or number
        // makes Enum.Parse throw ArgumentException.
        this.StandManeuver = (EStandManeuverTable)System.Enum.Parse(typeof(EStandManeuverTable), elem.Attribute(GATSettings.XmlNames.StandManeuver.ToString())?.Value ?? "Unknown", true);
        this.RrAt15ThBeat = elem.Attribute(GATSettings.XmlNames.RrAt15ThBeat.ToString()).ParseDouble(double.NaN);
        this.RrAt30ThBeat = elem.Attribute(GATSettings.XmlNames.RrAt30ThBeat.ToString()).ParseDouble(double.NaN);
        this.HrMaxMin = elem.Attribute(GATSettings.XmlNames.HrMaxMin.ToString()).ParseDouble(double.NaN);
        this.Hrr = elem.Attribute(GATSettings.XmlNames.Hrr.ToString()).ParseDouble(double.NaN);
        this.Ratio = elem.Attribute(GATSettings.XmlNames.Ratio.ToString()).ParseDouble(double.NaN);

        // The block is parsed last, from the same element that held this class's own attributes.
        this.CommonSingleValuesOfSignalManeuverStepResults.ParseSettingsNode(elem, this.CommonSingleValuesOfSignalManeuverStepResults);
    }


    #endregion

}
