/*
 * Actions for switching cuffs; None is the zero default.
 */
namespace Jalmetor.NovaScope.Hardware.NIBPM;

internal enum ECuffSwitchingAction
{
    None,
    StartMeasurement,
    StopMeasurement,
    SwitchCuff
}
