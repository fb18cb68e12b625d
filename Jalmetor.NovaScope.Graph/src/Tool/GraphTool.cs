/*
 * Interactive graph tools: an abstract base holding the graph control and a tool data object, and
 * concrete tools that turn WPF mouse input into pixel positions on that data followed by a call to
 * its Execute. Positions come from Mouse.GetPosition relative to the graph control and are mostly
 * rounded with TimeIGraph.HalfPixelCorrection before being stored as ints, and most tools ignore
 * releases outside the control's DrawArea. The pan, range selection and zoom tools keep drag state
 * across calls, so a left press must come before the moves and the release that use it, and the
 * release ends that state. The range and zoom tools draw a translucent light-gray rectangle on the
 * graph canvas by adding one reused shape once and resizing it on later Draw calls.
 */
using System;
using Controls = System.Windows.Controls;
using Jalmetor.NovaScope.ViewModel.Graph;
using Input = System.Windows.Input;
using Jalmetor.NovaScope.Logging;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Image = System.Windows.Controls.Image;
using System.Windows.Media;
using Shapes = System.Windows.Shapes;

namespace Jalmetor.NovaScope.Graph.Tool
{
    /// <summary>
    /// Graph and Data are assigned only in the constructor, so a tool stays bound to one control
    /// and one data object for its lifetime; subclasses cast Data back to their own data class
    /// before each use.
    /// </summary>
    internal abstract class GraphTool
    {
        internal GraphControl Graph { get; private set; }

        internal GraphToolData Data { get; private set; }

        protected GraphTool(GraphControl graphControl, GraphToolData graphToolData)
        {
            this.Graph = graphControl;
            this.Data = graphToolData;
        }

        /// <summary>
        /// Every subclass has to implement Draw; tools without an overlay leave it empty.
        /// </summary>
        internal abstract void Draw(Controls.Canvas canvas);

        /// <summary>
        /// The input handlers default to doing nothing, so each tool overrides only the events it
        /// reacts to.
        /// </summary>
        internal virtual void OnMouseWheel(Input.MouseWheelEventArgs e)
        {
        }

        internal virtual void OnMouseButton(Input.MouseButtonEventArgs e)
        {
        }

        internal virtual void OnMouseDoubleClick(Input.MouseButtonEventArgs e)
        {
        }

        internal virtual void OnMouseMove(Input.MouseEventArgs e)
        {
        }

        internal virtual void OnKeyDown(Input.KeyEventArgs e)
        {
        }

        internal virtual void OnKeyUp(Input.KeyEventArgs e)
        {
        }
    }

    /// <summary>
    /// Drags the view horizontally while the left button is held, driving the pan state kept on the
    /// data object.
    /// </summary>
    internal class GraphToolPan : GraphTool
    {
        public GraphToolPan(GraphControl graphControl, GraphToolDataPan graphToolPan) : base(graphControl, graphToolPan)
        {

        }

        internal override void Draw(Controls.Canvas canvas)
        {
        }

        internal override void OnMouseButton(Input.MouseButtonEventArgs e)
        {
            // Only the left button drives panning; presses and releases of other buttons leave the
            // pan state alone.
            if (e.ChangedButton == MouseButton.Left)
            {
                GraphToolDataPan data = this.Data as GraphToolDataPan;
                if (data != null)
                {
                    switch (e.ButtonState)
                    {
                        case Input.MouseButtonState.Released:
                            {
                                // Mouse.OverrideCursor applies to the whole application, so the
                                // release branch sets it back to null to restore normal cursor
                                // handling before ending the pan.
                                Input.Mouse.OverrideCursor = null;
                                data.EndPan();
                            }
                            break;
                        case Input.MouseButtonState.Pressed:
                            {
                                Input.Mouse.OverrideCursor = Input.Cursors.ScrollWE;
                                var pos = Input.Mouse.GetPosition(this.Graph);
                                // The start X is truncated rather than rounded, so 212.8 becomes
                                // 212, unlike the half-pixel rounding the other tools use.
                                data.StartPan((int)pos.X);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        internal override void OnMouseMove(Input.MouseEventArgs e)
        {
            GraphToolDataPan data = this.Data as GraphToolDataPan;
            if (data != null)
            {
                // IsPanning on the data, not the button state, gates the update, so every move
                // between StartPan and EndPan pans to the new X and runs Execute at once.
                if (data.IsPanning)
                {
                    var pos = Input.Mouse.GetPosition(this.Graph);
                    data.Pan((int)pos.X);
                    data.Execute();
                }
            }
        }
    }

    /// <summary>
    /// Moves the marker to where the left button is released inside the draw area.
    /// </summary>
    internal class GraphToolSelectMarker : GraphTool
    {
        public GraphToolSelectMarker(GraphControl graphControl, GraphToolDataSelectMarker graphToolSelectMarker) : base(graphControl, graphToolSelectMarker)
        {
        }

        internal override void Draw(Controls.Canvas canvas)
        {
        }

        internal override void OnMouseButton(Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Acting on release rather than press means a press outside the draw area followed
                // by a release inside it still moves the marker.
                if (e.ButtonState == MouseButtonState.Released)
                {
                    var point = Mouse.GetPosition(this.Graph);
                    // Releases outside DrawArea, such as in the margins around the plot, leave the
                    // marker unchanged.
                    if (this.Graph.DrawArea.Contains(point))
                    {
                        var dataMarkerSetting = this.Data as GraphToolDataSelectMarker;
                        if (dataMarkerSetting != null)
                        {
                            // Adding half a pixel before the int cast rounds positive coordinates to the
                            // nearest pixel. For example, 12.6 gives 13 and 12.4 gives 12.
                            dataMarkerSetting.CursorPositionPixel = (int)(point.X + TimeIGraph.HalfPixelCorrection);
                            dataMarkerSetting.Execute();
                        }
                    }
                }
            }
        }
    }

    internal class GraphToolSelectRange : GraphTool
    {
        /// <summary>
        /// Half-opacity light gray, set and frozen in the constructor, so the graph stays visible
        /// under the selection.
        /// </summary>
        private readonly Brush rangeBrush = new SolidColorBrush(Colors.LightGray);

        /// <summary>
        /// One rectangle is reused for the tool's whole lifetime and is added to the canvas at most
        /// once by Draw.
        /// </summary>
        private readonly Shapes.Rectangle rangeRect = new Shapes.Rectangle();

        /// <summary>
        /// Pixel where the current left-button drag began, or -1 when no drag is active.
        /// </summary>
        private int startPoint = -1;

        public GraphToolSelectRange(GraphControl graphControl, GraphToolDataSelectRange graphToolSelectRange) : base(graphControl, graphToolSelectRange)
        {
            // Opacity is set before Freeze because a frozen brush can no longer be changed.
            this.rangeBrush.Opacity = 0.5;
            rangeBrush.Freeze();
         }

        /// <summary>
        /// Draws from the data's StartPixel and EndPixel rather than from the pointer, clamps the
        /// span to DrawArea's horizontal extent, and draws nothing until StartPixel lies right of
        /// DrawArea.X.
        /// </summary>
        internal override void Draw(Controls.Canvas canvas)
        {
            var dataSelectRange = this.Data as GraphToolDataSelectRange;
            if (dataSelectRange != null)
            {
                if (dataSelectRange.StartPixel > this.Graph.DrawArea.X)
                {
                    // Example with DrawArea X=50, Width=400 and StartPixel 100: EndPixel 80 gives
                    // left 80 and width 20; EndPixel 500 is clamped to left 100 and width 350;
                    // EndPixel 40 is clamped to left 50 and width 50.
                    if (dataSelectRange.EndPixel >= this.Graph.DrawArea.X
                        && dataSelectRange.EndPixel <= this.Graph.DrawArea.Width + this.Graph.DrawArea.X)
                    {
                        rangeRect.Width = Math.Abs(dataSelectRange.EndPixel - dataSelectRange.StartPixel);
                        Controls.Canvas.SetLeft(rangeRect, dataSelectRange.EndPixel >= dataSelectRange.StartPixel ? dataSelectRange.StartPixel : dataSelectRange.EndPixel);
                    }
                    else if (dataSelectRange.EndPixel > this.Graph.DrawArea.Width + this.Graph.DrawArea.X)
                    {
                        rangeRect.Width = Math.Abs(this.Graph.DrawArea.Width + this.Graph.DrawArea.X - dataSelectRange.StartPixel);
                        Controls.Canvas.SetLeft(rangeRect, dataSelectRange.StartPixel);
                    }
                    else
                    {
                        rangeRect.Width = Math.Abs(this.Graph.DrawArea.X - dataSelectRange.StartPixel);
                        Controls.Canvas.SetLeft(rangeRect, this.Graph.DrawArea.X);
                    }

                    rangeRect.Fill = rangeBrush;
                    // The rectangle always spans the full height of the draw area, so only its
                    // horizontal extent shows the selection.
                    rangeRect.Height = this.Graph.DrawArea.Height;
                    Controls.Canvas.SetTop(rangeRect, this.Graph.DrawArea.Y);

                    // The Contains check keeps a single instance in Children; later Draw calls
                    // only move and resize the same shape.
                    if (!canvas.Children.Contains(rangeRect))
                    {
                        canvas.Children.Add(rangeRect);
                    }
                }
            }
        }

        /// <summary>
        /// A press records the rounded start pixel and starts the selection on the data only if it
        /// lies at or right of DrawArea.X; a release clears the local start and runs Execute only
        /// if the data's StartPixel lies right of DrawArea.X.
        /// </summary>
        internal override void OnMouseButton(Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var dataSelectRange = this.Data as GraphToolDataSelectRange;
                if (dataSelectRange != null)
                {
                    switch (e.ButtonState)
                    {
                        case Input.MouseButtonState.Released:
                            {
                                // Cleared before Execute so moves after the release, without a new
                                // press, no longer update the range.
                                startPoint = -1;
                                if(dataSelectRange.StartPixel > this.Graph.DrawArea.X)
                                {
                                    dataSelectRange.Execute();
                                }
                            }
                            break;
                        case Input.MouseButtonState.Pressed:
                            {
                                var point = Mouse.GetPosition(this.Graph);
                                startPoint = (int)(point.X + TimeIGraph.HalfPixelCorrection);
                                if(startPoint >= this.Graph.DrawArea.X)
                                {
                                    dataSelectRange.Start(startPoint);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        internal override void OnMouseDoubleClick(Input.MouseButtonEventArgs e)
        {
        }

        internal override void OnMouseMove(Input.MouseEventArgs e)
        {
            // Needs the main window's content to be a Panel; otherwise the move is ignored
            // entirely and nothing is redrawn.
            Panel contentPanel = (System.Windows.Application.Current.MainWindow?.Content as Panel);
            if (contentPanel != null)
            {
                Point pos = e.MouseDevice.GetPosition(this.Graph);
                // Rect is a struct, so the copy can be widened without touching DrawArea:
                // horizontally it spans the window content from 0, vertically it stays DrawArea.
                // With DrawArea (50, 10, 400, 300) and a content width of 1200, a pointer at (900,
                // 100) still updates the range but one at (900, 5) does not, and Draw then clamps
                // the rectangle.
                Rect graphToolBounds = this.Graph.DrawArea;
                graphToolBounds.Width = contentPanel.ActualWidth;
                graphToolBounds.X = 0;
                if (graphToolBounds.Contains(pos))
                {
                    var dataSelectRange = this.Data as GraphToolDataSelectRange;
                    if (dataSelectRange != null)
                    {
                        switch (e.LeftButton)
                        {
                            case MouseButtonState.Pressed:
                                {
                                    // startPoint must lie right of DrawArea.X, so a move with no
                                    // active drag (startPoint -1) never updates the data.
                                    if (startPoint > this.Graph.DrawArea.X)
                                    {
                                        var pos2 = (int)(pos.X + TimeIGraph.HalfPixelCorrection);
                                        dataSelectRange.Update(startPoint, pos2);
                                    }
                                }
                                break;
                            case MouseButtonState.Released:
                            default:
                                break;
                        }
                    }
                }
                // Redraws on every move once the panel is found, even when the pointer is outside
                // the widened bounds.
                this.Draw(this.Graph.graphCanvas);
            }
        }
    }

    /// <summary>
    /// Sets the region cursor position from a left release inside the draw area and runs Execute;
    /// unlike the range tool it keeps no drag state between events.
    /// </summary>
    internal class GraphToolSelectRegion : GraphTool
    {
        public GraphToolSelectRegion(GraphControl graphControl, GraphToolDataSelectRegion graphToolSelectRegion) : base(graphControl, graphToolSelectRegion)
        {
        }

        internal override void Draw(Controls.Canvas canvas)
        {
        }

        internal override void OnMouseButton(Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Released)
            {
                var point = Mouse.GetPosition(this.Graph);
                if (this.Graph.DrawArea.Contains(point))
                {
                    var dataSelectRegion = this.Data as GraphToolDataSelectRegion;
                    if (dataSelectRegion != null)
                    {
                        dataSelectRegion.CursorPositionPixel = (int)(point.X + TimeIGraph.HalfPixelCorrection);
                        dataSelectRegion.Execute();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Follows the same release-inside-DrawArea flow as the region tool, writing the rounded X to
    /// the data's cursor position before Execute.
    /// </summary>
    internal class GraphToolSetCursor : GraphTool
    {
        public GraphToolSetCursor(GraphControl graphControl, GraphToolDataSetCursor graphToolSetCursor) : base(graphControl, graphToolSetCursor)
        {
        }

        internal override void Draw(Controls.Canvas canvas)
        {
        }

        internal override void OnMouseButton(Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Released)
            {
                var point = Mouse.GetPosition(this.Graph);
                if (this.Graph.DrawArea.Contains(point))
                {
                    var dataSetCursor = this.Data as GraphToolDataSetCursor;
                    if (dataSetCursor != null)
                    {
                        dataSetCursor.CursorPositionPixel = (int)(point.X + TimeIGraph.HalfPixelCorrection);
                        dataSetCursor.Execute();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Zooms with the wheel around the pointer, by dragging a pixel range with the left button, or
    /// to the whole view on a left double click.
    /// </summary>
    internal class GraphToolZoom : GraphTool
    {
        const double ZoomFactor = 1.3;

        private readonly Brush zoomBrush = new SolidColorBrush(Colors.LightGray);

        private readonly Shapes.Rectangle zoomRect = new Shapes.Rectangle();

        /// <summary>
        /// -1 means no drag is in progress; a left press sets it, and a left release or a double
        /// click resets it.
        /// </summary>
        private int zoomStartPixel = -1;

        public GraphToolZoom(GraphControl graphControl, GraphToolDataZoom graphToolZoom) : base(graphControl, graphToolZoom)
        {
            this.zoomBrush.Opacity = 0.5;
            zoomBrush.Freeze();
        }

        /// <summary>
        /// While a drag is active the rectangle runs from the start pixel to the current rounded
        /// pointer X with no clamping to DrawArea; for example start 300 and pointer 120 give left
        /// 120 and width 180.
        /// </summary>
        internal override void Draw(Controls.Canvas canvas)
        {
            if (this.zoomStartPixel > -1)
            {
                var pos = Input.Mouse.GetPosition(this.Graph);
                int zoomEndPixel = (int)(pos.X + TimeIGraph.HalfPixelCorrection);


                zoomRect.Fill = zoomBrush;
                zoomRect.Width = Math.Abs(zoomEndPixel - this.zoomStartPixel);
                zoomRect.Height = this.Graph.DrawArea.Height;
                Controls.Canvas.SetLeft(zoomRect, zoomEndPixel >= this.zoomStartPixel ? zoomStartPixel : zoomEndPixel);
                Controls.Canvas.SetTop(zoomRect, this.Graph.DrawArea.Y);

                if (!canvas.Children.Contains(zoomRect))
                {
                    canvas.Children.Add(zoomRect);
                }
            }
        }

        /// <summary>
        /// The wheel acts only while the pointer is inside DrawArea, and the zoom is centered on
        /// the rounded pointer X.
        /// </summary>
        internal override void OnMouseWheel(Input.MouseWheelEventArgs e)
        {
            var pos = Input.Mouse.GetPosition(this.Graph);
            if (this.Graph.DrawArea.Contains(pos))
            {
                var dataZoom = this.Data as GraphToolDataZoom;
                if (dataZoom != null)
                {
                    dataZoom.ZoomStrategy = EZoomStrategy.Factor;
                    dataZoom.ZoomCenterPixel = (int)(pos.X + TimeIGraph.HalfPixelCorrection);
                    // A forward wheel step (Delta > 0) sets 1/1.3, about 0.769; a backward step or
                    // a zero Delta sets 1.3.
                    dataZoom.ZoomFactor = e.Delta > 0 ? 1.0 / ZoomFactor : ZoomFactor;
                    dataZoom.Execute();
                }
            }
        }

        internal override void OnMouseButton(Input.MouseButtonEventArgs e)
        {
            var pos = Input.Mouse.GetPosition(this.Graph);

            if (e.ChangedButton == MouseButton.Left)
            {
                switch (e.ButtonState)
                {
                    // A release zooms only when it lies inside DrawArea, a drag is active and the
                    // end differs from the start by at least one rounded pixel, so a plain click
                    // does nothing.
                    case Input.MouseButtonState.Released:
                        {
                            if (this.Graph.DrawArea.Contains(pos))
                            {
                                var dataZoom = this.Data as GraphToolDataZoom;
                                if (dataZoom != null && this.zoomStartPixel > -1)
                                {
                                    int zoomEndPixel = (int)(pos.X + TimeIGraph.HalfPixelCorrection);
                                    if (zoomEndPixel != this.zoomStartPixel)
                                    {
                                        dataZoom.ZoomStrategy = EZoomStrategy.PixelRange;
                                        // Min and Max are ordered whatever the drag direction:
                                        // dragging from 300 to 120 gives Min 120 and Max 300.
                                        if (this.zoomStartPixel <= zoomEndPixel)
                                        {
                                            dataZoom.ZoomPixelRange.Min = this.zoomStartPixel;
                                            dataZoom.ZoomPixelRange.Max = zoomEndPixel;
                                        }
                                        else
                                        {
                                            dataZoom.ZoomPixelRange.Min = zoomEndPixel;
                                            dataZoom.ZoomPixelRange.Max = this.zoomStartPixel;
                                        }
                                        dataZoom.Execute();
                                    }
                                }
                            }
                            // Reset on every left release, inside DrawArea or not, so the next
                            // range zoom needs a new press.
                            this.zoomStartPixel = -1;
                        }
                        break;
                    case Input.MouseButtonState.Pressed:
                        {
                            // The start is recorded even outside DrawArea; only the release
                            // position is checked against it.
                            this.zoomStartPixel = (int)(pos.X + TimeIGraph.HalfPixelCorrection);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The press that belongs to the double click has already set zoomStartPixel, so it is
        /// reset at the end to keep that press from feeding the following release into a range
        /// zoom.
        /// </summary>
        internal override void OnMouseDoubleClick(Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var pos = Input.Mouse.GetPosition(this.Graph);
                if (this.Graph.DrawArea.Contains(pos))
                {
                    var dataZoom = this.Data as GraphToolDataZoom;
                    if (dataZoom != null)
                    {
                        dataZoom.ZoomStrategy = EZoomStrategy.ViewAll;
                        dataZoom.Execute();
                        // Marking the event handled stops further routing once the view-all zoom
                        // has run.
                        e.Handled = true;
                    }
                }
            }

            zoomStartPixel = -1;
        }

        internal override void OnMouseMove(Input.MouseEventArgs e)
        {
            // Draw only has an effect while a drag is active, so calling it on every move leaves
            // the canvas alone otherwise.
            this.Draw(this.Graph.graphCanvas);
        }
    }

    /// <summary>
    /// Zooms with whatever strategy and factor the data already holds, centered on the rounded X
    /// where the left button is released.
    /// </summary>
    internal class GraphToolZoomFactor : GraphTool
    {
        public GraphToolZoomFactor(GraphControl graphControl, GraphToolDataZoom graphToolZoom) : base(graphControl, graphToolZoom)
        {
        }

        internal override void Draw(Controls.Canvas canvas)
        {
        }

        internal override void OnMouseButton(Input.MouseButtonEventArgs e)
        {
            // No DrawArea check is made, so a left release anywhere this tool receives it sets the
            // zoom center.
            var pos = Input.Mouse.GetPosition(this.Graph);

            if (e != null)
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    switch (e.ButtonState)
                    {
                        case Input.MouseButtonState.Released:
                            {
                                var dataZoom = this.Data as GraphToolDataZoom;
                                if (dataZoom != null)
                                {
                                    dataZoom.ZoomCenterPixel = (int)(pos.X + TimeIGraph.HalfPixelCorrection);
                                    dataZoom.Execute();
                                }
                            }
                            break;
                        case Input.MouseButtonState.Pressed:
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Runs the data's Execute on a left release inside DrawArea without changing any data field
    /// first, so the data object's current state alone decides the zoom.
    /// </summary>
    internal class GraphToolZoomFull : GraphTool
    {
        public GraphToolZoomFull(GraphControl graphControl, GraphToolDataZoom graphToolZoom) : base(graphControl, graphToolZoom)
        {
        }

        internal override void Draw(Controls.Canvas canvas)
        {
        }

        internal override void OnMouseButton(Input.MouseButtonEventArgs e)
        {
            var pos = Input.Mouse.GetPosition(this.Graph);

            if (e != null)
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    switch (e.ButtonState)
                    {
                        case Input.MouseButtonState.Released:
                            {
                                var dataZoom = this.Data as GraphToolDataZoom;
                                if (dataZoom != null)
                                {
                                    if (this.Graph.DrawArea.Contains(pos))
                                    {
                                        dataZoom.Execute();
                                    }
                                }
                            }
                            break;
                        // Presses are ignored; only the release inside the draw area acts.
                        case Input.MouseButtonState.Pressed:
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
