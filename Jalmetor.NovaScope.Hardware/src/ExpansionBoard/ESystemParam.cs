/*
 * Identifiers of system parameters, numbered from zero in declaration order.
 */
namespace Jalmetor.NovaScope.Hardware.ExpansionBoard;

public enum ESystemParam
{
    WatchdogTimeoutMs = 0,
    LongWatchdogIntervalMs = 1,
    PowerDownTimeoutMs = 2,
    StackBufferInBytes = 3,
    SpeakerVolumePerc = 4,
    MeasurementStatus = 5
}
