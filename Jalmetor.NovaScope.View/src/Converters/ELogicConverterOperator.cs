/*
 * Names three ways to combine boolean inputs: And, Or and Xor.
 */
namespace Jalmetor.NovaScope.View.Converters
{
  public enum ELogicConverterOperator
  {
    And,
    Or,
    Xor
  }
}
