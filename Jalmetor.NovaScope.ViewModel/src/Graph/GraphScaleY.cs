using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.General;

namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// GraphScaleY class.
/// </summary>
public sealed class GraphScaleY : GraphScale
{
    /// <summary>
    /// Number of extra pixels to preserve in the upper part of the graph.
    /// </summary>
    private const int NumPixelsToPreserve = 10;

    public GraphScaleY(GraphData graphData, GraphRange range) : base(graphData)
    {
        DockingPosition = EScaleYDockingPosition.Left;
        // The range is checked for null after the base constructor has already run.
        UnitRange = range ?? throw new ArgumentNullException("range");
        EcgScaling = range.EcgScaling;
        // No signals exist yet, so this computes the generic ticks.
        CalcTicks();
    }

    /// <summary>
    /// The initializer value 20 is always overwritten in the constructor by range.EcgScaling.
    /// </summary>
    public double EcgScaling { get; } = 20;

    /// <summary>
    /// Gets a value indicating whether active, one active signals.
    /// </summary>
    public bool Active => ActiveSignals.Count > 0;

    /// <summary>
    /// Gets the signals.
    /// <value>Reference to the signals</value>
    /// </summary>
    public ReadOnlyCollection<GraphSignal> Signals
    {
        get
        {
            ReadOnlyCollection<GraphSignal> readOnlyCollection;
            if (System.Threading.Monitor.TryEnter(signalsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    // The wrapper holds a snapshot of the list, so later changes to the signals
                    // do not show through it after the lock is released.
                    readOnlyCollection = new ReadOnlyCollection<GraphSignal>(signals.ToList());
                }
                finally
                {
                    System.Threading.Monitor.Exit(signalsLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "{0}: Signals_get failed to obtain lock!",
                    nameof(GraphScaleY));
                return new ReadOnlyCollection<GraphSignal>(new List<GraphSignal>());
            }

            return readOnlyCollection;
        }
    }

    /// <summary>
    /// Gets the signals that are active.
    /// </summary>
    /// <value>Reference to the signals</value>
    public ReadOnlyCollection<GraphSignal> ActiveSignals
    {
        get
        {
            ReadOnlyCollection<GraphSignal> readOnlyCollection;
            if (System.Threading.Monitor.TryEnter(signalsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    readOnlyCollection =
                        new ReadOnlyCollection<GraphSignal>(signals.Where(graphSignal => graphSignal.Active)
                            .ToList());
                }
                finally
                {
                    System.Threading.Monitor.Exit(signalsLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "{0}: ActiveSignals_get failed to obtain lock!",
                    nameof(GraphScaleY));
                return new ReadOnlyCollection<GraphSignal>(new List<GraphSignal>());
            }

            return readOnlyCollection;
        }
    }

    /// <summary>
    /// Gets or sets the docking position of the YScale.
    /// </summary>
    public EScaleYDockingPosition DockingPosition { get; set; }

    /// <summary>
    /// Gets a value indicating whether it have any ECG signal.
    /// </summary>
    public bool HasEcgSignal => numberOfEcgSignals > 0;

    /// <summary>
    /// Gets a value indicating whether it have any active ECG signal.
    /// </summary>
    public bool HasActiveEcgSignal => ActiveSignals.FirstOrDefault(s => s.ViewSignal.IsEcgSignal) != null;

    /// <summary>
    /// Convert a value to a position in pixels.
    /// </summary>
    /// <param name="screenTime">Screen time.</param>
    /// <returns>The position in pixels.</returns>
    /// <remarks>When an ECG signal has been added no top margin is preserved.</remarks>
    public override double UnitsToPixels(double screenTime)
    {
        // With any ECG signal present, the full pixel height is used. Otherwise 10 pixels are left
        // free at the top.
        double topMarginPixels = numberOfEcgSignals > 0 ? 0 : NumPixelsToPreserve;
        return PixelRange.Min + ((screenTime - UnitRange.Min) * (PixelRange.Range - topMarginPixels) / UnitRange.Range);
    }

    /// <inheritdoc />
    public override void SetPixelRange(GraphRange pixelsRange)
    {
        if (!PixelRange.Equals(pixelsRange))
        {
            PixelRange = pixelsRange;
            CalcTicks();
        }
    }

    /// <inheritdoc />
    public override void CalcTicks(double graphScaleFactor = 1.0)
    {
        // Monitor is reentrant, so the calls from AddSignal and RemoveSignal, which already hold
        // the lock, succeed.
        if (System.Threading.Monitor.TryEnter(signalsLock, FactorySettings.LockTimeout))
        {
            try
            {
                if (numberOfEcgSignals > 0)
                {
                    CalcEcgTicks();
                }
                else
                {
                    // The zoom factor is ignored; the Y scale always uses 1.0.
                    base.CalcTicks(1.0);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(signalsLock);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "{0}: CalcTicks() failed to obtain lock!", nameof(GraphScaleY));
        }
    }

    internal void AddSignal(GraphSignal graphSignal)
    {
        if (System.Threading.Monitor.TryEnter(signalsLock, FactorySettings.LockTimeout))
        {
            try
            {
                if (!signals.Contains(graphSignal))
                {
                    signals.Add(graphSignal);
                    // Ticks are recomputed only on the switch from zero to one ECG signal, when
                    // the tick mode changes.
                    if (graphSignal.ViewSignal.IsEcgSignal)
                    {
                        numberOfEcgSignals++;
                        if (numberOfEcgSignals == 1)
                        {
                            CalcTicks();
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(signalsLock);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "{0}: AddSignal() failed to obtain lock!", nameof(GraphScaleY));
        }

        // The notifications are raised even if the lock timed out or the signal was already
        // present.
        OnPropertyChanged("ShortName");
        OnPropertyChanged("Active");
        OnPropertyChanged("Signals");
        OnPropertyChanged("ActiveSignals");
    }

    internal void RemoveSignal(GraphSignal graphSignal)
    {
        if (System.Threading.Monitor.TryEnter(signalsLock, FactorySettings.LockTimeout))
        {
            try
            {
                if (signals.Contains(graphSignal))
                {
                    signals.Remove(graphSignal);
                    if (graphSignal.ViewSignal.IsEcgSignal)
                    {
                        // Going back to zero ECG signals restores the generic ticks.
                        numberOfEcgSignals--;
                        if (numberOfEcgSignals == 0)
                        {
                            CalcTicks();
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(signalsLock);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "{0}: AddSignal() failed to obtain lock!", nameof(GraphScaleY));
        }

        OnPropertyChanged("ShortName");
        OnPropertyChanged("Active");
        OnPropertyChanged("Signals");
        OnPropertyChanged("ActiveSignals");
    }

    private void CalcEcgTicks()
    {
        // ECG - The ticks should follow the screen size
        var pixelsRange = PixelRange.Range;
        // Without a pixel height the unit range and ticks are left unchanged.
        if (pixelsRange == 0)
        {
            return; // We do not know the screen size yet
        }

        // ECG - screen height in millimeters.
        var screenHeight = pixelsRange / Screen.PixelsPerMmY;
        // A spacing of 10 mm on screen in units. With the default EcgScaling of 20, this gives
        // 0.5.
        var tickInterval = 10 / EcgScaling;

        // ECG - Half of the screen height
        var halfScreenHeight = screenHeight / EcgScaling / 2;

        UnitRange.Min = -1 * halfScreenHeight;
        UnitRange.Max = 1 * halfScreenHeight;
        // Rounded outward to whole units, so ticks span −2..2 in that example even though the
        // range is ±1.25.
        halfScreenHeight = (int)Math.Ceiling(halfScreenHeight);
        int start = (int)Math.Floor(-1 * halfScreenHeight);
        int end = (int)Math.Ceiling(1 * halfScreenHeight);

        // ECG - Unit range in mV
        var values = new List<double>();
        // 0 and 1 are always present, even if 1 lies outside the range; −1 is added only if the
        // range reaches it.
        values.Add(0);
        values.Add(1);
        if (start <= -1)
        {
            values.Add(-1);
        }

        var tickValue = (double)(start);

        while (tickValue <= end)
        {
            // Contains uses exact double equality, so an accumulated step that misses an integer
            // by rounding is added as a near-duplicate.
            if (!values.Contains(tickValue))
            {
                values.Add(tickValue);
            }

            tickValue += tickInterval;
        }

        SetTickValues(values);
    }

    private int numberOfEcgSignals;

    private readonly List<GraphSignal> signals = new();

    private readonly object signalsLock = new();
}
