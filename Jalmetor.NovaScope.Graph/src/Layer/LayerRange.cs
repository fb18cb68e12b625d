/*
 * Draws a selected x-axis range as an overlay on a WPF canvas: a translucent rectangle across the
 * plot's full height between the range start and end, with a rotated label at each edge. Draw
 * builds the brushes, adds the rectangle and both labels to the canvas and then positions them.
 * DrawNewData only repositions those same elements, or hides them when the selection is off, empty
 * or still updating. SetRectanglePosition converts range units to pixels, clamps them to DrawArea
 * and calls SetLabel for each edge.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Jalmetor.NovaScope.ViewModel.Graph;

namespace Jalmetor.NovaScope.Graph.Layer
{
    internal class LayerRange : GraphLayer
    {
        private const double LineThickness = 2;
        private readonly Label endLabel = new();
        private readonly Rectangle rangeRect = new();
        private readonly Label startLabel = new();

        public LayerRange(GraphData graphData, GraphRangeSelection rangeSelection)
            : base(ELayer.RangeSelection, graphData, false)
        {
            RangeSelection = rangeSelection;
        }

        public override GraphLayerData GraphLayerData => RangeSelection;
        public GraphRangeSelection RangeSelection { get; }

        private void SetRectanglePosition(Canvas canvas)
        {
            // A null Range falls back to -1 units for both edges, so x1 and x2 come out equal and
            // the x2 > x1 check below cannot pass for it.
            var x1 = GraphData.ScaleXLinked.UnitsToPixelsCeiling(RangeSelection.Range?.Start ?? -1);
            var x2 = GraphData.ScaleXLinked.UnitsToPixelsCeiling(RangeSelection.Range?.End ?? -1);

            // The rectangle is hidden here only when the range lies wholly outside DrawArea; the
            // labels keep whatever visibility they had.
            if (x1 > DrawArea.Right || x2 < DrawArea.Left)
            {
                rangeRect.Visibility = Visibility.Hidden;
                return;
            }

            // Clamp a partly visible range to the plot edges, e.g. Left 50, Right 850, x1 20 and
            // x2 400 give a rectangle starting at 50 with width 350.
            x1 = (int)Math.Max(DrawArea.Left, x1);
            x2 = (int)Math.Min(DrawArea.Right, x2);

            // A range that collapses to zero pixels after clamping leaves the rectangle and labels
            // exactly as they were.
            if (x2 > x1)
            {
                rangeRect.Width = x2 - x1;
                rangeRect.Height = DrawArea.Height;

                Canvas.SetLeft(rangeRect, x1);
                Canvas.SetTop(rangeRect, DrawArea.Y);
                rangeRect.Visibility = Visibility.Visible;

                SetLabel(canvas, startLabel, x1, string.Empty);
                SetLabel(canvas, endLabel, x2, string.Empty);
            }
        }

        private void SetLabel(Canvas canvas, Label label, int xPos, string content)
        {
            label.Content = content;
            // The rotation turns the text vertical, and because it is a LayoutTransform the
            // rotated bounds are what DesiredSize reports.
            label.LayoutTransform = new RotateTransform(270);
            // Measuring fills DesiredSize, which the fit test below reads before the label has
            // been laid out.
            label.Measure(canvas.RenderSize);
            Canvas.SetLeft(label, xPos);
            Canvas.SetTop(label, DrawArea.Y);

            // The label is shown only when its whole measured box fits inside DrawArea.
            var visible = Canvas.GetTop(label) >= DrawArea.Top &&
                                Canvas.GetTop(label) + label.DesiredSize.Height <= DrawArea.Bottom &&
                                Canvas.GetLeft(label) >= DrawArea.Left &&
                                Canvas.GetLeft(label) + label.DesiredSize.Width <= DrawArea.Right;
            label.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
        }

        public override void Draw(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            GraphRangeSelection? rangeSelection = RangeSelection;

            // Covers both a null selection and Show being false.
            if (rangeSelection?.Show != true)
            {
                return;
            }

            var range = rangeSelection.Range;

            // Skips a missing range, one with zero or negative width, and one that is still being
            // updated.
            if (range is not { Width: > 0, IsUpdating: false })
            {
                return;
            }

            // color has to happen once but not on local values that need to be read again
            rangeRect.Fill = new SolidColorBrush(RangeSelection.Color);
            // Only the fill is made translucent; the stroke brush keeps full opacity and also
            // serves as the label foreground.
            rangeRect.Fill.Opacity = 0.15;
            rangeRect.Stroke = new SolidColorBrush(RangeSelection.Color);
            rangeRect.StrokeThickness = LineThickness;

            canvas.Children.Add(rangeRect);
            startLabel.Foreground = rangeRect.Stroke;
            canvas.Children.Add(startLabel);
            endLabel.Foreground = rangeRect.Stroke;
            canvas.Children.Add(endLabel);

            SetRectanglePosition(canvas);
        }

        public override void DrawNewData(Canvas canvas, Rect graphDrawArea, GraphBitmapDrawing graphBitmapDrawing)
        {
            GraphRangeSelection? rangeSelection = RangeSelection;

            // Same checks as Draw, but this only moves the rectangle and labels; their brushes and
            // canvas membership stay as Draw set them.
            if (rangeSelection != null && rangeSelection.Show)
            {
                var range = rangeSelection.Range;

                if (range is { Width: > 0, IsUpdating: false })
                {
                    SetRectanglePosition(canvas);
                    return;
                }
            }

            // Any failed check hides all three elements, so a cleared selection disappears without
            // a full Draw.
            rangeRect.Visibility = Visibility.Hidden;
            startLabel.Visibility = Visibility.Hidden;
            endLabel.Visibility = Visibility.Hidden;
        }

        public override BorderSpace GetRequiredBorderSpace()
        {
            // The overlay needs no extra margin around the plot.
            return new BorderSpace();
        }
    }
}
