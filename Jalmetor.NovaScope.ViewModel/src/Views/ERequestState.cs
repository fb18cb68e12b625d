/*
 * States of a request's progress; Unknown comes first and is therefore the default.
 */
namespace Jalmetor.NovaScope.ViewModel.Views
{
    public enum ERequestState
    {
        Unknown,
        Requested,
        InProgress,
        Success,
        Failed,
    }
}
