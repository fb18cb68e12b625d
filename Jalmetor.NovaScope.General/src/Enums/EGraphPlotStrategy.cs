namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// Defines the available horizontal ploting strategies that should be used when
    /// configuring a GraphControl instance.
    /// </summary>
    /// <remarks>
    /// <para>All ploting strategies work with an horizontal window of data
    /// plus configurations.In live plotting, the window moves the older
    /// datapoints out of the window and add newly
    /// arriving data(the plot slides).</para>
    /// <para>Scroll: In this mode, the time span represents the exact viewing time
    /// span. The newest datapoint
    /// is always displayed at the most right side of the control. When a datapoint ages
    /// past the configured time span, it leaves
    /// the window on the left. Therefore, the data view is constantly scrolling.</para>
    /// <para>Roll: In this mode, the time span represents the minimum deserved viewing
    /// time span.The view can contain more values if defined, provided by the configured block size.
    /// The horizontal positions of datapoints inside the viewport do not change: new data is always 
    /// being displayed at the right end of the viewport.
    /// When a datapoint ages past the configured time span, it leaves
    /// the window on the left, there is more space at the right side of the viewport,
    /// then new data can be rendered.</para>
    /// <para>Fit: The displayed data is exactly the data that is stored in the internal data
    /// list. The horizontal extension of the data view depends on the
    /// horizontal screen space that is avilable for rendering and number of datapoints.</para>
    /// <para>When a playback operation has reached its end, it restores Scroll mode.</para>
    /// </remarks>
    public enum EGraphPlotStrategy
    {
        /// <summary>
        /// The window is forwarding the graph to the left by one data point with each incoming value.
        /// The latest data gets plotted at the very right hand edge.
        /// </summary>
        Scroll = 0,

        /// <summary>
        /// The data is plotted continuously from left to right until the right hand edge
        /// of the plotting rectangle is reached. Then the window restarts at fixed
        /// increments(roll).
        /// </summary>
        Roll = 1,

        /// <summary>
        /// The entire dataset gets plotted. The horizontal distance is depending on the
        /// overall data length.
        /// </summary>
        Fit = 2,

        /// <summary>
        /// maximum size horizontal scrolling, never
        /// show buffered data.
        /// Once the size is reached the strategy falls 
        /// back to Scroll.
        /// </summary>
        Grow = 3
    }
}
