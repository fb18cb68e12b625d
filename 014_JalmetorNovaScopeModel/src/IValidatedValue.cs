using System.ComponentModel;

namespace Jalmetor.NovaScope.Model
{
  /// <summary>
  /// Internal contract for a value that raises property-change events and reports its validity.
  /// </summary>
  internal interface IValidatedValue : INotifyPropertyChanged
  {
    bool IsValid { get; }
  }
}
