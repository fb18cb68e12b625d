/*
 * Kinds of data: signal, algorithm output or device status, with Unknown as the default.
 */
namespace Jalmetor.NovaScope.Model
{
  public enum EDataType
  {
    Unknown,
    Signal,
    Algorithm,
    DeviceStatus
  }
}
