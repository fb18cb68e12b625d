namespace Jalmetor.NovaScope.HardwareInterface
{
    using System;
    using Jalmetor.NovaScope.General.Enums;

    /// <summary>
    /// Interface representing a hardware status which holds an collection of hardware status flags.
    /// </summary>
    public interface IHwStatus : IHwObject
    {
        /// <summary>
        /// Gets device which owns this status object.
        /// </summary>
        IHwDeviceFunctionality? Origin { get; }

        /// <summary>
        /// Gets hardware device communication state.
        /// </summary>
        EHwCommunicationStatus CommunicationStatus { get; }

        /// <summary>
        /// Gets a value indicating whether the device is busy handling some things.
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// Gets a value indicating whether hardware device has an error.
        /// </summary>
        bool HasError { get; }

        /// <summary>
        /// Gets a value indicating whether hardware device has a warning.
        /// </summary>
        bool HasWarning { get; }

        /// <summary>
        /// Gets the absolute time when the status was gathered.
        /// The absolute time is equal to the amount of <see cref="Helpers.SignalTime.TimeSinceStartMeasure"/>.
        /// </summary>
        double AbsoluteTime { get; }

        /// <summary>
        /// Gets system time when the status was gathered.
        /// This is a DateTime representation of the <see cref="HardwareInterface.IHwStatus.AbsoluteTime"/>.
        /// </summary>
        DateTime ActiveSystemTime { get; }

        /// <summary>
        /// Gets current warning code.
        /// </summary>
        /// <value>The value is equal to 0 when no warning is issued.</value>
        int CurrentWarningId { get; }

        /// <summary>
        /// Gets the last raised error code.
        /// </summary>
        /// <value>The value is equal to 0 when no error is issued.</value>
        int LastErrorId { get; }

        /// <summary>
        /// Loading data from raw data.
        /// </summary>
        /// <param name="data">raw data</param>
        /// <returns>last index which has been read</returns>
        int LoadBytes(byte[] data);
    }
}
