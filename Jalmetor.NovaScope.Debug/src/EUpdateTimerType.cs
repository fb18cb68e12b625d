/*
 * Lists the four timer kinds stored in DebugCodeEnable.TimerType, which defaults to Thread.
 */
namespace Jalmetor.NovaScope.Debug
{
    public enum EUpdateTimerType
    {
        Thread,
        DispatcherTimer,
        SystemTimer,
        RenderingEvent,
    }
}
