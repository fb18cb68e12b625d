namespace Jalmetor.Connectivity.Interfaces;

/// <summary>
/// Marker for the settings a HIS integration is given; each integration checks for its own settings type.
/// </summary>
public interface IHisSettings
{
}
