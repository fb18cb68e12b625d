/*
 * Quality levels from Off to Excellent, matching EPhysiocalQuality value for value, 0 to 9.
 */
namespace Jalmetor.NovaScope.General.Enums.Nibpm;

public enum NibpmPhysiocalQuality : int
{
    Off = 0,
    Uncertain = 1,
    VeryInadequate = 2,
    Inadequate = 3,
    Adequate = 4,
    Sufficient = 5,
    Useful = 6,
    Good = 7,
    Great = 8,
    Excellent = 9,
}
