namespace Jalmetor.NovaScope.ViewModel.Graph;

using System;

/// <summary>
/// Graph tool data select region.
/// </summary>
public class GraphToolDataSelectRegion : GraphToolData
{
    private const int HitWidthPixels = 10;

    /// <summary>
    /// Initializes a new instance of the <see cref="GraphToolDataSelectRegion"/> class.
    /// </summary>
    /// <param name="graphData">The graph data.</param>
    public GraphToolDataSelectRegion(GraphData graphData)
        : base(EGraphTool.SelectRegion, graphData)
    {
    }

    /// <summary>
    /// Gets or sets the cursor position pixel.
    /// </summary>
    public int CursorPositionPixel { get; set; }

    /// <inheritdoc />
    public override void Execute()
    {
        var xLeft = (int)Math.Max(GraphData.ScaleXLinked.PixelRange.Min, this.CursorPositionPixel - HitWidthPixels / 2);
        var xRight = (int)Math.Min(GraphData.ScaleXLinked.PixelRange.Max, this.CursorPositionPixel + HitWidthPixels / 2);

        foreach (var marker in GraphData.RecordingMarkers.Markers)
        {
            int pixelMarkerStart = GraphData.ScaleXLinked.UnitsToPixelsCeiling(marker.MarkerTime);
            int pixelMarkerEnd = GraphData.ScaleXLinked.UnitsToPixelsCeiling(marker.EndTime);

            // Every region is cleared and then re-evaluated, so after a click exactly the regions
            // overlapping the hit window are selected.
            marker.Selected = false;

            // This is an overlap test, not a containment test: a region that only partly meets the
            // 10 px window still counts as hit.
            if (xLeft < pixelMarkerEnd && pixelMarkerStart < xRight)
            {
                marker.Selected = true;
            }
        }
    }
}
