/*
 * Result of a license install: success, no license file found, or install failure.
 */
namespace Jalmetor.NovaScope.Model.License
{
  public enum LicenseInstallResult
  {
    AllOk,
    NoLicenseFileFound,
    LicenseInstallFailed
  }
}
