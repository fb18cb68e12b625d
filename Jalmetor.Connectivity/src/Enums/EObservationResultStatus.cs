/*
 * Distinguishes a final result status from a correction status.
 */
namespace Jalmetor.Connectivity.Enums;

public enum EObservationResultStatus
{
    FinalResult,
    Correction
}
