namespace Jalmetor.NovaScope.HardwareInterface.AnalogIO
{
    using System;

    /// <summary>
    /// Interface representing an analog signal.
    /// </summary>
    public interface IAnalogSignal : IHwSignal
    {
        /// <summary>
        /// Gets user scaling.
        /// </summary>
        Scaling UserScaling { get; }

        /// <summary>
        /// Sets the input gain and offset in volts.
        /// </summary>
        /// <param name="gain">Gain value.</param>
        /// <param name="offsetVolts">Offset value in Volts.</param>
        void SetCalibrationScalingVolts(double gain, double offsetVolts);

        /// <summary>
        /// Request that the calibration data stored inside the signal are stored in the HCU.
        /// </summary>
        void StoreCalibrationData();

        /// <summary>
        /// Request the calibration data stored inside the signal are retrieved to the HCU.
        /// </summary>
        void RequestCalibrationData();

        /// <summary>
        /// Sets the date and time when the calibration data are last received from the HCU.
        /// </summary>
        /// <param name="dateTime">DateTime when the calibration data are last received from the HCU.</param>
        void SetCalibrationDataReceivedTime(DateTime dateTime);
    }
}
