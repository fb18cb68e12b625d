/*
 * Names the two plot axes, with explicit values 0 for X and 1 for Y.
 */
namespace Jalmetor.NovaScope.Model
{
  public enum EAxis
  {
    AxisX = 0,
    AxisY = 1
  }
}
