/*
 * Five state-transition kinds; None comes first and is the default.
 */
using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.ViewModel.StateMachine
{
    public enum EStateTransition
    {
        None,
        Prepare,
        StopLive,
        Load,
        ExitReview
    }
}
