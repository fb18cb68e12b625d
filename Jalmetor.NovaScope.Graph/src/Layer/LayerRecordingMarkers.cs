/*
 * Paints recording markers into the graph bitmap as translucent vertical bands, each running from
 * a marker's start time to its end time or, for a marker without one, to the scale's current
 * value, with its label stacked near the bottom edge. Draw always repaints from the start of the
 * total unit range. DrawNewData repaints fully only in Roll mode when Data.Swapped is set, and
 * otherwise continues from where the previous call stopped. The fields lastX, lastMarkerEnd,
 * lastMarkerRightX and lastMarkerY carry that progress and the label stacking between calls, so
 * each incremental call depends on the state the one before it left.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.ViewModel.Graph;

namespace Jalmetor.NovaScope.Graph.Layer
{
    internal class LayerRecordingMarkers : GraphLayer
    {
        /// <summary>
        /// Alpha values out of 255 for the band colors; the second gives the fainter variant.
        /// </summary>
        private const int AlphaChannel = 35;
        private const int AlphaChannelHide = 15;
        /// <summary>
        /// Label heights are measured up from the bottom font line: the lowest level is 8, each
        /// stacked label rises 9 more, and stacking restarts once a label has reached 35.
        /// </summary>
        private const int MarkerHeightOffset = 8;
        private const int MarkerHeight = 9;
        private const int MarkerHeightMax = 35;

        /// <summary>
        /// End time of the last drawn marker that had one, used to detect a marker starting inside
        /// it.
        /// </summary>
        private double lastMarkerEnd = -1;
        /// <summary>
        /// Right edge in pixels of the last drawn label, compared with the next label's start
        /// pixel.
        /// </summary>
        private int lastMarkerRightX = -1;
        private int lastMarkerY = -1;
        /// <summary>
        /// Axis position up to which bands have already been painted; later calls paint only beyond
        /// it.
        /// </summary>
        private double lastX = -1;

        public LayerRecordingMarkers(GraphData graphData, GraphRecordingMarkers markers)
            : base(ELayer.RecordingMarkers, graphData, true)
        {
            GraphRecordingMarkers = markers;
        }

        public override GraphLayerData GraphLayerData => GraphRecordingMarkers;
        public GraphRecordingMarkers GraphRecordingMarkers { get; }

        public override void Draw(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            if (GraphRecordingMarkers.Show)
            {
                // Full repaint with redraw set, restarting from the beginning of the unit range.
                DrawMarkersInBitmap(graphBitmapDrawing, true);
            }
        }

        public override void DrawNewData(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            if (GraphRecordingMarkers.Show)
            {
                // Repaints fully only in Roll mode while Data.Swapped is set; otherwise adds only
                // what lies beyond lastX.
                DrawMarkersInBitmap(graphBitmapDrawing,
                    graphBitmapDrawing.ScaleX.PlotStrategy.Strategy == EGraphPlotStrategy.Roll && graphBitmapDrawing.Data.Swapped);
            }
        }

        public override BorderSpace GetRequiredBorderSpace()
        {
            // Markers are drawn inside the plot and need no extra margin.
            return new BorderSpace();
        }

        // currently monitor markers are alpha coded and cannot be interpolated/antialised
        private void DrawMarkersInBitmap(GraphBitmapDrawing graphBitmapDrawing, bool redraw)
        {
            // lighter color for visible marker
            System.Windows.Media.Color c1 = System.Windows.Media.Color.FromArgb(AlphaChannel,
                GraphRecordingMarkers.Color.R, GraphRecordingMarkers.Color.G, GraphRecordingMarkers.Color.B);

            // darker color for overlapping marker
            System.Windows.Media.Color c2 = System.Windows.Media.Color.FromArgb(AlphaChannelHide,
                GraphRecordingMarkers.Color.R, GraphRecordingMarkers.Color.G, GraphRecordingMarkers.Color.B);

            // reset bitmap
            if (redraw)
            {
                // A full redraw restarts painting from the minimum of the total unit range;
                // lastMarkerY is not reset here but is recomputed for each label.
                lastX = graphBitmapDrawing.ScaleX.TotalUnitRange.Min;
                lastMarkerRightX = -1;
                lastMarkerEnd = -1;
            }

            // reset marker label placement
            lastMarkerEnd = -1;

            // draw marker
            foreach (var gm in GraphRecordingMarkers.Markers.Where(x => x.Visible))
            {
                var range = graphBitmapDrawing.ScaleX.VisibleTimeRange;
                // The comparisons are strict, so a start or end lying exactly on a range edge
                // counts as outside.
                var markerInDrawRangeStart = range.Min < gm.MarkerTime && gm.MarkerTime < range.Max;
                var markerInDrawRangeEnd = range.Min < gm.EndTime && gm.EndTime < range.Max;
                // True when the marker began before the visible range and ends after it, covering
                // it completely.
                var markerBeforeStart = range.Min > gm.MarkerTime && gm.EndTime > range.Max;
                var markerOverlaps = gm.MarkerTime < lastMarkerEnd;

                // Skips only a marker that has an end time and neither starts nor ends inside the
                // visible range nor spans it, e.g. with range 100..200 a marker 20..80 is skipped
                // while 50..250 passes; a marker without an end time always continues and is drawn
                // up to ValueNow.
                if (!(gm.HasEndTime && !markerInDrawRangeStart && !markerInDrawRangeEnd && !markerBeforeStart))
                {
                    var xStart = System.Math.Max(gm.MarkerTime, range.Min);
                    // x1 keeps the clamped start for the label position and the width, even after
                    // xStart is moved to lastX below.
                    var x1 = System.Math.Max(gm.MarkerTime, range.Min);
                    var xEnd = gm.HasEndTime ? System.Math.Min(gm.EndTime, range.Max) : graphBitmapDrawing.ScaleX.ValueNow;

                    // Paint when the band reaches past what is already painted, or when it starts
                    // inside the previous marker.
                    var markerRangeConditionMet = xEnd > lastX;
                    var markerStartConditionMet = xStart < lastX;

                    if (markerRangeConditionMet | markerOverlaps)
                    {
                        var relStartXValue = gm.MarkerTime - range.Min;
                        // Visible width of the band in axis units, measured from the clamped
                        // start.
                        var relEndXValue = xEnd - x1;

                        // scrolling back through the areas on the left is monitored by "markerStartConditionMet"
                        if (markerStartConditionMet && !markerOverlaps)
                        {
                            // Paint only the new strip, e.g. with range 100..200 and lastX 150, a
                            // marker 120..180 is painted from 150 to 180, and lastX then becomes
                            // 180.
                            xStart = lastX;
                        }

                        // do not draw overlapping markers
                        if (relEndXValue > 0)
                        {
                            if (gm.HasEndTime)
                            {
                                // A marker without an end time leaves lastMarkerEnd unchanged, so
                                // the next marker is compared with the last one that had an end.
                                lastMarkerEnd = gm.EndTime;
                            }

                            // The x values are given in axis units, like the label position below,
                            // while the y values come from the DrawArea top and height.
                            graphBitmapDrawing.DrawRect(
                                new System.Windows.Point(xStart, (int)DrawArea.Top),
                                new System.Windows.Point(xEnd, (int)DrawArea.Height),
                                gm.Visible ? c1 : c2,
                                false);

                            lastX = xEnd;

                            if (!string.IsNullOrEmpty(gm.Label))
                            {
                                // Outside a full redraw, a label is drawn only for a marker that
                                // starts inside the visible range and has a visible width under
                                // 1000 units.
                                if ((relStartXValue > 0 && relEndXValue < 1000) | redraw)
                                {
                                    // The font and pen are created and disposed for each label.
                                    using var font = new System.Drawing.Font(
                                        graphBitmapDrawing.ScaleX.FontFamily, graphBitmapDrawing.ScaleX.FontSize);
                                    using var pen = new System.Drawing.Pen(SystemDrawingConverter.Convert(MarkerColors.MarkerTypeColorBrightness(EMarkerType.Recording, gm.Visible ? 0 : -0.8f)), 2);
                                    var sizeInPixels = graphBitmapDrawing.MeasureString(gm.Label, font);
                                    // Converted to pixels so it can be compared with the stored
                                    // right edge of the previous label.
                                    var x1Px = graphBitmapDrawing.Data.UnitsToPixelsInNew(x1);
                                    // Stack upward while the previous label reaches past this
                                    // start and the height limit is not yet reached; otherwise
                                    // restart at the lowest level, giving 8, 17, 26, 35 and then 8
                                    // again.
                                    lastMarkerY = lastMarkerRightX > x1Px && lastMarkerY < MarkerHeightMax
                                        ? lastMarkerY + MarkerHeight
                                        : MarkerHeightOffset;

                                    // The value DrawString returns plus the measured width becomes
                                    // the right edge that the next label checks against.
                                    lastMarkerRightX = graphBitmapDrawing.DrawString(
                                        new System.Windows.Point(x1, (int)DrawArea.Bottom - (graphBitmapDrawing.ScaleX.FontSize + lastMarkerY)),
                                        gm.Label, font, pen.Brush) + (int)sizeInPixels.Width;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
