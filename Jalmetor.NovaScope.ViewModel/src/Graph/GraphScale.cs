using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Helpers;
using System.Windows.Media;
using Jalmetor.NovaScope.General;

namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// GraphScale abstract class.
/// </summary>
public abstract class GraphScale : GraphLayerData
{
    /// <summary>
    /// Minimum number of ticks.
    /// </summary>
    private const int MinimumNrTicks = 2;

    /// <summary>
    /// Maximum number of ticks.
    /// </summary>
    private const int MaximumNrTicks = 5;

    /// <summary>
    /// Default for every scale; GraphScaleX overrides the family with Arial.
    /// </summary>
    private const string DefaultFontFamily = "Segoe UI Regular";

    protected GraphScale(GraphData graphData) : base(graphData, true, Colors.White)
    {
        FontFamily = DefaultFontFamily;
        PixelRange = new GraphRange();
        UnitRange = new GraphRange();
        TotalUnitRange = new GraphRange();
        // The initial unit range is always among the allowed ranges. It is the copy held by
        // UnitRange, since the setter copies the value.
        AddUnitRange(UnitRange);
    }

    /// <summary>
    /// Gets the screen settings.
    /// <value>Reference to the screen settings object</value>
    /// </summary>
    public Screen Screen => GraphData.Screen;

    /// <summary>
    /// Gets or sets the name of the fontFamily.
    /// </summary>
    public string FontFamily { get; set; }

    /// <summary>
    /// Gets or sets the size of the font.
    /// </summary>
    public float FontSize { get; set; }

    /// <summary>
    /// Gets or sets the screen with the boundaries for the scale.
    /// </summary>
    public GraphRange PixelRange { get; protected set; }

    /// <summary>
    /// Gets or sets the world boundaries for the scale.
    /// </summary>
    public GraphRange UnitRange
    {
        get => unitRange;

        set
        {
            // The value is copied, so later changes to the caller's range do not reach this scale.
            unitRange = new GraphRange(value);
            OnPropertyChanged("UnitRange");
        }
    }

    /// <summary>
    /// Gets the total world boundaries for the scale.
    /// </summary>
    public GraphRange TotalUnitRange { get; internal set; }

    /// <summary>
    /// Gets a read-only copy of the allowed unit ranges.
    /// </summary>
    public ReadOnlyCollection<GraphRange> AllowedUnitRanges =>
        new(allowedUnitRanges.OrderBy(graphRange => graphRange.Min).ThenBy(graphRange => graphRange.Max).ToList());

    /// <summary>
    /// Gets a copy of the tick values.
    /// </summary>
    public ReadOnlyCollection<double> TickValues
    {
        get
        {
            ReadOnlyCollection<double> readOnlyCollection;
            
            // A bounded wait; on timeout an empty list is returned and an error logged, so callers
            // must cope with zero ticks.
            if (System.Threading.Monitor.TryEnter(tickValuesLock, FactorySettings.LockTimeout))
            {
                try
                {
                    readOnlyCollection = new ReadOnlyCollection<double>(new List<double>(tickValues));
                }
                finally
                {
                    System.Threading.Monitor.Exit(tickValuesLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "{0}: TickValues_get failed to obtain lock!",
                    nameof(GraphScale));
                return new ReadOnlyCollection<double>(new List<double>());
            }

            return readOnlyCollection;
        }
    }

    /// <summary>
    /// Called after MemberwiseClone so the clone gets its own ranges and tick list instead of
    /// sharing them with this instance.
    /// </summary>
    protected void DeepCopy(GraphScale clone)
    {
        clone.FontFamily = FontFamily;
        clone.FontSize = FontSize;
        clone.PixelRange = new GraphRange(PixelRange);
        clone.UnitRange = new GraphRange(UnitRange);
        clone.allowedUnitRanges = new List<GraphRange>();
        foreach (var graphRange in allowedUnitRanges)
        {
            clone.allowedUnitRanges.Add(new GraphRange(graphRange));
        }

        // TickValues already takes the lock and copies, so the clone is filled without holding the
        // lock.
        var cloneTickValuesCopy = TickValues;
        var tickCount = cloneTickValuesCopy.Count;
        clone.tickValues = new List<double>(tickCount);
        // SetCount sizes the list so the span can be written directly; the span must not outlive
        // any later resize of the list.
        System.Runtime.InteropServices.CollectionsMarshal.SetCount(clone.tickValues, tickCount);
        var tickValueSpan = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(clone.tickValues);
        var tickValueIndex = 0;
        foreach (var cloneTickValue in cloneTickValuesCopy)
        {
            tickValueSpan[tickValueIndex] = cloneTickValue;
            tickValueIndex++;
        }
    }

    /// <summary>
    /// Converts pixels to units.
    /// </summary>
    /// <param name="pixels">The pixels.</param>
    /// <returns>The screen time.</returns>
    public double PixelsToUnits(int pixels)
    {
        // Linear map from pixels to units. With pixels 0..100 and units 0..10, pixel 50 gives 5. A
        // zero pixel range divides by zero.
        return UnitRange.Min + ((pixels - PixelRange.Min) * UnitRange.Range / PixelRange.Range);
    }

    /// <summary>
    /// Convert a time to it position to the ceiling integer position.
    /// </summary>
    /// <param name="screenTime">Screen time.</param>
    /// <returns>The position in pixels.</returns>
    public int UnitsToPixelsCeiling(double screenTime)
    {
        return (int)Math.Ceiling(UnitsToPixels(screenTime));
    }

    /// <summary>
    /// Convert a time to it position to the floor integer position.
    /// </summary>
    /// <param name="screenTime">Screen time.</param>
    /// <returns>The position in pixels.</returns>
    public int UnitsToPixelsFloor(double screenTime)
    {
        return (int)Math.Floor(UnitsToPixels(screenTime));
    }

    /// <summary>
    /// Convert a time to it position in pixels.
    /// </summary>
    /// <param name="screenTime">Screen time.</param>
    /// <returns>The position in pixels.</returns>
    public abstract double UnitsToPixels(double screenTime);

    /// <summary>
    /// Sets pixel range.
    /// </summary>
    /// <param name="pixelsRange">The pixels range.</param>
    public abstract void SetPixelRange(GraphRange pixelsRange);

    /// <summary>
    /// Adds an unit range.
    /// </summary>
    /// <param name="graphRange">The graph range.</param>
    public void AddUnitRange(GraphRange graphRange)
    {
        // Duplicates are not added; Contains uses GraphRange equality.
        if (!allowedUnitRanges.Contains(graphRange))
        {
            allowedUnitRanges.Add(graphRange);
        }
    }

    /// <summary>
    /// Removes an unit range.
    /// </summary>
    /// <param name="graphRange">The graph range.</param>
    public void RemoveUnitRange(GraphRange graphRange)
    {
        allowedUnitRanges.Remove(graphRange);
    }

    /// <summary>
    /// Calculate ticks.
    /// </summary>
    /// <param name="graphScaleFactor">Graph scale factor to control the zoom.</param>
    public virtual void CalcTicks(double graphScaleFactor = 1.0)
    {
        double tickDelta = 1.0;

        // Tick count is clamped to 2..5. A factor of 1.0 gives 1 + 5 = 6, which is clamped to 5.
        int numberTicks = Math.Max(MinimumNrTicks,
            Math.Min(MaximumNrTicks, 1 + (int)(graphScaleFactor * MaximumNrTicks)));
        var approxTickDist = UnitRange.Range / numberTicks;
        // Rounds the rough spacing to a 1, 2, 5 or 10 step of its decade. A range of 100 over 5
        // ticks gives a spacing of 20, pow10 = 10, tickSpace = 2, delta = 20.
        var pow = Math.Floor(Math.Log10(approxTickDist));
        var pow10 = Math.Pow(10, pow);

        // Ticks do not get crowded near 10**pow
        var tickSpace = (int)(approxTickDist / pow10 + 0.5);

        if (tickSpace > 5)
        {
            tickSpace = 10;
        }
        else if (tickSpace > 2)
        {
            tickSpace = 5;
        }
        else if (tickSpace > 1)
        {
            tickSpace = 2;
        }

        tickDelta = tickSpace * pow10;
        // A zero or NaN range gives a non-positive or NaN delta, and the tick values are then left
        // unchanged.
        if (tickDelta > 0)
        {
            // Ticks are aligned to TotalUnitRange.Min, not zero, so they stay fixed while the
            // visible window scrolls.
            double start = TotalUnitRange.Min + (Math.Ceiling((UnitRange.Min - TotalUnitRange.Min) / tickDelta) * tickDelta);
            var delta = 0.0;
            var values = new List<double>();

            // Counts up to UnitRange.Range from start, so the last tick can fall past
            // UnitRange.Max by up to one delta.
            while (delta <= UnitRange.Range)
            {
                values.Add(start + delta);
                delta += tickDelta;
            }

            SetTickValues(values);
        }
    }

    protected void SetTickValues(IEnumerable<double> tickValues)
    {
        // On timeout the old ticks are kept and only an error is logged.
        if (System.Threading.Monitor.TryEnter(tickValuesLock, FactorySettings.LockTimeout))
        {
            try
            {
                this.tickValues.Clear();
                foreach (var tickValue in tickValues)
                {
                    this.tickValues.Add(tickValue);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(tickValuesLock);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "{0}: SetTickValues() failed to obtain lock!",
                nameof(GraphScale));
        }
    }

    private GraphRange unitRange;

    private readonly object tickValuesLock = new();
    private List<GraphRange> allowedUnitRanges = new();
    private List<double> tickValues = new();
}
