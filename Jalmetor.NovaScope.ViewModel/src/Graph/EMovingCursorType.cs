/*
 * Three moving-cursor kinds for graphs; None, the first value, is the default.
 */
namespace Jalmetor.NovaScope.ViewModel.Graph
{
    public enum EMovingCursorType
    {
        None,
        Line,
        Gap
    }
}
