namespace Jalmetor.NovaScope.Graph.Layer
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Jalmetor.NovaScope.Logging;
    using Jalmetor.NovaScope.ViewModel.Graph;

    /// <summary>
    /// Graph Y-Axis Grid layer.
    /// </summary>
    internal class LayerGridY
        : LayerGrid
    {
        /// <summary>
        /// Clip rect.
        /// </summary>
        private Rect clippingRectangle;

        /// <summary>
        /// Initializes a new instance of the <see cref="LayerGridY"/> class.
        /// </summary>
        /// <param name="graphData">Reference to the graph's data, used to draw to the intended Data area.</param>
        /// <param name="grid">Reference to the grid y used as a configuration item.</param>
        public LayerGridY(GraphData graphData, GraphGrid grid)
            : base(ELayer.GridY, graphData, grid)
        {
        }

        /// <summary>
        /// Draw the grid y lines to the bitmap.
        /// </summary>
        /// <param name="graphBitmapDrawing">GraphBitmap helper.</param>
        /// <param name="redraw">Whether or not to redraw the ticks.</param>
        private void DrawGridLinesToBitmap(GraphBitmapDrawing graphBitmapDrawing, bool redraw)
        {
            double leftMargin = graphBitmapDrawing.Data.LeftNewUnits;
            System.Drawing.Pen drawingPen = SystemDrawingConverter.Convert(this.Grid.Pen);
            if (drawingPen == null)
            {
                Logger.Error("LayerGridY.DrawGridLinesToBitmap: gdiPen was null");
                return;
            }

            // check the FixedNrOfLines is set and force it
            if (this.Grid.FixedNrOfLines > 0)
            {
                // draw hard coded number of lines evenly spread over the draw area
                double realY = 0;
                // The lines are spaced evenly with a gap at top and bottom; a height of 100 and 4
                // lines puts them 20 pixels apart.
                double spacer = this.DrawArea.Height / (this.Grid.FixedNrOfLines + 1);
                for (int cnt = 0; cnt < this.Grid.FixedNrOfLines; ++cnt)
                {
                    realY += spacer;

                    // graph canvas y from bottom up,
                    int y = (int)this.DrawArea.Bottom - (int)(realY + TimeIGraph.HalfPixelCorrection);
                    // Lines run from the left of the new units to the bitmap time range maximum
                    // and are clipped to the rectangle set in Draw.
                    graphBitmapDrawing.DrawLine(new Point(leftMargin, y), new Point(graphBitmapDrawing.Data.BitmapTimeRange.Max, y), drawingPen, this.clippingRectangle, true, redraw);
                }
            }
            else if (this.Grid.FixedNrOfLines == 0)
            {
                // draw each unit value, that is within the graph data range
                // NB TickValues returns units (e.g. 200 mmHg), not pixels (1000 pixel range)
                System.Collections.ObjectModel.ReadOnlyCollection<double> tickValues = this.Grid.Scale?.TickValues ?? new System.Collections.ObjectModel.ReadOnlyCollection<double>(new System.Collections.Generic.List<double>());
                if (tickValues.Count > 0)
                {
                    // Draw TickValues that are on (DISCRETE) units
                    foreach (double tunit in tickValues)
                    {
                        // Without a scale the null propagates and the line is drawn at pixel -1.
                        int yPixel = ((int)this.DrawArea.Bottom - this.Grid.Scale?.UnitsToPixelsCeiling(tunit)) ?? -1;

                        // y-axis is UP positive, bottom = 0;
                        // NB the rounding is exact to that of the Draw CURVE call
                        graphBitmapDrawing.DrawLine(new Point(leftMargin, yPixel), new Point(graphBitmapDrawing.Data.BitmapTimeRange.Max, yPixel), drawingPen, this.clippingRectangle, true, redraw);
                    }
                }
                else
                {
                    // WPF5: Do we ever get here, as Tick always gives some values, if the config settings are
                    // good there will always be at least 2, otherwise it'll throw exception
                    int nrTickLines = 4;
                    // When no tick values exist, four evenly spread lines are drawn instead.
                    double realY = 0;
                    double spacer = this.DrawArea.Height / (nrTickLines + 1);
                    for (int cnt = 0; cnt < nrTickLines; ++cnt)
                    {
                        realY += spacer;

                        // graph canvas y from bottom up,
                        int y = (int)this.DrawArea.Bottom - (int)(realY + TimeIGraph.HalfPixelCorrection);
                        graphBitmapDrawing.DrawLine(new Point(leftMargin, y), new Point(graphBitmapDrawing.Data.BitmapTimeRange.Max, y), drawingPen, this.clippingRectangle, true, redraw);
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
        /// Draw data to provided bitmap heap.
        /// </summary>
        /// <param name="canvas">Canvas to draw to.</param>
        /// <param name="graphDrawArea">Area the graph is drawn in.</param>
        /// <param name="graphBitmapDrawing">GraphBitmap helper.</param>
        public override void Draw(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            // The clip starts at x = 0 and keeps the draw area's vertical extent, so lines cannot
            // run above or below the graph. It has to be set before the first draw and is not
            // updated by DrawNewData.
            this.clippingRectangle = new Rect(0, this.DrawArea.Top, this.DrawArea.Width, this.DrawArea.Height);
            this.DrawGridLinesToBitmap(graphBitmapDrawing, true);
        }

        /// <summary>
        /// Draw new data based on new units provided.
        /// </summary>
        /// <param name="canvas">Canvas to draw to.</param>
        /// <param name="graphDrawArea">Area the graph is drawn in.</param>
        /// <param name="graphBitmapDrawing">GraphBitmap helper.</param>
        public override void DrawNewData(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            if (graphBitmapDrawing.Data.RedrawTicks)
            {
                // Incremental updates pass false so existing lines are not fully redrawn.
                this.DrawGridLinesToBitmap(graphBitmapDrawing, false);
            }
        }
    }
}
