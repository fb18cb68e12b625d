/*
 * A graph layer that is always shown, with a fill color and a border flag; the shorter
 * constructors default the color to white and the border to off.
 */
using System.Windows;
using System.Windows.Media;

namespace Jalmetor.NovaScope.ViewModel.Graph
{
    public class GraphBackground : GraphLayerData
    {
        #region Constructors

        public GraphBackground(GraphData graphData)
            : this(graphData, Colors.White)
        {
        }

        public GraphBackground(GraphData graphData, Color color)
            : base(graphData, show: true, color)
        {
            HasBorder = false;
        }

        public GraphBackground(GraphData graphData, Color color, bool hasBorder)
            : base(graphData, show: true, color)
        {
            HasBorder = hasBorder;
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Only stored here; nothing in this class draws it.
        /// </summary>
        public bool HasBorder { get; set; }
        #endregion Public properties
    }
}
