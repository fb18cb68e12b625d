using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;
using System.Collections.Generic;
using System.Globalization;

namespace Jalmetor.NovaScope.Hardware.ArmCuff;

/// <summary>
/// ArmCuff driver status reporting class. This class contains status information as reported
/// by the driver at the time of measurement.
/// </summary>
public sealed class AdvantageAPlusStatus : HwStatus
{
    /// <summary>
    /// Size is measured by loading a 100-byte zero buffer, so the base layout must fit within 100
    /// bytes.
    /// </summary>
    internal static readonly int Size = new AdvantageAPlusStatus(new byte[100]).ObjectSize;

    /// <summary>
    /// Initializes a new instance of the HW object status
    /// </summary>
    /// <param name="origin">The hardware object creating the status</param>
    /// <param name="absoluteTime">The absolute time stamp to use</param>
    /// <param name="state">The communication status</param>
    /// <param name="errorId">The device error id</param>
    public AdvantageAPlusStatus(IHwDeviceFunctionality origin, double absoluteTime, EHwCommunicationStatus state, int errorId) 
        : base(origin, absoluteTime, false, 0, errorId, state)
    {
    }

    /// <summary>
    /// Initializes a new instance of the HW object status
    /// </summary>
    /// <param name="inputSubset">The byte array containing the data</param>
    public AdvantageAPlusStatus(byte[] inputSubset)
    {
        LoadBytes(inputSubset);
    }

    /// <summary>
    /// Destructor for debugging purposes only
    /// </summary>
    ~AdvantageAPlusStatus()
    {
        Dispose();
    }

    /// <inheritdoc />
    public override byte[] ConvertToDiskValue()
    {
        List<byte> result = new List<byte>();

        // Only the base fields are stored, so LoadBytes must read nothing beyond the base part.
        result.AddRange(base.ConvertToDiskValue());

        return result.ToArray();
    }

    /// <inheritdoc />
    public override IHwStatus DeepCopy()
    {
        // The copy keeps only origin, time, communication state and error id, which is all this
        // status holds.
        return new AdvantageAPlusStatus(Origin, AbsoluteTime, CommunicationStatus, LastErrorId);
    }

    /// <inheritdoc />
    public override int LoadBytes(byte[] data)
    {
        return base.LoadBytes(data);
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return string.Format(CultureInfo.InvariantCulture, "[{0}] State: {1}, LastError: {2}", GetType().Name, CommunicationStatus, LastErrorId);
    }
}
