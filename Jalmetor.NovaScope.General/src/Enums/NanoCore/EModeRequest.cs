namespace Jalmetor.NovaScope.General.Enums.NanoCore;

/// <summary>
/// Mode Request enum.
///
/// @Note Keep in sync with Nanocore ExecMode Commands
/// </summary>
public enum EModeRequest : byte
{
    /// <summary>
    /// Numbers must equal the firmware request values. Pause is 7 and Resume is 8, the reverse of
    /// EExecuteCommand.
    /// </summary>
    StartMeasurement = 1,
    StopMeasurement = 2,
    EnterService = 3,
    ExitService = 4,
    EnterBootloader = 5,
    ClearFirstError = 6,
    PauseMeasurement = 7,
    ResumeMeasurement = 8,
    StartRecording = 9,
    StopRecording = 10,
}
