using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.ViewModel.Graph;


namespace Jalmetor.NovaScope.Graph.Layer
{
    /// <summary>
    /// The scroll layer.
    /// </summary>
    internal class LayerScroll : GraphLayer
    {
        /// <summary>
        /// The Scroll bar.
        /// </summary>
        private readonly ScrollBar scrollBar = new ScrollBar();

        /// <summary>
        /// Initializes a new instance of <see cref="LayerScroll"/> class.
        /// </summary>
        /// <param name="graphData">Graph data, containing all measurement data and graph layer data.</param>
        /// <param name="scroll">The scroll graph layer (<see cref="GraphScroll"/>).</param>
        public LayerScroll(GraphData graphData, GraphScroll scroll)
            : base(ELayer.Scroll, graphData, false)
        {
            Scroll = scroll;
            // If the "ScrollBarReview" resource is missing, the style is null and the bar falls
            // back to its default look.
            scrollBar.Style = Application.Current.TryFindResource("ScrollBarReview") as Style;
            scrollBar.Height = 40;

            scrollBar.Scroll += OnScrollBarScroll;
        }

        /// <summary>
        /// Gets the additional graph layer data.
        /// </summary>
        /// <value>Additional graph layer data.</value>
        public override GraphLayerData GraphLayerData => Scroll;

        /// <summary>
        /// Gets the scroll layer (<see cref="GraphScroll"/>).
        /// </summary>
        /// <value>Graph scroll layer.</value>
        public GraphScroll Scroll { get; }

        /// <summary>
        /// Draw the layer.
        /// </summary>
        /// <param name="canvas">The drawing canvas.</param>
        /// <param name="graphDrawArea">The redraw rectangle, or Int32.MaxValue values for an entire redraw.</param>
        /// <param name="graphBitmapDrawing">Drawing graph bitmap.</param>
        public override void Draw(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            if (IsScrollBarVisible())
            {
                this.scrollBar.Width = this.DrawArea.Width;
                this.scrollBar.Orientation = System.Windows.Controls.Orientation.Horizontal;
                SetScrollBarValues();
                Canvas.SetLeft(this.scrollBar, this.DrawArea.X);
                // The bar is placed so its top is 19 pixels above the bottom of the draw area; it
                // reserves no border space, so it lies over the layers below it.
                Canvas.SetTop(this.scrollBar, this.DrawArea.Bottom - 19);
                // The same bar instance is added on each draw, so the canvas must be cleared first
                // or the add fails.
                canvas.Children.Add(this.scrollBar);
            }
        }

        /// <summary>
        /// Draw the layers, when new data is available.
        /// </summary>
        /// <param name="canvas">The drawing canvas.</param>
        /// <param name="graphDrawArea">The redraw rectangle, or Int32.MaxValue values for an entire redraw.</param>
        /// <param name="graphBitmapDrawing">Drawing graph bitmap.</param>
        public override void DrawNewData(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            // The total range grows with each new sample, so the bar's limits and thumb must be
            // updated every time.
            if (IsScrollBarVisible())
            {
                // note that we need to check this for every new sample...
                SetScrollBarValues();
            }
        }

        /// <summary>
        /// Calculates the required border space.
        /// </summary>
        /// <returns>The required border space.</returns>
        public override BorderSpace GetRequiredBorderSpace()
        {
            return new BorderSpace();
        }

        /// <summary>
        /// Scroll Bar changed.
        /// </summary>
        /// <param name="sender">The ScrollBar.</param>
        /// <param name="e">The ScrollEvent.</param>
        private void OnScrollBarScroll(object sender, ScrollEventArgs e)
        {
            var viewRange = Scroll.GraphScale.UnitRange.Range;
            // The visible width is kept while the new thumb value becomes the view start; for a
            // range of 10 and NewValue 50 the view becomes 50 to 60.
            GraphData.ScaleXLinked.UnitRange.Min = e.NewValue;
            GraphData.ScaleXLinked.UnitRange.Max = e.NewValue + viewRange;
            GraphData.ScaleXLinked.CalcTicks();
            // Changing the range directly starts no redraw, so the samples are marked dirty to
            // make the plot repaint.
            GraphData.MarkNewSamplesDirty();
        }

        /// <summary>
        /// Checks if the scroll bar is visible.
        /// </summary>
        /// <returns>True: bar is visible.</returns>
        private bool IsScrollBarVisible()
        {
            switch (Scroll.ScrollType)
            {
                case EScrollType.Visible:
                    // For Visible the bar shows only when the view is narrower than the recorded
                    // range, i.e. some recorded time lies outside it.
                    if ((Scroll?.Show ?? false) && Scroll.GraphScale?.TotalUnitRange?.Min > 0)
                    {
                        return Scroll.GraphScale.TotalUnitRange.Min < Scroll.GraphScale.UnitRange.Min
                            || Scroll.GraphScale.UnitRange.Max < Scroll.GraphScale.TotalUnitRange.Max;
                    }

                    return false;

                case EScrollType.Auto:
                    return Scroll.Show;

                case EScrollType.Hide:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Set Scroll Bar values.
        /// </summary>
        private void SetScrollBarValues()
        {
            var totalRange = Scroll.GraphScale.TotalUnitRange;
            if (totalRange != null && totalRange.Min > 0 && totalRange.Max > 0)
            {
                scrollBar.Minimum = Math.Min(Scroll.GraphScale.UnitRange.Min, Scroll.GraphScale.TotalUnitRange.Min);
                // Maximum is the last allowed view start: for a total range of 100 to 200 and a
                // view width of 20 it is 180, so the thumb stops with the view's end on the last
                // data.
                scrollBar.Maximum = Math.Max(Scroll.GraphScale.UnitRange.Max, Scroll.GraphScale.TotalUnitRange.Max) - Scroll.GraphScale.UnitRange.Range;
            }
            else
            {
                scrollBar.Minimum = Scroll.GraphScale.UnitRange.Min;
                // Without a valid total range the scroll extent equals the view itself, so Minimum
                // and Maximum are equal and the bar cannot move.
                scrollBar.Maximum = Scroll.GraphScale.UnitRange.Max - Scroll.GraphScale.UnitRange.Range;
            }

            // The thumb width equals the view width, so its share of the track shows how much of
            // the recorded time is visible.
            scrollBar.ViewportSize = Math.Max(0, Scroll.GraphScale.UnitRange.Range);
            scrollBar.LargeChange = scrollBar.ViewportSize;
            // A small step moves the view by about one pixel's worth of units.
            scrollBar.SmallChange = scrollBar.ViewportSize / Scroll.GraphScale.PixelRange.Range;
            scrollBar.Value = Scroll.GraphScale.UnitRange.Min;
        }
    }
}
