/*
 * A grid layer bound to a vertical scale, in dark grey, adding nothing to the base grid.
 */
using System.Windows.Media;

namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// GraphGridY class.
/// </summary>
public class GraphGridY : GraphGrid
{
    public GraphGridY(GraphData graphData, GraphScaleY graphScaleY)
        : base(graphData, graphScaleY, Color.FromRgb(64, 64, 64))
    {
    }
}
