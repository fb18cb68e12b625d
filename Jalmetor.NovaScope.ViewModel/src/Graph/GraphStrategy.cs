namespace Jalmetor.NovaScope.ViewModel.Graph
{
    using System;
    using Jalmetor.NovaScope.Debug;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Model;
    using Jalmetor.NovaScope.Settings.Helpers;

    /// <summary>
    /// Graph plot strategy.
    /// </summary>
    public abstract class GraphStrategy
    {
        /// <summary>
        /// Per-instance identifier from ObjectIdMap; it is set here and used nowhere else in this
        /// class.
        /// </summary>
        private readonly string id;

        private HorizontalRange horizontalRange;

        private double screenSizeSeconds;

        private double traceSpeed;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphStrategy"/> class.
        /// </summary>
        /// <param name="graphScaleX">Graph scale X.</param>
        /// <param name="strategy">Graph plot strategy.</param>
        protected GraphStrategy(GraphScaleX graphScaleX, EGraphPlotStrategy strategy)
        {
            this.id = ObjectIdMap.GetId(this);
            this.ScaleX = graphScaleX;
            this.AlwaysRedrawAll = false;
            this.Initialized = false;
            this.Strategy = strategy;
            this.PreviousScaleX = this.ScaleX.Clone();
            // Starts from the default trace speed of 25 mm/s, so ScreenSizeUnits is valid before
            // the user sets a speed or a screen time.
            this.SetTraceSpeed(HorizontalRange.Default.Value);
        }

        /// <summary>
        /// Gets the graph plot strategy.
        /// </summary>
        public EGraphPlotStrategy Strategy { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="GraphStrategy" /> needs a full redraw.
        /// </summary>
        public bool RedrawAll { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this strategy always sets <see cref="RedrawAll" />.
        /// </summary>
        public bool AlwaysRedrawAll { get; protected set; }

        /// <summary>
        /// Gets the graph scale X changed status.
        /// </summary>
        public GraphScaleX PreviousScaleX { get; protected set; }

        /// <summary>
        /// Gets the trace speed in millimeters/second.
        /// </summary>
        protected internal double TraceSpeed => this.traceSpeed > 0 ? this.traceSpeed : 25d;

        /// <summary>
        /// Gets the screen size in time.
        /// </summary>
        protected internal double ScreenSizeSeconds => this.screenSizeSeconds > 0 ? this.screenSizeSeconds : 15d;

        /// <summary>
        /// Gets the type of horizontal range configuration.
        /// </summary>
        protected internal EHorRangeConfigType HorizontalRangeConfigType => this.horizontalRange.Type;

        /// <summary>
        /// Gets the screen size in <see cref="RelativeTime"/>.
        /// </summary>
        protected double ScreenSizeUnits { get; private set; }

        /// <summary>
        /// Gets the graph scale X.
        /// </summary>
        protected GraphScaleX ScaleX { get; }

        /// <summary>
        /// Gets or sets a value indicating whether is has been initialized.
        /// </summary>
        protected bool Initialized { get; set; }

        /// <summary>
        /// Updates the unit range.
        /// </summary>
        public void UpdateUnitRange()
        {
            // RedrawAll is reset on every update; the concrete strategy sets it again only when
            // the visible window jumps.
            this.RedrawAll = false;
            CalcViewRange();
        }

        /// <summary>
        /// Sets the trace speed (by the user), should be done before setting the strategy.
        /// </summary>
        /// <param name="traceSpeed">The trace speed in mm/s.</param>
        public void SetTraceSpeed(double traceSpeed)
        {
            // Zero and negative values are ignored and the current configuration stays in place;
            // the same value of the same type does not trigger a recalculation.
            if (traceSpeed > 0)
            {
                if (this.horizontalRange.Type != EHorRangeConfigType.TraceSpeed || this.horizontalRange.Value != traceSpeed)
                {
                    this.horizontalRange = new HorizontalRange(EHorRangeConfigType.TraceSpeed, traceSpeed);

                    SetupHorizontalRange();
                }
            }
        }

        /// <summary>
        /// Sets the screen size in number of seconds (by the user), should be done before setting the strategy.
        /// </summary>
        /// <param name="timeInSeconds">The screen size time in seconds.</param>
        public void SetScreenSizeSeconds(double timeInSeconds)
        {
            if (timeInSeconds > 0)
            {
                if (this.horizontalRange.Type != EHorRangeConfigType.TimeInSeconds || this.horizontalRange.Value != timeInSeconds)
                {
                    this.horizontalRange = new HorizontalRange(EHorRangeConfigType.TimeInSeconds, timeInSeconds);

                    SetupHorizontalRange();
                }
            }
        }

        /// <summary>
        /// Sets the horizontal range.
        /// </summary>
        public void SetupHorizontalRange()
        {
            double xScreenSize = this.ScaleX.PixelRange.Range;
            if (xScreenSize == 0)
            {
                // Fallback width used before layout, while the pixel range is still zero, so the
                // derived values are never infinite.
                xScreenSize = 1263.157894736842;
            }

            switch (this.horizontalRange.Type)
            {
                case EHorRangeConfigType.TraceSpeed:
                    // The field is zeroed before the speed is stored, so the TraceSpeed getter
                    // reads the value just stored and not a stale one.
                    this.screenSizeSeconds = 0;
                    this.traceSpeed = this.horizontalRange.Value;
                    this.screenSizeSeconds = xScreenSize / this.ScaleX.Screen.PixelsPerMmX / this.TraceSpeed;
                    break;
                case EHorRangeConfigType.TimeInSeconds:
                    this.traceSpeed = 0;
                    this.screenSizeSeconds = this.horizontalRange.Value;
                    this.traceSpeed = xScreenSize / this.ScaleX.Screen.PixelsPerMmX / this.ScreenSizeSeconds;
                    break;
                default:
                    throw new InvalidOperationException("unknown horizontal range configuration!");
            }
            this.ScreenSizeUnits = TimeConverter.TimeSpanToRelativeTime(TimeSpan.FromSeconds(this.ScreenSizeSeconds));
            // Clearing Initialized makes the concrete strategy rebuild its unit range on the next
            // update, using the new screen size.
            this.Initialized = false;
        }

        /// <summary>
        /// Clears the internal graph scale X changed indicator.
        /// </summary>
        public void ClearPreviousScaleX()
        {
            this.PreviousScaleX = this.ScaleX.Clone();
        }

        /// <summary>
        /// Calculates the view range.
        /// </summary>
        protected abstract void CalcViewRange();

        /// <summary>
        /// Horizontal range configuration.
        /// </summary>
        internal struct HorizontalRange
        {
            public static readonly HorizontalRange Default = new HorizontalRange(EHorRangeConfigType.TraceSpeed, 25d);

            /// <summary>
            /// Initializes a new instance of the <see cref="HorizontalRange"/> struct.
            /// </summary>
            /// <param name="type">The horizontal range configuration type.</param>
            /// <param name="value">The value.</param>
            public HorizontalRange(EHorRangeConfigType type, double value)
            {
                this.Type = type;
                this.Value = value;
            }

            /// <summary>
            /// Gets the horizontal range configuration type.
            /// </summary>
            public EHorRangeConfigType Type { get; }

            /// <summary>
            /// Gets the value.
            /// </summary>
            public double Value { get; }
        }
    }
}
