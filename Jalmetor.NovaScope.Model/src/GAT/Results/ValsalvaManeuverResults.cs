/*
 * Holds the Valsalva maneuver's summary values and writes them, together with its Valsalva step
 * rows, into an XML element named after the maneuver type.
 */
using System;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Settings.Gat;

namespace Jalmetor.NovaScope.Model.GAT.Results
{
    public class ValsalvaManeuverResults : ManeuverResults
    {
        /// <summary>
        /// Starts with a NaN ratio and a zero recovery time until results are computed.
        /// </summary>
        public ValsalvaManeuverResults() : base(EGATManeuver.Valsalva)
        {
            ValsalvaRatio = double.NaN;
            PressureRecoveryTime = new TimeSpan(0, 0, 0);
        }

        public double ValsalvaRatio { get; set; }

        public TimeSpan PressureRecoveryTime { get; set; }

        internal XElement CreateSettingsNode()
        {
            var element = new XElement(ManeuverType.ToString());
            var node = new XElement(GATSettings.XmlNames.Results.ToString());
            element.Add(node);

            // Only rows whose exact type is ValsalvaManeuverStepResults are written, because
            // derived types fail the GetType comparison.
            foreach (var result in ManeuverStepResults)
                if (result.GetType() == typeof(ValsalvaManeuverStepResults))
                {
                    var valsalvaManeuverStepResults = (ValsalvaManeuverStepResults) result;
                    node.Add(valsalvaManeuverStepResults.CreateSettingsNode());
                }

            // Written as hours:minutes:seconds:milliseconds with unpadded milliseconds, for
            // example 1 min 5.042 s gives 00:01:05:42; whole days are not included.
            node.Add(new XAttribute(GATSettings.XmlNames.PressureRecoveryTime.ToString(),
                $"{PressureRecoveryTime.Hours:00}:{PressureRecoveryTime.Minutes:00}:{PressureRecoveryTime.Seconds:00}:{PressureRecoveryTime.Milliseconds}"));
            node.Add(new XAttribute(GATSettings.XmlNames.ValsalvaRatio.ToString(), ValsalvaRatio));
            return element;
        }
    }
}
