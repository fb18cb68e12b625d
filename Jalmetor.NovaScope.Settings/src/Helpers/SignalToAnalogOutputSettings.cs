using System.Xml.Linq;
using Jalmetor.NovaScope.General;

namespace Jalmetor.NovaScope.Settings.Helpers
{
    /// <summary>
    /// This class contains the gain setting for each signal.
    /// </summary>
    public class SignalToAnalogOutputSettings
    {
        #region general

        /// <summary>
        /// Copy constructor. It reuses the short-name constructor for the defaults and then
        /// overwrites every field.
        /// </summary>
        public SignalToAnalogOutputSettings(SignalToAnalogOutputSettings source) : this(source.ShortName)
        {
            Available = source.Available;
            Units = source.Units;
            Gain = source.Gain;
            Offset = source.Offset;
            DelayInSec = source.DelayInSec;
        }

        public SignalToAnalogOutputSettings(string shortName)
        {
            ShortName = shortName;
            // The defaults (unavailable, gain 1, offset 0, no delay) leave a signal unchanged when
            // no stored settings exist.
            Available = false;
            Units = string.Empty;
            Gain = 1.0;
            Offset = 0.0;
            DelayInSec = 0.0;
        }

        #endregion //general

        /// <summary>
        /// Gets or sets the short name.
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Gets or sets a boolean which indicates whether an analog output is available.
        /// </summary>
        public bool Available { get; private set; }

        /// <summary>
        /// Engineering unit
        /// </summary>
        public string Units { get; set; }

        /// <summary>
        /// Gets or sets the gain for this Signal
        /// </summary>
        public double Gain { get; private set; }

        /// <summary>
        /// Gets or sets the offset for this Signal
        /// </summary>
        public double Offset { get; private set; }

        /// <summary>
        /// Gets or sets delay that is applied on the hardware module
        /// </summary>
        public double DelayInSec { get; private set; }

        #region ISettings Members

        /// <summary>
        /// Doubles are written through XAttribute, which uses invariant XML formatting, so the file
        /// reads back the same under any culture.
        /// </summary>
        public XElement CreateSettingsNode()
        {
            var result = new XElement("AnalogOutput");
            result.Add(new XAttribute("available", Available));
            result.Add(new XAttribute("gain", Gain));
            result.Add(new XAttribute("offset", Offset));
            result.Add(new XAttribute("delay_sec", DelayInSec));

            return result;
        }

        public void ParseSettingsNode(XElement settingsNode)
        {
            // Expects the parent node. A null parent or a missing AnalogOutput child keeps all
            // current values.
            settingsNode = settingsNode?.Element("AnalogOutput");
            if (settingsNode != null)
            {
                Available = settingsNode.Attribute("available").ParseBoolean(false);
                // Missing attributes keep the current value rather than a fixed default, except
                // Available, which turns false.
                Gain = settingsNode.Attribute("gain").ParseDouble(Gain);
                Offset = settingsNode.Attribute("offset").ParseDouble(Offset);
                DelayInSec = settingsNode.Attribute("delay_sec").ParseDouble(DelayInSec);
            }
        }

        #endregion

        public override string ToString()
        {
            return ShortName;
        }
    }
}
