/*
 * Connection and measurement lifecycle states of the arm cuff.
 */
namespace Jalmetor.NovaScope.Hardware.ArmCuff;

internal enum EArmCuffState
{
    Disconnected = 0,
    Connecting = 1,
    Idle = 2,
    Measuring = 3,
    Disconnecting = 4
}
