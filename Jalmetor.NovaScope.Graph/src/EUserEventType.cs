namespace Jalmetor.NovaScope.Graph
{
    /// <summary>
    /// DO NOT MOVE UP OR DOWN AS THIS IS BASED ON EVENT NUMBER
    /// </summary>
    public enum EUserEventType
    {
        KeyDown = 0,
        KeyUp,
        MouseDown,
        MouseUp,
        MouseWheel,
        MouseDoubleClick,
        MouseMove
    }
}
