namespace Jalmetor.NovaScope.Hardware.ExpansionBoard;

/// <summary>
/// Data byte of a start/stop request; the board acknowledges a power down with the same value.
/// </summary>
internal enum EStartStopRequest : byte
{
    PowerDown = 4
}
