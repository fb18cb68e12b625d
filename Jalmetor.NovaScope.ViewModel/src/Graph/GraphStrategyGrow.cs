/*
 * Widens the X window in steps while its start stays fixed at the recording start, so earlier data
 * never leaves the screen. The visible range always runs from the window start to the latest
 * value. The first pass that finds data sizes the window in a loop, and later calls grow it by at
 * most one step.
 */
namespace Jalmetor.NovaScope.ViewModel.Graph
{
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Settings.Helpers;

    /// <summary>
    /// Plot strategy that grows as time progresses, using the graph screen size parameter.
    /// </summary>
    internal class GraphStrategyGrow : GraphStrategy
    {
        /// <summary>
        /// About 1.333, so each growth step makes the window a third wider.
        /// </summary>
        private const double GrowFactor = 0.33333333333333331 + 1.0;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphStrategyGrow"/> class.
        /// </summary>
        /// <param name="graphScaleX">Graph scale X.</param>
        public GraphStrategyGrow(GraphScaleX graphScaleX)
            : base(graphScaleX, EGraphPlotStrategy.Grow)
        {
        }

        /// <summary>
        /// Calculates the <see cref="GraphStrategyGrow"/> graph range.
        /// </summary>
        protected override void CalcViewRange()
        {
            if (!this.Initialized)
            {
                Initialize();
            }
            else
            {
                // Only one growth step per call; each step recalculates ticks and asks for a full
                // redraw.
                if (ScaleX.ValueNow > ScaleX.UnitRange.Max)
                {
                    ScaleX.UnitRange.Max = ScaleX.UnitRange.Min + ScaleX.UnitRange.Range * GrowFactor;
                    ScaleX.CalcTicks(1.0);
                    PreviousScaleX = ScaleX.Clone();
                    RedrawAll = true;
                }
            }

            ScaleX.VisibleTimeRange.Min = ScaleX.UnitRange.Min;
            ScaleX.VisibleTimeRange.Max = ScaleX.ValueNow;
        }

        private void Initialize()
        {
            // Without a start time Initialized stays false, and setup is tried again on the next
            // call.
            if (ScaleX.TotalUnitRange.Min > 0)
            {
                ScaleX.UnitRange = new GraphRange(ScaleX.TotalUnitRange.Min, ScaleX.TotalUnitRange.Min + ScreenSizeUnits);

                // Example with ScreenSizeUnits 15 and start 100: the window [100,115] grows for
                // ValueNow 135 to end at 120, then 126.67, then 135.56, where the loop stops.
                while (ScaleX.ValueNow > ScaleX.UnitRange.Max)
                {
                    // A zero-width window falls back to the screen size, so each pass still widens
                    // it.
                    double range = ScaleX.UnitRange.Range > 0
                        ? ScaleX.UnitRange.Range * GrowFactor
                        : ScreenSizeUnits * GrowFactor;

                    ScaleX.UnitRange = new GraphRange(
                        ScaleX.UnitRange.Min,
                        ScaleX.UnitRange.Min + range);
                }

                ScaleX.CalcTicks(1.0);
                PreviousScaleX = ScaleX.Clone();
                RedrawAll = true;
                Initialized = true;
            }
        }
    }
}
