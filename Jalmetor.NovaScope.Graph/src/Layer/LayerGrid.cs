namespace Jalmetor.NovaScope.Graph.Layer
{
    using Jalmetor.NovaScope.ViewModel.Graph;

    /// <summary>
    /// Base class for graph grid layers, always drawn to a bitmap.
    /// </summary>
    internal abstract class LayerGrid
        : GraphLayer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayerGrid"/> class.
        /// </summary>
        /// <param name="layerType">The ELayer type of this grid layer.</param>
        /// <param name="graphData">Reference to the graph's data, used to draw to the intended Data area.</param>
        /// <param name="grid">Reference to the grid used as a configuration item.</param>
        protected LayerGrid(ELayer layerType, GraphData graphData, GraphGrid grid)
            : base(layerType, graphData, true)
        {
            // The grid also serves as GraphLayerData, so grid layers always report their own
            // configuration item.
            this.Grid = grid;
        }

        /// <summary>
        /// Gets the GraphLayerData of <see cref="GraphGrid"/>.
        /// </summary>
        public override GraphLayerData GraphLayerData
        {
            get
            {
                // This returns the same object as Grid, so changes made through either are the
                // same.
                return this.Grid;
            }
        }

        /// <summary>
        /// Gets the graph grid this layer represents.
        /// </summary>
        public GraphGrid Grid { get; }
    }
}
