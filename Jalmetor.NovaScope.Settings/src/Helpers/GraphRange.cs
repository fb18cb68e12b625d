/*
 * Describes a value-axis range for a graph, optionally linked to a signal identifier, and stores
 * it as a GraphRange XML element for profile settings only. A range whose Min and Max coincide
 * within RangePrecision is treated as an ECG scale, with Max read as mm/mV; IsValid, EcgScaling
 * and ToString all branch on that case. Equality uses the same tolerance and ignores the link.
 */
namespace Jalmetor.NovaScope.Settings.Helpers
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Xml.Linq;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Settings.SettingsFiles;

    public class GraphRange : ISettings, INotifyPropertyChanged
    {
        /// <summary>
        /// This is the tolerance for both Equals and the ECG test. Any range whose absolute size is
        /// below it counts as ECG.
        /// </summary>
        public const double RangePrecision = 0.0001;

        private string linkedSignalName = string.Empty;

        public GraphRange()
        {
        }

        public GraphRange(GraphRange other)
        {
            this.Min = other.Min;
            this.Max = other.Max;
            this.LinkedSignalId = other.LinkedSignalId;
            this.linkedSignalName = other.linkedSignalName;
        }

        public GraphRange(double min, double max)
        {
            this.Min = min;
            this.Max = max;
        }

        /// <summary>
        /// Gets or sets the linked signal identifier.
        /// </summary>
        /// <value>
        /// The linked signal identifier.
        /// </value>
        public ESignalIdentifier LinkedSignalId { get; set; }

        /// <summary>
        /// This is the only property that raises PropertyChanged; Min, Max and LinkedSignalId
        /// change silently. It is not written to XML either.
        /// </summary>
        public string LinkedSignalName
        {
            get
            {
                return this.linkedSignalName;
            }

            set
            {
                this.linkedSignalName = value;
                this.OnPropertyChanged("LinkedSignalName");
            }
        }

        /// <summary>
        /// Gets or sets the min value.
        /// </summary>
        public double Min { get; set; }

        /// <summary>
        /// Gets or sets the max value.
        /// </summary>
        public double Max { get; set; }

        public double Range
        {
            get
            {
                return this.Max - this.Min;
            }
        }

        public double Middle
        {
            get
            {
                return (this.Min + this.Max) / 2.0;
            }
        }

        public bool HasLink
        {
            get
            {
                // Any identifier above zero counts as a link. Zero, which parsing uses when the
                // attribute is missing, means no link.
                return this.LinkedSignalId > 0;
            }
        }

        public bool IsEcgRange
        {
            get
            {
                return Math.Abs(this.Range) < RangePrecision;
            }
        }

        /// <summary>
        /// Example: Min = Max = 10 gives 10. Min = Max = 3 gives 5, and IsValid is false. Min 0
        /// with Max 255 gives -1 as the non-ECG marker.
        /// </summary>
        public double EcgScaling
        {
            get
            {
                return this.IsEcgRange ? (this.Max >= 5.0 ? this.Max : 5.0) : -1.0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        public bool IsValid
        {
            // Non-ECG ranges are always valid - for ECG check that the scaling is at least 5
            get
            {
                return !this.IsEcgRange || (this.Max >= 5.0);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            XElement rootNode = null;

            if (settingsToStore == ESettingsType.Profile)
            {
                rootNode = new XElement("GraphRange");
                rootNode.Add(new XAttribute("min", this.Min.ToString(CultureInfo.InvariantCulture)));
                rootNode.Add(new XAttribute("max", this.Max.ToString(CultureInfo.InvariantCulture)));
                if (this.HasLink)
                {
                    // Written as hex with a 0x prefix, so 26 becomes "0x1A", and ParseSettingsNode
                    // reads it back with ParseHexNumber. Without a link the attribute is left out.
                    rootNode.Add(new XAttribute("linkedSignalId", ((int)this.LinkedSignalId).ToString("X", CultureInfo.InvariantCulture).Insert(0, "0x")));
                }
            }
            else
            {
                // Only profile settings are supported; any other type throws instead of returning
                // null.
                throw new ArgumentException();
            }

            return rootNode;
        }

        public void ParseSettingsNode(XElement settingsRootNode)
        {
            if (settingsRootNode != null)
            {
                // Passes 0 and 255 as the defaults for min and max. A null node leaves every value
                // unchanged.
                this.Min = settingsRootNode.Attribute("min").ParseDouble(0.0);
                this.Max = settingsRootNode.Attribute("max").ParseDouble(255.0);

                var linkedSignalIdAttribute = settingsRootNode.Attribute("linkedSignalId");
                this.LinkedSignalId = (ESignalIdentifier)(linkedSignalIdAttribute != null ? linkedSignalIdAttribute.ParseHexNumber(0) : 0);
            }
        }

        public void Shift(double delta)
        {
            // Moves both ends by the same delta, so Range stays the same up to floating-point
            // rounding.
            this.Min += delta;
            this.Max += delta;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            GraphRange other;

            if (obj.GetType() == typeof(GraphRange))
            {
                other = (GraphRange)obj;
            }
            else
            {
                return false;
            }

            return this.Equals(other);
        }

        public bool Equals(GraphRange other)
        {
            // Both ends must match within RangePrecision; the linked signal id and name are not
            // compared.
            return (Math.Abs(this.Min - other.Min) < RangePrecision) && (Math.Abs(this.Max - other.Max) < RangePrecision);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Example: 0..255 gives "0 - 255" and 10..10 gives "10 mm/mV". 5..2 has a negative
            // range, which matches neither case and gives "-".
            if (this.Range > RangePrecision)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", this.Min, this.Max);
            }

            if (this.IsEcgRange)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:0} mm/mV", this.Max);
            }

            return "-";
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
