/*
 * Sets up a graph layer that starts visible and dark gray, with an optional cursor that starts as
 * null.
 */
using Jalmetor.NovaScope.Model;


namespace Jalmetor.NovaScope.ViewModel.Graph;

public class GraphCursor : GraphLayerData
{

    public GraphCursor(GraphData graphData)
    : base(graphData: graphData, show: true, color: System.Windows.Media.Colors.DarkGray)
    {
        Cursor = null;
    }

    public Cursor? Cursor { get; internal set; }
}
