namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// GraphScroll object.
/// </summary>
public class GraphScroll : GraphLayerData
{
    /// <summary>
    /// Hidden by default with the default color; scrolling starts in automatic mode.
    /// </summary>
    public GraphScroll(GraphData graphData) : base(graphData, false, default(System.Windows.Media.Color))
    {
        ScrollType = EScrollType.Auto;
    }

    /// <summary>
    /// Gets or sets the type of the scroll.
    /// </summary>
    public EScrollType ScrollType { get; set; }

    /// <summary>
    /// Gets the Graph Scale.
    /// </summary>
    public GraphScaleX GraphScale => GraphData.ScaleXLinked;
}
