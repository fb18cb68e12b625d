namespace Jalmetor.NovaScope.General.Enums.NanoCore;

/// <summary>
/// Physioc Enum.
///
/// @Note Keep in sync with Physiocal PHYS_State_t
/// </summary>
public enum EPhysiocalState : int
{
    /// <summary>
    /// Numbers must match the firmware state. They share order and values with NibpmPhysiocalState
    /// 0 to 3.
    /// </summary>
    Off = 0,
    Idle = 1,
    Scanning = 2,
    Adjusting = 3,
}
