/*
 * Ways a file transfer can handle a file; None is the default.
 */
namespace Jalmetor.NovaScope.ViewModel.Views
{
    public enum EFileTransferAction
    {
        None,
        Move,
        Copy,
        CopyAnonymously
    }
}
