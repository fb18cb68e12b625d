/*
 * Keeps the X window fitted to the whole recording, from its start to the latest value, and copies
 * that window into the visible time range. The strategy reports AlwaysRedrawAll as true, while
 * RedrawAll is raised only on the first pass that finds data.
 */
namespace Jalmetor.NovaScope.ViewModel.Graph
{
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Settings.Helpers;

    /// <summary>
    /// Plot strategy that shows all signals fitted on one screen.
    /// </summary>
    internal class GraphStrategyFit : GraphStrategy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphStrategyFit"/> class.
        /// </summary>
        /// <param name="graphScaleX">Graph scale X.</param>
        public GraphStrategyFit(GraphScaleX graphScaleX)
            : base(graphScaleX, EGraphPlotStrategy.Fit)
        {
            this.AlwaysRedrawAll = true;
        }

        /// <summary>
        /// Calculates the view range.
        /// </summary>
        protected override void CalcViewRange()
        {
            // Nothing is fitted until a start time and a current value exist, both above zero;
            // until then only the visible range copy below runs.
            if (this.ScaleX.TotalUnitRange.Min > 0 && this.ScaleX.ValueNow > 0)
            {
                // PreviousScaleX is the snapshot taken when the visible range last changed, so a
                // new ValueNow since then triggers a refit check.
                if (!this.Initialized || PreviousScaleX.ValueNow != this.ScaleX.ValueNow)
                {
                    // Only a collapsed window (Min equal to Max) is set to the recording start
                    // through ValueNow; a non-empty window from zooming or panning is kept.
                    if (ScaleX.UnitRange.Min == ScaleX.UnitRange.Max)
                    {
                        if (ScaleX.UnitRange.Min != ScaleX.TotalUnitRange.Min
                            || ScaleX.UnitRange.Max != ScaleX.ValueNow)
                        {
                            this.ScaleX.UnitRange.Min = this.ScaleX.TotalUnitRange.Min;
                            this.ScaleX.UnitRange.Max = this.ScaleX.ValueNow;
                            this.ScaleX.CalcTicks(1.0);
                        }
                    }

                    if (!this.Initialized)
                    {
                        this.Initialized = true;
                        this.RedrawAll = true;
                    }
                }
            }

            if (this.ScaleX.VisibleTimeRange.Min != this.ScaleX.UnitRange.Min
                || this.ScaleX.VisibleTimeRange.Max != this.ScaleX.UnitRange.Max)
            {
                // Snapshot first, so PreviousScaleX keeps the window as it was before this change.
                this.PreviousScaleX = this.ScaleX.Clone();
                this.ScaleX.VisibleTimeRange.Min = this.ScaleX.UnitRange.Min;
                this.ScaleX.VisibleTimeRange.Max = this.ScaleX.UnitRange.Max;
            }
        }
    }
}
