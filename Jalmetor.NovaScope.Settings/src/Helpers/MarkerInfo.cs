using System.Windows.Media;
using System.Xml.Linq;
using System.Globalization;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.Settings.Helpers
{
    /// <summary>
    /// Info about the design of markers in the graph
    /// </summary>
    public class MarkerInfo
    {
        /// <summary>
        /// The screen colour and the print colour are kept separately so that markers can differ
        /// between the display and printed output.
        /// </summary>
        public MarkerInfo(bool show, Color screenColor, Color printColor)
        {
            Show = show;
            Color = screenColor;
            PrintColor = printColor;
        }

        public MarkerInfo(MarkerInfo other)
        {
            Show = other.Show;
            Color = other.Color;
            PrintColor = other.PrintColor;
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is shown.
        /// </summary>
        public bool Show { get; set; }

        /// <summary>
        /// Gets the screen color of the markers.
        /// </summary>
        /// <value>The color.</value>
        public Color Color { get; private set; }

        public Color PrintColor { get; private set; }

        #region ISettings Members

        //Create DOM
        public XElement CreateSettingsNode(ESettingsType settingsToStore, string name)
        {
            // Null is returned for any settings type other than Profile. Adding a null to an
            // XElement is ignored, so the parent simply gets no marker node.
            XElement result = null;

            if (settingsToStore == ESettingsType.Profile)
            {
                result = new XElement(name);
                // The invariant culture keeps the stored text the same on every machine, whatever
                // the regional settings.
                result.Add(new XAttribute("show", Show.ToString(CultureInfo.InvariantCulture)));
                result.Add(new XAttribute("color", Color.ToString(CultureInfo.InvariantCulture)));
                result.Add(new XAttribute("printColor", PrintColor.ToString(CultureInfo.InvariantCulture)));
            }

            return result;
        }

        /// <summary>
        /// Parse DOM
        /// </summary>
        /// <param name="settingsNode"></param>
        public void ParseSettingsNode(XElement settingsNode)
        {
            //The source node for this function is v. large: those should be produced by the CreateDOM function. 
            // A more or less weak defaults solution is employed so that app will survive slight mistakes in the
            // XML.
            if (settingsNode != null)
            {
                // These fallbacks are Yellow and Black, hidden, whatever colours the instance was
                // constructed with. A node with missing attributes therefore resets
                // RecordingMarkers to these values too.
                Show = settingsNode.Attribute("show").ParseBoolean(false);
                Color = settingsNode.Attribute("color").ParseColor(Colors.Yellow);
                PrintColor = settingsNode.Attribute("printColor").ParseColor(Colors.Black);
            }
        }

        #endregion
    }
}
