/*
 * Hardware availability states, from Unknown (zero) up to Ready.
 */
namespace Jalmetor.NovaScope.Hardware;

public enum EHwState
{
    Unknown = 0,
    NotPresent = 1,
    NotConnected = 2,
    Initializing = 3,
    Ready = 4
}
