/*
 * Extends the large-list contract with read access to view values and to source values by index.
 */
using System.Collections.ObjectModel;

namespace Jalmetor.NovaScope.Model.LargeList
{
  public interface ILargeListUnits : ILargeList
  {
    ReadOnlyCollection<double> GetViewValues { get; }

    double GetSourceValue(int index);
  }
}
