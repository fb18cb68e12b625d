/*
 * Keeps the sorted X axis of a container as absolute timestamps, stored as 32-bit times relative
 * to the converter's base. Older samples live on disk and newer ones in a memory buffer. Inserting
 * a timestamp keeps sort order and reuses the index of an equal timestamp. Each new index also
 * gets a placeholder in every Y list, so all lists stay aligned. For drawing, the view range is
 * split into boxes of timePerBox units, one per pixel, and each non-empty box records its last
 * sample index and the box's end time. Lookups use binary search in memory and interpolation
 * search on disk, and return a bitwise complement when no sample matches exactly.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.Exceptions;

namespace Jalmetor.NovaScope.Model.LargeList;

public sealed class LargeListSortAbsoluteTime32 : LargeListBase<int>, ILargeListSorted
{
    /// <summary>
    /// Serializes SetViewBySize calls; the storage lookups inside take SyncRoot per call.
    /// </summary>
    private readonly object setViewBySizeLock = new();
    /// <summary>
    /// Bounds the backward scan for an equal timestamp in InsertSourceValue.
    /// </summary>
    private const int MaxNrOfSamplesToSearchBack = 2000;
    /// <summary>
    /// Parallel to viewSourceValues: entry i holds the sample index recorded for a view box, or -1
    /// for the start placeholder.
    /// </summary>
    private readonly List<int> viewSourceIndices = [];
    private readonly List<double> viewSourceValues = [];
    /// <summary>
    /// One-entry cache for GetSourceValue: the last index read and its absolute time.
    /// </summary>
    private double sourceValueInMemory;
    private int sourceValueIndexInMemory = -1;
    /// <summary>
    /// Relative-time units per pixel box, set on each view reset and at least 1.
    /// </summary>
    private double timePerBox;

    public LargeListSortAbsoluteTime32(LargeListContainer container, string dataStoragePath)
        : base(dataStoragePath, container) =>
        InternalDataSize = 4;

    /// <summary>int.MinValue as no value double.NaN equivalent</summary>
    protected override int InvalidValue => NaNNumbers.NaN32Bits;

    public ReadOnlyCollection<int> GetViewIndexes => new(viewSourceIndices);

    public int InsertSourceValue(double value)
    {
        var sourceIndex = -1;
        if (!Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
        {
            SyncBusy = true;
            Logger.Error(CultureInfo.InvariantCulture, "LargeListSortAbsoluteTime32: InsertSourceValue(...) failed to obtain lock!");
        }
        else
        {
            try
            {
                // Times before the relative base come out negative and are not stored; -1 is
                // returned, as on lock timeout.
                var relativeTime = Container.TimeConverter.AbsoluteTimeToRelativeTime(value);
                if (relativeTime >= 0)
                {
                    // frequently a new point is added to the end of the list, 
                    // so we check the last value first, to prevent a binary search
                    var lastSourceIndexValue = GetStoredValue(SourceDataCount - 1);
                    // Appends when the new time is later than the last sample or the last stored
                    // value is the invalid marker.
                    if (lastSourceIndexValue < relativeTime || lastSourceIndexValue == InvalidValue)
                    {
                        sourceIndex = SourceDataCount;
                        InsertRelativeTimeSample(sourceIndex, relativeTime);
                    }
                    else
                    {
                        // A hit among at most 2000 buffered values returns the existing global
                        // index and inserts nothing.
                        var previousFoundMatch = SourceDataBuffer.LastIndexOf(relativeTime, SourceDataBuffer.Count - 1, Math.Min(SourceDataBuffer.Count, MaxNrOfSamplesToSearchBack));
                        if (previousFoundMatch > -1)
                            sourceIndex = previousFoundMatch + SourceDataCountOnlyOnDisk;
                        else
                            sourceIndex = InsertSampleWithBinarySearch(relativeTime);
                    }
                }
            }
            finally
            {
                if (SyncBusy)
                    Logger.Info(CultureInfo.InvariantCulture, "LargeListSortAbsoluteTime32: InsertSourceValue(...) held lock for others");

                Monitor.Exit(SyncRoot);
            }
        }

        return sourceIndex;
    }

    public double GetSourceValue(int sourceIndex)
    {
        // Reading the same index twice in a row skips the time conversion.
        if (sourceValueIndexInMemory == sourceIndex)
            return sourceValueInMemory;

        sourceValueIndexInMemory = sourceIndex;
        sourceValueInMemory = Container.TimeConverter.RelativeTimeToAbsoluteTime(GetStoredValue(sourceIndex));
        return sourceValueInMemory;
    }

    public IEnumerable<object> GetSourceValuesAt(double startXValue, double endXValue)
    {
        var result = Array.Empty<object>();
        if (!Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
            Logger.Error(CultureInfo.InvariantCulture, "LargeListSortAbsoluteTime: GetSourceValuesAt(startXValue, endXValue) failed to obtain lock! ({0})", Filename);
        else
        {
            try
            {
                var startIndex = Container.XData.FindSourceIndex(startXValue);
                var endIndex = Container.XData.FindSourceIndex(endXValue, false);

                // An end past the stored data is logged and clamped to the last sample.
                if (endIndex >= SourceDataCount)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "LargeListSortAbsoluteTime: GetSourceValuesAt, endIndex was bigger than SourceDataCount ({0})", Filename);
                    endIndex = SourceDataCount - 1;
                }

                var length = endIndex - startIndex + 1;
                if (length > 0)
                {
                    if (length < MaxDataSizeInMemory)
                    {
                        var temp = new List<object>();
                        for (var i = startIndex; i <= endIndex; i++)
                            temp.Add(Container.TimeConverter.RelativeTimeToAbsoluteTime(GetStoredValue(i)));
                        // Returning inside try still runs the finally, so the lock is released.
                        return temp;
                    }
                    else
                        Logger.Error(CultureInfo.InvariantCulture, "LargeListSortAbsoluteTime: GetSourceValuesAt, number of values is bigger than maximum of {0} ({1})",
                            MaxDataSizeInMemory, Filename);
                }
            }
            finally { Monitor.Exit(SyncRoot); }
        }

        return result;
    }

    public int FindSourceIndex(object sourceValue, bool returnHighest = true)
    {
        var relativeTime = Container.TimeConverter.AbsoluteTimeToRelativeTime((double)sourceValue);
        if (relativeTime < 0)
            return -1;
        
        var index = FindStoredValueIndex(relativeTime, returnHighest);

        // A miss comes back as a complement and is turned into a plain index, e.g. -6 becomes 5.
        return index >= 0 ? index : ~index;
    }

    public int FindViewIndex(object value)
    {
        var castValue = (double)value;
        var index = viewSourceValues.BinarySearch(castValue);

        if (index < 0)
        {
            index = ~index;

            // if the actual number falls outside the range, return the max or minimum
            if (index <= 0 || index >= viewSourceValues.Count) return index - 1;

            // if result between points, then return the closes by x pixel
            var lowerIndex = index - 1;
            // With view times 10, 20 and 30, a query of 21 has insertion point 2; 21 is 1 from 20
            // and 9 from 30, so 1 is returned. A query of 5 returns -1 and 35 returns 2.
            if (lowerIndex > 0 && lowerIndex < viewSourceValues.Count &&
                (castValue - viewSourceValues[lowerIndex]) < (viewSourceValues[index] - castValue))
                index = lowerIndex;
        }

        return index;
    }

    public void SetViewBySize(object startValue, object endValue, int numberOfPixels, bool resetView)
    {
        if (!Monitor.TryEnter(setViewBySizeLock, FactorySettings.LockTimeout))
            Logger.Error(CultureInfo.InvariantCulture, "LargeListSortAbsoluteTime32: SetViewBySize() failed to obtain lock!");
        else
        {
            try
            {
                var castStartValue = (double)startValue;
                var castEndValue = (double)endValue;

                // A reset clears the view, derives timePerBox from the range and pixel count, and
                // adds the samples left of the range first.
                if (resetView)
                {
                    InitializeViewData(castStartValue, castEndValue, numberOfPixels);
                    AddExtraSamplesAtStart(castStartValue);
                }

                if (SourceDataCount == 0)
                    return;

                // Box of the newest sample, used below to tell whether data continues past the
                // view.
                var maxBoxIndex = AbsoluteTimeToBoxIndex(GetSourceValue(SourceDataCount - 1));
                // Without a reset, only boxes after the last recorded box end are added, so a
                // growing range is extended rather than rebuilt.
                var minBoxIndexToAdd = resetView || viewSourceValues.Count == 0
                    ? AbsoluteTimeToBoxIndex(castStartValue)
                    : AbsoluteTimeToBoxIndex(viewSourceValues[^1]) + 1;
                minBoxIndexToAdd = Math.Max(1, minBoxIndexToAdd);
                var maxBoxIndexToAdd = Math.Max(1, AbsoluteTimeToBoxIndex(castEndValue));

                // With base 0, a range of 1000 to 2000 over 100 pixels gives timePerBox 10 and
                // adds boxes 100 to 199; the end box 200 is left out.
                for (var i = minBoxIndexToAdd; i < maxBoxIndexToAdd; i++) AddViewData(i);

                // When the newest sample lies in or past the end box, the first sample after the
                // last recorded one is added so the line reaches the right edge.
                if (maxBoxIndex >= maxBoxIndexToAdd)
                    AddExtraSampleAtEnd();
            }
            finally { Monitor.Exit(setViewBySizeLock); }
        }
    }

    public void Crop(object minValue, object maxValue)
    {
        // X and every Y list are cropped on the same indices so they stay aligned.
        var minIndex = FindSourceIndex(minValue, false);
        var maxIndex = FindSourceIndex(maxValue, true);

        CropOnIndexes(minIndex, maxIndex);
        foreach (ILargeListRandom list in Container.YData) list.CropOnIndexes(minIndex, maxIndex);
    }

    public ReadOnlyCollection<double> GetViewValues => new(viewSourceValues);

    /// <summary>
    /// Four bytes in machine byte order, matching InternalDataSize.
    /// </summary>
    protected override byte[] ConvertStoredValueToDiskValue(int value) => BitConverter.GetBytes(value);

    protected override int ConvertDiskValueToStoredValue(byte[] inputData, int startIndex) => BitConverter.ToInt32(inputData, startIndex);

    protected override void ClearViewData()
    {
        viewSourceIndices.Clear();
        viewSourceValues.Clear();
    }

    private int FindStoredValueIndex(int relativeTime, bool returnHighest = true)
    {
        if (!Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
        {
            Logger.Error(CultureInfo.InvariantCulture, "LargeListBase: FindStoredValueIndex(relativeTime) failed to obtain lock!");
            return -1;
        }

        try
        {
            if (relativeTime < 0) throw new ModelException("RelativeTime < 0");
            // Time 0 maps to index 0 without a search.
            if (relativeTime == 0) return 0;

            // Times at or after the first buffered value are searched in memory. A miss keeps its
            // complement form while the disk count is added: 100 on disk and buffer insertion
            // point 3 give -4 - 100 = -104, which is ~103.
            if (SourceDataBuffer.Count > 0 && relativeTime >= SourceDataBuffer[0])
            {
                var indexMem = SourceDataBuffer.BinarySearch(relativeTime);
                return indexMem < 0 ? indexMem - SourceDataCountOnlyOnDisk : indexMem + SourceDataCountOnlyOnDisk;
            }

            return FindDiskIndex(relativeTime, 0, SourceDataCountOnlyOnDisk - 1, returnHighest);
        }
        finally { Monitor.Exit(SyncRoot); }
    }

    /// <summary>
    /// Adds up to two samples before the view start so the first line enters from the left edge;
    /// with no earlier sample, a placeholder at relative time 0 is added instead.
    /// </summary>
    private void AddExtraSamplesAtStart(double absoluteTime)
    {
        var boxIndex = AbsoluteTimeToBoxIndex(absoluteTime);
        var firstStoredBoxIndex = CalculateStartOfBox(boxIndex);
        if (firstStoredBoxIndex < 0)
        {
            AddViewData(-1);
            return;
        }

        var extraBoxIndex = CalculateStartOfBox(firstStoredBoxIndex);
        AddViewData(extraBoxIndex);
        AddViewData(firstStoredBoxIndex);
    }

    private int CalculateStartOfBox(int boxIndex)
    {
        // Start of box boxIndex, e.g. 40 for box 5 with timePerBox 10.
        var boxStartRelativeTime = BoxIndexToRelativeTime(boxIndex - 1);
        if (boxStartRelativeTime < 0) return -1;

        var sampleBoxRange = FindStoredValueIndex(boxStartRelativeTime);
        // A miss becomes the last sample before that time: ~x is the insertion point, and one less
        // is its lower neighbour.
        sampleBoxRange = sampleBoxRange < 0 ? ~sampleBoxRange - 1 : sampleBoxRange;
        if (sampleBoxRange < 0) return -1;

        // The box holding that sample, which in sparse data can lie many boxes earlier.
        return AbsoluteTimeToBoxIndex(GetSourceValue(sampleBoxRange));
    }

    private void AddExtraSampleAtEnd()
    {
        if (viewSourceIndices.Count == 0) return;

        var lastSourceIndex = viewSourceIndices[^1];
        if (lastSourceIndex + 1 < SourceDataCount)
        {
            // find the box-index of the first next point, without clearing:
            var firstNextSampleTime = GetSourceValue(lastSourceIndex + 1);
            var firstNextSampleBoxIndex = AbsoluteTimeToBoxIndex(firstNextSampleTime);
            AddViewData(firstNextSampleBoxIndex);
        }
    }

    private void InitializeViewData(double absoluteTimeMin, double absoluteTimeMax, int numberOfPixels)
    {
        viewSourceIndices.Clear();
        viewSourceValues.Clear();

        // At least one time unit per box, even when the span is shorter than the pixel count.
        timePerBox = Math.Max(1, (absoluteTimeMax - absoluteTimeMin) / numberOfPixels);
    }

    private void AddViewData(int boxIndex)
    {
        if (boxIndex < 0)
        {
            var absoluteTime = Container.TimeConverter.RelativeTimeToAbsoluteTime(0);
            viewSourceIndices.Add(-1);
            viewSourceValues.Add(absoluteTime);
            return;
        }

        // Finds the last sample at or before the box end; box 5 with timePerBox 10 covers times
        // above 40 up to 50.
        var relativeTime = BoxIndexToRelativeTime(boxIndex);
        var timestamp = Container.TimeConverter.RelativeTimeToAbsoluteTime(relativeTime);
        var sampleIndex = FindStoredValueIndex(relativeTime);
        sampleIndex = sampleIndex < 0 ? ~sampleIndex - 1 : sampleIndex;

        // check if data actually fits before first point in next box:
        var firstInBox = GetStoredValue(sampleIndex);
        // A sample at or before the box start, or an invalid one, means the box is empty.
        // Otherwise the recorded time is the box end, not the sample's own time.
        if (BoxIndexToRelativeTime(boxIndex - 1) >= firstInBox || firstInBox == InvalidValue)
            return;

        viewSourceIndices.Add(sampleIndex);
        viewSourceValues.Add(timestamp);
    }

    private int InsertSampleWithBinarySearch(int relativeTime)
    {
        // An equal time in memory returns the existing index without inserting.
        var sampleIndex = SourceDataBuffer.BinarySearch(relativeTime);
        if (sampleIndex >= 0)
            return sampleIndex + SourceDataCountOnlyOnDisk;
        
        sampleIndex = ~sampleIndex;

        // An insertion point after the first buffered value inserts into memory at its global
        // index.
        if (sampleIndex > 0)
        {
            var insertedSampleIndex = sampleIndex + SourceDataCountOnlyOnDisk;
            InsertRelativeTimeSample(insertedSampleIndex, relativeTime);
            return insertedSampleIndex;
        }

        // Earlier times search the disk range including its upper bound, then insert at the
        // complement unless an equal disk time exists.
        var sampleIndexOnDisk = FindDiskIndex(relativeTime, 0, SourceDataCountOnlyOnDisk);
        if (sampleIndexOnDisk < 0)
        {
            sampleIndexOnDisk = ~sampleIndexOnDisk;
            InsertRelativeTimeSample(sampleIndexOnDisk, relativeTime);
        }
        return sampleIndexOnDisk;
    }

    private void InsertRelativeTimeSample(int sourceIndex, int relativeTime)
    {
        StoreValue(sourceIndex, relativeTime);
        // Every Y list gets a placeholder at the same index, so its source indices keep matching
        // the X list.
        foreach (ILargeListRandom linkedList in Container.YData) linkedList.InsertSourceSamplePlaceholder(sourceIndex);
    }

    /// <summary>
    ///     Search should return the index of the item closest but below the sourceValue.
    /// </summary>
    private int FindDiskIndex(int relativeTime, int lowerIndex, int highIndex, bool returnHighest = true)
    {
        // With one candidate left, the result is the complement of this index or of a neighbour,
        // chosen by returnHighest and by which side of the stored value the time falls; the
        // neighbour stays within the disk range.
        if (lowerIndex == highIndex)
        {
            var value = GetStoredValue(lowerIndex);
            if (returnHighest) return relativeTime <= value || highIndex >= SourceDataCountOnlyOnDisk ? ~highIndex : ~(highIndex + 1);
            return relativeTime >= value || lowerIndex <= 0 ? ~lowerIndex : ~(lowerIndex - 1);
        }

        // An empty range returns -1; it is logged unless it is the empty disk range 0 to -1.
        if (lowerIndex > highIndex)
        {
            if (lowerIndex != 0 || highIndex != -1) Logger.Error("FindDiskIndex gave inconclusive result during binary search for value.");
            return -1;
        }

        var highestValue = GetStoredValue(highIndex);
        var lowestValue = GetStoredValue(lowerIndex);

        int sampleIndex;

        // Ends out of order, such as an invalid marker at the top, fall back to the midpoint.
        if (highestValue < lowestValue)
        {
            sampleIndex = (lowerIndex + highIndex) / 2;
        }
        else if (highestValue < relativeTime)
        {
            // A time beyond the range gives the complement of the index just past it, or of its
            // last index when returnHighest is false.
            return returnHighest ? ~(highIndex + 1) : ~highIndex;
        }
        else if (lowestValue > relativeTime)
        {
            return returnHighest ? ~lowerIndex : ~(lowerIndex - 1);
        }
        else
        {
            // Interpolated probe: values 100 at index 0 and 200 at index 10 with time 150 give
            // percent 0.5 and probe index 5.
            var percent = (double)(relativeTime - lowestValue) / (highestValue - lowestValue);
            sampleIndex = lowerIndex + (int)(percent * (highIndex - lowerIndex));
        }

        // The probe narrows the range for the next recursion; an exact hit returns its plain
        // index.
        var medianValue = GetStoredValue(sampleIndex);
        if (medianValue > relativeTime)
            return FindDiskIndex(relativeTime, lowerIndex, sampleIndex - 1, returnHighest);

        if (medianValue < relativeTime)
            return FindDiskIndex(relativeTime, sampleIndex + 1, highIndex, returnHighest);

        return sampleIndex;
    }


    /// <summary>
    /// Ceiling puts a time on a boundary into the lower box: with timePerBox 10, relative times
    /// above 40 up to 50 fall in box 5.
    /// </summary>
    private int AbsoluteTimeToBoxIndex(double absoluteTime) =>
        (int)Math.Ceiling((absoluteTime - Container.TimeConverter.RelativeTimeBase) / timePerBox);

    /// <summary>
    /// Box end in relative time, e.g. 50 for box 5 with timePerBox 10.
    /// </summary>
    private int BoxIndexToRelativeTime(int boxIndex) => (int)Math.Floor(boxIndex * timePerBox);
}
