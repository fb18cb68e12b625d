/*
 * Declares UpdateDebugUiHandler, a delegate that takes no arguments and returns nothing.
 */
namespace Jalmetor.NovaScope.Debug
{
    public delegate void UpdateDebugUiHandler();
}
