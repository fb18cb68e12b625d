using System;
using System.Globalization;
using System.Xml;

namespace Jalmetor.NovaScope.Model
{
    public class MarkerUIAutomation : Marker
    {
        public MarkerUIAutomation()
        {

        }

        /// <summary>
        /// Replay markers are created hidden; x goes to the base Marker, while relativeTime is
        /// stored on its own.
        /// </summary>
        public MarkerUIAutomation(double x, double relativeTime, string origin, string action) :
            base(x, false)
        {
            Visible = false;
            RelativeTime = relativeTime;
            Origin = origin;
            Action = action;
        }

        /// <summary>
        /// The view element name used for identifying the UIElement when replaying the marker.
        /// </summary>
        public string Origin { get; set; } = string.Empty;

        /// <summary>
        /// The action type used for replaying the marker.
        /// </summary>
        public string Action { get; set; } = string.Empty;

        public double RelativeTime { get; set; }

        /// <summary>
        /// Implemented by parent objects to read domain specific data.
        /// </summary>
        protected override void ReadFrom(XmlReader reader)
        {
            // When the attribute is missing or unparsable, RelativeTime keeps its current value (0
            // on a new instance).
            if (double.TryParse(reader.GetAttribute("RelativeTime"), NumberStyles.Number, CultureInfo.InvariantCulture, out double x))
            {
                RelativeTime = x;
            }

            Origin = reader.GetAttribute("Origin") ?? string.Empty;
            Action = reader.GetAttribute("Action") ?? string.Empty;
        }

        /// <summary>
        /// Implemented by parent objects to write domain specific data.
        /// The base element is already closed when entering this method.
        /// </summary>
        protected override void WriteTo(XmlWriter writer)
        {
            // Unlike the other marker types, writer is not null-checked here.
            writer.WriteAttributeString("RelativeTime", RelativeTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Origin", Origin);
            writer.WriteAttributeString("Action", Action);
        }
    }
}
