namespace Jalmetor.NovaScope.ViewModel.Graph;

using System;
using Jalmetor.NovaScope.Logging;

/// <summary>
/// Graph tool data select range.
/// </summary>
public class GraphToolDataSelectRange : GraphToolData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphToolDataSelectRange"/> class.
    /// </summary>
    /// <param name="graphData">The graph data.</param>
    public GraphToolDataSelectRange(GraphData graphData)
        : base(EGraphTool.SelectRange, graphData)
    {
        this.StartPixel = -1;
        this.EndPixel = -1;
    }

    /// <summary>
    /// Gets the start pixel.
    /// </summary>
    public int StartPixel { get; private set; }

    /// <summary>
    /// Gets the end pixel.
    /// </summary>
    public int EndPixel { get; private set; }

    /// <summary>
    /// Starts a select range at the specified pixel.
    /// </summary>
    /// <param name="pixel">The pixel.</param>
    public void Start(int pixel)
    {
        this.StartPixel = pixel;
        this.EndPixel = pixel;
    }

    /// <summary>
    /// Updates the select range.
    /// </summary>
    /// <param name="startPixel">The start pixel.</param>
    /// <param name="endPixel">The end pixel.</param>
    public void Update(int startPixel, int endPixel)
    {
        this.StartPixel = startPixel;
        this.EndPixel = endPixel;
        Update();
    }

    /// <summary>
    /// Updates the select range.
    /// </summary>
    public void Update()
    {
        // Update requires an existing range selection object; a missing one is logged and reported
        // as an error.
        if (GraphData.RangeSelection.Range == null)
        {
            Logger.Error("GraphToolDataSelectRange.Update: this.GraphData.RangeSelection.Range is null");
            throw new NullReferenceException("this.GraphData.RangeSelection.Range");
        }

        GraphData.RangeSelection.Range.IsUpdating = true;

        // A pixel of zero or below, including the -1 reset value, counts as no drag yet, and the
        // current range is kept.
        if (this.StartPixel > 0 && this.EndPixel > 0)
        {
            double startRel;
            double endRel;

            // The start and end are put in order, so the range is positive whichever way the user
            // drags.
            if (this.StartPixel < this.EndPixel)
            {
                startRel = GraphData.ScaleXLinked.PixelsToUnits(this.StartPixel);
                endRel = GraphData.ScaleXLinked.PixelsToUnits(this.EndPixel);
            }
            else
            {
                startRel = GraphData.ScaleXLinked.PixelsToUnits(this.EndPixel);
                endRel = GraphData.ScaleXLinked.PixelsToUnits(this.StartPixel);
            }

            GraphData.RangeSelection.Range.Start = startRel;
            GraphData.RangeSelection.Range.End = endRel;
        }
    }

    /// <inheritdoc />
    public override void Execute()
    {
        if (GraphData.RangeSelection.Range == null)
        {
            Logger.Error("GraphToolDataSelectRange.Update: this.GraphData.RangeSelection.Range is null");
            throw new NullReferenceException("this.GraphData.RangeSelection.Range");
        }

        // Execute finishes the drag: it resets both pixels and clears IsUpdating, which Update has
        // set.
        this.StartPixel = -1;
        this.EndPixel = -1;
        GraphData.RangeSelection.Range.IsUpdating = false;
    }
}
