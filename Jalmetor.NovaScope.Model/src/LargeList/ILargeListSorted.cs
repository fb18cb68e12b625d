using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Jalmetor.NovaScope.Model.LargeList
{
  /// <summary>
  /// Kept sorted so that FindSourceIndex can use binary search; returnHighest picks which of
  /// several equal values wins.
  /// </summary>
  public interface ILargeListSorted : ILargeList
  {
    ReadOnlyCollection<int> GetViewIndexes { get; }

    void SetViewBySize(object startValue, object endValue, int numberOfPixels, bool resetView);
    /// <summary>
    /// Inserts the a new sourceIndex for the new double value. Usefull for breaks in algorithms, this is because if
    /// the values are double and the same a new place in the list is made.
    /// </summary>
    int InsertSourceValue(double value);
    /// <summary>
    /// Finds the source indexes using binary search. During the binary search soms values might be equal. If returnHighest is true
    /// the highest sourceIndex of the equal values at the source index is returned. If returnHighest is false the smallest index is returned. 
    /// </summary>
    int FindSourceIndex(object sourceValue, bool returnHighest = true);
    int FindViewIndex(object value);
    /// <summary>
    /// Takes values, whereas CropOnIndexes from ILargeList takes source indexes.
    /// </summary>
    void Crop(object minValue, object maxValue);
    /// <summary>
    /// Gets the SOURCE value at the specified source index
    /// </summary>
    double GetSourceValue(int sourceIndex); 

    IEnumerable<object> GetSourceValuesAt(double startXValue, double endXValue);
  }
}
