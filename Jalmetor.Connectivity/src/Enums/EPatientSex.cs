/*
 * Patient sex values; WorkItem maps any unrecognized code to Other.
 */
namespace Jalmetor.Connectivity.Enums;

public enum EPatientSex
{
    Other,
    Male,
    Female
}
