/*
 * Keeps a disk-backed series of numeric y-values, stored as a compressed struct type T and paired
 * index by index with the shared x series in Container.XData, and builds an average, min and max
 * per view bucket for drawing. AddSourceSample inserts the x value first and writes the compressed
 * y at the index it gets back. Resample reads the source slice between the x axis view indexes and
 * appends one average/min/max triple per bucket. PrepareForResampling decides whether all buckets
 * are rebuilt or only the last. The public reads take SyncRoot with a timeout and, when it cannot
 * be taken, log and return NaN, an empty list or -1.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using Jalmetor.NovaScope.Debug;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.Exceptions;

namespace Jalmetor.NovaScope.Model.LargeList;

/// <summary>
///     Stores large amounts of data, only a subset of samples is stored in memory. Data is backed by
///     disk.
/// </summary>
/// <typeparam name="T">Returned data type.</typeparam>
/// <remarks>
///     Because this class casts returned objects to T, this class cannot be used for classes, only
///     for primitive types.
/// </remarks>
public abstract class LargeListRandDouble<T> : LargeListRandom<T, double>, ILargeListDouble where T : struct
{
    /// <summary>
    /// GetAverageOverRange only averages ranges holding fewer samples than this; a range of 500000
    /// samples or more returns NaN instead of being read in full.
    /// </summary>
    private const int MaxAveragingSampleCount = 500000;
    /// <summary>
    /// Cap for GetLastSamplePoints: with startIndex 10 and lastIndex 250, its inclusive loop stops
    /// at index 110 and reports the rest in samplesNotReturned.
    /// </summary>
    private const int MaxPointListLengthToReturn = 100;

    /// <summary>
    /// Per-bucket maximum, filled by AddViewData; kept index-aligned with viewDataMin,
    /// viewDataValues and XAxisViewData, so every add, remove and clear touches all four.
    /// </summary>
    private readonly List<double> viewDataMax = [];
    private readonly List<double> viewDataMin = [];
    private readonly List<double> viewDataValues = [];
    /// <summary>
    /// Filter range the current view data was built with; it starts at 0 while the constructor sets
    /// AverageFilterRange to 1, so the first PrepareForResampling always rebuilds everything.
    /// </summary>
    private int previousAverageFilterRange;

    protected LargeListRandDouble(LargeListContainer parentContainer, string storagePath) : base(parentContainer, storagePath)
    {
        LastSampleAverageCount = 1;
        AverageFilterRange = 1;
        // Stays null here; the 16- and 32-bit subclasses assign a compressor in their own
        // constructors, which run after this one.
        this.DataCompressor = null;
    }

    public double LastSample
    {
        get
        {
            // Reads without taking SyncRoot; an index past LastValidSourceIndex is only logged,
            // and the value is still read.
            if (SourceDataCount - 1 > LastValidSourceIndex)
            {
                Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: LastSample, SourceDataCount -1 is bigger than lastValidSourceIndex ({0})", Filename);
            }
            return (double)GetSourceValue(SourceDataCount - 1);
        }
    }

    internal DataCompressor? DataCompressor { get; init; }

    /// <summary>
    /// A value of 1 makes LastSampleAverage fall back to AverageFilterRange as its window.
    /// </summary>
    public int LastSampleAverageCount { get; set; }

    /// <summary>
    /// Number of samples each view bucket reaches back over in Resample; a change makes
    /// PrepareForResampling rebuild all view data.
    /// </summary>
    public int AverageFilterRange { get; set; }

    public double LastSampleAverage
    {
        get
        {
            var lastSampleAveragingCount = LastSampleAverageCount;
            if (lastSampleAveragingCount == 1)
            {
                lastSampleAveragingCount = AverageFilterRange;
            }
            // The window is clipped to the valid sample count: with LastValidSourceIndex 2 and a
            // window of 5, only 3 samples are averaged; with no valid sample the result is NaN.
            var actualSampleAveragingCount = Math.Min(LastValidSourceIndex + 1, lastSampleAveragingCount);
            if (actualSampleAveragingCount == 0)
            {
                return double.NaN;
            }
            // While LastValidSourceIndexIsUpdated is 0 the property returns NaN, except for lists
            // whose Filename contains one of the three listed substrings.
            if (LastValidSourceIndexIsUpdated == 0 && !Filename.Contains("Arm_Dia") && !Filename.Contains("Arm_Sys") && !Filename.Contains("Arm_Map"))
            {
                // ignore timer filling
                return double.NaN;
            }
            // The window ends at LastValidSourceIndex: with index 9 and a count of 4 it starts at
            // 6 and reads samples 6 to 9.
            var countOffsetIndex = LastValidSourceIndex - actualSampleAveragingCount + 1;
            if (countOffsetIndex + actualSampleAveragingCount - 1 > LastValidSourceIndex)
            {
                Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: LastSampleAverage, uses index bigger than lastValidSourceIndex ({0})", Filename);
            }
            var values = GetSourceValues(countOffsetIndex, actualSampleAveragingCount);
            double sum = 0;
            foreach (double value in values)
            {
                sum += value;
            }
            // Reading this getter consumes an update: a successful read lowers
            // LastValidSourceIndexIsUpdated, so when the counter was 1, a second read without a
            // new update returns NaN for the lists filtered above.
            LastValidSourceIndexIsUpdated--;
            return sum / actualSampleAveragingCount;
        }
    }

    /// <summary>
    /// Each access wraps the live list in a new ReadOnlyCollection, so the caller sees later
    /// Resample and ClearViewData changes through it rather than a snapshot.
    /// </summary>
    public ReadOnlyCollection<double> GetViewData => new(viewDataValues);
    public ReadOnlyCollection<double> GetViewDataMin => new(viewDataMin);
    public ReadOnlyCollection<double> GetViewDataMax => new(viewDataMax);

    /// <summary>
    /// Largest raw value of T; the subclasses divide the configured value span by it to get the
    /// compressor factor.
    /// </summary>
    protected abstract double GetMaxValue { get; }

    #region Abstract Methods

    /// <summary>
    /// Returns the stored sample at index as a double, with the invalid marker mapped to NaN.
    /// </summary>
    protected abstract double GetStoredValueAsDouble(ICollection<T> sampleValues, int index);

    /// <summary>
    /// Turns a y-value into the stored T; AddSourceSample calls it before writing the sample.
    /// </summary>
    protected abstract T CompressDouble(double value);

    #endregion Abstract Methods

    /// <summary>
    /// Returns the averaged view value of the bucket that ends at the source index found for
    /// xValue, or the raw source value when that index is not a bucket boundary.
    /// </summary>
    public double GetViewValueAt(double xValue, bool returnHighest = true)
    {
        if (Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
        {
            try
            {
                var sourceIndex = Container.XData.FindSourceIndex(xValue, returnHighest);
                if (sourceIndex > LastValidSourceIndex)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: GetSourceValueAt, indexOf was bigger than lastValidSourceIndex ({0})", Filename);
                }
                // Bucket k covers the samples after view index k up to view index k + 1, hence the
                // minus one: with view indexes [0, 10, 20] and source index 20, IndexOf gives 2
                // and bucket 1 (samples 11 to 20) is returned. An index not in the list gives -2
                // and falls through to the raw value.
                var viewIndex = XAxis.GetViewIndexes.IndexOf(sourceIndex) - 1;
                if (viewIndex >= 0 && viewIndex < viewDataValues.Count)
                {
                    return viewDataValues[viewIndex];
                }
                // Indexes logged above as out of range are still read here.
                return (double)GetSourceValue(sourceIndex);
            }
            finally
            {
                Monitor.Exit(SyncRoot);
            }
        }
        Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: GetSourceValueAt(xValue) failed to obtain lock! ({0})", Filename);
        return double.NaN;
    }

    public double GetSourceValueAt(double xValue, bool returnHighest = true)
    {
        // Use the largest index vs smallest index parameter to control rounding behaviour
        if (!Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
        {
            Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: GetSourceValueAt(xValue) failed to obtain lock! ({0})", Filename);
            return double.NaN;
        }
        try
        {
            var indexOf = Container.XData.FindSourceIndex(xValue, returnHighest);
            if (indexOf > LastValidSourceIndex)
            {
                Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: GetSourceValueAt, indexOf was bigger than lastValidSourceIndex ({0})", Filename);
            }
            return (double)GetSourceValue(indexOf);
        }
        finally
        {
            Monitor.Exit(SyncRoot);
        }
    }

    /// <summary>
    /// Averages the raw samples between the two x values, finding the start index with
    /// returnHighest true and the end index with false.
    /// </summary>
    public double GetAverageOverRange(double startXValue, double endXValue)
    {
        var average = double.NaN;
        if (Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
        {
            try
            {
                var startIndex = Container.XData.FindSourceIndex(startXValue, true);
                var endIndex = Container.XData.FindSourceIndex(endXValue, false);
                if (endIndex > LastValidSourceIndex)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: GetAverageOverRange, endIndex was bigger than lastValidSourceIndex ({0})", Filename);
                }
                var sampleCount = endIndex - startIndex + 1;
                // A count of zero or less (end index before start) falls back to the single value
                // at startXValue; Monitor is reentrant, so GetSourceValueAt can take SyncRoot
                // again while it is held here.
                if (sampleCount > 0)
                {
                    if (sampleCount < MaxAveragingSampleCount)
                    {
                        // Cast<double> needs each source value to be a boxed double.
                        var values = GetSourceValues(startIndex, sampleCount).Cast<double>();
                        if (values.Any())
                        {
                            average = values.Average();
                        }
                    }
                }
                else
                {
                    average = GetSourceValueAt(startXValue);
                }
            }
            finally
            {
                Monitor.Exit(SyncRoot);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: GetAverageOverRange(startXValue, endXValue) failed to obtain lock! ({0})", Filename);
        }
        return average;
    }

    public Point GetLastSamplePoint()
    {
        if (Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
        {
            try
            {
                if (Container.XData.SourceDataCount != SourceDataCount)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: X/Y-Axis have different sample count: difference equals: {0} ({1})",
                        Container.XData.SourceDataCount - SourceDataCount, Filename);
                }
                // Clamps to both the x sample count and LastValidSourceIndex, so the y read stays
                // inside written data even when the two series differ in length.
                var lastIndex = Math.Min(Container.XData.SourceDataCount - 1, LastValidSourceIndex);
                var xValue = Container.XData.GetSourceValue(lastIndex);
                var yValue = (double)GetSourceValue(lastIndex);
                return new Point(xValue, yValue);
            }
            finally
            {
                Monitor.Exit(SyncRoot);
            }
        }
        Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: GetLastSamplePoint(xValue) failed to obtain lock! ({0})", Filename);
        // An x of -1 with a NaN y marks a failed lock.
        return new Point(-1, double.NaN);
    }

    /// <summary>
    ///     Return all <see cref="Point" />'s since startIndex. Lock this resource (large list T) and
    ///     Container.XData before calling this method. Beware that this could be a onerous
    ///     operation. Use with care.
    /// </summary>
    public List<Point> GetLastSamplePoints(int startIndex, out int samplesNotReturned)
    {
        var returnValues = new List<Point>();
        samplesNotReturned = 0;
        if (Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
        {
            try
            {
                if (Container.XData.SourceDataCount != SourceDataCount)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "X/Y-Axis have different sample count: difference equals: {0}", Container.XData.SourceDataCount - SourceDataCount);
                }
                // Last index that both series hold.
                var lastIndex = Math.Min(Container.XData.SourceDataCount, SourceDataCount) - 1;
                if (lastIndex > LastValidSourceIndex)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: GetLastSamplePoints, lastIndex was bigger than lastValidSourceIndex ({0})", Filename);
                }
                // A startIndex past the data returns an empty list.
                if (startIndex > lastIndex)
                {
                    return returnValues;
                }
                if (lastIndex - startIndex > MaxPointListLengthToReturn)
                {
                    // With startIndex 10 and lastIndex 250 this gives 140 samples not returned and
                    // a new lastIndex of 110.
                    samplesNotReturned = lastIndex - startIndex - MaxPointListLengthToReturn;
                    lastIndex = startIndex + MaxPointListLengthToReturn;
                    // Requests starting at index 0 are capped without logging.
                    if (startIndex != 0)
                    {
                        Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble - GetLastSamplePoints: too many samples requested, {0} samples not returned", samplesNotReturned);
                    }
                }
                for (var i = startIndex; i < lastIndex + 1; i++)
                {
                    var xValue = Container.XData.GetSourceValue(i);
                    var yValue = (double)GetSourceValue(i);
                    returnValues.Add(new Point(xValue, yValue));
                }
                return returnValues;
            }
            finally
            {
                Monitor.Exit(SyncRoot);
            }
        }
        Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: GetLastSamplePoints(xValue) failed to obtain lock! ({0})", Filename);
        return returnValues;
    }

    public override int AddSourceSample(double xValue, double yValue)
    {
        if (Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
        {
            try
            {
                // The x value goes into the shared x series first; the index it returns is where
                // the compressed y is written, and a negative index leaves the y list untouched
                // but is still returned.
                var xIndex = Container.XData.InsertSourceValue(xValue);
                if (xIndex >= 0)
                {
                    ReplaceSourceSample(xIndex, CompressDouble(yValue));
                }
                return xIndex;
            }
            catch(InvalidCastException ex)
            {
                // After a cast failure the finally block releases the lock, and the method goes on
                // to the final log and returns -1.
                Logger.Error(ex, "Casting was invalid probably for casting the yValue, message was: {message}", ex.Message);
            }
            finally
            {
                Monitor.Exit(SyncRoot);
            }
        }
        Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: AddSourceSample(xValue, yValue) failed to obtain lock! ({0})", Filename);
        return -1;
    }

    protected override void Resample(bool resampleAll)
    {
        if (Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
        {
            try
            {
                // Source indexes of the view bucket boundaries, copied to a list for indexing.
                var viewValueIndexes = XAxis.GetViewIndexes.ToList();
                if (viewValueIndexes.Count == 0)
                {
                    ClearViewData();
                    return;
                }

                // Either empties all view data or drops only the last bucket, so the loop below
                // rebuilds from viewDataValues.Count onward.
                PrepareForResampling(resampleAll);
                var xAxisViewValues = ((ILargeListUnits)XAxis).GetViewValues.ToList();
                
                var existingViewDataCount = viewDataValues.Count;
                // Position of the last boundary; bucket i needs boundary i + 1, so buckets run
                // from 0 to maxSourceIndex - 1.
                var maxSourceIndex = viewValueIndexes.Count - 1;
                // Steps back AverageFilterRange buckets so the loaded slice covers the samples the
                // first rebuilt bucket averages over.
                var existingViewDataFirstIndex = Math.Max(0, existingViewDataCount - AverageFilterRange); // In case of no average filtering, existingViewDataFirstIndex equals existingViewDataCount-1
                if (existingViewDataFirstIndex >= viewValueIndexes.Count)
                {
                    return; // nothing to resample here because the list is already completed
                }
                // The slice starts one past that boundary and ends at the last boundary or
                // LastValidSourceIndex, whichever is smaller, so unwritten samples are not read.
                // With boundaries [0, 10, 20, 30], no existing data, AverageFilterRange 1 and all
                // samples valid, it reads source indexes 1 to 30.
                var sourceDataStartIndex = viewValueIndexes[existingViewDataFirstIndex] +1;
                var sourceDataCount = Math.Min(viewValueIndexes[maxSourceIndex], LastValidSourceIndex) - viewValueIndexes[existingViewDataFirstIndex];
                // The cast relies on GetSourceValues returning a List<object>; the slice is read
                // once and passed to AddViewData for every bucket.
                var sourceValues = (List<object>)GetSourceValues(sourceDataStartIndex, sourceDataCount); 
                
                for (var i = existingViewDataCount; i < maxSourceIndex; i++)
                {
                    var numberOfSamplesBeingReplacedAfterThisSample = AverageFilterRange - 1;
                    // Positions are relative to sourceDataStartIndex and clamped to the slice. In
                    // the example above bucket 0 uses positions 0 to 9 (samples 1 to 10) and
                    // bucket 1 positions 10 to 19; with AverageFilterRange 3, bucket 1 starts 2
                    // positions earlier, at sample 9, overlapping its neighbour.
                    var startIndex = Math.Min(sourceValues.Count - 1, Math.Max(-1, viewValueIndexes[i] - sourceDataStartIndex  - numberOfSamplesBeingReplacedAfterThisSample)) + 1;
                    var endIndex = Math.Min(sourceValues.Count - 1, viewValueIndexes[i + 1] - sourceDataStartIndex) + 1;
                    var sampleCount = endIndex - startIndex;
                    // Buckets past the end of the read slice clamp to zero samples and are
                    // skipped.
                    if (sampleCount <= 0)
                    {
                        continue;
                    }
                    AddViewData(startIndex, sampleCount, sourceValues);
                    // When no bucket before it was skipped, the count here is i + 1, so the x
                    // taken is the view value at the boundary that closes this bucket, matching
                    // the minus one in GetViewValueAt.
                    var xValue = xAxisViewValues[viewDataValues.Count];
                    XAxisViewData.Add(xValue);
                }
            }
            finally
            {
                Monitor.Exit(SyncRoot);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: Resample(bool) failed to obtain lock! ({0})", Filename);
        }
    }

    protected override void ClearViewData()
    {
        if (Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
        {
            try
            {
                // All four lists are cleared together to keep them index-aligned; Resample calls
                // this while already holding SyncRoot, which Monitor allows.
                XAxisViewData.Clear();
                viewDataValues.Clear();
                viewDataMin.Clear();
                viewDataMax.Clear();
            }
            finally
            {
                Monitor.Exit(SyncRoot);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: ClearViewData() failed to obtain lock! ({0})", Filename);
        }
    }

    /// <summary>
    ///     Calculate average and min and max values between startIndex and startIndex + count and add
    ///     them to the viewData list.
    /// </summary>
    /// <remarks>
    ///     We pass the sourceValue list since we call this in a loop, otherwise this would trigger a new
    ///     call to the thread safe GetSourceValue() command over and over.
    /// </remarks>
    private void AddViewData(int startIndex, int count, List<object> sourceValues)
    {
        var lastIndex = startIndex + count - 1;
        // Nothing is added when the window runs past the slice.
        if (lastIndex >= sourceValues.Count)
        {
            return;
        }
        double value = 0;
        double cnt = 0;
        var firstValue = (double)sourceValues[startIndex];
        var lastValue = (double)sourceValues[lastIndex];
        // Min and max start at the first sample; if that sample is NaN, Math.Min and Math.Max keep
        // returning NaN, while the average still leaves it out.
        var minValue = firstValue;
        var maxValue = firstValue;
        for (var i = startIndex; i <= lastIndex; i++)
        {
            double currentValue = (double)sourceValues[i];
            // NaN samples are left out of both the sum and the count.
            if (!double.IsNaN(currentValue))
            {
                minValue = Math.Min(minValue, currentValue);
                maxValue = Math.Max(maxValue, currentValue);
                value += currentValue;
                cnt++;
            }
        }
        // With every sample NaN, cnt is 0 and 0/0 leaves value as NaN.
        value /= cnt;
        // An infinite average, from an infinite sample or an overflowing sum, turns the whole
        // bucket to NaN.
        if (double.IsInfinity(value))
        {
            var suppressNaN = double.NaN;
            value = suppressNaN;
            maxValue = suppressNaN;
            minValue = suppressNaN;
        }
        var range = maxValue - minValue;
        // Spike handling only applies without averaging. If the average lies above both end
        // samples and one end is within 15% of the range from the minimum, the bucket is flattened
        // to its maximum: samples [0, 10, 0] average 3.33 with range 10, the first sample equals
        // the minimum, so value, min and max all become 10. Dips are handled the same way and
        // flatten to the minimum.
        if (DebugData.Instance.CodeEnable.SpikeMinMax && AverageFilterRange == 1)
        {
            if (firstValue < value && value > lastValue)
            {
                if (IsClose(firstValue, minValue, range) || IsClose(lastValue, minValue, range))
                {
                    value = minValue = maxValue;
                }
            }
            else if (firstValue > value && value < lastValue)
            {
                if (IsClose(firstValue, maxValue, range) || IsClose(lastValue, maxValue, range))
                {
                    value = maxValue = minValue;
                }
            }
        }
        // Without min/max drawing, the band collapses to the average.
        if (!DebugData.Instance.CodeEnable.DrawMinMax)
        {
            minValue = maxValue = value;
        }
        viewDataValues.Add(value);
        viewDataMin.Add(minValue);
        viewDataMax.Add(maxValue);
    }

    private static bool IsClose(double value, double target, double range)
    {
        // True when value lies within 15% of range from target; a zero range only accepts an exact
        // match.
        return Math.Abs(target - value) <= 0.15 * range;
    }

    private void PrepareForResampling(bool clearViewData)
    {
        // Full rebuild when asked for, when AverageFilterRange changed since the last rebuild, or
        // when the debug flag forces it; the new range is stored only on a rebuild.
        var resampleAll = clearViewData ||
            previousAverageFilterRange != AverageFilterRange ||
            DebugData.Instance.CodeEnable.UpdateResampleAll;
        if (resampleAll)
        {
            previousAverageFilterRange = AverageFilterRange;
            ClearViewData();
        }
        else
        {
            // Otherwise only the last bucket is dropped, because it may have been built before all
            // its samples were valid; with 5 buckets, removeIndex is 4 and removeCount 1.
            if (viewDataValues.Count > 0)
            {
                var removeIndex = Math.Max(viewDataValues.Count - 1, 0);
                var removeCount = Math.Min(1, viewDataValues.Count - removeIndex);
                ((List<double>)XAxisViewData).RemoveRange(removeIndex, removeCount); // Not using clear here gives a flashing effect while scrolling with almost equal min and max values
                viewDataValues.RemoveRange(removeIndex, removeCount);
                viewDataMin.RemoveRange(removeIndex, removeCount);
                viewDataMax.RemoveRange(removeIndex, removeCount);
            }
        }
    }
}
