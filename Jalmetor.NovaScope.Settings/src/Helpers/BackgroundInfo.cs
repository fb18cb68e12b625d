/*
 * Holds a screen background color and a print background color, and writes them as two
 * invariant-culture attributes on a named XML element, only for profile settings.
 */
using System.Xml.Linq;

namespace Jalmetor.NovaScope.Settings.Helpers
{
    using System.Globalization;
    using System.Windows.Media;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.Settings.SettingsFiles;

    public class BackgroundInfo
    {
        public BackgroundInfo()
        {
            this.Color = Colors.Black;
            this.PrintColor = Colors.Black;
        }

        public BackgroundInfo(BackgroundInfo other)
        {
            this.Color = other.Color;
            this.PrintColor = other.PrintColor;
        }

        public Color Color { get; private set; }

        public Color PrintColor { get; private set; }

        /// <summary>
        /// Returns null for any settings type other than Profile, so callers must handle a missing
        /// node.
        /// </summary>
        public XElement CreateSettingsNode(ESettingsType settingsToStore, string name)
        {
            XElement rootNode = null;

            if (settingsToStore == ESettingsType.Profile)
            {
                rootNode = new XElement(name);
                rootNode.Add(new XAttribute("color", this.Color.ToString(CultureInfo.InvariantCulture)));
                rootNode.Add(new XAttribute("printColor", this.PrintColor.ToString(CultureInfo.InvariantCulture)));
            }

            return rootNode;
        }

        public void ParseSettingsNode(XElement settingsNode)
        {
            if (settingsNode != null)
            {
                // Yellow is passed as the default here, while the constructor starts with black. A
                // null node leaves both colors unchanged.
                this.Color = settingsNode.Attribute("color").ParseColor(Colors.Yellow);
                this.PrintColor = settingsNode.Attribute("printColor").ParseColor(Colors.Black);
            }
        }
    }
}
