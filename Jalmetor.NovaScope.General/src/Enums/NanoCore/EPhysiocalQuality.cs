namespace Jalmetor.NovaScope.General.Enums.NanoCore;

/// <summary>
/// Physiocal Quality Enum.
///
/// @Note Keep in sync with Executive EXEC_Command_t
/// </summary>
public enum EPhysiocalQuality : int
{
    /// <summary>
    /// Values rise with quality, so ordered comparisons are meaningful. Off (0) carries no quality
    /// reading.
    /// </summary>
    Off = 0,
    Uncertain = 1,
    VeryInadequate = 2,
    Inadequate = 3,
    Adequate = 4,
    Sufficient = 5,
    Useful = 6,
    Good   = 7,
    Great   = 8,
    Excellent = 9,
}
