namespace Jalmetor.NovaScope.General.Enums.NanoCore;

/// <summary>
/// Hydrostatic column unit status.
///
/// @Note Keep in sync with Executive EXEC_Command_t
/// </summary>
public enum EHcuStatus : byte
{
    /// <summary>
    /// Values must match the firmware byte. Zeroing is 4 here but -2 in NibpmHcuStatus, so convert
    /// by name, not by cast.
    /// </summary>
    NotConnected = 0,
    NotZeroed = 1,
    Zeroed = 2,
    Uncertain = 3,
    Zeroing = 4,
    /// <summary>
    /// 100 sits apart from the 0 to 4 range.
    /// </summary>
    Failed = 100,
}
