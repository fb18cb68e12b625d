using System.Windows.Media;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// GraphScaleX class.
/// </summary>
public sealed class GraphScaleX : GraphScale
{
    public GraphScaleX(GraphData graphData) : base(graphData)
    {
        FontFamily = "Arial";
        FontSize = 8;
        // PlotStrategy is set before InitializePlotStrategy so the null check in
        // UpdatePlotStrategy sees a strategy; the scroll strategy is then replaced with grow or
        // roll.
        VisibleTimeRange = new GraphRange();
        PlotStrategy = new GraphStrategyScroll(this);
        InitializePlotStrategy();
    }

    public EMovingCursorType DefaultMovingCursorType { get; set; } = EMovingCursorType.Gap;

    /// <summary>
    /// Gets or sets the half of the visible time range.
    /// </summary>
    /// <value>The time range.</value>
    public GraphRange VisibleTimeRange { get; internal set; }

    /// <summary>
    /// Gets the time instant. This is the latest value received.
    /// </summary>
    /// <value>The value now.</value>
    public double ValueNow { get; private set; }

    /// <summary>
    /// Gets the value middle.
    /// </summary>
    /// <value>The value middle.</value>
    public double ValueMiddle => UnitRange.Middle;

    /// <summary>
    /// Gets the plot strategy.
    /// </summary>
    public GraphStrategy PlotStrategy { get; private set; }

    public EMovingCursorType MovingCursorType { get; private set; }

    /// <summary>
    /// Initializes the plot strategy.
    /// </summary>
    public void InitializePlotStrategy()
    {
        // Trend signals grow; all others roll.
        if (GraphData.SignalType == ESignalType.Trend)
        {
            UpdatePlotStrategy(EGraphPlotStrategy.Grow);
        }
        else
        {
            UpdatePlotStrategy(EGraphPlotStrategy.Roll);
        }
    }

    /// <summary>
    /// Updates the plot strategy.
    /// </summary>
    /// <param name="plotStrategy">The plot strategy.</param>
    public void UpdatePlotStrategy(EGraphPlotStrategy plotStrategy)
    {
        // The strategy object is recreated only on a real change; the cursor type, grid visibility
        // and dirty marking below run on every call.
        if (PlotStrategy == null || PlotStrategy.Strategy != plotStrategy)
        {
            switch (plotStrategy)
            {
                case EGraphPlotStrategy.Scroll:
                    PlotStrategy = new GraphStrategyScroll(this);
                    break;
                case EGraphPlotStrategy.Roll:
                    PlotStrategy = new GraphStrategyRoll(this);
                    break;
                case EGraphPlotStrategy.Fit:
                    PlotStrategy = new GraphStrategyFit(this);
                    break;
                case EGraphPlotStrategy.Grow:
                    PlotStrategy = new GraphStrategyGrow(this);
                    break;
                // An unknown value keeps the current strategy, yet the cursor and grid settings
                // below still follow the requested value.
                default:
                    break;
            }
        }

        // Only roll uses the configurable default cursor; every other strategy uses a gap.
        MovingCursorType =
            plotStrategy != EGraphPlotStrategy.Roll ? EMovingCursorType.Gap : DefaultMovingCursorType;
        
        // GridX may not exist yet while the scale is being built.
        if (GraphData.GridX != null)
        {
            GraphData.GridX.Show = plotStrategy != EGraphPlotStrategy.Scroll;
        }

        GraphData.MarkAllDirty();
    }

    /// <summary>
    /// Updates this instance.
    /// </summary>
    /// <param name="totalTimeMin">The total time minimum.</param>
    /// <param name="totalTimeMax">The total time maximum.</param>
    /// <param name="valueNow">The value now</param>
    public void UpdateTime(double totalTimeMin, double totalTimeMax, double valueNow)
    {
        TotalUnitRange.Min = totalTimeMin;
        TotalUnitRange.Max = totalTimeMax;
        ValueNow = valueNow;
        // The strategy reads the new total range and ValueNow, so those must be set first.
        PlotStrategy?.UpdateUnitRange();
        if (PlotStrategy?.RedrawAll == true)
        {
            GraphData.MarkAllDirty();
        }
    }

    /// <summary>
    /// Limits the visible screen time to the total time range.
    /// </summary>
    public void LimitScreenTime()
    {
        // Shifts the window, keeping its width. If the window is wider than the total range, the
        // second shift wins and Min ends up below TotalUnitRange.Min.
        if (UnitRange.Min < TotalUnitRange.Min)
        {
            UnitRange.Shift(TotalUnitRange.Min - UnitRange.Min);
        }

        if (UnitRange.Max > TotalUnitRange.Max)
        {
            UnitRange.Shift(TotalUnitRange.Max - UnitRange.Max);
        }
    }

    /// <summary>
    /// Create a deep copy.
    /// </summary>
    /// <returns>The deep cloned copy.</returns>
    public GraphScaleX Clone()
    {
        // MemberwiseClone shares reference members such as PlotStrategy with the original;
        // DeepCopy replaces only the ranges and tick values.
        var tmp = (GraphScaleX)MemberwiseClone();
        DeepCopy(tmp);
        return tmp;
    }

    /// <inheritdoc />
    public override double UnitsToPixels(double screenTime)
    {
        // Pixels grow with time. A zero unit range divides by zero.
        return PixelRange.Min + ((screenTime - UnitRange.Min) * PixelRange.Range / UnitRange.Range);
    }

    /// <inheritdoc />
    public override void SetPixelRange(GraphRange pixelsRange)
    {
        // A strategy setup runs only when the pixel range really changes.
        if (!PixelRange.Equals(pixelsRange))
        {
            PixelRange = pixelsRange;
            PlotStrategy?.SetupHorizontalRange();
        }
    }
}
