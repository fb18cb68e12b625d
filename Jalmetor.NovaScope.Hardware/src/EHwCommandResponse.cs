/*
 * Outcome codes for a hardware command, with Unknown as the zero default.
 */
namespace Jalmetor.NovaScope.Hardware;

public enum EHwCommandResponse
{
    Unknown = 0,
    Busy = 1,
    Success = 2,
    Failed = 3,
    Error = 4
}
