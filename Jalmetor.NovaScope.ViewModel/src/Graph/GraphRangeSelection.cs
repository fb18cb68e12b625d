using System.Windows.Media;
using Jalmetor.NovaScope.Model;

namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// GraphRangeSelection class.
/// </summary>
public class GraphRangeSelection : GraphLayerData
{
    /// <summary>
    /// No range is selected initially.
    /// </summary>
    public GraphRangeSelection(GraphData graphData) : base(graphData, true, Colors.DarkGray)
    {
        Range = null;
    }

    /// <summary>
    /// Gets or sets the range.
    /// </summary>
    public Range? Range { get; internal set; }
}
