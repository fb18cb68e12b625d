/*
 * Pages the X window forward one whole screen width at a time, so its edges stay at
 * TotalUnitRange.Min plus whole multiples of ScreenSizeUnits. The visible range is the last screen
 * width of data, clipped at the recording start, and trails inside the paged window.
 */
namespace Jalmetor.NovaScope.ViewModel.Graph
{
    using System;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Settings.Helpers;

    /// <summary>
    /// Plot strategy that rolls to the left as time advances.
    /// </summary>
    internal class GraphStrategyRoll : GraphStrategy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphStrategyRoll"/> class.
        /// </summary>
        /// <param name="graphScaleX">Graph scale X.</param>
        public GraphStrategyRoll(GraphScaleX graphScaleX)
            : base(graphScaleX, EGraphPlotStrategy.Roll)
        {
        }

        /// <summary>
        /// Calculates the view range.
        /// </summary>
        protected override void CalcViewRange()
        {
            // Not initialized?
            if (!Initialized)
            {
                Initialize();
            }
            else
            {
                // A loop, so a jump of several screens since the last call is caught up in one
                // pass; PreviousScaleX ends as the page before the final one. No full redraw is
                // requested here.
                while (ScaleX.ValueNow > ScaleX.UnitRange.Max)
                {
                    PreviousScaleX = ScaleX.Clone();
                    ScaleX.UnitRange.Shift(ScreenSizeUnits);
                    ScaleX.CalcTicks(1.0);
                }
            }

            // Max stops the visible start from going before the recording start during the first
            // screen.
            ScaleX.VisibleTimeRange.Min = Math.Max(ScaleX.TotalUnitRange.Min, ScaleX.ValueNow - ScreenSizeUnits);
            ScaleX.VisibleTimeRange.Max = ScaleX.ValueNow;
        }

        private void Initialize()
        {
            if (ScaleX.TotalUnitRange.Min > 0)
            {
                ScaleX.UnitRange = new GraphRange(ScaleX.TotalUnitRange.Min, ScaleX.TotalUnitRange.Min + ScreenSizeUnits);

                // Example with start 100, screen 10 and ValueNow 135: [100,110] is shifted three
                // times to [130,140].
                while (ScaleX.ValueNow > ScaleX.UnitRange.Max)
                {
                    ScaleX.UnitRange.Shift(ScreenSizeUnits);
                }
                ScaleX.CalcTicks(1.0);
                PreviousScaleX = ScaleX.Clone();

                // When data exists before this page, the snapshot is moved back one page, here to
                // [120,130], so it stands for the preceding screen.
                if (ScaleX.TotalUnitRange.Range > ScaleX.UnitRange.Range)
                {
                    PreviousScaleX.UnitRange.Shift(-ScreenSizeUnits);
                    PreviousScaleX.CalcTicks(1.0);
                }

                RedrawAll = true;
                Initialized = true;
            }
        }
    }
}
