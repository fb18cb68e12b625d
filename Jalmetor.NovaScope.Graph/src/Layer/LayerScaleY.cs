using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Jalmetor.NovaScope.ViewModel.Graph;
using DrawPoint = System.Windows.Point;

namespace Jalmetor.NovaScope.Graph.Layer
{
    /// <summary>
    /// The ScaleY layer.
    /// </summary>
    internal class LayerScaleY : GraphLayer
    {
        /// <summary>
        /// Tick bar length for the Y-Axis.
        /// </summary>
        private const int TickLength = 10;

        /// <summary>
        /// Text block offset from the tick line.
        /// </summary>
        private const int TextBlockOffset = 0;

        /// <summary>
        /// Line thickness of the axis and ticks.
        /// </summary>
        private const double LineThickness = 1D;

        /// <summary>
        /// Pixel offset of Y-Axis.
        /// </summary>
        private int axisOffset = 25;

        /// <summary>
        /// The Line for dimension lines. These are recreated in case of resizing.
        /// </summary>
        private readonly List<Line> tickLines = new List<Line>();

        /// <summary>
        /// The TextBlock for dimension labels. These are recreated in case of resizing.
        /// </summary>
        private readonly List<TextBlock> tickTextBlocks = new List<TextBlock>();

        /// <summary>
        /// The verticalLine.
        /// </summary>
        private readonly Line verticalLine = new Line();

        /// <summary>
        /// Width in pixels of the layer.
        /// </summary>
        private int layerWidth = 60;

        /// <summary>
        /// Details of the panel in displaying signal names.
        /// </summary>
        private StackPanel signalNamePanel = new StackPanel();

        /// <summary>
        /// Initializes a new instance of <see cref="LayerScaleY"/> class.
        /// </summary>
        /// <param name="graphData">Graph data, containing all measurement data and graph layer data.</param>
        /// <param name="scaleY">A GraphLayer object representing either left and/or right Y axis.</param>
        public LayerScaleY(GraphData graphData, GraphScaleY scaleY)
            : base(ELayer.AxisY, graphData, false)
        {
            ScaleY = scaleY;

            // Report output uses a narrower layer (35 instead of 60) and a smaller axis offset;
            // this is fixed at construction and does not follow later changes.
            if (this.IsGraphUsedForGatReport())
            {
                this.layerWidth = 35;
                this.axisOffset = 13;
            }
        }

        /// <summary>
        /// Gets the additional graph layer data.
        /// </summary>
        /// <value>Additional graph layer data.</value>
        public override GraphLayerData GraphLayerData => ScaleY;

        /// <summary>
        /// Gets ScaleY object for this layer.
        /// </summary>
        /// <value>The ScaleY <see cref="GraphScaleY"/> for this layer.</value>
        public GraphScaleY ScaleY { get; }

        /// <summary>
        /// Draw the layer.
        /// </summary>
        /// <param name="canvas">The drawing canvas.</param>
        /// <param name="graphDrawArea">The redraw rectangle, or Int32.MaxValue values for an entire redraw.</param>
        /// <param name="graphBitmapDrawing">Drawing graph bitmap.</param>
        public override void Draw(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            DoDraw(canvas, graphDrawArea);
        }

        /// <summary>
        /// Draw the layers, when new data is available.
        /// </summary>
        /// <param name="canvas">The drawing canvas.</param>
        /// <param name="graphDrawArea">The redraw rectangle, or Int32.MaxValue values for an entire redraw.</param>
        /// <param name="graphBitmapDrawing">Drawing graph bitmap.</param>
        public override void DrawNewData(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            // nothing to do here.
        }

        /// <summary>
        /// Calculates the required border space.
        /// </summary>
        /// <returns>The required border space.</returns>
        public override BorderSpace GetRequiredBorderSpace()
        {
            // A hidden axis reserves no border space, and DoDraw then removes its controls from
            // the canvas.
            if (!ScaleY.Show)
            {
                return new BorderSpace();
            }

            switch (ScaleY.DockingPosition)
            {
                case EScaleYDockingPosition.Right:
                    return new BorderSpace(0, this.layerWidth, 0, 0);

                case EScaleYDockingPosition.Left:
                default:
                    return new BorderSpace(this.layerWidth, 0, 0, 0);
            }
        }

        /// <summary>
        /// Draws the dimension line and the dimension's labels.
        /// </summary>
        /// <param name="canvas">The drawing canvas.</param>
        /// <param name="graphDrawArea">The redraw rectangle, or Int32.MaxValue values for an entire redraw.</param>
        private void DoDraw(Canvas canvas, Rect graphDrawArea)
        {
            if (ScaleY.Show)
            {
                var lineColor = ScaleY.Color;
                verticalLine.Stroke = new SolidColorBrush(lineColor);
                verticalLine.StrokeThickness = LineThickness;

                switch (ScaleY.DockingPosition)
                {
                    case EScaleYDockingPosition.Right:
                        // The axis line sits axisOffset pixels inside the layer edge next to the
                        // plot, leaving the rest of the width for labels; for example 60 - 25
                        // leaves 35 pixels on the left side.
                        verticalLine.X2 = verticalLine.X1 = this.DrawArea.Right - this.layerWidth + this.axisOffset;
                        break;

                    case EScaleYDockingPosition.Left:
                    default:
                        verticalLine.X2 = verticalLine.X1 = this.DrawArea.Left + this.layerWidth - this.axisOffset;
                        break;
                }

                // Only the lists are cleared here, not the canvas; old ticks are removed only by
                // ClearAllControls or by whoever clears the canvas before a redraw.
                tickLines.Clear();
                tickTextBlocks.Clear();
                // The tick values are copied so the checks and loop below work on one fixed set.
                var tickValues = new List<double>(ScaleY.TickValues);
                if (tickValues.Count > 0)
                {
                    // Y1 = Lower end (small values)
                    // Y2 = Bigger end (larger values)
                    verticalLine.Y1 = graphDrawArea.Top;
                    verticalLine.Y2 = graphDrawArea.Bottom;
                    // verticalLine is one reused instance, so the canvas must not still hold it
                    // from an earlier draw, or adding it again fails.
                    canvas.Children.Add(verticalLine);

                    var unitMin = ScaleY.UnitRange.Min;
                    // If the range minimum is not itself a tick, a tick mark without a label is
                    // added there so the bottom end of the axis is marked.
                    if (!tickValues.Contains(unitMin))
                    {
                        this.CreateTick(canvas, unitMin, false);
                    }

                    foreach (var tickValue in tickValues)
                    {
                        this.CreateTick(canvas, tickValue, true);
                    }
                }

                RotateTransform rotation = new RotateTransform(270);
                // A new panel is created on every draw; the earlier panel is not removed here, and
                // ClearAllControls does not remove it either.
                this.signalNamePanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, ClipToBounds = true };
                foreach (var signal in ScaleY.ActiveSignals)
                {
                    var signalNameTextBlock = new TextBlock
                    {
                        Text = signal.ShortDisplayName,

                        Foreground = new SolidColorBrush(
                            signal.IsPrintMode ? signal.PrintColor : signal.Color),

                        FontFamily = new FontFamily(ScaleY.FontFamily),

                        Margin = new Thickness(0, 0, 5, 0),
                    };

                    if(this.IsGraphUsedForGatReport()) signalNameTextBlock.FontSize = 10;

                    this.signalNamePanel.Children.Add(signalNameTextBlock);
                    // Measure is called so each text block has a DesiredSize before it is laid
                    // out.
                    signalNameTextBlock.Measure(canvas.RenderSize);
                }

                canvas.Children.Add(this.signalNamePanel);
                // A 270 degree layout transform turns the panel so signal names read bottom to top
                // along the axis.
                this.signalNamePanel.LayoutTransform = rotation;

                // The names start at the axis line, placed 10 pixels inside its top and bottom
                // ends.
                Canvas.SetLeft(this.signalNamePanel, verticalLine.X2);
                Canvas.SetTop(this.signalNamePanel, verticalLine.Y1 + 10);
                Canvas.SetBottom(this.signalNamePanel, verticalLine.Y2 - 10);
            }
            else
            {
                this.ClearAllControls(canvas);
            }
        }

        /// <summary>
        /// Creates a tick.
        /// </summary>
        /// <param name="canvas">The drawing canvas.</param>
        /// <param name="tickPos">The tick position.</param>
        /// <param name="allowText">True: Tick's label is displayed.</param>
        private void CreateTick(Canvas canvas, double tickPos, bool allowText)
        {
            Line tickLine = new Line();
            tickLine.Stroke = verticalLine.Stroke;
            tickLine.StrokeThickness = LineThickness;

            // Pixel offsets are counted up from the bottom of the axis, because screen Y grows
            // downward.
            tickLine.Y2 = tickLine.Y1 = verticalLine.Y2 - ScaleY.UnitsToPixels(tickPos);

            // Center tick to dimension line
            tickLine.X1 = verticalLine.X1 - (TickLength / 2);
            // Using 2 * (TickLength / 2) keeps the tick centred on the axis even if TickLength is
            // odd, because integer division rounds it down.
            tickLine.X2 = tickLine.X1 + (2 * (TickLength / 2));

            // Tick positions must be within graph area.
            // Use visibility during resize, tick are regenerated on next redraw.
            bool isVisible = tickLine.Y1 <= (verticalLine.Y2) && tickLine.Y2 >= (verticalLine.Y1);
            // Ticks outside the vertical extent of the axis are not created at all, so they never
            // reach the tick lists or the canvas.
            if (isVisible)
            {
                tickLine.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;

                var tickText = new TextBlock()
                {
                    Foreground = verticalLine.Stroke,
                    FontFamily = new System.Windows.Media.FontFamily(ScaleY.FontFamily),
                    Text = string.Format(CultureInfo.InvariantCulture, "{0:g4}", tickPos),
                };

                if(this.IsGraphUsedForGatReport()) tickText.FontSize = 10;

                tickText.Measure(canvas.RenderSize);

                // TextBlock is centered on dimension line, apply laterally defined TextBlockOffset
                switch (ScaleY.DockingPosition)
                {
                    case EScaleYDockingPosition.Right:
                        Canvas.SetLeft(tickText, tickLine.X2 + TextBlockOffset);
                        break;

                    case EScaleYDockingPosition.Left:
                    default:
                        // On the left side the label is right-aligned to the tick's left end, so
                        // its measured width must be known first.
                        Canvas.SetLeft(tickText, tickLine.X1 - tickText.DesiredSize.Width - TextBlockOffset);
                        break;
                }

                // Little calculation to detect whether ticks fit into canvas
                Canvas.SetTop(tickText, tickLine.Y1 - (tickText.DesiredSize.Height / 2));
                // A label that would stick out above or below the canvas is hidden, while its tick
                // line is still shown.
                bool fitInCanvas = Canvas.GetTop(tickText) >= 0 && (Canvas.GetTop(tickText) + tickText.DesiredSize.Height) <= canvas.ActualHeight;

                // add 'allowText' for some lesser jumping ticks during a resize
                tickText.Visibility = (allowText & fitInCanvas) ? Visibility.Visible : Visibility.Collapsed;

                // Keep objects to remove them in next redraw
                tickLines.Add(tickLine);
                tickTextBlocks.Add(tickText);

                canvas.Children.Add(tickLine);
                canvas.Children.Add(tickText);
            }
        }

        /// <summary>
        /// Removes all previously generated controls.
        /// </summary>
        /// <param name="canvas">The drawing canvas.</param>
        private void ClearAllControls(Canvas canvas)
        {
            // The signal name panel is not among the controls removed here.
            canvas.Children.Remove(verticalLine);

            foreach (var tickLine in tickLines)
            {
                canvas.Children.Remove(tickLine);
            }

            foreach (var tickText in tickTextBlocks)
            {
                canvas.Children.Remove(tickText);
            }

            tickLines.Clear();
            tickTextBlocks.Clear();
        }

        private bool IsGraphUsedForGatReport()
        {
            if (this.GraphData.ViewMeasurement is not null)
            {
                return this.GraphData.ViewMeasurement.IsGraphUsedForGatReport();
            }

            return false;
        }
    }
}
