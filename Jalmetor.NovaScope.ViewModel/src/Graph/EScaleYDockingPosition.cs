/*
 * Side on which a graph's Y scale docks; Left is the default value.
 */
namespace Jalmetor.NovaScope.ViewModel.Graph
{
    public enum EScaleYDockingPosition
    {
        Left,
        Right
    }
}
