namespace Jalmetor.NovaScope.General.Enums.NanoCore;

/// <summary>
/// Main mode enum.
///
/// @Note Keep in sync with Nanocore Main Modes
/// </summary>
public enum EMainMode : byte
{
    /// <summary>
    /// Numbers are sparse and differ from NibpmDeviceMode. Idle is 1 here and 2 there, so a direct
    /// cast gives the wrong mode.
    /// </summary>
    StartingUp = 0,
    Idle = 1,
    Measure = 3,
    Service = 4,
    BootLoader = 7,
    Error = 15
}
