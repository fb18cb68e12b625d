/*
 * Holds one maneuver's heart rate variability figures as twenty-four independent double properties
 * and maps them to and from one XML element. The constructor marks every figure as not computed,
 * CreateSettingsNode writes each one as an attribute named by a GATSettings.XmlNames member, and
 * ParseSettingsNode reads the same names back. The two XML methods share nothing except those
 * names, so they can be called in any order and on any instance. No figure is derived from another
 * here; ratios, percentages and totals are stored exactly as they were set.
 */
using System;
using System.Xml.Linq;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results;

/// <summary>
/// Heart rate variability figures for one maneuver. Every value starts as NaN, meaning "not
/// computed", and stays NaN after a round trip through XML when it is missing.
/// </summary>
public class HRVResults
    {
        /// <summary>
        /// NaN rather than zero, so an absent figure can be told apart from a measured zero.
        /// </summary>
        public HRVResults()
        {
            // All twenty-four properties are set here. A property added later without a line here
            // would start at 0 and would look like a measured zero.
            VLFPeakHz = double.NaN;
            LFPeakHz = double.NaN;
            HFPeakHz = double.NaN;
            VLFPowerMs2 = double.NaN;
            LFPowerMs2 = double.NaN;
            HFPowerMs2 = double.NaN;
            VLFPowerLog = double.NaN;
            LFPowerLog = double.NaN;
            HFPowerLog = double.NaN;
            VLFPowerNu = double.NaN;
            LFPowerNu = double.NaN;
            HFPowerNu = double.NaN;
            VLFPowerPercentage = double.NaN;
            LFPowerPercentage= double.NaN;
            HFPowerPercentage = double.NaN;
            TotalPowerMs2 = double.NaN;
            LFHFRatioPower = double.NaN;
            MeanRR = double.NaN;
            MeanHR = double.NaN;
            SDNN = double.NaN;
            RMSDD = double.NaN;
            PNN50 = double.NaN;
            HRVI = double.NaN;
            BRS = double.NaN;
        }
        /// <summary>
        /// These are plain auto-properties with no checks. Any double, including NaN or infinity,
        /// is accepted and written as it is.
        /// </summary>
        public double VLFPeakHz { get; set; }
        public double LFPeakHz { get; set; }
        public double HFPeakHz { get; set; }
        public double VLFPowerMs2 { get; set; }
        public double LFPowerMs2 { get; set; }
        public double HFPowerMs2 { get; set; }
        public double VLFPowerPercentage { get; set; }
        public double LFPowerPercentage { get; set; }
        public double HFPowerPercentage { get; set; }
        public double VLFPowerNu { get; set; }
        public double LFPowerNu { get; set; }
        public double HFPowerNu { get; set; }
        public double VLFPowerLog { get; set; }
        public double LFPowerLog { get; set; }
        public double HFPowerLog { get; set; }
        public double TotalPowerMs2 { get; set; }
        public double LFHFRatioPower { get; set; }
        public double MeanRR { get; set; }
        public double MeanHR { get; set; }
        public double SDNN { get; set; }
        public double RMSDD { get; set; }
        public double PNN50 { get; set; }
        public double HRVI { get; set; }
        public double BRS { get; set; }

        #region Parsing and creating of settings xml.

        /// <summary>
        /// Writes every figure as an attribute, NaN included. Each attribute name must match the
        /// one used in ParseSettingsNode, or that value reads back as NaN.
        /// </summary>
        internal XElement CreateSettingsNode()
        {
            // The element name comes from XmlNames.HRV. The returned element is new and detached
            // on each call, so the caller must add it to the surrounding document.
            XElement hrvRoot = new(GATSettings.XmlNames.HRV.ToString());
            // XAttribute formats a double through XmlConvert, so the text does not depend on the
            // current culture, and NaN is written as the text "NaN".
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.VLFPowerMs2.ToString(), VLFPowerMs2));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.LFPowerMs2.ToString(), LFPowerMs2));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.HFPowerMs2.ToString(), HFPowerMs2));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.VLFPeakHz.ToString(), VLFPeakHz));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.LFPeakHz.ToString(), LFPeakHz));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.HFPeakHz.ToString(), HFPeakHz));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.VLFPowerLog.ToString(), VLFPowerLog));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.LFPowerLog.ToString(), LFPowerLog));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.HFPowerLog.ToString(), HFPowerLog));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.VLFPowerPercentage.ToString(), VLFPowerPercentage));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.LFPowerPercentage.ToString(), LFPowerPercentage));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.HFPowerPercentage.ToString(), HFPowerPercentage));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.VLFPowerNu.ToString(), VLFPowerNu));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.LFPowerNu.ToString(), LFPowerNu));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.HFPowerNu.ToString(), HFPowerNu));
            // The attribute name Total differs from the property name TotalPowerMs2. Renaming the
            // property does not change the XML, but renaming the enum member does, and the read in
            // ParseSettingsNode must use the same member.
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.Total.ToString(), TotalPowerMs2));
            // The LF/HF ratio is stored under the LFHF attribute.
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.LFHF.ToString(), LFHFRatioPower));
            // The writes do not have to follow the order of the reads, because attributes are
            // looked up by name when parsing.
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.MeanRR.ToString(), MeanRR));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.MeanHR.ToString(), MeanHR));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.SDNN.ToString(), SDNN));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.RMSDD.ToString(), RMSDD));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.PNN50.ToString(), PNN50));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.HRVI.ToString(), HRVI));
            hrvRoot.Add(new XAttribute(GATSettings.XmlNames.BRS.ToString(), BRS));

            // The element holds no child elements, only attributes, and there is one attribute for
            // each property.
            return hrvRoot;
        }

        /// <summary>
        /// Reads the figures back from an HRV element. Any missing attribute yields NaN, so a
        /// partial or older element still loads. The order of the reads does not matter, because
        /// each value is independent.
        /// </summary>
        internal void ParseSettingsNode(XElement elem)
        {
            // elem must not be null, because elem.Attribute is called on it directly. Every
            // property is overwritten, so no value set before the call survives; an absent
            // attribute gives NaN rather than keeping the old value. For example, an element that
            // carries only MeanRR="812.5" gives MeanRR 812.5, provided ParseDouble reads that
            // text, and leaves the other twenty-three figures at NaN.
            VLFPeakHz = elem.Attribute(GATSettings.XmlNames.VLFPeakHz.ToString()).ParseDouble(double.NaN);
            LFPeakHz = elem.Attribute(GATSettings.XmlNames.LFPeakHz.ToString()).ParseDouble(double.NaN);
            HFPeakHz = elem.Attribute(GATSettings.XmlNames.HFPeakHz.ToString()).ParseDouble(double.NaN);
            VLFPowerMs2 = elem.Attribute(GATSettings.XmlNames.VLFPowerMs2.ToString()).ParseDouble(double.NaN);
            LFPowerMs2 = elem.Attribute(GATSettings.XmlNames.LFPowerMs2.ToString()).ParseDouble(double.NaN);
            HFPowerMs2 = elem.Attribute(GATSettings.XmlNames.HFPowerMs2.ToString()).ParseDouble(double.NaN);
            VLFPowerLog = elem.Attribute(GATSettings.XmlNames.VLFPowerLog.ToString()).ParseDouble(double.NaN);
            LFPowerLog = elem.Attribute(GATSettings.XmlNames.LFPowerLog.ToString()).ParseDouble(double.NaN);
            HFPowerLog = elem.Attribute(GATSettings.XmlNames.HFPowerLog.ToString()).ParseDouble(double.NaN);
            VLFPowerPercentage = elem.Attribute(GATSettings.XmlNames.VLFPowerPercentage.ToString()).ParseDouble(double.NaN);
            LFPowerPercentage = elem.Attribute(GATSettings.XmlNames.LFPowerPercentage.ToString()).ParseDouble(double.NaN);
            HFPowerPercentage = elem.Attribute(GATSettings.XmlNames.HFPowerPercentage.ToString()).ParseDouble(double.NaN);
            VLFPowerNu = elem.Attribute(GATSettings.XmlNames.VLFPowerNu.ToString()).ParseDouble(double.NaN);
            LFPowerNu = elem.Attribute(GATSettings.XmlNames.LFPowerNu.ToString()).ParseDouble(double.NaN);
            HFPowerNu = elem.Attribute(GATSettings.XmlNames.HFPowerNu.ToString()).ParseDouble(double.NaN);
            // This read must use XmlNames.Total, the same member used for TotalPowerMs2 in
            // CreateSettingsNode, or the stored total is lost and reads back as NaN.
            TotalPowerMs2 = elem.Attribute(GATSettings.XmlNames.Total.ToString()).ParseDouble(double.NaN);
            // This read uses LFHF, the same name used when writing LFHFRatioPower.
            LFHFRatioPower = elem.Attribute(GATSettings.XmlNames.LFHF.ToString()).ParseDouble(double.NaN);
            MeanRR = elem.Attribute(GATSettings.XmlNames.MeanRR.ToString()).ParseDouble(double.NaN);
            MeanHR = elem.Attribute(GATSettings.XmlNames.MeanHR.ToString()).ParseDouble(double.NaN);
            SDNN = elem.Attribute(GATSettings.XmlNames.SDNN.ToString()).ParseDouble(double.NaN);
            RMSDD = elem.Attribute(GATSettings.XmlNames.RMSDD.ToString()).ParseDouble(double.NaN);
            PNN50 = elem.Attribute(GATSettings.XmlNames.PNN50.ToString()).ParseDouble(double.NaN);
            HRVI = elem.Attribute(GATSettings.XmlNames.HRVI.ToString()).ParseDouble(double.NaN);
            // No consistency is checked after reading. For example, the three percentages are not
            // required to add up to 100, and TotalPowerMs2 is not compared with the band powers.
            BRS = elem.Attribute(GATSettings.XmlNames.BRS.ToString()).ParseDouble(double.NaN);
        }
        #endregion
    }
