using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Jalmetor.NovaScope.Model.LargeList
{
  /// <summary>
  /// Double-valued large list whose view shows averages, or minimum and maximum values, when the
  /// filter is on.
  /// </summary>
  public interface ILargeListDouble : ILargeList
  {
    ReadOnlyCollection<double> GetViewData { get; } 
    /// <summary>
    /// These bounds belong to the same view as GetViewData.
    /// </summary>
    ReadOnlyCollection<double> GetViewDataMin { get; }
    ReadOnlyCollection<double> GetViewDataMax { get; }

    int AverageFilterRange { get; set; }

    double LastSampleAverage { get; }
    /// <summary>
    /// Settable, unlike LastSampleAverage, so the caller chooses how many last samples go into that
    /// average.
    /// </summary>
    int LastSampleAverageCount { get; set; }

    /// <summary>
    /// looks for the viewIndex given the XValue and returns the value at the viewIndex
    /// xValue should be between MinXValue and MaxXValue.
    /// </summary>
    double GetViewValueAt(double xValue, bool returnHighest = true);
    /// <summary>
    /// looks for the sourceIndex given the passed XValue and return the value at the sourceIndex
    /// xValue should be between MinXValue and MaxXValue.
    /// </summary>
    double GetSourceValueAt(double xValue, bool returnHighest = true);
    /// <summary>
    /// Gets the average over a specific range (XValues). This range is not limited to the current view range!
    /// </summary>
    double GetAverageOverRange(double startXValue, double endXValue);
    /// <summary>
    /// Get the last sample value (or average if filter is on) and its actual X vallue. This can be used to draw a point
    /// </summary>
    Point GetLastSamplePoint();
    /// <summary>
    /// Get a list of values from a startIndex to the end of the list (including average or maxmin if filter is on).
    /// Secondly: the amount of values missing because of sorting random data.
    /// </summary>
    List<Point> GetLastSamplePoints(int startIndex, out int samplesNotReturned);
  }
}
