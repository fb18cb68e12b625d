/*
 * Sets up the grid layer tied to the horizontal scale, drawn in dark grey.
 */
using System.Windows.Media;

namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// GraphGridX class.
/// </summary>
public class GraphGridX : GraphGrid
{
    public GraphGridX(GraphData graphData, GraphScaleX graphScaleX)
        : base(graphData, graphScaleX, Color.FromRgb(64, 64, 64))
    {
        // Starts hidden under the Scroll strategy; a null strategy leaves Show unchanged.
        if (graphScaleX.PlotStrategy?.Strategy == General.Enums.EGraphPlotStrategy.Scroll)
        {
            Show = false;
        }
    }
}
