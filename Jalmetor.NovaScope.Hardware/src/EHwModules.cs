/*
 * Combinable module flags; All is -1, so every bit is set.
 */
namespace Jalmetor.NovaScope.Hardware;

[Flags]
public enum EHwModules
{
    None = 0,
    Ecg = 0x01,
    Resp = 0x02,
    SpO2 = 0x04,
    ArmCuff = 0x08,
    AnalogIo = 0x10,
    All = -1
}
