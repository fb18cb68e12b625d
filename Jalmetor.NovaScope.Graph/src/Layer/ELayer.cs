namespace Jalmetor.NovaScope.Graph.Layer
{
    /// <summary>
    /// DO NOT MOVE UP OR DOWN AS THIS IS BASED ON LAYER NUMBER
    /// </summary>
    internal enum ELayer
    {
        Background = 0,
        AxisX,
        AxisY,
        GridX,
        GridY,
        Signal,
        Markers,
        RecordingMarkers,
        Cursor,
        RangeSelection,
        Scroll
    }
}
