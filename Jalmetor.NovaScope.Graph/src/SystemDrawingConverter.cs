/*
 * Converts WPF pens, solid brushes and colors into their System.Drawing counterparts, and pairs a
 * WPF WriteableBitmap with a GDI Bitmap in a small proxy that collects dirty rectangles. The pen
 * and brush converters both go through the color converter, and each conversion call allocates a
 * new GDI object that the caller owns and has to dispose.
 */
using Jalmetor.NovaScope.Logging;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Media;
using Color = System.Drawing.Color;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using Pen = System.Drawing.Pen;
using SolidBrush = System.Drawing.SolidBrush;

namespace Jalmetor.NovaScope.Graph
{
    internal static class SystemDrawingConverter
    {
        /// <summary>
        /// Only a pen with a SolidColorBrush can be converted; any other brush type, or a null
        /// brush, is logged with the brush passed as a structured log argument and gives null,
        /// which callers must check. The thickness is narrowed from double to float.
        /// </summary>
        public static Pen Convert(System.Windows.Media.Pen pen)
        {
            if (pen.Brush is SolidColorBrush brush)
            {
                Pen newPen = new Pen(Convert(brush.Color), (float)pen.Thickness);
                // The dash style is matched with == against the four predefined DashStyles values;
                // anything else, including Solid, keeps the new GDI pen's default solid style.
                if (pen.DashStyle == System.Windows.Media.DashStyles.Dash)
                {
                    newPen.DashStyle = DashStyle.Dash;
                }
                else if (pen.DashStyle == System.Windows.Media.DashStyles.Dot)
                {
                    newPen.DashStyle = DashStyle.Dot;
                }
                else if (pen.DashStyle == System.Windows.Media.DashStyles.DashDot)
                {
                    newPen.DashStyle = DashStyle.DashDot;
                }
                else if (pen.DashStyle == System.Windows.Media.DashStyles.DashDotDot)
                {
                    newPen.DashStyle = DashStyle.DashDotDot;
                }
                return newPen;
            }
            else
            {
                Logger.Error($"{nameof(SystemDrawingConverter)}.{nameof(Convert)}: {nameof(pen)}.{nameof(pen.Brush)} was not a {nameof(System.Windows.Media.SolidColorBrush)}, but a {{type}}", pen.Brush);
                return null;
            }
        }

        /// <summary>
        /// Uses the same channel mapping as the pen converter and wraps the result in a new
        /// SolidBrush; opacity set on the WPF brush itself is not carried over, only the color's
        /// alpha.
        /// </summary>
        public static SolidBrush Convert(SolidColorBrush brush)
        {
            return new SolidBrush(Convert(brush.Color));
        }

        public static Color Convert(System.Windows.Media.Color color)
        {
            // Copies the four 8-bit channels unchanged; for example A=128, R=255, G=0, B=0 becomes
            // a half-transparent red GDI color.
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

    }

    /// <summary>
    /// Keeps a WPF bitmap and a GDI bitmap side by side; no pixels are copied between them here,
    /// and dirty regions are only recorded.
    /// </summary>
    internal class WriteableBitmapProxy
    {
        public WriteableBitmapProxy(System.Windows.Media.Imaging.WriteableBitmap writeableBitmap, Bitmap gdiBitmap)
        {
            WriteableBitmap = writeableBitmap;
            GdiBitmap = gdiBitmap;
            // Width and height are read once from the WPF bitmap at construction and never updated
            // afterwards, and the GDI bitmap's size is not compared with them.
            PixelWidth = writeableBitmap.PixelWidth;
            PixelHeight = writeableBitmap.PixelHeight;
            DirtyRectangles = new List<System.Windows.Int32Rect>();
        }

        public int PixelHeight { get; private set; }
        public int PixelWidth { get; private set; }
        public List<System.Windows.Int32Rect> DirtyRectangles { get; }
        public System.Windows.Media.Imaging.WriteableBitmap WriteableBitmap { get; private set; }
        public Bitmap GdiBitmap { get; private set; }

        public void AddDirtyRect(System.Windows.Int32Rect dirtyRectangle)
        {
            // Rectangles are appended as given, so duplicates and overlaps stay in the list;
            // nothing in this class removes entries.
            DirtyRectangles.Add(dirtyRectangle);
        }
    }
}
