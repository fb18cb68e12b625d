/*
 * Records the physical size of the primary screen in millimetres and derives DPI and pixels per
 * millimetre from the WPF primary-screen size. The parameterless constructor asks the Win32 helper
 * for the monitor size and falls back to 285 x 178 mm when that call does not return 0. Every path
 * ends in SetDimensions, which swaps in the defaults for a zero size, recomputes all derived
 * values and logs them. Only the millimetre size is stored in XML; pixel values are read again on
 * each load.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using Jalmetor.NovaScope.Win32Helpers;

namespace Jalmetor.NovaScope.Settings.Helpers
{
    /// <summary>
    /// Contains screen physics parameters and it does properly convert pixels to screen-dimensions, eg. in mm.
    /// </summary>
    public class Screen
    {
        #region Constructors
        public Screen()
        {
            double widthMm, heightMm;
            // A return value of 0 is taken as success; any other value uses the defaults.
            if( Win32Helpers.Win32Helpers.GetMonitorSizeInMm(out int width, out int height) == 0)
            {
                widthMm = width;
                heightMm = height;
            }
            else
            {
                widthMm = DefaultWidthMm;
                heightMm = DefaultHeightMm;
            }
            SetDimensions(widthMm, heightMm);
        }

        public Screen(double widthMm, double heightMm)
        {
            SetDimensions(widthMm, heightMm);
        }
        #endregion

        #region Variables
        private double WidthPx { get; set; }
        private double HeightPx { get; set; }
        #endregion

        #region properties
        public double WidthMm { get; private set; }
        public double HeightMm { get; private set; }
        private double DpiX { get; set; }
        private double DpiY { get; set; }

        public double PixelsPerMmX { get; private set; }
        public double PixelsPerMmY { get; private set; }
        #endregion

        #region ISettings implementation
        public XElement CreateSettingsNode()
        {
            var result = new XElement(ScreenXNodeName);
            // Only millimetres are saved; pixel counts and ratios are recomputed when the node is
            // parsed.
            result.Add(new XAttribute(ScreenWidthXAttributeName, WidthMm));
            result.Add(new XAttribute(ScreenHeightXAttributeName, HeightMm));

            return result;
        }

        public void ParseSettingsNode(XElement settingsRootNode)
        {
            // Looks only for a Screen child of the given node, not the node itself, so the caller
            // must pass the parent.
            var node = settingsRootNode.Element(ScreenXNodeName);

            if (node != null)
            {
                // A missing attribute falls back to the default size; a missing Screen node leaves
                // the current dimensions in place.
                var widthMm = node.Attribute(ScreenWidthXAttributeName).ParseDouble(DefaultWidthMm);
                var heightMm = node.Attribute(ScreenHeightXAttributeName).ParseDouble(DefaultHeightMm);
                SetDimensions(widthMm, heightMm);
            }
        }
        #endregion

        public override string ToString()
        {
            // Invariant culture keeps the decimal point fixed in the log whatever the user's
            // locale.
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1}px, {2}x{3}mm -> dpi: {4:0.0}x{5:0.0}, px/mm: {6:0.0}x{7:0.0}",
                WidthPx, HeightPx,
                WidthMm, HeightMm,
                DpiX, DpiY,
                PixelsPerMmX, PixelsPerMmY
                );
        }

        private static double GetDpi(double pixels, double mm )
        {
            double inch = mm / MmPerInch;
            return pixels / inch;
        }

        private static double GetPixelsPerMm( double pixels, double mm )
        {
            return pixels/mm;
        }

        private void SetDimensions( double widthMm, double heightMm)
        {
            // A zero in either axis replaces both axes, so the pair stays consistent and the
            // divisions below never divide by zero.
            if( widthMm == 0 || heightMm == 0 )
            {
                widthMm = DefaultWidthMm;
                heightMm = DefaultHeightMm;
            }

            WidthMm = widthMm;
            HeightMm = heightMm;

            // These are WPF device-independent pixels, read again on each call, so the ratios
            // match the screen size at that moment.
            WidthPx = SystemParameters.PrimaryScreenWidth;
            HeightPx = SystemParameters.PrimaryScreenHeight;

            // Example: 1920 px across 285 mm is 285 / 25.4 ≈ 11.22 inches, giving about 171.1 dpi,
            // and 1920 / 285 ≈ 6.74 px per mm.
            DpiX = GetDpi(WidthPx, WidthMm);
            DpiY = GetDpi(HeightPx, HeightMm);

            PixelsPerMmX = GetPixelsPerMm(WidthPx, WidthMm);
            PixelsPerMmY = GetPixelsPerMm(HeightPx, HeightMm);

            Logger.Info(CultureInfo.InvariantCulture, "Physical screen => {0}", this);
        }

		private const string ScreenXNodeName = "Screen";
        private const string ScreenWidthXAttributeName = "Width";
        private const string ScreenHeightXAttributeName = "Height";

        private const double DefaultWidthMm = (285); // A typical 15" monitor
        private const double DefaultHeightMm = (178); // A typical 15" monitor
        private const double MmPerInch = 25.4;

    }
}
