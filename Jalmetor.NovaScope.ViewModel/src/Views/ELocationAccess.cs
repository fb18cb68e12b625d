/*
 * Bit flags for permitted locations that can be ORed together; AllowAll works out to 1011, so it
 * does not include AllowLocalPDF (0100).
 */
namespace Jalmetor.NovaScope.ViewModel.Views
{
    [System.Flags]
    public enum ELocationAccess
    {
        None = 0,       // 0
        AllowLocal = 1,       // 0001
        AllowRemote = 2,       // 0010
        AllowLocalPDF = 4,     // 0100
        AllowNetwork = 8,     // 1000
        AllowRemoteAndLocal = AllowLocal | AllowRemote, // 0011
        AllowRemoteAndNetwork = AllowRemote | AllowNetwork, // 1010
        AllowAll = AllowRemoteAndLocal | AllowRemoteAndNetwork, // 1011
    }
}
