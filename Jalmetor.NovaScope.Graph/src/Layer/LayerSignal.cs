/*
 * Draws one signal into the graph bitmap. It reads the resampled view data of the signal, turns
 * each sample into a pixel row and passes runs of consecutive valid points to GraphBitmapDrawing,
 * starting a new run at each NaN sample. Draw always starts from the first point. DrawNewData
 * resumes after the last point drawn inside the bitmap time range, unless the plot strategy asks
 * for full redraws. Waveform signals also get vertical min/max bars when the samples per pixel
 * exceed the averaging range of the list. DrawNewData clips with the rectangle set by the most
 * recent Draw call.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.ViewModel.Graph;
using Jalmetor.NovaScope.General.Enums;
using System.Globalization;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Graph.Layer
{
    internal class LayerSignal : GraphLayer
    {
        public LayerSignal(GraphData graphData, GraphSignal signal)
            : base(ELayer.Signal, graphData, drawToBitmap: true)
        {
            Signal = signal;
        }

        public override GraphLayerData GraphLayerData => Signal;
        public GraphSignal Signal { get; }

        /// <summary>
        /// X of the last plotted point that lies at or before BitmapTimeRange.Max, in the same x
        /// units as the x view data. An X of -1 marks that there is no previous point, which makes
        /// drawing start at index 0.
        /// </summary>
        private Point lastVisiblePoint = new Point(-1, 0);
        /// <summary>
        /// Covers the whole DrawArea from origin 0,0. It is only recomputed in Draw.
        /// </summary>
        private Rect clippingRectangle;

        public override void Draw(System.Windows.Controls.Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            clippingRectangle = new Rect(0, 0, DrawArea.Width, DrawArea.Height);

            DrawSignal(graphBitmapDrawing, true);
        }

        public override void DrawNewData(System.Windows.Controls.Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            // With AlwaysRedrawAll set, every new-data call restarts at the first point instead of
            // continuing incrementally.
            DrawSignal(graphBitmapDrawing, GraphData.ScaleX.PlotStrategy.AlwaysRedrawAll);
        }

        public override BorderSpace GetRequiredBorderSpace()
        {
            return new BorderSpace();
        }


        /// <summary>
        /// Builds a GDI+ pen from a WPF color, with the width narrowed to float. A dash array is
        /// set only for non-solid patterns, so a solid pattern keeps the default solid pen. The
        /// caller owns the pen and disposes it.
        /// </summary>
        private static System.Drawing.Pen CreatePen(System.Windows.Media.Color color, double width, DashPattern pattern)
        {
            System.Drawing.Pen gdiPen = new System.Drawing.Pen(new System.Drawing.SolidBrush(SystemDrawingConverter.Convert(color)), Convert.ToSingle(width));

            if (!pattern.IsSolidLine)
            {
                gdiPen.DashPattern = pattern.GetDashPatternAsFloatArray;
            }

            return gdiPen;
        }

        private void DrawSignal(GraphBitmapDrawing graphBitmapDrawing, bool drawAll)
        {
            #region Update LargeList resample

            // Requests one resample bucket per pixel column over the visible time range. For
            // example, a pixel range of 800 gives 800 buckets, and any fraction of a pixel is
            // truncated by the int cast.
            if (Debug.DebugData.Instance.CodeEnable.UpdateResample)
            {
                var viewMinRelative = graphBitmapDrawing.Data.BitmapTimeRange.Min;
                var viewMaxRelative = graphBitmapDrawing.Data.BitmapTimeRange.Max;
                var numberOfBuckets = (int)graphBitmapDrawing.Data.BitmapPixelRange.Range;

                Signal.ViewSignal.Signal.LargeList.SetViewRange(viewMinRelative, viewMaxRelative, numberOfBuckets);
            }


            #endregion

            #region Get Data

            var pointsXAxis = Signal.ViewSignal.Signal.LargeList.GetXAxisViewData;
            // When AsILargeListDouble is null these fall back to empty lists, so the Count check
            // below returns before anything is drawn.
            var points = Signal.ViewSignal.Signal.AsILargeListDouble?.GetViewData ?? new ReadOnlyCollection<double>(new List<double>());
            var pointsMin = Signal.ViewSignal.Signal.AsILargeListDouble?.GetViewDataMin ?? new ReadOnlyCollection<double>(new List<double>());
            var pointsMax = Signal.ViewSignal.Signal.AsILargeListDouble?.GetViewDataMax ?? new ReadOnlyCollection<double>(new List<double>());
            var signalType = Signal.ViewSignal.Signal.SignalType;
            var currentRangeBetweenPoints = Signal.ViewSignal.Signal.AsILargeListDouble?.AverageFilterRange ?? -1;

            // With no values the method returns early, and lastVisiblePoint keeps its value for
            // the next call.
            if (points.Count <= 0)
            {
                return;
            }

            #endregion

            #region Determine start and stop index

            // A full redraw forgets the previous point, so the search below finds nothing and
            // drawing starts at index 0.
            if (drawAll)
            {
                lastVisiblePoint = new Point(-1, 0);
            }

            var linePoints = new List<Point>(); // line cache

            // Looks up where the last drawn point sits in the current x data. If it is found at
            // index 41, the loop starts at 42 and the old point leads the run so the new segment
            // joins the old one. If it is not found, for example after a reset or after resampling
            // moved the x values, everything is drawn from index 0.
            var indexXAxisPointsStart = pointsXAxis.IndexOf(lastVisiblePoint.X);
            var indexXAxisPoints = indexXAxisPointsStart + 1;

            if (indexXAxisPointsStart < 0)
            {
                indexXAxisPoints = 0;
            }
            else
            {
                linePoints.Add(lastVisiblePoint);
            }

            #endregion

            #region Determine colors and pens

            // determine draw color
            var lineColor = Signal.ViewSignal.ViewSignalData.LineColorScreen;
            var minMaxColor = Signal.ViewSignal.ViewSignalData.MinMaxColorScreen;
            var dashPattern = Signal.ViewSignal.ViewSignalData.DashPatternScreen;
            var lineWidth = Signal.ViewSignal.ViewSignalData.LineWidth;
            var minMaxWidth = Signal.ViewSignal.ViewSignalData.MinMaxWidth;
            var pointColor = Signal.ViewSignal.ViewSignalData.PointColorScreen;

            // Print mode swaps the colors and dash pattern only; line and min/max widths stay the
            // same.
            if (Signal.IsPrintMode)
            {
                lineColor = Signal.ViewSignal.ViewSignalData.LineColorPrinter;
                minMaxColor = Signal.ViewSignal.ViewSignalData.MinMaxColorPrinter;
                dashPattern = Signal.ViewSignal.ViewSignalData.DashPatternPrinter;
                pointColor = Signal.ViewSignal.ViewSignalData.PointColorPrinter;
            }

            if (dashPattern is null)
            {
                throw new NullReferenceException("LayerSignal.DrawSignal: dashPattern was null");
            }

            // If the current range is smaller then the average filter, we don't want to draw
            // min/max boxes, we just draw a normal line.
            var timeInMsBetweenPoints = (graphBitmapDrawing.Data.BitmapTimeRange.Range / 10000); // convert from 100nanoseconds to ms
            var numOfPixelsInGraph = graphBitmapDrawing.Data.BitmapPixelRange.Range;
            var sampleRate = Signal.ViewSignal.Signal.SampleRate;
            // Samples per pixel: the time range in ms times SampleRate, divided by the pixel
            // count. For example, 20,000,000 ticks (2000 ms) at SampleRate 5 over 1000 pixels
            // gives 10.
            var currentRangeBetweenPointsNormalized = timeInMsBetweenPoints * sampleRate / numOfPixelsInGraph;
            
            // At or above the threshold, bars use the min/max pen; below it they use the normal
            // line pen.
            var drawMinMax = (currentRangeBetweenPointsNormalized >= Debug.DebugData.Instance.CodeEnable.MinMaxColorThreshold);

            // The pens and brush are disposed when the method returns.
            using var gdiPen = CreatePen(lineColor, lineWidth, dashPattern);
            using var gdiPenMinMax = CreatePen(minMaxColor, minMaxWidth, dashPattern);
            using var gdiBrush = new System.Drawing.SolidBrush(SystemDrawingConverter.Convert(pointColor));
            var drawLines = Signal.ViewSignal.ViewSignalData.DrawLines;
            var drawPoints = Signal.ViewSignal.ViewSignalData.DrawPoints;

            #endregion

            #region Plot units

            // points, pointsMin and pointsMax are indexed with the x index, so they must be at
            // least as long as the x list.
            for (var index = indexXAxisPoints; index <= pointsXAxis.Count - 1; index++)
            {
                // x
                var unitsX = pointsXAxis[index];

                // y
                var unitsY = points[index];

                // point is valid?
                if (!double.IsNaN(unitsY))
                {
                    var drawUnit = pointsXAxis[index];
                    // The pixel row is flipped so larger values sit higher: with a height of 400
                    // and a value that maps to 100 px, y is 300. If ScaleY is null, the result is
                    // null and becomes -1.
                    var yPx = (int)DrawArea.Height - Signal.ScaleY?.UnitsToPixelsFloor(unitsY);
                    var point = new Point(drawUnit, yPx ?? -1);

                    if (linePoints.Count > 0)
                    {
                        // A sample whose x lies before the previous one is logged and skipped. It
                        // is not added to the run and does not update lastVisiblePoint, so the run
                        // stays ordered by x.
                        if (linePoints[linePoints.Count-1].X > unitsX)
                        {
                            Logger.Info(CultureInfo.InvariantCulture, "LayerSignal: invalid point (x-position is before previous point)!");
                            continue;
                        }
                    }

                    linePoints.Add(point);

                    // Only points inside the bitmap time range become the resume point. Points
                    // beyond it are drawn again on the next incremental call.
                    if (point.X <= graphBitmapDrawing.Data.BitmapTimeRange.Max)
                    {
                        lastVisiblePoint = point;
                    }

                    // draw min-max line
                    if (signalType == ESignalType.Waveform && currentRangeBetweenPointsNormalized > currentRangeBetweenPoints)
                    {
                        // Bars are drawn only for waveforms, and only when samples per pixel
                        // strictly exceed the averaging range of the list.
                        DrawMinMax(graphBitmapDrawing, drawMinMax ? gdiPenMinMax : gdiPen, unitsX, pointsMin[index], pointsMax[index], clippingRectangle);
                    }
                }
                else
                {
                    // draw the pointsArray up until now
                    graphBitmapDrawing.DrawSignal(linePoints, gdiPen, gdiBrush, clippingRectangle, drawLines, drawPoints);

                    // A NaN sample ends the run, so no line bridges the gap.
                    linePoints.Clear(); // start a new pointsArray
                }
            }

            // draw the rest
            try
            {
                // This final flush is the only drawing call that is guarded. Its exceptions are
                // logged with the signal name and are not rethrown.
                graphBitmapDrawing.DrawSignal(linePoints, gdiPen, gdiBrush, clippingRectangle, drawLines, drawPoints);
            }
            catch(Exception e)
            {
                Logger.Error("LayerSignal exception while DrawSignal for "+ Signal.Name+":\n" + e.Message);
            }

            #endregion
        }

        private void DrawMinMax(GraphBitmapDrawing graphBitmapDrawing, System.Drawing.Pen gdiPenMinMax, double drawUnit, double minVal, double maxVal,
                                    Rect clippingRect)
        {
            // A bar is drawn only when both min and max are present.
            if (double.IsNaN(minVal) || double.IsNaN(maxVal))
            {
                return;
            }

            // Uses the same flip as the main points. With no ScaleY the value becomes -1.
            var minPX = (int)DrawArea.Height - Signal.ScaleY?.UnitsToPixelsFloor(minVal) ?? -1;
            var maxPX = (int)DrawArea.Height - Signal.ScaleY?.UnitsToPixelsFloor(maxVal) ?? -1;

            // Bars of 10 pixels or less are skipped. For example, min at 200 and max at 195 differ
            // by 5 and are not drawn, while 200 and 180 give a bar from y 200 to y 180 at x
            // drawUnit.
            if (Math.Abs(minPX - maxPX) > 10)
            {
                graphBitmapDrawing.DrawLine(
                    new Point(drawUnit, minPX),
                    new Point(drawUnit, maxPX),
                    gdiPenMinMax, clippingRect, false, false);
            }
        }
    }
}
