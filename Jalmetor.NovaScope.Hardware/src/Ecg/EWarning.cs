/*
 * ECG warning codes; MissingElectrodes lies far outside the other small values.
 */
namespace Jalmetor.NovaScope.Hardware.Ecg;

internal enum EWarning
{
    NormalOperation = 0,
    NormalOperationPacemaker = 1,
    Initializing = 4,
    SearchingForElectrodes = 5,
    SimulatedOutput = 8,
    SelfTestError = 10,
    MissingElectrodes = 0x201
}
