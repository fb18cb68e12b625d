using System.ComponentModel;

namespace Jalmetor.NovaScope.General
{
  /// <summary>
  /// Contract for a value that raises property-change events and reports its validity.
  /// </summary>
  public interface IValidatedValue : INotifyPropertyChanged
  {
    bool IsValid { get; }
  }
}
