namespace Jalmetor.NovaScope.General.Enums.Nibpm;

/// <summary>
/// NanoCore Hydrostatic Column Unit status.
/// </summary>
public enum NibpmHcuStatus : int
{
    /// <summary> Hydrostatic Column Unit is busy being zeroed. </summary>
    Zeroing     = -2,
    /// <summary> Hydrostatic Column Unit is in an unknown state. </summary>
    Unknown     = -1,
    /// <summary> Hydrostatic Column Unit is not connected. </summary>
    NotConnected= 0,
    /// <summary> Hydrostatic Column Unit is not properly zeroed. </summary>
    NotZeroed   = 1,
    /// <summary> Hydrostatic Column Unit is well zeroed. </summary>
    Zeroed      = 2,
    /// <summary> Hydrostatic Column Unit is reinitialized and expected to be zeroed. </summary>
    ZeroedUncertain = 3,
    /// <summary> Zeroing of the Hydrostatic Column Unit has failed. </summary>
    Failed      = 100,
}
