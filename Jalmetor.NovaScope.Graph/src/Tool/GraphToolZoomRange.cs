/*
 * Lets the user zoom the graph's x range by dragging with the left mouse button. A left press
 * stores the start pixel. Each mouse move calls Draw, which stretches a half-transparent grey
 * rectangle from that pixel to the pointer over the full height of the graph's DrawArea. A left
 * release inside the capture area writes the dragged span into the shared GraphToolDataZoom as a
 * PixelRange and calls Execute. The zoomStartPixel field carries the drag state between these
 * calls, and -1 means no drag is active.
 */
namespace Jalmetor.NovaScope.Graph.Tool
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using System.Windows.Controls;
    using System.Windows.Media;

    using Jalmetor.NovaScope.ViewModel.Graph;

    /// <summary>
    /// Provides zooming by dragging a range in a graph.
    /// </summary>
    internal class GraphToolZoomRange
        : GraphTool
    {
        /// <summary>
        /// Zoom brush.
        /// </summary>
        private readonly Brush zoomBrush = new SolidColorBrush(Colors.LightGray);

        /// <summary>
        /// Zoom rectangle.
        /// </summary>
        private readonly Rectangle zoomRect = new ();

        /// <summary>
        /// Drawn from initial zoom pixel onwards.
        /// </summary>
        private int zoomStartPixel = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphToolZoomRange"/> class.
        /// </summary>
        /// <param name="graphControl">Reference to the graphControl being manipulated.</param>
        /// <param name="graphToolZoom">Reference to the graphZoomTool being used as data source.</param>
        public GraphToolZoomRange(GraphControl graphControl, GraphToolDataZoom graphToolZoom)
            : base(graphControl, graphToolZoom)
        {
            // Opacity must be set before Freeze, because a frozen brush can no longer be changed;
            // once frozen, the same read-only brush is given to the rectangle on every Draw.
            this.zoomBrush.Opacity = 0.5;
            this.zoomBrush.Freeze();
        }

        /// <summary>
        /// Draws the zoom tool on the provided canvas.
        /// </summary>
        /// <param name="canvas">The drawn upon canvas.</param>
        internal override void Draw(Canvas canvas)
        {
            // Draws only while a drag is active and it started right of the DrawArea's left edge;
            // the -1 reset value and presses left of the area both fail this check.
            if (this.zoomStartPixel > this.Graph.DrawArea.X)
            {
                int currentPixel = (int)(Mouse.GetPosition(this.Graph).X + TimeIGraph.HalfPixelCorrection);
                if (currentPixel > this.Graph.DrawArea.X)
                {
                    // Width and left come from whichever pixel is smaller, so a leftward drag also
                    // works: start 150 and pointer 100 give width 50 at left 100.
                    this.zoomRect.Width = Math.Abs(currentPixel - this.zoomStartPixel);
                    Canvas.SetLeft(this.zoomRect, currentPixel >= this.zoomStartPixel ? this.zoomStartPixel : currentPixel);
                }
                else
                {
                    // A pointer at or left of the DrawArea's left edge clamps the rectangle to run
                    // from that edge to the start pixel; edge 50 and start 150 give width 100 at
                    // left 50.
                    this.zoomRect.Width = Math.Abs(this.Graph.DrawArea.X - this.zoomStartPixel);
                    Canvas.SetLeft(this.zoomRect, this.Graph.DrawArea.X);
                }

                this.zoomRect.Fill = this.zoomBrush;
                this.zoomRect.Height = this.Graph.DrawArea.Height;
                Canvas.SetTop(this.zoomRect, this.Graph.DrawArea.Y);
                // The rectangle is one reused element, so it is added only once; adding a WPF
                // element to a panel that already holds it would throw.
                if (!canvas.Children.Contains(this.zoomRect))
                {
                    canvas.Children.Add(this.zoomRect);
                }
            }
        }

        /// <summary>
        /// Handles the mouse button event.
        /// </summary>
        /// <param name="e">Arguments of the mouse button event.</param>
        internal override void OnMouseButton(MouseButtonEventArgs e)
        {
            Point mousePosition = Mouse.GetPosition(this.Graph);
            if (e.ChangedButton == MouseButton.Left)
            {
                switch (e.ButtonState)
                {
                    case MouseButtonState.Pressed:
                        this.zoomStartPixel = (int)(mousePosition.X + TimeIGraph.HalfPixelCorrection);
                        break;
                    case MouseButtonState.Released:
                        if (Application.Current.MainWindow?.Content is Panel contentPanel)
                        {
                            // The release counts within the DrawArea's vertical span but across
                            // the whole width of the main window's content panel from x 0, so a
                            // drag ending sideways outside the plot still zooms.
                            Rect mouseCaptureArea = this.Graph.DrawArea;
                            mouseCaptureArea.Width = contentPanel.ActualWidth;
                            mouseCaptureArea.X = 0;
                            if (mouseCaptureArea.Contains(mousePosition))
                            {
                                if (this.Data is GraphToolDataZoom zoom)
                                {
                                    if (this.zoomStartPixel > this.Graph.DrawArea.X)
                                    {
                                        int zoomEndPixel = (int)(mousePosition.X + TimeIGraph.HalfPixelCorrection);
                                        // A press and release on the same pixel is a click, not a
                                        // range, and causes no zoom.
                                        if (zoomEndPixel != this.zoomStartPixel)
                                        {
                                            zoom.ZoomStrategy = EZoomStrategy.PixelRange;
                                            // Min and Max are ordered so the range is valid
                                            // whichever way the drag went.
                                            if (this.zoomStartPixel <= zoomEndPixel)
                                            {
                                                zoom.ZoomPixelRange.Min = this.zoomStartPixel;
                                                zoom.ZoomPixelRange.Max = zoomEndPixel;
                                            }
                                            else
                                            {
                                                zoom.ZoomPixelRange.Min = zoomEndPixel;
                                                zoom.ZoomPixelRange.Max = this.zoomStartPixel;
                                            }

                                            zoom.Execute();
                                        }
                                    }
                                }
                            }

                            // Ends the drag, so Draw stops updating the rectangle; this reset runs
                            // only when the main window's content is a Panel.
                            this.zoomStartPixel = -1;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Redirects the MouseMove event to Draw.
        /// </summary>
        /// <param name="e">Argument of the mouse move event.</param>
        internal override void OnMouseMove(MouseEventArgs e)
        {
            // Runs on every mouse move, but Draw does nothing until a left press has set a start
            // pixel.
            this.Draw(this.Graph.graphCanvas);
        }
    }
}
