/*
 * Transfer direction between local and remote, with None as the default value.
 */
namespace Jalmetor.NovaScope.ViewModel.Views
{
    public enum EFileTransferDirection
    {
        None,
        LocalToRemote,
        RemoteToLocal
    }
}
