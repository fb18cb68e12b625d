/*
 * Byte-valued ECG transmission frequency choices; the values are not contiguous.
 */
namespace Jalmetor.NovaScope.Hardware.Ecg;

internal enum EEcgTransmissionFrequency : byte
{
    Freq50Hz = 48, //0
    Freq100Hz = 49, //1
    Freq150Hz = 50, //2
    Freq300Hz = 55 //7
}
