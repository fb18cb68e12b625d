/*
 * Changes the window of the linked X axis for the zoom tools. The constructor maps the tool type
 * to a zoom strategy and default inputs, which callers may change before Execute. Execute rewrites
 * UnitRange of GraphData.ScaleXLinked, clamps it through LimitZoom for every strategy except
 * ViewAll, then recalculates ticks and marks the graph dirty. IsZoomedToTraceSpeed records whether
 * the window came from the trace-speed zoom.
 */
namespace Jalmetor.NovaScope.ViewModel.Graph;

using System;
using System.Linq;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings.Helpers;

/// <summary>
/// Graph tool data zoom.
/// </summary>
public class GraphToolDataZoom : GraphToolData
{
    /// <summary>
    /// Smallest span a zoom may produce, in milliseconds; narrower windows are widened to it in
    /// LimitZoom.
    /// </summary>
    private const int MaxZoomRangeInMs = 10;

    /// <summary>
    /// The same minimum converted once into relative time units, the units UnitRange uses.
    /// </summary>
    private readonly double maxZoomRangeInUnits = TimeConverter.TimeSpanToRelativeTime(new TimeSpan(0, 0, 0, 0, MaxZoomRangeInMs));

    /// <summary>
    /// Initializes a new instance of the <see cref="GraphToolDataZoom"/> class.
    /// </summary>
    /// <param name="graphData">The graph data.</param>
    /// <param name="graphToolType">The graph tool type.</param>
    public GraphToolDataZoom(GraphData graphData, EGraphTool graphToolType)
        : base(graphToolType, graphData)
    {
        // The base constructor only stores graphData, so this check still runs before the first
        // dereference below.
        ArgumentNullException.ThrowIfNull(graphData);

        this.ZoomFactor = 1.2;
        this.ZoomCenterPixel = (int)graphData.ScaleXLinked.UnitsToPixels(graphData.ScaleXLinked.ValueMiddle);
        this.ZoomPixelRange = new GraphRange();

        switch (graphToolType)
        {
            case EGraphTool.ZoomIn:
                // Zooming in multiplies by 1/1.2, about 0.833, so the window shrinks; zooming out
                // multiplies by 1.2.
                this.ZoomFactor = 1 / this.ZoomFactor;
                this.ZoomStrategy = EZoomStrategy.Factor;
                break;

            case EGraphTool.ZoomOut:
                this.ZoomStrategy = EZoomStrategy.Factor;
                break;

            case EGraphTool.ZoomRange:
                this.ZoomStrategy = EZoomStrategy.PixelRange;
                break;

            case EGraphTool.ZoomRegion:
                this.ZoomStrategy = EZoomStrategy.Region;
                break;

            case EGraphTool.ZoomFull:
                this.ZoomStrategy = EZoomStrategy.ViewAll;
                break;

            case EGraphTool.ZoomTrace:
                this.ZoomStrategy = EZoomStrategy.TraceSpeed;
                break;
        }
    }

    /// <summary>
    /// Gets or sets the zoom strategy.
    /// </summary>
    public EZoomStrategy ZoomStrategy { get; set; }

    /// <summary>
    /// Gets or sets the zoom center pixel.
    /// </summary>
    public int ZoomCenterPixel { get; set; }

    /// <summary>
    /// Gets or sets the zoom factor.
    /// </summary>
    public double ZoomFactor { get; set; }

    /// <summary>
    /// Gets or sets the zoom pixel range.
    /// </summary>
    public GraphRange ZoomPixelRange { get; set; }

    /// <inheritdoc />
    public override void Execute()
    {
        var linkedScaleX = GraphData.ScaleXLinked;

        switch (this.ZoomStrategy)
        {
            case EZoomStrategy.PixelRange:
                // Skipped when the selection has no positive range, or when the window is already
                // at or below the minimum span.
                if (ZoomPixelRange.Range > 0 && !(linkedScaleX.UnitRange.Range <= this.maxZoomRangeInUnits))
                {
                    // Both ends are converted with the current window, before it is changed.
                    double min = linkedScaleX.PixelsToUnits((int)this.ZoomPixelRange.Min);
                    double max = linkedScaleX.PixelsToUnits((int)this.ZoomPixelRange.Max);

                    linkedScaleX.UnitRange.Min = min;
                    linkedScaleX.UnitRange.Max = max;
                    LimitZoom(linkedScaleX);

                    GraphData.IsZoomedToTraceSpeed = false;

                    if (GraphData.Link != null)
                    {
                        GraphData.Link.IsZoomedToTraceSpeed = false;
                    }
                }
                break;

            case EZoomStrategy.Factor:
                {
                    double unitBefore = linkedScaleX.PixelsToUnits(this.ZoomCenterPixel);

                    // Scaling Min and Max about zero moves the window, so the Shift puts the unit
                    // that was under ZoomCenterPixel back under it. Example: [1000,1100] with the
                    // centre pixel on 1050 and factor 1.2 becomes [1200,1320], where that pixel
                    // reads 1260; shifting by -210 gives [990,1110], 120 wide around 1050.
                    linkedScaleX.UnitRange.Min = this.ZoomFactor * linkedScaleX.UnitRange.Min;
                    linkedScaleX.UnitRange.Max = this.ZoomFactor * linkedScaleX.UnitRange.Max;
                    linkedScaleX.UnitRange.Shift(unitBefore - linkedScaleX.PixelsToUnits(this.ZoomCenterPixel));
                    LimitZoom(linkedScaleX);

                    GraphData.IsZoomedToTraceSpeed = false;
                }
                break;

            case EZoomStrategy.TraceSpeed:
                {
                    double unitCenter = linkedScaleX.PixelsToUnits(this.ZoomCenterPixel);

                    // Calculate the unit range from the original trace speed configuration
                    double xScreenSize = linkedScaleX.PixelRange.Range;

                    if (xScreenSize > 0)
                    {
                        if (linkedScaleX.PlotStrategy == null)
                        {
                            Logger.Error("GraphToolDataZoom.Execute: linkedScaleX.PlotStrategy");
                            throw new NullReferenceException("linkedScaleX.PlotStrategy");
                        }

                        // Pixels divided by pixels per mm give mm, divided by mm per second give
                        // seconds. Example: 1000 px at 4 px/mm is 250 mm, which at 25 mm/s is 10
                        // s.
                        var unitRangeFromTraceSpeed =
                            TimeConverter.TimeSpanToRelativeTime(
                                TimeSpan.FromSeconds(xScreenSize / linkedScaleX.Screen.PixelsPerMmX / linkedScaleX.PlotStrategy.TraceSpeed));

                        // The new window is centred on the unit that was under ZoomCenterPixel.
                        linkedScaleX.UnitRange.Min = unitCenter - 0.5 * unitRangeFromTraceSpeed;
                        linkedScaleX.UnitRange.Max = unitCenter + 0.5 * unitRangeFromTraceSpeed;
                        LimitZoom(linkedScaleX);

                        GraphData.IsZoomedToTraceSpeed = true;
                    }
                }
                break;

            case EZoomStrategy.ViewAll:
                // ViewAll skips LimitZoom, so the window is exactly the total range.
                linkedScaleX.UnitRange.Min = linkedScaleX.TotalUnitRange.Min;
                linkedScaleX.UnitRange.Max = linkedScaleX.TotalUnitRange.Max;

                GraphData.IsZoomedToTraceSpeed = false;
                break;

            case EZoomStrategy.Region:
                // Only the first selected recording marker is used; with none, the window is
                // unchanged, but ticks and dirty marking below still run.
                MarkerRecording selectedRegion = GraphData.RecordingMarkers.Markers.FirstOrDefault(x => x.Selected);
                if (selectedRegion != null)
                {
                    // The marker's pixel span is widened by MaxZoomRangeInMs pixels on each side
                    // before it is converted to units.
                    ZoomPixelRange.Min = GraphData.ScaleXLinked.UnitsToPixelsCeiling(selectedRegion.MarkerTime) - MaxZoomRangeInMs;
                    ZoomPixelRange.Max = GraphData.ScaleXLinked.UnitsToPixelsCeiling(selectedRegion.EndTime) + MaxZoomRangeInMs;

                    double min = linkedScaleX.PixelsToUnits((int)ZoomPixelRange.Min);
                    double max = linkedScaleX.PixelsToUnits((int)ZoomPixelRange.Max);

                    linkedScaleX.UnitRange.Min = min;
                    linkedScaleX.UnitRange.Max = max;
                    LimitZoom(linkedScaleX);

                    GraphData.IsZoomedToTraceSpeed = false;

                    if (GraphData.Link != null)
                    {
                        GraphData.Link.IsZoomedToTraceSpeed = false;
                    }
                }
                break;
        }

        // Runs for every strategy, including the cases that changed nothing.
        linkedScaleX.CalcTicks(1.0);

        GraphData.MarkAllDirty();
    }

    /// <summary>
    /// The minimum span is applied first and the total range caps it after, so a total range
    /// narrower than the minimum wins.
    /// </summary>
    private void LimitZoom(GraphScaleX scaleX)
    {
        // Limit zoom to minimum
        if (scaleX.UnitRange.Range < this.maxZoomRangeInUnits)
        {
            // Example: a 6-unit window with a 10-unit minimum gets 2 units on each side, keeping
            // its centre.
            double diff = (this.maxZoomRangeInUnits - scaleX.UnitRange.Range) / 2;

            scaleX.UnitRange.Min -= diff;
            scaleX.UnitRange.Max += diff;
        }

        // Limit zoom to maximum
        if (scaleX.UnitRange.Range > scaleX.TotalUnitRange.Range)
        {
            // Shrinks evenly on both sides to the width of the total range, keeping its centre.
            double diff = (scaleX.UnitRange.Range - scaleX.TotalUnitRange.Range) / 2;

            scaleX.UnitRange.Min += diff;
            scaleX.UnitRange.Max -= diff;
        }

        // Make sure we stay inside the limits
        scaleX.LimitScreenTime();
    }
}
