/*
 * Five ways a graph zoom can be computed; PixelRange is the default value.
 */
namespace Jalmetor.NovaScope.ViewModel.Graph
{
    public enum EZoomStrategy
    {
        PixelRange,
        Factor,
        TraceSpeed,
        ViewAll,
        Region
    }
}
