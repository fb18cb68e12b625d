/*
 * Enumerates four listener states, two settled and two transitional.
 */
namespace Jalmetor.Connectivity.Enums;

public enum EHisListenerState
{
    Stopped,
    Starting,
    Started,
    Stopping
}
