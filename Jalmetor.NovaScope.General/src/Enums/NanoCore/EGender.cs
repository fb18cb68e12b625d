/*
 * Gender stored in one byte, with 0 used when unknown.
 */
namespace Jalmetor.NovaScope.General.Enums.NanoCore;

/// <summary>
/// Gender.
/// </summary>
public enum EGender : byte
{
    Unknown = 0,
    Male = 1,
    Female = 2,
}
