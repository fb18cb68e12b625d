namespace Jalmetor.NovaScope.Hardware.ExpansionBoard;

/// <summary>
/// Error ids of the expansion board status.
/// </summary>
internal enum EExpansionBoardError : byte
{
    SoftwareChecksum = 1
}
