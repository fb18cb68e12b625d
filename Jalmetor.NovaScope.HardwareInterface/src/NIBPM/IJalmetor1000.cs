namespace Jalmetor.NovaScope.HardwareInterface.NIBPM
{
    using Jalmetor.NovaScope.General.Enums;

    /// <summary>
    /// test interface of the jalmetor
    /// </summary>
    public interface IJalmetor1000
    {
        /// <summary>
        /// Gets or sets the test pressure setting of the Square wave test mode in mmHg.
        /// </summary>
        int TestSquarePressureMmHg { get; set; }

        /// <summary>
        /// Gets or sets the test frequency setting of the Square wave test mode in Hz.
        /// </summary>
        double TestSquareFrequencyHz { get; set; }

        /// <summary>
        /// Gets or sets the test pressure setting of the test mode in mmHg.
        /// </summary>
        int TestSteadyPressureMmHg { get; set; }

        /// <summary>
        /// Switches the instrument to the Ready mode.
        /// </summary>
        void SetReadyMode();

        /// <summary>
        /// Switches the instrument into the SquareWave mode for the specified cuff.
        /// </summary>
        /// <param name="cuff">Cuff for which the instrument mode will be set.</param>
        /// <param name="frequency">The internal generated frequency in Hz.</param>
        /// <param name="pressure">The amplitude of the internal generated signal in mmHg.</param>
        void SetSquareWaveMode(ECuff cuff, double frequency, int pressure);

        /// <summary>
        /// Forces the pressure in the cuff and controls the pressure.
        /// Pressure remains constant implemented as PID system.
        /// </summary>
        /// <param name="cuff">The cuff for which the instrument mode will be set.</param>
        /// <param name="pressure">The pressure to maintain.</param>
        void SetSteadyPressureMode(ECuff cuff, int pressure);
    }
}
