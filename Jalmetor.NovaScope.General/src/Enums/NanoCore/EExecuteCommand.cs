namespace Jalmetor.NovaScope.General.Enums.NanoCore;

/// <summary>
/// State Command enum.
///
/// @Note Keep in sync with NanoCore Executive EXEC_Command_t
/// @Note Keep in sync with NanoCore Physiocal EXEC_Command_t
/// </summary>
public enum EExecuteCommand : byte
{
    // Input commands
    Start = 1,
    /// <summary>
    /// Numbers must equal the firmware command values. Pause is 8 and Resume is 7, the reverse of
    /// EModeRequest, so casting one enum straight to the other swaps them.
    /// </summary>
    Stop = 2,
    EnterServiceMode = 3,
    ExitServiceMode = 4,
    EnterBootloader = 5,
    ClearFirstError = 6,
    ResumeMeasurement = 7,
    PauseMeasurement = 8,
    StartRecording = 9,
    StopRecording = 10,
}
