/*
 * Arm cuff measuring modes, each with a fixed numeric code.
 */
namespace Jalmetor.NovaScope.Hardware.ArmCuff;

public enum EMeasuringMode
{
    MeasuringModeAdult = 24, //0x18,
    MeasuringModeNeonatal = 25 //0x19
}
