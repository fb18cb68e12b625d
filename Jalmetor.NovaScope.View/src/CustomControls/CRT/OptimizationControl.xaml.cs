/*
 * Draws the CRT optimization chart on GraphCanvas: each step's mean pressure difference against
 * its actual AV delay as a point with a SEM error bar, the fitted curve once the protocol is
 * finished, a grid, axes and status or statistics texts. A redraw runs when the canvas loads, when
 * the DataContext changes and when the view model raises CRTResultsChangedEvent. DoRedraw first
 * computes axis limits and grid steps into fields and builds two linear Formula mappings from data
 * units to canvas pixels. It then clears the canvas and calls the Add methods, which all read
 * those fields. Brushes swapped by SetTextColorToBlack only reach the canvas on the next redraw.
 */
namespace Jalmetor.NovaScope.View.CustomControls.CRT;

using Jalmetor.NovaScope.Model.CRT;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.View.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Jalmetor.NovaScope.ViewModel.Pages.CRT;

public partial class OptimizationControl
{
    /// <summary>
    /// Registered with no metadata, so it defaults to false. AddTextAndValues sets it true only
    /// when the statistics of a valid fitted curve are shown.
    /// </summary>
    public static readonly DependencyProperty ShowStatisticsProperty =
        DependencyProperty.RegisterAttached(nameof(ShowStatistics), typeof(bool), typeof(OptimizationControl));

    private const int AxisTextSize = 12;
    private const int GridValueTextSize = 16;
    /// <summary>
    /// Margins in pixels between the canvas edges and the plot area. The axis formulas map the data
    /// limits onto the area inside them, and tick labels sit in the left and bottom margins.
    /// </summary>
    private const int OffsetXLeft = 50;
    private const int OffsetXRight = 25;
    private const int OffsetYBottom = 30;
    private const int OffsetYTop = 15;
    private const int DataPointSize = 6;
    private const int SpreadLineCapWidth = 2;
    private const int GridLineWidth = 1;
    private const int AxisLineWidth = 1;
    private const int SpreadLineWidth = 1;
    private const int CurveLineWidth = 2;
    /// <summary>
    /// Serves several roles: the pixel spacing between curve samples, the small delay grid step, a
    /// minimum delay span of four times its value (40) and a minimum pressure span (10).
    /// </summary>
    private const int CurveSegmentWidth = 10;

    private static readonly System.Windows.Media.Color GridLineColor =
        System.Windows.Media.Color.FromRgb(128, 128, 128);

    private static readonly System.Windows.Media.Color DataPointColor =
        System.Windows.Media.Color.FromRgb(128, 128, 128);

    private static readonly System.Windows.Media.Color ScaleTextColor =
        System.Windows.Media.Color.FromRgb(170, 170, 170);

    private static readonly System.Windows.Media.Color StatisticsColor =
        System.Windows.Media.Color.FromRgb(255, 255, 0);

    private static readonly System.Windows.Media.Color CurveColor = System.Windows.Media.Color.FromRgb(0, 128, 0);
    private readonly SolidColorBrush curveBrush = new SolidColorBrush(CurveColor);
    private readonly SolidColorBrush statisticsBrush = new SolidColorBrush(StatisticsColor);
    /// <summary>
    /// These three brushes are not readonly because SetTextColorToBlack replaces them; the curve
    /// and statistics brushes stay fixed.
    /// </summary>
    private SolidColorBrush dataPointBrush = new SolidColorBrush(DataPointColor);
    /// <summary>
    /// Maps a delay to an x pixel; it is replaced on each redraw once the limits and canvas size
    /// are known.
    /// </summary>
    private Formula delayAxisFormula;

    /// <summary>
    /// Axis limits, grid steps and canvas size shared between DoRedraw, which computes them, and
    /// the Add methods, which draw with them.
    /// </summary>
    private int delayGridStep;
    private SolidColorBrush gridLineBrush = new SolidColorBrush(GridLineColor);
    private int graphHeight;
    private int graphWidth;
    /// <summary>
    /// True when more than two step results exist; together with showCurve it decides whether the
    /// curve and statistics are drawn.
    /// </summary>
    private bool isCurveValid;
    private int maxDelay;
    private int maxPressure;

    private int minDelay;
    private int minPressure;
    private Formula pressureAxisFormula;
    private int pressureGridStep;

    private SolidColorBrush scaleTextBrush = new SolidColorBrush(ScaleTextColor);

    /// <summary>
    /// Mirrors IsProtocolFinished: while false, the curve is hidden and the busy text is shown.
    /// </summary>
    private bool showCurve;

    public OptimizationControl()
    {
        this.InitializeComponent();
        this.GraphCanvas.Loaded += this.GraphCanvasLoaded;
        // Identity mappings until the first DoRedraw replaces them with ones fitted to the data
        // and the canvas size.
        this.pressureAxisFormula = new Formula(1, 0);
        this.DataContextChanged += this.OptimizationControl_DataContextChanged;
        this.delayAxisFormula = new Formula(1, 0);
    }


    public bool ShowStatistics
    {
        get { return (bool)this.GetValue(ShowStatisticsProperty); }
        set { this.SetValue(ShowStatisticsProperty, value); }
    }

    /// <summary>
    /// Switches the texts, data points, scale labels and grid lines to black and makes the text
    /// background fully transparent. Brush fields only affect shapes built later, so the canvas
    /// content changes at the next redraw; error bars and the curve keep their colors.
    /// </summary>
    public void SetTextColorToBlack()
    {
        var black = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
        this.ProtocolBusy.Foreground = black;
        this.FitNotValid.Foreground = black;
        this.CurveOptimum.Foreground = black;
        this.ConfidenceInterval.Foreground = black;
        this.Scatter.Foreground = black;
        this.Curvature.Foreground = black;
        this.dataPointBrush = black;
        this.scaleTextBrush = black;
        this.gridLineBrush = black;
        this.TextBackground.Fill =
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
    }

    private void OptimizationControl_DataContextChanged(object sender,
        DependencyPropertyChangedEventArgs e)
    {
        // Moves the results subscription from the old view model to the new one, so only the
        // current context triggers redraws and the old one keeps no handler on this control.
        if (e.OldValue is IOptimizationControlVM oldContext)
        {
            oldContext.CRTResultsChangedEvent -= this.CrtResultsChangedEvent;
        }

        if (e.NewValue is IOptimizationControlVM newContext)
        {
            newContext.CRTResultsChangedEvent += this.CrtResultsChangedEvent;
        }

        this.Dispatcher.Invoke(new Action(() => { this.DoRedraw(); }));
    }

    private void CrtResultsChangedEvent(object sender, EventArgs e)
    {
        // Dispatcher.Invoke runs the redraw on the control's thread and blocks the raiser until it
        // finishes, so shapes are only created on the UI thread.
        this.Dispatcher.Invoke(new Action(() => { this.DoRedraw(); }));
    }

    private void GraphCanvasLoaded(object sender, RoutedEventArgs e)
    {
        // Redraws once the canvas is loaded, when its ActualWidth and ActualHeight can be used for
        // the plot area.
        this.Dispatcher.Invoke(new Action(() => { this.DoRedraw(); }));
    }

    private void DoRedraw()
    {
        // When the DataContext is not an IOptimizationControlVM, or its ProtocolResults is null,
        // nothing changes and the old drawing stays.
        if (this.DataContext is IOptimizationControlVM optimizationControlVM)
        {
            var protocolResults = optimizationControlVM.ProtocolResults;
            // A missing step list becomes empty, so the counts, loops and Add methods below need
            // no null checks.
            var stepResults = protocolResults?.IncludedStepResults ?? [];
            var delays = optimizationControlVM.Delays;
            if (protocolResults != null)
            {
                this.showCurve = protocolResults.IsProtocolFinished;
                // A fit is only treated as valid with at least three step results.
                this.isCurveValid = stepResults.Count > 2;

                if (delays is { Count: > 0 })
                {
                    this.minDelay = delays.Min();
                    this.maxDelay = delays.Max();
                    // Enforces a delay span of at least 40; for example, a single delay of 100
                    // gives limits of 100 and 140.
                    this.maxDelay = Math.Max(this.maxDelay, this.minDelay + 4 * CurveSegmentWidth);
                    this.delayGridStep = this.maxDelay - this.minDelay < 150 ? CurveSegmentWidth : 20;
                    // Snaps the limits outward to grid multiples plus half a step, so ticks fall
                    // on round values with half a step of margin. For example, delays 80..200 have
                    // a span of 120, which is below 150 and gives a step of 10; then min is
                    // 80/10*10-5 = 75 and max is 200/10*10+5 = 205.
                    this.minDelay = this.minDelay / this.delayGridStep * this.delayGridStep - this.delayGridStep / 2;
                    this.maxDelay = this.maxDelay / this.delayGridStep * this.delayGridStep + this.delayGridStep / 2;

                    // initial limits, kept if we don't have data
                    this.minPressure = -20;
                    this.maxPressure = 20;
                    this.pressureGridStep = 5;

                    if (stepResults.Count > 0)
                    {
                        // Adapt limits to the known datapoints
                        this.minPressure = (int)stepResults.Min(sr => sr.MeanPressureDiff);
                        this.maxPressure = (int)stepResults.Max(sr => sr.MeanPressureDiff);
                        // Mean values are truncated to int; then the span is forced to at least 10
                        // and the upper limit to at least 0.
                        this.maxPressure = Math.Max(this.maxPressure, this.minPressure + CurveSegmentWidth);
                        this.maxPressure = Math.Max(this.maxPressure, 0);

                        // Widens the limits so that every error bar, mean plus or minus SEM, fits
                        // inside.
                        foreach (var stepResult in stepResults)
                        {
                            this.maxPressure = Math.Max(this.maxPressure,
                                (int)(stepResult.MeanPressureDiff + stepResult.SemPressureDiff));
                            this.minPressure = Math.Min(this.minPressure,
                                (int)(stepResult.MeanPressureDiff - stepResult.SemPressureDiff));
                        }

                        // Calculate the y-coordinate of the optimal delay on the curve. This y-coordinate has to be taken
                        // into account when setting the lower and upper limit of the pressure axis.
                        if (this.showCurve && this.isCurveValid && this.minDelay <= protocolResults.OptimalAVDelay &&
                            protocolResults.OptimalAVDelay <=
                            this.maxDelay &&
                            protocolResults.Curvature < 0)
                        {
                            // Includes the fitted pressure at the optimum only when it is a
                            // maximum (negative curvature) inside the delay range, so the peak of
                            // the curve is not cut off.
                            var optimalPressure = (int)protocolResults.CurveFit.CalcPoint(protocolResults.OptimalAVDelay);
                            this.maxPressure = Math.Max(this.maxPressure, optimalPressure);
                            this.minPressure = Math.Min(this.minPressure, optimalPressure);
                            this.isCurveValid = true;
                        }

                        // Aims at about ten grid intervals: a tenth of the span is rounded down to
                        // a multiple of 5, or set to 5, 2 or 1 for smaller spans.
                        var pressureRange = (this.maxPressure - this.minPressure) / 10.0;
                        if (pressureRange >= 5)
                        {
                            this.pressureGridStep = (int)(pressureRange / 5) * 5;
                        }
                        else if (pressureRange > 2)
                        {
                            this.pressureGridStep = 5;
                        }
                        else if (pressureRange > 1)
                        {
                            this.pressureGridStep = 2;
                        }
                        else
                        {
                            this.pressureGridStep = 1;
                        }

                        // Snaps outward with one extra step on each side; integer division
                        // truncates toward zero. For example, -12..38 has a span of 50, which
                        // gives a step of 5, a min of (-12/5-1)*5 = -15 and a max of (38/5+1)*5 =
                        // 40.
                        this.minPressure = (this.minPressure / this.pressureGridStep - 1) * this.pressureGridStep;
                        this.maxPressure = (this.maxPressure / this.pressureGridStep + 1) * this.pressureGridStep;
                    }
                }
                else
                {
                    // Without delays, both ranges collapse to zero; the multipliers below become 0
                    // and every point maps to the lower left corner of the plot.
                    this.minDelay = 0;
                    this.maxDelay = 0;
                    this.delayGridStep = 1;
                    this.minPressure = 0;
                    this.maxPressure = 0;
                    this.pressureGridStep = 1;
                }

                this.graphWidth = (int)this.GraphCanvas.ActualWidth;
                this.graphHeight = (int)this.GraphCanvas.ActualHeight;

                var delayGraphWidth = this.maxDelay - this.minDelay;
                var width = this.graphWidth - OffsetXLeft - OffsetXRight;
                // x = OffsetXLeft + (delay - minDelay) * xMult. For example, a canvas width of 595
                // gives a plot width of 520; with limits 75..205, xMult is 4, so 75 maps to 50 and
                // 205 to 570.
                var xMult = delayGraphWidth == 0 ? 0 : (double)width / delayGraphWidth;
                this.delayAxisFormula = new Formula(xMult, OffsetXLeft - this.minDelay * xMult);

                var pressureGraphHeight = this.maxPressure - this.minPressure;
                var height = this.graphHeight - OffsetYTop - OffsetYBottom;
                // The negative slope puts higher pressure nearer the top. For example, a canvas
                // height of 345 gives a plot height of 300; with limits -10..40, yMult is 6, so
                // -10 maps to 315 and 40 to 15.
                var yMult = pressureGraphHeight == 0 ? 0 : (double)height / pressureGraphHeight;
                this.pressureAxisFormula =
                    new Formula(-yMult, this.graphHeight - OffsetYBottom + this.minPressure * yMult);

                // Children are added in drawing order and later shapes render on top, so error
                // bars cover data points and the axes lie over the grid.
                this.GraphCanvas.Children.Clear();
                this.AddTextAndValues(protocolResults);
                this.AddGrid();
                this.AddCurve(protocolResults);
                this.AddDataPoints(stepResults);
                this.AddSpreadRange(stepResults);
                this.AddAxes();
            }
        }
    }

    /// <summary>
    /// Shows one of three states: busy while the protocol runs, a not-valid notice when it finished
    /// with fewer than three step results, or the statistics.
    /// </summary>
    private void AddTextAndValues(ProtocolResults protocolResults)
    {
        if (this.showCurve)
        {
            this.ProtocolBusy.Visibility = Visibility.Hidden;
            if (this.isCurveValid)
            {
                this.FitNotValid.Visibility = Visibility.Hidden;
                this.ShowStatistics = true;
                // The texts are built from translated format strings; without a translator
                // resource they keep their previous content. string.Format uses the current
                // culture for the numbers.
                if (this.TryFindResource("translator") is TranslationConverter translator)
                {
                    this.CurveOptimum.Text = string.Format((string)translator.Convert("App.CRT.Optimization.AVOptimum",
                        null, null, CultureInfo.InvariantCulture), protocolResults.OptimalAVDelay);
                    this.ConfidenceInterval.Text = string.Format(
                        (string)translator.Convert("App.CRT.Optimization.CI", null, null, CultureInfo.InvariantCulture),
                        protocolResults.ConfidenceInterval95Min, protocolResults.ConfidenceInterval95Max);
                    this.Scatter.Text = string.Format((string)translator.Convert("App.CRT.Optimization.Scatter", null,
                        null, CultureInfo.InvariantCulture), protocolResults.Scatter);
                    this.Curvature.Text = string.Format((string)translator.Convert("App.CRT.Optimization.Curvature",
                        null, null, CultureInfo.InvariantCulture), protocolResults.Curvature);
                }
            }
            else
            {
                this.FitNotValid.Visibility = Visibility.Visible;
                this.ShowStatistics = false;
            }
        }
        else
        {
            this.ProtocolBusy.Visibility = Visibility.Visible;
            this.FitNotValid.Visibility = Visibility.Hidden;
            this.ShowStatistics = false;
        }
    }

    /// <summary>
    /// Draws both axis lines along the left and bottom edges of the plot area and places the
    /// translated captions near them.
    /// </summary>
    private void AddAxes()
    {
        // Vertical axis
        this.GraphCanvas.Children.Add(this.ConstructLine(OffsetXLeft, this.graphHeight - OffsetYBottom, OffsetXLeft,
            OffsetYTop, AxisLineWidth, this.gridLineBrush));

        // X axis caption
        var xAxisText = this.ConstructText(LanguageStore.Instance.GetString("App.CRT.Optimization.LabelXAxis"),
            AxisTextSize, TextAlignment.Right, this.scaleTextBrush);
        Canvas.SetRight(xAxisText, OffsetXRight);
        Canvas.SetTop(xAxisText, this.graphHeight - OffsetYBottom - AxisTextSize - 8);
        this.GraphCanvas.Children.Add(xAxisText);

        // Horizontal axis
        this.GraphCanvas.Children.Add(this.ConstructLine(OffsetXLeft, this.graphHeight - OffsetYBottom,
            this.graphWidth - OffsetXRight, this.graphHeight - OffsetYBottom, AxisLineWidth, this.gridLineBrush));

        // Y axis caption
        var yAxisText = this.ConstructText(LanguageStore.Instance.GetString("App.CRT.Optimization.LabelYAxis"),
            AxisTextSize, TextAlignment.Right, this.scaleTextBrush);
        var yAxisRotation = new RotateTransform(-90);
        // Rotating by -90 degrees about the bottom-right corner makes the caption read upward
        // along the vertical axis; SetRight is measured from the right edge of the canvas.
        yAxisText.RenderTransformOrigin = new Point(1, 1);
        yAxisText.RenderTransform = yAxisRotation;
        Canvas.SetRight(yAxisText, this.graphWidth - OffsetXLeft - AxisTextSize - 8);
        Canvas.SetTop(yAxisText, -1);
        this.GraphCanvas.Children.Add(yAxisText);
    }

    /// <summary>
    /// Draws dashed grid lines with ticks and labels at each step between the limits; the dashed
    /// line at minPressure is skipped because the horizontal axis lies there.
    /// </summary>
    private void AddGrid()
    {
        if (this.pressureGridStep > 0)
        {
            // Rounds toward zero to a step multiple; after the snapping in DoRedraw, this equals
            // minPressure.
            var pressure = this.minPressure / this.pressureGridStep * this.pressureGridStep;
            while (pressure <= this.maxPressure)
            {
                var ypos = this.pressureAxisFormula.Calculate(pressure);
                // extend grid to the right bottom
                if (pressure > this.minPressure)
                {
                    var gridLine = this.ConstructLine(OffsetXLeft, ypos, this.graphWidth - OffsetXRight, ypos,
                        GridLineWidth, this.gridLineBrush);
                    gridLine.StrokeDashArray = new DoubleCollection(new System.Collections.ObjectModel.Collection<double> { 2, 4 });
                    gridLine.Opacity = 0.5;
                    this.GraphCanvas.Children.Add(gridLine);
                }

                //axis 
                var axisLine = this.ConstructLine(OffsetXLeft - 5, ypos, OffsetXLeft, ypos, GridLineWidth,
                    this.gridLineBrush);
                this.GraphCanvas.Children.Add(axisLine);

                var text = this.ConstructText(pressure.ToString(CultureInfo.InvariantCulture), GridValueTextSize,
                    TextAlignment.Right, this.scaleTextBrush);
                // Labels are right-aligned in a 34-pixel box inside the 50-pixel left margin and
                // shifted up to sit roughly level with the tick.
                text.Width = 34;
                Canvas.SetLeft(text, 0);
                Canvas.SetTop(text, ypos - GridValueTextSize + 4);
                this.GraphCanvas.Children.Add(text);

                pressure += this.pressureGridStep;
            }
        }

        if (this.delayGridStep > 0)
        {
            // Half a step above minDelay is the first step multiple, because minDelay was snapped
            // half a step below it; for example, 75 + 5 = 80.
            var delay = this.minDelay + this.delayGridStep / 2;
            while (delay <= this.maxDelay)
            {
                var xpos = this.delayAxisFormula?.Calculate(delay) ?? int.MinValue;

                // extend grid to the top
                if (delay > this.minDelay)
                {
                    var gridLine = this.ConstructLine(xpos, OffsetYTop, xpos, this.graphHeight - OffsetYBottom,
                        GridLineWidth,
                        this.gridLineBrush);
                    gridLine.StrokeDashArray = new DoubleCollection(new System.Collections.ObjectModel.Collection<double> { 2, 4 });
                    gridLine.Opacity = 0.5;
                    this.GraphCanvas.Children.Add(gridLine);
                }

                // axis
                var axisLine = this.ConstructLine(xpos, this.graphHeight - OffsetYBottom, xpos,
                    this.graphHeight - OffsetYBottom + 5,
                    GridLineWidth, this.gridLineBrush);
                this.GraphCanvas.Children.Add(axisLine);

                var text = this.ConstructText(delay.ToString(CultureInfo.InvariantCulture), GridValueTextSize,
                    TextAlignment.Center, this.scaleTextBrush);
                text.Width = 40;
                // The 40-pixel label box starts 20 pixels left of the tick, so the centred text
                // sits under it.
                Canvas.SetLeft(text, xpos - GridValueTextSize - 4);
                Canvas.SetBottom(text, 4);
                this.GraphCanvas.Children.Add(text);

                delay += this.delayGridStep;
            }
        }
    }

    /// <summary>
    /// Plots each step's mean pressure difference at its actual AV delay as a 6-pixel square
    /// centred on that point.
    /// </summary>
    private void AddDataPoints(List<ProtocolStepResult> stepResults)
    {
        foreach (var stepResult in stepResults)
        {
            var dataPoint = new Rectangle();
            dataPoint.Width = DataPointSize;
            dataPoint.Height = DataPointSize;
            dataPoint.Fill = this.dataPointBrush;
            Canvas.SetLeft(dataPoint,
                this.delayAxisFormula.Calculate(stepResult.ActualAvDelay) - DataPointSize / 2);
            Canvas.SetTop(dataPoint,
                this.pressureAxisFormula.Calculate(stepResult.MeanPressureDiff) - DataPointSize / 2);
            this.GraphCanvas.Children.Add(dataPoint);
        }
    }

    /// <summary>
    /// Draws one error bar per step: a vertical line from mean minus SEM to mean plus SEM, 4-pixel
    /// caps at both ends and a 4-pixel dot at the mean, all in the fixed statistics brush.
    /// </summary>
    private void AddSpreadRange(List<ProtocolStepResult> stepResults)
    {
        foreach (var stepResult in stepResults)
        {
            var delay = this.delayAxisFormula.Calculate(stepResult.ActualAvDelay);
            var mean = this.pressureAxisFormula.Calculate(stepResult.MeanPressureDiff);
            var plus = this.pressureAxisFormula.Calculate(stepResult.MeanPressureDiff + stepResult.SemPressureDiff);
            var minus = this.pressureAxisFormula.Calculate(stepResult.MeanPressureDiff - stepResult.SemPressureDiff);

            this.GraphCanvas.Children.Add(
                this.ConstructLine(delay - SpreadLineCapWidth, plus, delay + SpreadLineCapWidth, plus,
                    SpreadLineWidth, this.statisticsBrush));
            this.GraphCanvas.Children.Add(
                this.ConstructLine(delay - SpreadLineCapWidth, minus, delay + SpreadLineCapWidth, minus,
                    SpreadLineWidth, this.statisticsBrush));
            this.GraphCanvas.Children.Add(
                this.ConstructLine(delay, plus, delay, minus, SpreadLineWidth, this.statisticsBrush));
            var centerRectangle = new Ellipse();
            centerRectangle.Width = SpreadLineWidth * 4;
            centerRectangle.Height = SpreadLineWidth * 4;
            centerRectangle.Fill = this.statisticsBrush;
            Canvas.SetLeft(centerRectangle, delay - SpreadLineWidth * 4 / 2);
            Canvas.SetTop(centerRectangle, mean - SpreadLineWidth * 4 / 2);
            this.GraphCanvas.Children.Add(centerRectangle);
        }
    }

    /// <summary>
    /// Samples the fitted curve about every 10 canvas pixels and joins the samples with a polyline.
    /// For example, a width of 595 gives 59 samples, and a span of 130 gives a delay step of about
    /// 2.2.
    /// </summary>
    private void AddCurve(ProtocolResults protocolResults)
    {
        if (this.showCurve && this.isCurveValid)
        {
            var range = this.graphWidth / CurveSegmentWidth;
            double delay = this.minDelay;
            var delayIncrement = (double)(this.maxDelay - this.minDelay) / range;
            var points = new PointCollection(range);
            while (delay < this.maxDelay)
            {
                var pressure = protocolResults.CurveFit.CalcPoint(delay);
                // Only samples strictly inside the pressure limits are kept, so the polyline stays
                // within the plot vertically.
                if (pressure > this.minPressure && pressure < this.maxPressure)
                {
                    var x = this.delayAxisFormula.Calculate(delay);
                    var y = this.pressureAxisFormula.Calculate(pressure);
                    points.Add(new Point(x, y));
                }

                delay += delayIncrement;
            }

            var line = new Polyline();
            line.Stroke = this.curveBrush;
            line.StrokeThickness = CurveLineWidth;
            line.Points = points;

            this.GraphCanvas.Children.Add(line);
        }
    }


    private Line ConstructLine(int x1, int y1, int x2, int y2, int width, SolidColorBrush color)
    {
        var line = new Line();
        line.Stroke = color;
        line.StrokeThickness = width;
        line.X1 = x1;
        line.X2 = x2;
        line.Y1 = y1;
        line.Y2 = y2;
        return line;
    }

    private TextBlock ConstructText(string text, int size, TextAlignment alignment, SolidColorBrush color)
    {
        var textBlock = new TextBlock();
        textBlock.Text = text;
        textBlock.FontSize = size;
        textBlock.TextAlignment = alignment;
        textBlock.Foreground = color;

        return textBlock;
    }

    /// <summary>
    /// Linear mapping from data units to canvas pixels: Calculate returns slope * x + offset
    /// truncated toward zero to an int. For example, slope 4 and offset -250 map 80 to 70.
    /// </summary>
    private class Formula
    {
        private readonly double a;
        private readonly double b;

        public Formula(double slope, double offset)
        {
            this.a = slope;
            this.b = offset;
        }

        public int Calculate(double x)
        {
            return (int)(this.a * x + this.b);
        }
    }
}
