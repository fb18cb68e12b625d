namespace Jalmetor.NovaScope.HardwareInterface
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;

    /// <summary>
    /// Interface representing a hardware signal.
    /// </summary>
    public interface IHwSignal
    {
        /// <summary>
        /// Gets type of the signal.
        /// </summary>
        ESignalType SignalType { get; }

        /// <summary>
        /// Gets type of blood pressure represented by the signal.
        /// </summary>
        EBloodPressureLevel BloodPressureType { get; }

        /// <summary>
        /// Gets signal identifier.
        /// </summary>
        ESignalIdentifier SignalIdentifier { get; }

        /// <summary>
        /// Gets name of the signal.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets physical unit as a string (e.g. mmHg, l/min).
        /// </summary>
        string Units { get; }

        /// <summary>
        /// Gets the minimum value in E.
        /// </summary>
        double MinValue { get; }

        /// <summary>
        /// Gets the maximum value in E.
        /// </summary>
        double MaxValue { get; }

        /// <summary>
        /// Gets the resolution of the DAC output in bit.
        /// </summary>
        int Resolution { get; }

        /// <summary>
        /// Gets short name not more that 4 character.
        /// </summary>
        string ShortName { get; }

        /// <summary>
        /// Gets signal scaling.
        /// </summary>
        Scaling SignalScaling { get; }

        /// <summary>
        /// Gets sample rate in Hz.
        /// </summary>
        int SampleRate { get; }

        /// <summary>
        /// Pop all signal data from the list.
        /// </summary>
        /// <returns>List of signal data.</returns>
        Collection<Point> PopAllSignalData();

        /// <summary>
        /// Clear the signal data list.
        /// </summary>
        void ClearSignalData();

        /// <summary>
        /// Adds values to the end of signal data list.
        /// </summary>
        /// <param name="newData">Values to add.</param>
        void PushScaledSignalData(Point newData);

        /// <summary>
        /// Adds raw values to the end of the buffer.
        /// </summary>
        /// <param name="absoluteTime">TIme in the instrument time-format.</param>
        /// <param name="yValue">Raw value</param>
        void PushUnscaledSignalData(double absoluteTime, int yValue);

        /// <summary>
        /// Adds values to the end of the buffer.
        /// </summary>
        /// <param name="absoluteTime">TIme in the instrument time-format.</param>
        /// <param name="yValue">Value</param>
        void PushScaledSignalData(double absoluteTime, double yValue);
    }
}
