/*
 * Application states with fixed values 0 to 4, so numeric casts stay stable.
 */
namespace Jalmetor.NovaScope.ViewModel.StateMachine
{
    public enum EState
    {
        HwDetection = 0,
        HwUpdating = 1,
        Idle = 2,
        Live = 3,
        Review = 4,
    }
}
