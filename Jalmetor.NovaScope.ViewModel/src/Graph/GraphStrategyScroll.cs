/*
 * Keeps the X window one screen wide and, once the latest value passes its right edge, moves the
 * window so its right edge sits on that value. The window moves only by the overshoot, so it
 * slides along with the data. The visible range is the last screen width of data, clipped at the
 * recording start.
 */
namespace Jalmetor.NovaScope.ViewModel.Graph
{
    using System;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Settings.Helpers;

    /// <summary>
    /// Plot strategy that scrolls as time progresses.
    /// </summary>
    internal class GraphStrategyScroll : GraphStrategy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphStrategyScroll"/> class.
        /// </summary>
        /// <param name="graphScaleX">Graph scale X.</param>
        public GraphStrategyScroll(GraphScaleX graphScaleX)
            : base(graphScaleX, EGraphPlotStrategy.Scroll)
        {
        }

        /// <summary>
        /// Calculates the graph range.
        /// </summary>
        protected override void CalcViewRange()
        {
            if (!Initialized)
            {
                Initialize();
            }
            else
            {
                // Example with screen 10: the window [100,110] and ValueNow 113 become [103,113].
                if (ScaleX.ValueNow > ScaleX.UnitRange.Max)
                {
                    PreviousScaleX = this.ScaleX.Clone();
                    this.ScaleX.UnitRange.Min = this.ScaleX.ValueNow - this.ScreenSizeUnits;
                    this.ScaleX.UnitRange.Max = this.ScaleX.ValueNow;
                    this.ScaleX.CalcTicks(1.0);
                }
            }

            // Max stops the visible start from going before the recording start during the first
            // screen.
            ScaleX.VisibleTimeRange.Min = Math.Max(ScaleX.TotalUnitRange.Min, ScaleX.ValueNow - ScreenSizeUnits);
            ScaleX.VisibleTimeRange.Max = ScaleX.ValueNow;
        }

        private void Initialize()
        {
            // Without a start time Initialized stays false, so setup runs again on the next call.
            if (ScaleX.TotalUnitRange.Min > 0)
            {
                var graphRangeMin = ScaleX.TotalUnitRange.Min;
                var graphRangeMax = ScaleX.TotalUnitRange.Min + ScreenSizeUnits;

                // If data already runs past the first screen, setup starts at the newest screen
                // instead; start 100, screen 10 and ValueNow 135 give [125,135].
                if (ScaleX.ValueNow > graphRangeMax)
                {
                    graphRangeMin = ScaleX.ValueNow - ScreenSizeUnits;
                    graphRangeMax = ScaleX.ValueNow;
                }

                ScaleX.UnitRange = new GraphRange(graphRangeMin, graphRangeMax);
                ScaleX.CalcTicks(1.0);

                // PreviousScaleX gets a new GraphRange copied from the new window and moved back
                // one screen, so it stands for the screen before this one.
                PreviousScaleX.UnitRange = new GraphRange(ScaleX.UnitRange.Min, ScaleX.UnitRange.Max);
                PreviousScaleX.UnitRange.Shift(-ScreenSizeUnits);
                PreviousScaleX.CalcTicks(1.0);

                RedrawAll = true;
                Initialized = true;
            }
        }
    }
}
