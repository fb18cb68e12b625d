/*
 * Lists the possible heart-rate sources, with None as the default.
 */
namespace Jalmetor.NovaScope.Model.Algorithms
{
  public enum EHeartRateSource
  {
    None,
    SpO2,
    AP,
    Ecg
  }
}
