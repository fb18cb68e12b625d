/*
 * Three scroll modes; Hide comes first and so is the enum's default value.
 */
namespace Jalmetor.NovaScope.ViewModel.Graph
{
    public enum EScrollType
    {
        Hide,
        Auto,
        Visible
    }
}
