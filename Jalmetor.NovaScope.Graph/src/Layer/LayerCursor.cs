namespace Jalmetor.NovaScope.Graph.Layer
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Jalmetor.NovaScope.ViewModel.Graph;

    /// <summary>
    /// Graph Cursor (non reference Cursor) layer.
    /// </summary>
    internal class LayerCursor
        : GraphLayer
    {
        /// <summary>
        /// Cursor line thickness in pixels.
        /// </summary>
        private const double LineThickness = 2.0;

        /// <summary>
        /// The label to display the cursor x value.
        /// </summary>
        private readonly Label cursorLabel = new ();

        /// <summary>
        /// The line to display the cursor.
        /// </summary>
        private readonly Line cursorLine = new ();

        /// <summary>
        /// Initializes a new instance of the <see cref="LayerCursor"/> class.
        /// </summary>
        /// <param name="graphData">Reference to the graph's data, used to draw to the intended Data area.</param>
        /// <param name="cursor">Reference to the cursor used as a configuration item.</param>
        public LayerCursor(GraphData graphData, GraphCursor cursor)
            : base(ELayer.Cursor, graphData, false)
        {
            this.Cursor = cursor;
        }

        /// <summary>
        /// Gets the GraphLayerDataCursor fo <see cref="GraphCursor"/>.
        /// </summary>
        public override GraphLayerData GraphLayerData
        {
            get
            {
                return this.Cursor;
            }
        }

        /// <summary>
        /// Gets the graph cursor this layer represents.
        /// </summary>
        public GraphCursor Cursor { get; }

        /// <summary>
        /// Updates the cursor line and label positions on the canvas.
        /// </summary>
        /// <param name="canvas">The canvas to update upon.</param>
        private void SetCursorPosition(Canvas canvas)
        {
            // With no cursor the unit -1 is converted, which places the line at whatever pixel
            // that unit maps to.
            int cursorXPixel = this.GraphData.ScaleXLinked.UnitsToPixelsCeiling(this.Cursor.Cursor?.X ?? -1);
            // X1 and X2 are equal, so the line is vertical and spans the draw area from top to
            // bottom.
            this.cursorLine.X1 = this.cursorLine.X2 = cursorXPixel;
            this.cursorLine.Y1 = this.DrawArea.Top;
            this.cursorLine.Y2 = this.DrawArea.Bottom;
            this.cursorLine.Visibility = Visibility.Visible;

            this.cursorLabel.Content = this.Cursor.Cursor?.Label;
            // The label is rotated 270 degrees so it reads upwards along the vertical line.
            this.cursorLabel.LayoutTransform = new RotateTransform(270);

            // Note: This is 'Measure' in WPF. ArrangeOverride should not be called anymore
            this.cursorLabel.Measure(canvas.RenderSize);

            // The label's left edge sits on the line, so the rotated text appears just right of
            // it.
            Canvas.SetLeft(this.cursorLabel, this.cursorLine.X1);
            Canvas.SetTop(this.cursorLabel, this.cursorLine.Y1 + 1); // one pixel distance from single pixel width line.

            // Dirty inline if..
            bool labelVisible =
                Canvas.GetTop(this.cursorLabel) >= this.DrawArea.Top &&
                Canvas.GetTop(this.cursorLabel) + this.cursorLabel.DesiredSize.Height <= this.DrawArea.Bottom &&
                Canvas.GetLeft(this.cursorLabel) >= this.DrawArea.Left &&
                Canvas.GetLeft(this.cursorLabel) +
                this.cursorLabel.DesiredSize.Width <= this.DrawArea.Right;
            // The label is hidden, not clipped, as soon as any edge would leave the draw area, for
            // example near the right edge.
            this.cursorLabel.Visibility = labelVisible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Draw cursor line and label to canvas.
        /// </summary>
        /// <param name="canvas">Canvas to draw to.</param>
        /// <param name="graphDrawArea">Area the graph is drawn in.</param>
        /// <param name="graphBitmapDrawing">GraphBitmap helper.</param>
        public override void Draw(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            if (this.Cursor.Show)
            {
                // Draw shape shading.
                this.cursorLine.Clip = new RectangleGeometry(this.DrawArea);
                this.cursorLine.Stroke = new SolidColorBrush(this.Cursor.Color);
                this.cursorLine.StrokeThickness = LineThickness; // Single pixel wide lines are difficult to see; at 1.5 there is a single pixel border now and then.

                // line behind the GraphData, so (Line, title), data, scrollbar.
                canvas.Children.Add(this.cursorLine);

                // The label shares the line's brush so both always have the cursor colour.
                this.cursorLabel.Foreground = this.cursorLine.Stroke;
               
                // add after the line => can be drawn when overlapping with the curve.
                canvas.Children.Add(this.cursorLabel);
                // Positioning is done after both children are added, because the label is measured
                // against the canvas size.
                this.SetCursorPosition(canvas);
            }
        }

        /// <summary>
        /// Draw cursor line and label to canvas based on new data.
        /// </summary>
        /// <param name="canvas">Canvas to draw to.</param>
        /// <param name="graphDrawArea">Area the graph is drawn in.</param>
        /// <param name="graphBitmapDrawing">GraphBitmap helper.</param>
        public override void DrawNewData(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            // Not visible: always draws it as the cursor can be moved without a DrawNew... methods call
            if (this.Cursor.Show)
            {
                // The line and label are repositioned on every data update because the cursor can
                // move between updates; Show is read again here, so hiding only takes effect on
                // the next update.
                this.SetCursorPosition(canvas);
            }
            else
            {
                this.cursorLine.Visibility = Visibility.Hidden;
                this.cursorLabel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Get the number of pixels that the layer needs rendering outside of the titled
        /// DrawArea to prevent drawing artifacts.
        /// </summary>
        public override BorderSpace GetRequiredBorderSpace()
        {
            return new BorderSpace();
        }
    }
}
