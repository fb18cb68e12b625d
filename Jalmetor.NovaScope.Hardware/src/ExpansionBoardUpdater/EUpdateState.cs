/*
 * Progress of an expansion board update, starting at NotStarted (zero).
 */
namespace Jalmetor.NovaScope.Hardware.ExpansionBoardUpdater;

public enum EUpdateState
{
    NotStarted = 0,
    Started = 1,
    Successful = 2,
    Failed = 3
}
