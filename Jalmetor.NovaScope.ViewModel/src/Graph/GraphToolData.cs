namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// Data needed to execute a graph tool.
/// </summary>
public abstract class GraphToolData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphToolData"/> class.
    /// </summary>
    /// <param name="toolType">The graph tool.</param>
    /// <param name="graphData">The graph data.</param>
    protected GraphToolData(EGraphTool toolType, GraphData graphData)
    {
        ToolType = toolType;
        GraphData = graphData;
    }

    /// <summary>
    /// Gets the graph tool.
    /// </summary>
    public EGraphTool ToolType { get; private set; }

    /// <summary>
    /// Gets or sets <see cref="GraphData"/>.
    /// </summary>
    protected GraphData GraphData { get; set; }

    /// <summary>
    /// Executes the graph tool
    /// </summary>
    public abstract void Execute();
}
