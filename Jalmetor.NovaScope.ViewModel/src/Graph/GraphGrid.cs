using System.Windows.Media;

namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// GraphGrid class.
/// </summary>
public class GraphGrid : GraphLayerData
{
    /// <summary>
    /// The grid is always shown initially; the pen is built once from the given color with a
    /// thickness of 1.0.
    /// </summary>
    public GraphGrid(GraphData graphData, GraphScale graphScale, Color color)
        : base(graphData, true, color)
    {
        var brush = new SolidColorBrush(color);

        // Freezing makes the brush and pen immutable, so WPF can share them across threads and
        // skip change tracking.
        brush.Freeze();
        var pen = new Pen(brush, 1.0);

        pen.Freeze();
        Pen = pen;

        Scale = graphScale;
    }

    /// <summary>
    /// Gets or sets its GraphScale.
    /// </summary>
    public GraphScale Scale { get; internal set; }

    /// <summary>
    /// Gets or sets its Pen (color & thickness).
    /// </summary>
    public Pen Pen { get; set; }

    /// <summary>
    /// Gets or sets the fix number of lines.
    /// </summary>
    public int FixedNrOfLines { get; set; }
}
