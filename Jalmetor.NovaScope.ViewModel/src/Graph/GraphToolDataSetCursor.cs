namespace Jalmetor.NovaScope.ViewModel.Graph;

using System;
using Jalmetor.NovaScope.Logging;

/// <summary>
/// Graph tool data set cursor.
/// </summary>
public class GraphToolDataSetCursor : GraphToolData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphToolDataSetCursor"/> class.
    /// </summary>
    /// <param name="graphData">The graph data.</param>
    public GraphToolDataSetCursor(GraphData graphData)
        : base(EGraphTool.SetCursor, graphData)
    {
    }

    /// <summary>
    /// Gets or sets the cursor position in pixels.
    /// </summary>
    public int CursorPositionPixel { get; set; }

    /// <inheritdoc />
    public override void Execute()
    {
        // Moves the existing cursor to the time at the clicked pixel; a missing cursor is an
        // error, not a reason to create one.
        if (GraphData.Cursor.Cursor == null)
        {
            Logger.Error("GraphToolDataSetCursor.Update: this.GraphData.Cursor.Cursor is null");
            throw new NullReferenceException("this.GraphData.Cursor.Cursor");
        }

        GraphData.Cursor.Cursor.X = GraphData.ScaleXLinked.PixelsToUnits(this.CursorPositionPixel);
    }
}
