namespace Jalmetor.NovaScope.ViewModel.Graph;

using System;

/// <summary>
/// Graph tool data select marker.
/// </summary>
public class GraphToolDataSelectMarker : GraphToolData
{
    private const int HitWidthPixels = 10;

    /// <summary>
    /// Initializes a new instance of the <see cref="GraphToolDataSelectMarker"/> class.
    /// </summary>
    /// <param name="graphData">The graph data.</param>
    public GraphToolDataSelectMarker(GraphData graphData)
        : base(EGraphTool.SelectMarker, graphData)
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

        foreach (var marker in GraphData.Markers.Markers)
        {
            int pixelMarker = GraphData.ScaleXLinked.UnitsToPixelsCeiling(marker.MarkerTime);

            if (xLeft < pixelMarker && pixelMarker < xRight)
            {
                marker.Selected = !marker.Selected;
                // Only the first marker hit is toggled, even when several lie within the window.
                break;
            }
        }
    }
}
