using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Jalmetor.NovaScope.Model.LargeList
{
  /// <summary>
  /// List whose X values live in a separate sorted list, so samples may arrive out of X order.
  /// </summary>
  public interface ILargeListRandom : ILargeList
  {
    /// <summary>
    /// Reference to the LargeListSorted X-Axis
    /// </summary>
    ILargeListSorted XAxis { get; }
    ReadOnlyCollection<double> GetXAxisViewData { get; }
    /// <summary>
    /// The last valid index sorted in the X-Axis
    /// </summary>
    int LastValidSourceIndex { get; }

    int AddSourceSample(double xValue, object yValue);
    /// <summary>
    /// Reserves a source slot at sourceIndex without a value.
    /// </summary>
    void InsertSourceSamplePlaceholder(int sourceIndex);
    object GetSourceValue(int sourceIndex);
    ICollection<object> GetSourceValues(int startIndex, int count);
    void SetViewRange(object xStartValue, object xEndValue, int pixelWidth);

    IEnumerable<object> GetSourceValuesAt(double startXValue, double endXValue);
  }
}
