/*
 * Print range choices; Unknown is zero, so it is the default value.
 */
namespace Jalmetor.NovaScope.View.Print
{
  public enum EPrintRange
  {
    Unknown = 0,
    All,
    CurrentScreen,
    AllAvailableRegions,
    SelectedRegion
  }
}
