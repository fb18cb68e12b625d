namespace Jalmetor.NovaScope.Graph.Layer
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Jalmetor.NovaScope.Logging;
    using Jalmetor.NovaScope.ViewModel.Graph;

    /// <summary>
    /// Graph X-Axis Grid layer.
    /// </summary>
    internal class LayerGridX
        : LayerGrid
    {
        /// <summary>
        /// Represents the last drawn unit, grid x lines.
        /// </summary>
        private double lastDrawnUnit = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="LayerGridX"/> class.
        /// </summary>
        /// <param name="graphData">Reference to the graph's data, used to draw to the intended Data area.</param>
        /// <param name="grid">Reference to the grid x used as a configuration item.</param>
        public LayerGridX(GraphData graphData, GraphGrid grid)
            : base(ELayer.GridX, graphData, grid)
        {
        }

        /// <summary>
        /// Draw the grid x lines based on graph data selecting the Method based on
        /// <see cref="GraphGrid"/> FixedNrOfLines.
        /// </summary>
        /// <param name="graphBitmapDrawing">GraphBitmap helper.</param>
        /// <param name="redraw">Whether or not to redraw the ticks.</param>
        private void DrawGridLinesToBitmap(GraphBitmapDrawing graphBitmapDrawing, bool redraw)
        {
            // Without a converted pen nothing can be drawn, so the layer logs and skips drawing.
            System.Drawing.Pen drawingPen = SystemDrawingConverter.Convert(this.Grid.Pen);
            if (drawingPen == null)
            {
                Logger.Error("LayerGridX.DrawGridLinesToBitmap: gdiPen was null");
                return;
            }

            if (redraw)
            {
                // A redraw forgets the last drawn tick so every tick is drawn again.
                this.lastDrawnUnit = -1;
            }

            // check FixedNrOfLines
            if (this.Grid.FixedNrOfLines > 0 & redraw)
            {
                double tunit = graphBitmapDrawing.Data.LeftNewUnits;
                // The lines are spaced evenly with a gap at each end; 3 lines over 100 units put
                // them at 25, 50 and 75 units from the left.
                double unitsToAdd = graphBitmapDrawing.Data.BitmapWidthUnits / (this.Grid.FixedNrOfLines + 1);
                for (int cnt = 0; cnt < this.Grid.FixedNrOfLines; ++cnt)
                {
                    tunit += unitsToAdd;

                    // NB the rounding is not Exact: this is to match the (IN)Exactness of the Draw CURVE call
                    graphBitmapDrawing.DrawLine(new Point(tunit, (int)this.DrawArea.Top), new Point(tunit, (int)this.DrawArea.Bottom), drawingPen);
                    this.lastDrawnUnit = tunit;
                }
            }
            else
            {
                // A negative FixedNrOfLines draws no lines at all.
                if (this.Grid.FixedNrOfLines == 0)
                {
                    // draw all ticks regardless of swapping - display bitmap overlap will only show
                    // newly drawn ticks.
                    if (redraw || graphBitmapDrawing.Data.Swapped)
                    {
                        // draw before swap bitmaps lines
                        foreach (double unit in graphBitmapDrawing.ScaleX.PlotStrategy.PreviousScaleX.TickValues)
                        {
                            // Ticks below the last drawn unit are skipped, so lines already on the
                            // bitmap are not drawn twice.
                            if (unit >= this.lastDrawnUnit)
                            {
                                graphBitmapDrawing.DrawLine(new Point(unit, (int)this.DrawArea.Top), new Point(unit, (int)this.DrawArea.Bottom), drawingPen);
                            }
                        }
                    }

                    foreach (double unit in graphBitmapDrawing.ScaleX.TickValues)
                    {
                        if (unit >= this.lastDrawnUnit)
                        {
                            graphBitmapDrawing.DrawLine(new Point(unit, (int)this.DrawArea.Top), new Point(unit, (int)this.DrawArea.Bottom), drawingPen);

                            // NB the rounding is not Exact: this is to match the (IN)Exactness of the Draw CURVE call
                            this.lastDrawnUnit = unit;
                        }
                    }
                }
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

        /// <summary>
        /// Calls the Draw Lines To Bitmap method for draw method.
        /// </summary>
        /// <param name="canvas">Canvas to draw to.</param>
        /// <param name="graphDrawArea">Area the graph is drawn in.</param>
        /// <param name="graphBitmapDrawing">GraphBitmap helper.</param>
        public override void Draw(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            this.DrawGridLinesToBitmap(graphBitmapDrawing, true);
        }

        /// <summary>
        /// Calls the Draw Lines To Bitmap method for draw new data method.
        /// </summary>
        /// <param name="canvas">Canvas to draw to.</param>
        /// <param name="graphDrawArea">Area the graph is drawn in.</param>
        /// <param name="graphBitmapDrawing">GraphBitmap helper.</param>
        public override void DrawNewData(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            if (graphBitmapDrawing.Data.RedrawTicks)
            {
                // Incremental updates redraw everything only when the plot strategy asks for it;
                // otherwise only new ticks are drawn.
                this.DrawGridLinesToBitmap(graphBitmapDrawing, graphBitmapDrawing.ScaleX.PlotStrategy.AlwaysRedrawAll);
            }
        }
    }
}
