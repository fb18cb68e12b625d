using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.ViewModel.Graph;
using DrawPoint = System.Windows.Point;
using DrawRect = System.Drawing.Rectangle;

namespace Jalmetor.NovaScope.Graph.Layer
{
    /// <summary>
    /// The ScaleX layer.
    /// </summary>
    internal class LayerScaleX : GraphLayer
    {
        /// <summary>
        /// Bitmap height for the X-Axis (bottom border graph).
        /// </summary>
        private const int LayerHeight = 15;

        /// <summary>
        /// Tick bar length for the X-Axis.
        /// </summary>
        private const int TickLength = 10;

        /// <summary>
        /// Offset of the axis.
        /// </summary>
        private const int AxisOffset = 0;

        /// <summary>
        /// Line thickness of the axis.
        /// </summary>
        private const float LineThickness = 1F;

        /// <summary>
        /// Threshold in seconds for displaying time without milliseconds: hh:mm:ss. Below this threshold time is shown with ms: hh:mm:ss.fff.
        /// </summary>
        private const double ShowMsThresholdInSec = 3.5;

        /// <summary>
        /// Time format string when the scale is larger than the threshold.
        /// </summary>
        private const string TimeFormatString = @"hh\:mm\:ss";

        /// <summary>
        /// Time format string when the scale is smaller than the threshold.
        /// </summary>
        private const string TimeFormatStringWithMs = @"hh\:mm\:ss\.fff";

        /// <summary>
        /// Value of the last drawn unit, -1 forces a full redraw.
        /// </summary>
        private double lastDrawnUnit = -1;

        /// <summary>
        /// Initializes a new instance of <see cref="LayerScaleX"/> class.
        /// </summary>
        /// <param name="graphData">Graph data, containing all measurement data and graph layer data.</param>
        public LayerScaleX(GraphData graphData)
            : base(ELayer.AxisX, graphData, true)
        {
            ScaleX = graphData.ScaleX;
        }

        /// <summary>
        /// Gets the additional graph layer data.
        /// </summary>
        /// <value>Additional graph layer data.</value>
        public override GraphLayerData GraphLayerData => ScaleX;

        /// <summary>
        /// Gets ScaleX object for this layer.
        /// </summary>
        /// <value>The ScaleX <see cref="GraphScaleX"/> for this layer.</value>
        public GraphScaleX ScaleX { get; }

        /// <summary>
        /// Draw the layer.
        /// </summary>
        /// <param name="canvas">The drawing canvas.</param>
        /// <param name="graphDrawArea">The redraw rectangle, or Int32.MaxValue values for an entire redraw.</param>
        /// <param name="graphBitmapDrawing">Drawing graph bitmap.</param>
        public override void Draw(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            // Full draw always passes redraw=true, so lastDrawnUnit is reset and the old tick set
            // is repainted as well as the current one.
            DrawTicksToBitmap(graphBitmapDrawing, true);
        }

        /// <summary>
        /// Draw the layers, when new data is available.
        /// </summary>
        /// <param name="canvas">The drawing canvas.</param>
        /// <param name="graphDrawArea">The redraw rectangle, or Int32.MaxValue values for an entire redraw.</param>
        /// <param name="graphBitmapDrawing">Drawing graph bitmap.</param>
        public override void DrawNewData(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            if (graphBitmapDrawing.Data.RedrawTicks)
            {
                // Incremental draws only paint ticks newer than lastDrawnUnit, unless the plot
                // strategy always redraws or the bitmap was swapped, in which case everything is
                // repainted.
                DrawTicksToBitmap(graphBitmapDrawing, 
                    graphBitmapDrawing.ScaleX.PlotStrategy.AlwaysRedrawAll || graphBitmapDrawing.Data.Swapped);
            }
        }

        /// <summary>
        /// Calculates the required border space.
        /// </summary>
        /// <returns>The required border space.</returns>
        public override BorderSpace GetRequiredBorderSpace()
        {
            // The axis takes border space only at the bottom, and only while shown; hiding it
            // frees the full LayerHeight of 15 pixels.
            return new BorderSpace(0, 0, 0, ScaleX.Show ? LayerHeight : 0);
        }

        /// <summary>
        /// Get label for the tick value.
        /// </summary>
        /// <param name="graphBitmapDrawing">Drawing graph bitmap.</param>
        /// <param name="tickPos">The tick position.</param>
        /// <param name="showMs">If true, milliseconds are part of the label.</param>
        /// <returns>The label as string.</returns>
        private static string GetLabel(GraphBitmapDrawing graphBitmapDrawing, double tickPos, bool showMs)
        {
            // Labels show time elapsed since the start of the total range, not absolute time; a
            // tick at TotalUnitRange.Min reads 00:00:00.
            var ts = TimeConverter.RelativeTimeToTimeSpan(tickPos - graphBitmapDrawing.ScaleX.TotalUnitRange.Min);
            return ts.ToString(showMs ? TimeFormatStringWithMs : TimeFormatString, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Draws the ticks and tick texts.
        /// </summary>
        /// <param name="graphBitmapDrawing">Drawing graph bitmap.</param>
        /// <param name="redraw">True: Re-draw all.</param>
        private void DrawTicksToBitmap(GraphBitmapDrawing graphBitmapDrawing, bool redraw)
        {
            if (redraw)
            {
                // Resetting to -1 lets every current tick pass the "tickPos <= lastDrawnUnit" test
                // below, so all are drawn again.
                lastDrawnUnit = -1;
            }

            var timeRange = TimeConverter.RelativeTimeToTimeSpan(graphBitmapDrawing.ScaleX.UnitRange.Range);
            // The format depends on the visible span: a span of 3 seconds shows hh:mm:ss.fff, a
            // span of 4 seconds shows hh:mm:ss.
            var showMs = timeRange.TotalSeconds < ShowMsThresholdInSec;
            var y = (int)DrawArea.Bottom - LayerHeight;
            // m is the width of two pixels in units, so the label starts a fixed two pixels right
            // of its tick at any zoom level.
            var m = graphBitmapDrawing.ScaleX.PixelsToUnits(2) - graphBitmapDrawing.ScaleX.PixelsToUnits(0);

            // In report output the font size is lowered to 6 on the shared ScaleX object, so the
            // change persists for later draws.
            if(this.IsGraphUsedForGatReport()) ScaleX.FontSize = 6;

            using var pen = new System.Drawing.Pen(SystemDrawingConverter.Convert(ScaleX.Color), 1);
            // The axis baseline is drawn before the range check below, so it appears even when no
            // ticks or labels can be drawn.
            graphBitmapDrawing.DrawLine(new DrawPoint(graphBitmapDrawing.Data.BitmapTimeRange.Min, y), new DrawPoint(graphBitmapDrawing.Data.BitmapTimeRange.Max, y), pen);

            // With no positive start of the total range there is no base for relative labels, so
            // only the baseline is drawn.
            if (graphBitmapDrawing.ScaleX.TotalUnitRange.Min <= 0)
            {
                return;
            }

            using var font = new System.Drawing.Font(ScaleX.FontFamily, ScaleX.FontSize);

            if (redraw)
            {
                // draw old ticks. New Ticks are drawn regardless of lastDrawnUnit
                foreach (var tickPos in graphBitmapDrawing.ScaleX.PlotStrategy.PreviousScaleX.TickValues)
                {
                    var label = GetLabel(graphBitmapDrawing, tickPos, showMs);
                    graphBitmapDrawing.DrawLine(new DrawPoint(tickPos, y), new DrawPoint(tickPos, y + TickLength), pen);
                    // Keep a fixed value for space between tickPos and the text
                    graphBitmapDrawing.DrawString(new DrawPoint(tickPos + m, y), label, font, pen.Brush);
                }
            }

            // TickValues are expected in ascending order; lastDrawnUnit takes the last value
            // drawn, and later ticks at or below it are skipped.
            foreach (var tickPos in graphBitmapDrawing.ScaleX.TickValues)
            {
                // draw only new ticks
                if (tickPos <= lastDrawnUnit)
                {
                    continue;
                }

                var label = GetLabel(graphBitmapDrawing, tickPos, showMs);
                graphBitmapDrawing.DrawLine(new DrawPoint(tickPos, y), new DrawPoint(tickPos, y + TickLength), pen);
                // Keep a fixed value for space between tickPos and the text
                graphBitmapDrawing.DrawString(new DrawPoint(tickPos + m, y), label, font, pen.Brush);
                // Remembering the newest tick keeps DrawNewData from painting the same tick and
                // label twice on the bitmap.
                lastDrawnUnit = tickPos;
            }
        }

        private bool IsGraphUsedForGatReport()
        {
            // Without a ViewMeasurement the graph is treated as normal display, not report output.
            if(GraphData.ViewMeasurement is not null)
            {
                return GraphData.ViewMeasurement.IsGraphUsedForGatReport();
            }

            return false;
        }
    }
}
