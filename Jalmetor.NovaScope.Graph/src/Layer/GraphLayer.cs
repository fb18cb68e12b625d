namespace Jalmetor.NovaScope.Graph.Layer
{
    using System.Windows;
    using System.Windows.Controls;

    using Jalmetor.NovaScope.ViewModel.Graph;

    /// <summary>
    /// Base class for graph layers.
    /// </summary>
    internal abstract class GraphLayer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphLayer"/> class.
        /// </summary>
        /// <param name="layerType">The ELayer type of this graph layer.</param>
        /// <param name="graphData">The data to set the layer to.</param>
        /// <param name="drawToBitmap">Whether this layer needs to be drawn to a Bitmap.</param>
        protected GraphLayer(ELayer layerType, GraphData graphData, bool drawToBitmap)
        {
            // These values are set once here; the private setters keep them fixed for the layer's
            // lifetime.
            this.LayerType = layerType;
            this.GraphData = graphData;
            // This flag chooses the path of derived layers: true draws through GraphBitmapDrawing,
            // false adds WPF elements to the canvas.
            this.DrawToBitmap = drawToBitmap;
        }

        /// <summary>
        /// Gets the GraphLayerData depending on the layer type.
        /// </summary>
        public abstract GraphLayerData GraphLayerData { get; }

        /// <summary>
        /// Gets or sets the draw area.
        /// </summary>
        public Rect DrawArea { get; set; }

        /// <summary>
        /// Gets the ELayerType of this layer.
        /// </summary>
        public ELayer LayerType { get; private set; }

        /// <summary>
        /// Gets whether this layer needs to be drawn to a bitmap graphics
        /// instead of a WPF canvas.
        /// </summary>
        public bool DrawToBitmap { get; private set; }

        /// <summary>
        /// Gets the graph data being represented.
        /// </summary>
        protected GraphData GraphData { get; private set; }

        /// <summary>
        /// Initial draw to provided canvas and or bitmap implementation.
        /// </summary>
        /// <param name="canvas">Target drawing canvas.</param>
        /// <param name="graphDrawArea">Space on the canvas in which the graph is drawn.</param>
        /// <param name="graphBitmapDrawing">GraphBitmap helper.</param>
        public abstract void Draw(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing);

        /// <summary>
        /// Updates the draw to provided canvas and or bitmap implementation.
        /// </summary>
        /// <param name="canvas">Target drawing canvas.</param>
        /// <param name="graphDrawArea">Space on the canvas in which the graph is drawn.</param>
        /// <param name="graphBitmapDrawing">GraphBitmap helper.</param>
        public abstract void DrawNewData(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing);

        /// <summary>
        /// Get the number of pixels that the layer needs rendering outside of the titled
        /// DrawArea to prevent drawing artifacts.
        /// </summary>
        public abstract BorderSpace GetRequiredBorderSpace();
    }
}
