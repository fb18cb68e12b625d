namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum defines measurement tabpages which provides
    /// a tab page identification for the measurement settings
    /// configurations.
    /// </summary>
    /// <remarks>
    /// Those tab pages which provide a value are just for
    /// storing the last selected biewport, they could not
    /// be open directly.
    /// </remarks>
    public enum EMeasurementSettingsTabPage
    {
        /// <summary>
        /// Undefined state.
        /// </summary>
        None = 0,

        /// <summary>
        /// Waveform graphs
        /// </summary>
        WaveformGraphs,

        /// <summary>
        /// Trend graphs
        /// </summary>
        TrendGraphs,

        /// <summary>
        /// Numerical values
        /// </summary>
        NumericalValues,

        /// <summary>
        /// Signal settings
        /// </summary>
        SignalSettings,

        /// <summary>
        /// Marker definitions
        /// </summary>
        MarkerDefinitions,

        /// <summary>
        /// Av- delay settings
        /// </summary>
        AvDelaySettings,

        /// <summary>
        /// Crt  settings
        /// </summary>
        CrtSettings,

        /// <summary>
        /// Tn Maneuver settings
        /// </summary>
        ManeuverSettings
    }
}
