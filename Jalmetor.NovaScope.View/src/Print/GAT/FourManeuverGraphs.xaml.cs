/*
 * Lays out one printed report page of maneuver graphs in WPF and fills it. The constructor uses
 * the bigVariant flag and whether a periodogram is present to decide which grids stay on the page,
 * runs a layout pass at page size, and then calls InitializeGraphs. InitializeGraphs puts a
 * pressure graph, an optional frequency graph and a heart-rate GraphControl into their grids. With
 * periodogram data it also draws a time-frequency heat map with GDI+, places it with axis labels
 * and a color legend on an off-screen Canvas, renders that to a PNG bitmap and shows it in
 * TimeSpectrumPlotImage. UpdateGraphs sets a shared time range and marker visibility on every
 * graph and redraws it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalmetor.NovaScope.Graph;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.ViewModel.Graph;
using Bitmap = System.Drawing.Bitmap;
using Color = System.Drawing.Color;
using Graphics = System.Drawing.Graphics;
using Image = System.Windows.Controls.Image;
using Pen = System.Drawing.Pen;

namespace Jalmetor.NovaScope.View.Print.GAT;

public sealed partial class FourManeuverGraphs
{
    private const int TimeSpectrumCanvasWidth = 330;
    private const int TimeSpectrumCanvasHeight = 190;
    private const int TimeSpectrumImageWidth = 280;
    private const int TimeSpectrumImageHeight = 155;
    private const int TimeSpectrumImageLeft = 30;
    private const int TimeSpectrumImageTop = 12;
    private const int YAxisTextLeft = 0;
    private const int YAxisTextBottom = 70;
    private const int YScaleTextLeft = 16;
    private const int YScaleTextSpacing = 30;
    private const int YScaleText1Bottom = 20;
    private const int YScaleText2Bottom = 50;
    private const int YScaleText3Bottom = 80;
    private const int YScaleText4Bottom = 110;
    private const int YScaleText5Bottom = 140;
    private const int YScaleText6Bottom = 170;
    private const int XAxisTextLeft = 130;
    private const int XAxisTextBottom = 0;
    private const int XScaleTextBottom = 10;
    private const int XScaleSteps = 6;
    private const int TitleTextLeft = 100;
    private const int TitleTextBottom = 177;
    private const int MinValue = 0;
    private const int ValueRangeInterval = 255;
    private const int ValueRange1 = 255;
    private const int ValueRange2 = ValueRange1 * 2;
    private const int ValueRange3 = ValueRange1 * 3;
    private const int ValueRange4 = ValueRange1 * 4;
    private const int MaxValue = ValueRange1 * 5;
    private const int LegendValuesRight = 3;
    private const int LegendTop = 12;
    private const int LegendHeight = 155;
    private const int LegendWidth = 5;
    /// <summary>
    /// Filled by InitializeGraphs in the order pressure, frequency (only with a periodogram), heart
    /// rate, so index 0 is always the pressure graph.
    /// </summary>
    private readonly List<GraphControl> graphs = [];
    private readonly TemplateData frequenciesTemplateData;
    private readonly TemplateData hrAndPressuresTemplateData;
    private readonly Dictionary<double, double[]> periodogram;
    private readonly GraphRange range;
    /// <summary>
    /// True only when the periodogram is non-null and has at least one entry; it decides which
    /// grids are removed and whether the frequency graph and heat map are built.
    /// </summary>
    private readonly bool timeSpectrum_Frequency;

    public FourManeuverGraphs() => InitializeComponent();

    public FourManeuverGraphs(
        TemplateData templateDataFrequencyGraph,
        TemplateData templateDataHRandPressureGraph,
        Size pageSize,
        Rect writableRegion,
        Dictionary<double, double[]> periodogram,
        GraphRange range,
        bool bigVariant)
        : this()
    {
        // The TemplateData property reads this DataContext, so InitializeGraphs' first null check
        // and its final Update call use the heart-rate/pressure template.
        DataContext = templateDataHRandPressureGraph;
        hrAndPressuresTemplateData = templateDataHRandPressureGraph;
        frequenciesTemplateData = templateDataFrequencyGraph;
        this.periodogram = periodogram;
        this.range = range;
        timeSpectrum_Frequency = periodogram?.Count > 0;

        if (bigVariant)
        {
            // Each grid becomes twice its width plus twice its left margin, taking over the space
            // of the small frequency grid removed next.
            GridPressures.Width = GridPressures.Width * 2 + (GridPressures.Margin.Left * 2);
            GridHeartRate.Width = GridHeartRate.Width * 2 + (GridHeartRate.Margin.Left * 2);
            FourGraphs.Children.Remove(GridFrequenciesSmall);
        }
        else if (timeSpectrum_Frequency)
            FourGraphs.Children.Remove(GridFrequenciesBig);

        // hide panels if no periodogram data was found. The removal of those elements results in a 4 grid design.
        if (!timeSpectrum_Frequency)
        {
            FourGraphs.Children.Remove(GridFrequenciesBig);
            FourGraphs.Children.Remove(GridTimeSpectrum);
        }

        // The layout pass must run before InitializeGraphs, which reads
        // GridFrequenciesBig.ActualWidth to choose where the frequency graph goes; a grid removed
        // above has not been arranged, so its ActualWidth stays 0.
        Measure(pageSize);
        Arrange(writableRegion);
        UpdateLayout();
        InitializeGraphs();
    }

    public TemplateData TemplateData => DataContext as TemplateData;

    public double SignalDrawAreaWidth
    {
        get
        {
            // Falls back to 1.0 when InitializeGraphs returned before adding any graph; otherwise
            // the pressure graph's width is used.
            var result = 1.0;
            if (graphs.Count > 0)
            {
                result = graphs[0].SignalDrawAreaWidth;
            }

            return result;
        }
    }

    /// <summary>
    /// For every graph, switches the x axis to screenTimeRange, rebuilds its ticks, sets marker
    /// visibility, hides range selection and cursor, and forces a full redraw; graphs without Data
    /// are logged and skipped.
    /// </summary>
    internal void UpdateGraphs(GraphRange screenTimeRange, bool printMarkers, bool printRecordingMarkers)
    {
        UpdateLayout();
        foreach (var graph in graphs)
        {
            graph.UpdateLayout();
            if (graph.Data == null)
            {
                Logger.Error("FourManeuverGraphs.UpdateGraphs: graph.Data was null");
                continue;
            }

            graph.Data.ScaleXLinked.UnitRange = screenTimeRange;
            graph.Data.ScaleXLinked.CalcTicks(graph.Data.GraphScaleFactor);
            graph.Data.ScaleXLinked.PlotStrategy.ClearPreviousScaleX();

            graph.Data.Markers.Show = printMarkers;
            graph.Data.RecordingMarkers.Show = printRecordingMarkers;
            graph.Data.RangeSelection.Show = false;
            graph.Data.Cursor.Show = false;

            // Marking everything dirty makes DoDraw repaint all layers, not only those changed by
            // the new range and visibility flags.
            graph.Data.MarkAllDirty();
            graph.Data.DoDraw();
        }

        UpdateLayout();
    }

    /// <summary>
    /// Returns silently when either template container is missing, and logs and returns when
    /// frequency data or the range is missing; in these cases no graph is added.
    /// </summary>
    private void InitializeGraphs()
    {
        if (TemplateData?.GraphContainerDataContext == null)
        {
            return;
        }

        var datasHR = hrAndPressuresTemplateData?.GraphContainerDataContext.ReadOnlyGraphDataObjects;
        var datasFrequence = frequenciesTemplateData?.GraphContainerDataContext.ReadOnlyGraphDataObjects;

        if (datasHR == null)
        {
            return;
        }

        if (datasFrequence == null)
        {
            Logger.Error("FourManeuverGraphs.InitializeGraphs: frequenceGraphData was null");
            return;
        }

        if (range == null)
        {
            Logger.Error("FourManeuverGraphs.InitializeGraphs: range was null");
            return;
        }

        // Index 0 of the heart-rate template's objects is the pressure graph and index 1 the
        // heart-rate graph; if the pressure graph has no Data, nothing further is built, including
        // the heat map.
        var pressureGraph = new GraphControl(datasHR[0]);
        if (pressureGraph.Data == null)
        {
            Logger.Error($"FourManeuverGraphs.InitializeGraphs: pressureGraph.Data was null");
            return;
        }
        pressureGraph.Data.ScaleXLinked.UnitRange = range;
        graphs.Add(pressureGraph);
        GridPressures.Children.Add(pressureGraph);

        if (timeSpectrum_Frequency)
        {
            var freqGraph = new GraphControl(datasFrequence[0]);

            if (freqGraph.Data == null)
            {
                Logger.Error("FourManeuverGraphs.InitializeGraphs: frequenciesGraph.Data is null");
            }
            else
            {
                freqGraph.Data.ScaleXLinked.UnitRange = range;
            }

            // Added even when its Data is null; UpdateGraphs later logs and skips such a graph.
            graphs.Add(freqGraph);

            // ActualWidth is greater than 0 only if GridFrequenciesBig stayed in the tree during
            // the constructor's layout pass, which happens in the big variant.
            if (GridFrequenciesBig?.ActualWidth > 0)
            {
                GridFrequenciesBig.Children.Add(freqGraph);
            }
            else
            {
                GridFrequenciesSmall.Children.Add(freqGraph);
            }
        }

        var heartRateGraph = new GraphControl(datasHR[1]);

        if (heartRateGraph.Data == null)
        {
            Logger.Error("FourManeuverGraphs.InitializeGraphs: frequenciesGraph.Data is null");
        }
        else
        {
            heartRateGraph.Data.ScaleXLinked.UnitRange = range;
        }

        graphs.Add(heartRateGraph);
        GridHeartRate.Children.Add(heartRateGraph);

        // initialize tfImages
        if (periodogram != null && timeSpectrum_Frequency)
        {
            var canvas = new Canvas
            {
                SnapsToDevicePixels = true,
                ClipToBounds = true
            };

            // y axis text
            canvas.Children.Add(GetYAxisText());

            // y axis scale
            foreach (var textBlock in GetYAxisScale())
            {
                canvas.Children.Add(textBlock);
            }

            // x axis text
            canvas.Children.Add(GetXAxisText());

            // title text
            canvas.Children.Add(GetTitleText());

            // plot
            foreach (var uiElement in GetTimeSpectrumPlotGraph(hrAndPressuresTemplateData?.ViewMeasurement.MeasurementBegin ?? DateTime.Now, this.periodogram))
            {
                canvas.Children.Add(uiElement);
            }

            // Important: Let the canvas render before saving
            canvas.Arrange(new Rect(
                0,
                0,
                TimeSpectrumCanvasWidth,
                TimeSpectrumCanvasHeight));

            // save canvas as TimeFrequencyPlotImage
            var canvasImage = new RenderTargetBitmap(
                pixelWidth: TimeSpectrumCanvasWidth,
                pixelHeight: TimeSpectrumCanvasHeight,
                dpiX: 96d,
                dpiY: 96d,
                pixelFormat: PixelFormats.Default);
            // At 96 dpi one bitmap pixel equals one device-independent unit, so the 330 by 190
            // bitmap covers the arranged canvas exactly.
            canvasImage.Render(canvas);

            // The crop rectangle equals the full bitmap, so the pixels pass unchanged into the PNG
            // encoder.
            var croppedImage = new CroppedBitmap(canvasImage,
                sourceRect: new Int32Rect(0, 0, TimeSpectrumCanvasWidth, TimeSpectrumCanvasHeight));
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(croppedImage));

            byte[] bytes;
            using (var memoryStream = new MemoryStream())
            {
                encoder.Save(memoryStream);
                bytes = memoryStream.ToArray();
            }

            // The PNG bytes are decoded into a fresh BitmapImage that becomes the page image; the
            // canvas children are then cleared because only this bitmap is kept.
            var bitmapImage = new BitmapImage();
            var image = new MemoryStream(bytes);
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = image;
            bitmapImage.EndInit();
            TimeSpectrumPlotImage.Source = bitmapImage;
            canvas.Children.Clear();
        }

        // Runs on every path that reaches here, including when the frequency graph or heart-rate
        // graph lacks Data.
        TemplateData.GraphContainerDataContext.Update();
    }

    // generate an Image for the plot-area and the legend Image
    // then display both Images in the canvas at the correct location
    private static IEnumerable<UIElement> GetTimeSpectrumPlotGraph(
        DateTime startTime,
        Dictionary<double, double[]> periodogram)
    {
        // Returns the heat-map Image, its tick labels and the legend elements, each positioned by
        // Canvas attached properties for the caller's canvas.
        var children = new List<UIElement>();

        // Offset and measurementLength are the times of the first and last periodogram entries
        // measured from startTime; their difference is the plotted duration.
        var offset = TimeConverter.AbsoluteTimeToDateTime(periodogram.Keys.FirstOrDefault()) - startTime;
        var measurementLength = TimeConverter.AbsoluteTimeToDateTime(periodogram.Keys.LastOrDefault()) - startTime;
        var duration = measurementLength.Subtract(offset);
        var endTimeTicks = duration.Ticks;
        var pixelPos = 0.0f;
        var pixelWidth = 1.0;
        if (periodogram.Count > 0)
        {
            // Calculate the minimum and maximum value to use for LUT-calculations
            var min = double.MaxValue;
            var max = double.MinValue;

            // One pixel column per periodogram entry and one row per value of the first array;
            // rows of a longer array fall outside the bitmap.
            var dataImage = new Bitmap(
                periodogram.Count,
                periodogram.Values.FirstOrDefault()?.Length ?? 0);
            var dataImageHeight = periodogram.Values.FirstOrDefault()?.Length ?? 0;
            var pen = new Pen(System.Drawing.Color.Black, 0.3f);

            using (var g = Graphics.FromImage(dataImage))
            {
                foreach (var data in periodogram.Values)
                {
                    if (max < data.Max())
                        max = data.Max();

                    if (min > data.Min())
                        min = data.Min();
                }

                // Colors use a log10 scale, and the raw minimum is raised to 1 first so the log
                // minimum is at least 0.
                max = Math.Log10(max);
                if (min < 1)
                    min = 1;
                min = Math.Log10(min);

                TimeSpan previousTime = new();
                foreach (var data in periodogram)
                {
                    var yPixelPos = 0.0f;
                    var dataValues = data.Value;
                    foreach (var value in dataValues)
                    {
                        var useValue = value;
                        // Maps the log range onto 0 to 1275; e.g. data from 1 to 1000 gives logs 0
                        // and 3, a multiplier of 425, and a value of 100 gives 2 × 425 = 850,
                        // colored (255, 170, 0).
                        var multiplier = ValueRangeInterval * 5 / (max - min);

                        // Min was already turned into a log, so the raw value is clamped to the
                        // raw bound 10^min before taking Log10.
                        if (useValue < Math.Pow(10, min))
                        {
                            useValue = Math.Pow(10, min);
                        }

                        useValue = Math.Log10(useValue);

                        // A value below the raw minimum is clamped first, so it maps to 0 (blue);
                        // the pen is 1.5 times the current column width so neighboring columns
                        // overlap instead of leaving gaps.
                        var pen2 = new Pen(ValueToColor(Math.Abs(Convert.ToInt32((useValue - min) * multiplier))),
                            (float)(pixelWidth + (pixelWidth / 2))); 
                        // Y runs downward in the bitmap, so value index 0 is drawn on the bottom
                        // row and the last index at the top.
                        var yPos = dataValues.Length - yPixelPos;
                        g.DrawLine(pen2, pixelPos, yPos, pixelPos, yPos - 1);
                        pen2.Dispose();
                        yPixelPos++;
                    }

                    var currentTime = TimeConverter.AbsoluteTimeToDateTime(data.Key) - startTime;
                    if (previousTime != TimeSpan.Zero)
                    {
                        var useDuration = currentTime.Subtract(previousTime);
                        // Width of the next column is its time gap scaled so the whole duration
                        // spans Count pixels; e.g. 101 entries 1 s apart over 100 s give 101 ×
                        // 1/100 = 1.01. The first column keeps width 1.0 because previousTime is
                        // still zero.
                        pixelWidth = 1 / ((double)endTimeTicks / useDuration.Ticks) * periodogram.Count;
                    }

                    previousTime = currentTime;
                    pixelPos += (float)pixelWidth;
                }

                // add x-axis scale values
                pixelPos = 0;
                var xScaleStartTime = offset;
                // The first tick is rounded up to a whole second and then moved to the next
                // 10-second mark; e.g. offset 7.3 s becomes 8 s and then 10 s. A value already on
                // a 10-second mark moves on by 10 s.
                var milliseconds = xScaleStartTime.Milliseconds > 0 ? 1000 - xScaleStartTime.Milliseconds : 0;
                xScaleStartTime = xScaleStartTime.Add(new TimeSpan(0, 0, 0, 0, milliseconds));
                var seconds = xScaleStartTime.Seconds % XScaleTextBottom;
                xScaleStartTime = xScaleStartTime.Add(new TimeSpan(0, 0, 0, XScaleTextBottom - seconds, 0));

                // The tick spacing is a sixth of the duration, rounded the same way; e.g. 100 s
                // gives 16.67 s, then about 17 s, then about 20 s.
                var xScaleTicks = endTimeTicks / XScaleSteps;
                var xScaleSpan = new TimeSpan(xScaleTicks);
                milliseconds = xScaleSpan.Milliseconds > 0 ? 1000 - xScaleSpan.Milliseconds : 0;
                xScaleSpan = xScaleSpan.Add(new TimeSpan(0, 0, 0, 0, milliseconds));
                seconds = xScaleSpan.Seconds % XScaleTextBottom;
                xScaleSpan = xScaleSpan.Add(new TimeSpan(0, 0, 0, XScaleTextBottom - seconds, 0));

                // add xScaleticks
                while (xScaleStartTime < measurementLength)
                {
                    // The grid line position is in data-image columns and is drawn into the heat
                    // map, so it is scaled with it in the resize below.
                    pixelPos = (float)(xScaleStartTime.Ticks - offset.Ticks) / (endTimeTicks / periodogram.Count);
                    g.DrawLine(pen, pixelPos, dataImageHeight, pixelPos, 0);
                    // The label position is in pixels of the 280-wide resized image; e.g. a tick
                    // 2.7 s after offset over 100 s gives 2.7 / (100/280) = 7.56, truncated to 7,
                    // plus 13 gives 20.
                    pixelPos = (float)(xScaleStartTime.Ticks - offset.Ticks) / (endTimeTicks / TimeSpectrumImageWidth);
                    children.Add(GetText($"{xScaleStartTime.Hours:00}:{xScaleStartTime.Minutes:00}:{xScaleStartTime.Seconds:00}", (int)pixelPos + 13,
                        XScaleTextBottom));
                    xScaleStartTime += xScaleSpan;
                }
            }

            // resize dataImage to correct dimensions
            var dataImageResized = new Bitmap(TimeSpectrumImageWidth, TimeSpectrumImageHeight);
            using (var newDataImage = Graphics.FromImage(dataImageResized))
                newDataImage.DrawImage(dataImage, 0, 0, TimeSpectrumImageWidth, TimeSpectrumImageHeight);
            // The GDI+ bitmap becomes a WPF BitmapSource through an HBITMAP handle.
            var ptrDataImage = dataImageResized.GetHbitmap();

            // add image
            var dataImageControl = new Image
            {
                Source = Imaging.CreateBitmapSourceFromHBitmap(
                    ptrDataImage, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions())
            };
            Canvas.SetTop(dataImageControl, TimeSpectrumImageTop);
            Canvas.SetLeft(dataImageControl, TimeSpectrumImageLeft);
            children.Add(dataImageControl);
            // The legend receives the log bounds truncated to integers, e.g. 0 and 3 for data from
            // 1 to 1000.
            children.AddRange(GetLegend((int) min, (int) max));

            dataImage.Dispose();
            dataImageResized.Dispose();
            pen.Dispose();
        }

        return children;
    }

    /// <summary>
    /// Builds a 5 by 155 color bar whose row 155 − k gets the color of value 8k, so blue at the
    /// bottom rises to (255, 0, 212) for k = 154 at the top, and adds a rotated LOG10 label.
    /// </summary>
    private static IEnumerable<UIElement> GetLegend(int minValue, int maxValue)
    {
        var children = new List<UIElement>();

        // add y-axis legend

        // create legend Image
        var g = 8;
        var legendImage = new Bitmap(LegendWidth, LegendHeight);
        using (var legendGraphics = Graphics.FromImage(legendImage))
        {
            // Each pass draws a rectangle outline ending one row higher, so its bottom edge sets
            // one new row; the top and left edges are overwritten by later passes, and k = 0 lands
            // on row 155, outside the bitmap.
            for (var k = minValue; k < LegendHeight; k++)
            {
                var pen = new Pen(ValueToColor(k * g), 0);
                legendGraphics.DrawRectangle(pen, 0, 0, LegendWidth, LegendHeight - k);
            }
        }

        // resize dataImage to correct dimensions
        var legendImageResized = new Bitmap(LegendWidth, LegendHeight);
        using (var newDataImage = Graphics.FromImage(legendImageResized))
            newDataImage.DrawImage(legendImage, 0, 0, LegendWidth, LegendHeight);
        var ptr = legendImageResized.GetHbitmap();

        // add legend Image
        var legendImageControl = new Image
        {
            Source = Imaging.CreateBitmapSourceFromHBitmap(
                ptr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions())
        };
        Canvas.SetTop(legendImageControl, LegendTop);
        Canvas.SetRight(legendImageControl, LegendValuesRight);
        children.Add(legendImageControl);

        // add LOG10 textblock
        children.Add(GetTextRight("LOG10", 7, 93, true));

        return children;
    }

    /// <summary>
    /// Splits 0 to 1275 into five 255-wide bands, each moving one RGB channel linearly; every
    /// channel stays within 0 to 255 for any input. Examples: 0 gives (0, 0, 255), 255 gives (0,
    /// 255, 255), 510 gives (0, 255, 0), 765 gives (255, 255, 0), 1020 gives (255, 0, 0), 1275
    /// gives (255, 0, 255), and values above 1275 give red.
    /// </summary>
    private static Color ValueToColor(int value)
    {
        if (value <= MinValue)
        {
            return Color.FromArgb(0, 0, 255);
        }

        if (value <= ValueRange1)
        {
            return Color.FromArgb(0, value, 255);
        }

        if (value <= ValueRange2) // blue-green
        {
            return Color.FromArgb(0, 255, 255 - value + 255);
        }

        if (value <= ValueRange3) // green-yellow
        {
            return Color.FromArgb(value - ValueRange2, 255, 0);
        }

        if (value <= ValueRange4) // yellow-orange
        {
            return Color.FromArgb(255, ValueRange3 - value + 255, 0);
        }

        if (value <= MaxValue) // orange-red
        {
            return Color.FromArgb(255, 0, value - ValueRange4);
        }

        return Color.FromArgb(255, 0, 0); // red
    }

    /// <summary>
    /// Fixed labels 30 units apart from bottom 20 to 170, not computed from the periodogram.
    /// </summary>
    private static List<TextBlock> GetYAxisScale()
    {
        return
        [
            GetText("0", YScaleTextLeft, YScaleText1Bottom),
            GetText("0.2", YScaleTextLeft, YScaleText2Bottom),
            GetText("0.4", YScaleTextLeft, YScaleText3Bottom),
            GetText("0.6", YScaleTextLeft, YScaleText4Bottom),
            GetText("0.8", YScaleTextLeft, YScaleText5Bottom),
            GetText("1.0", YScaleTextLeft, YScaleText6Bottom)
        ];
    }

    private static TextBlock GetYAxisText() => GetText("Frequency (Hz)", YAxisTextLeft, YAxisTextBottom, true);

    private static TextBlock GetXAxisText() => GetText("Time (hh:mm:ss)", XAxisTextLeft, XAxisTextBottom);

    private static TextBlock GetTitleText() => GetText("Time frequency - Images", TitleTextLeft, TitleTextBottom);

    /// <summary>
    /// Positions the text by its left and bottom edges on a Canvas; with rotate set, the shared
    /// 270-degree LayoutTransform makes it read bottom to top.
    /// </summary>
    private static TextBlock GetText(string text, int left, int bottom, bool rotate = false)
    {
        TextBlock textBlock = new()
        {
            Text = text,
            Foreground = new SolidColorBrush(Colors.Black),
            FontSize = 10,
            LayoutTransform = rotate ? Rotator : null
        };
        Canvas.SetLeft(textBlock, left);
        Canvas.SetBottom(textBlock, bottom);
        return textBlock;
    }

    /// <summary>
    /// Same as GetText but anchored by the right edge, for elements placed against the canvas's
    /// right side.
    /// </summary>
    private static TextBlock GetTextRight(string text, int right, int bottom, bool rotate = false)
    {
        TextBlock textBlock = new()
        {
            Text = text,
            Foreground = new SolidColorBrush(Colors.Black),
            FontSize = 10,
            LayoutTransform = rotate ? Rotator : null
        };
        Canvas.SetRight(textBlock, right);
        Canvas.SetBottom(textBlock, bottom);
        return textBlock;
    }

    /// <summary>
    /// Shared by all rotated labels; it is read only inside methods, so its place after them in the
    /// class does not affect initialization.
    /// </summary>
    private static readonly RotateTransform Rotator = new(270);
}
