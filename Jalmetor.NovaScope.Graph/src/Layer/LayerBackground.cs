namespace Jalmetor.NovaScope.Graph.Layer
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Jalmetor.NovaScope.ViewModel.Graph;

    /// <summary>
    /// Graph background layer.
    /// </summary>
    internal class LayerBackground
        : GraphLayer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayerBackground"/> class.
        /// </summary>
        /// <param name="graphData">Reference to the graph's data, used to draw to the intended Data area.</param>
        /// <param name="background">Reference to the background used as a configuration item.</param>
        public LayerBackground(GraphData graphData, GraphBackground background)
            : this(graphData, background, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayerBackground"/> class.
        /// </summary>
        /// <param name="graphData">Reference to the graph's data, used to draw to the intended Data area.</param>
        /// <param name="background">Reference to the background used as a configuration item.</param>
        /// <param name="drawToBitmap">Whether this layer needs to be drawn to a Bitmap.</param>
        public LayerBackground(GraphData graphData, GraphBackground background, bool drawToBitmap)
            : base(ELayer.Background, graphData, drawToBitmap)
        {
            this.Background = background;
        }

        /// <summary>
        /// Gets the GraphLayerData of <see cref="GraphBackground"/>.
        /// </summary>
        public override GraphLayerData GraphLayerData
        {
            get
            {
                // This returns the same object as Background.
                return this.Background;
            }
        }

        /// <summary>
        /// Gets the graph background this layer represents.
        /// </summary>
        public GraphBackground Background { get; }

        /// <summary>
        /// Draw data to provided bitmap heap.
        /// </summary>
        /// <param name="canvas">Canvas to draw to.</param>
        /// <param name="graphDrawArea">Area the graph is drawn in.</param>
        /// <param name="graphBitmapDrawing">GraphBitmap helper.</param>
        public override void Draw(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            if (this.Background.Show)
            {
                if (this.DrawToBitmap)
                {
                    // In bitmap mode the whole bitmap set is filled with the background colour,
                    // which also wipes anything drawn before.
                    graphBitmapDrawing.ClearBitmaps(this.Background.Color);
                }
                else
                {
                    // draw background WPF wise
                    var background = new Rectangle
                    {
                        Fill = new SolidColorBrush(this.Background.Color),
                        Width = this.DrawArea.Width,
                        Height = this.DrawArea.Height,
                    };

                    // The WPF rectangle uses the layer's DrawArea and ignores graphDrawArea.
                    Canvas.SetLeft(background, this.DrawArea.X);
                    Canvas.SetTop(background, this.DrawArea.Y);
                    // A new rectangle is added on every Draw call, so this relies on the canvas
                    // being cleared before a full redraw.
                    canvas.Children.Add(background);
                }
            }
        }

        /// <summary>
        /// Draw data to provided bitmap heap.
        /// </summary>
        /// <param name="canvas">Canvas to draw to.</param>
        /// <param name="graphDrawArea">Area the graph is drawn in.</param>
        /// <param name="graphBitmapDrawing">GraphBitmap helper.</param>
        public override void DrawNewData(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            // Only the bitmap path needs updates; the WPF rectangle stays in place. Nothing is
            // cleared until the bitmaps have been swapped.
            if (this.DrawToBitmap && graphBitmapDrawing.Data.Swapped)
            {
                // NB only clear the column to be drawn onto, otherwise we would clear the bitmap
                // for curve layers, which could potentially mean a complete bitmap redraw from
                // the first marked bitmap
                graphBitmapDrawing.ClearBitmapContainingUnit(graphBitmapDrawing.ScaleX.ValueNow, this.Background.Color);
            }
        }

        /// <summary>
        /// Get the number of pixels that the layer needs rendering outside of the titled
        /// DrawArea to prevent drawing artifacts.
        /// </summary>
        public override BorderSpace GetRequiredBorderSpace()
        {
            // Without a border the layer needs no extra pixels around the draw area.
            if (!this.Background.HasBorder)
            {
                return new BorderSpace();
            }
            else
            {
                // NB all 4 demand a border. In case of a title (and thus marker space),
                // top and left will actually not be visible, but may take up space (marker layer cuts
                // some off).
                return new BorderSpace(1, 1, 1, 1);
            }
        }
    }
}
