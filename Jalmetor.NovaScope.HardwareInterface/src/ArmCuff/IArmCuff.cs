namespace Jalmetor.NovaScope.HardwareInterface.ArmCuff
{
    using System;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;

    /// <summary>
    /// Interface representing an arm cuff object.
    /// </summary>
    public interface IArmCuff
    {
        /// <summary>
        /// Gets status of the device.
        /// </summary>
        IHwStatusList StatusList { get; }

        /// <summary>
        /// Gets a value indicating whether the device is online and active.
        /// </summary>
        bool IsAvailable { get; }

        /// <summary>
        /// Gets a value indicating whether the arm cuff connector is connected to hardware.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets a value indicating whether the arm cuff connector has an error.
        /// </summary>
        /// <remarks>
        /// Useful for disabling buttons controlling the arm cuff.
        /// </remarks>
        bool InError { get; }

        /// <summary>
        /// Gets a value indicating whether the arm cuff connector has a measurement running.
        /// </summary>
        bool IsMeasuring { get; }

        /// <summary>
        /// Gets last arm cuff measurement.
        /// </summary>
        ArmCuffPressure? LastMeasurement { get; }

        /// <summary>
        /// Gets result of air leakage check.
        /// </summary>
        int AirLeakage { get; }

        /// <summary>
        /// Gets the check air leakage process state.
        /// </summary>
        EProcessState CheckAirLeakageState { get; }

        /// <summary>
        /// Gets pressure measured in the cuff [mmHg].
        /// </summary>
        int CuffPressure { get; }

        /// <summary>
        /// Gets the time since the last arm cuff measurement.
        /// </summary>
        TimeSpan TimeSinceLastMeasurement { get; }

        /// <summary>
        /// Connect with the instrument.
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnect with the instrument.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Request arm blood pressure measurement.
        /// </summary>
        /// <param name="startPressure">Define the start pressure for the measurement.</param>
        void RequestArmMeasurement(EArmCuffStartPressure startPressure);

        /// <summary>
        /// Request calibration measurement.
        /// </summary>
        void RequestOnlyPressureMeasurement();

        /// <summary>
        /// Abort current arm measurement.
        /// </summary>
        void Abort();

        /// <summary>
        /// Request check air leakage.
        /// </summary>
        void CheckAirLeakage();

        /// <summary>
        /// Request calibration.
        /// </summary>
        void CheckCalibration();

        /// <summary>
        /// Supply a steady pressure using the backend algorithm.
        /// </summary>
        /// <param name="pressure">Pressure to supply on the pump in mmHg.</param>
        /// <param name="time">Time to maintain pressure.</param>
        void SupplySteadyPressure(int pressure, int time);

        /// <summary>
        /// Handles the arm cuff measurement events.
        /// </summary>
        event EventHandler<EventArgs<ArmCuffPressure>> MeasurementFinished;
    }
}
