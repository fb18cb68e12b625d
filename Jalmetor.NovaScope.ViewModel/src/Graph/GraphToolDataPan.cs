namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// Graph tool data pan.
/// </summary>
public class GraphToolDataPan : GraphToolData
{
    private int currentPixel = -1;

    private int startPixel = -1;

    /// <summary>
    /// Initializes a new instance of the <see cref="GraphToolDataPan"/> class.
    /// </summary>
    /// <param name="graphData">The graph data.</param>
    public GraphToolDataPan(GraphData graphData)
        : base(EGraphTool.Pan, graphData)
    {
    }

    /// <summary>
    /// Gets a value indicating whether this instance is panning.
    /// </summary>
    public bool IsPanning { get; private set; }

    /// <summary>
    /// Starts panning.
    /// </summary>
    /// <param name="startPixel">The start pixel.</param>
    public void StartPan(int startPixel)
    {
        this.startPixel = startPixel;
        this.IsPanning = true;
    }

    /// <summary>
    /// Pan from the start pixel to the specified pixel.
    /// </summary>
    /// <param name="currentPixel">The current pixel.</param>
    public void Pan(int currentPixel)
    {
        this.currentPixel = currentPixel;
    }

    /// <summary>
    /// Ends the pan.
    /// </summary>
    public void EndPan()
    {
        this.IsPanning = false;
    }

    /// <inheritdoc />
    public override void Execute()
    {
        var linkedScaleX = GraphData.ScaleXLinked;
        // Repeated calls without mouse movement do nothing and do not mark the graph dirty.
        if (startPixel != currentPixel)
        {
            double startUnit = linkedScaleX.PixelsToUnits(startPixel);
            double endUnit = linkedScaleX.PixelsToUnits(currentPixel);

            double unitShift = startUnit - endUnit;
            linkedScaleX.UnitRange.Shift(unitShift);
            linkedScaleX.LimitScreenTime();
            linkedScaleX.CalcTicks(1.0);

            GraphData.MarkAllDirty();

            // The start is reset to the current pixel, so each Execute applies only the movement
            // since the previous call and shifts do not add up twice.
            startPixel = currentPixel;
        }
    }
}
