/*
 * Lists four tab-page values, with None first so it is the default value.
 */
namespace Jalmetor.NovaScope.ViewModel
{
    public enum ESwSettingsTabPage
    {
        None,
        CompanyInfo,
        Encryption,
        Maintenance
    }
}
