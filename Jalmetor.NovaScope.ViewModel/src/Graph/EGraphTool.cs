/*
 * Enumerates graph interaction tools, from several zoom variants to panning, marker, range, cursor
 * and region selection; None is the default.
 */
namespace Jalmetor.NovaScope.ViewModel.Graph
{
    public enum EGraphTool
    {
        None,
        Zoom,
        ZoomRange,
        ZoomOut,
        ZoomIn,
        ZoomFull,
        ZoomTrace,
        Pan,
        SelectMarker,
        SelectRange,
        SetCursor,
        SelectRegion,
        ZoomRegion
    }
}
