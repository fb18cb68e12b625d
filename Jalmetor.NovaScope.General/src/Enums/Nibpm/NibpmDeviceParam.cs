namespace Jalmetor.NovaScope.General.Enums.Nibpm;

/// <summary>
/// Novascope electronically NanoCore parameter.
/// </summary>
public enum NibpmDeviceParam : int
{
    /// <summary> Missing pressures samples since last beat. </summary>
    MissedPressureSamples = 0,
    /// <summary> NanoCore active device. (Depending on monitor) </summary>
    ActiveDevice = 1,
    /// <summary> NanoCore timestamp offset in milliseconds most significant bits</summary>
    NanoCoreTimestampOffsetMSB = 2,
    /// <summary> NanoCore timestamp offset in milliseconds least significant bits</summary>
    NanoCoreTimestampOffsetLSB = 3,
}
