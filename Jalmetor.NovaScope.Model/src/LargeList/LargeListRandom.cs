/*
 * Stores the Y values of a container, indexed by the same source indices as the container's sorted
 * X list. The constructor registers the list with the container as a Y list. Placeholders keep the
 * indices aligned when X inserts a timestamp, and values are later replaced in memory or on disk.
 * Reads convert the stored T back to a source object; reads past LastValidSourceIndex are logged
 * but still served. SetViewRange lets the X list build its view first and then calls the
 * subclass's Resample.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using Jalmetor.NovaScope.Debug;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Model.LargeList;

public abstract class LargeListRandom<T, TIncoming> : LargeListBase<T>, ILargeListRandom
{
    private readonly List<double> xAxisViewData = [];
    /// <summary>
    /// Starts as a boxed int -1, so a first call with double start and end values always counts as
    /// changed.
    /// </summary>
    private object previousEndValue = -1;
    private int previousPixelWidth = -1;
    private object previousStartValue = -1;
    protected LargeListRandom(LargeListContainer parentContainer, string dataStoragePath)
        : base(dataStoragePath, parentContainer) => Container.AddY(this);

    protected ICollection<double> XAxisViewData => xAxisViewData;
    public double LastValidSourceIndexIsUpdated { get; set; }

    public ILargeListSorted XAxis => Container.XData;

    public ReadOnlyCollection<double> GetXAxisViewData => new(xAxisViewData);

    public int LastValidSourceIndex { get; private set; }

    public void SetViewRange(object xStartValue, object xEndValue, int pixelWidth)
    {
        // A change of start, end or width rebuilds the whole view; an unchanged range passes false
        // to both the X list and Resample.
        var reDrawAll = !xStartValue.Equals(previousStartValue) || !xEndValue.Equals(previousEndValue) ||
                        !pixelWidth.Equals(previousPixelWidth);

        // Either debug switch forces a full rebuild on every call.
        reDrawAll |= DebugData.Instance.CodeEnable.UpdateViewDataIndicesAll;
        reDrawAll |= DebugData.Instance.CodeEnable.DoReDrawAll;

        XAxis.SetViewBySize(xStartValue, xEndValue, pixelWidth, reDrawAll);
        Resample(reDrawAll);

        // Saved only after resampling, so the next call compares against the range just drawn.
        previousStartValue = xStartValue;
        previousEndValue = xEndValue;
        previousPixelWidth = pixelWidth;
    }

    public int AddSourceSample(double xValue, object yValue)
    {
        // Values of the incoming type go to the typed overload; any other type throws.
        if (yValue is TIncoming newValue)
            return AddSourceSample(xValue, newValue);

        throw new InvalidCastException($"LargeListRandom.AddSourceSample: Expected type {typeof(TIncoming)}, but got {yValue.GetType()}");
    }

    public abstract int AddSourceSample(double xValue, TIncoming yValue);

    /// <summary>
    /// The X list calls this when it inserts a timestamp, so every Y list gets an invalid value at
    /// that index and stays aligned.
    /// </summary>
    public void InsertSourceSamplePlaceholder(int sourceIndex) => StoreValue(sourceIndex, InvalidValue);

    public object GetSourceValue(int sourceIndex)
    {
        // Reading past LastValidSourceIndex is only logged with the caller's method name; the
        // stored value is still returned.
        if (LastValidSourceIndex < sourceIndex) Logger.Error(CultureInfo.InvariantCulture, "LargeListRandom: GetSourceValue, sourceIndex = {0}, lastValidSourceIndex = {1}, called by {2}", sourceIndex, LastValidSourceIndex, new StackFrame(1).GetMethod()?.Name ?? string.Empty);

        return ConvertStoredValueToSourceValue(GetStoredValue(sourceIndex));
    }

    public ICollection<object> GetSourceValues(int startIndex, int count)
    {
        // Checks the last requested index, e.g. start 10 with count 5 needs index 14 to be valid.
        if (LastValidSourceIndex < startIndex + count - 1)
            Logger.Error(CultureInfo.InvariantCulture, "LargeListRandom: GetSourceValues, startIndex = {0}, count = {1}, lastValid = {2}, called by {3}",
                startIndex, count, LastValidSourceIndex, new StackFrame(1).GetMethod()?.Name ?? string.Empty);

        var storedValues = GetStoredValues(startIndex, count);
        var sourceValues = new List<object>();
        sourceValues.AddRange(storedValues.Select(ConvertStoredValueToSourceValue));

        return sourceValues;
    }

    public IEnumerable<object> GetSourceValuesAt(double startXValue, double endXValue)
    {
        IEnumerable<object> result = new List<object>();

        if (!Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
            Logger.Error(CultureInfo.InvariantCulture, "LargeListRandom: GetSourceValuesAt(startXValue, endXValue) failed to obtain lock! ({0})", Filename);
        else
        {
            try
            {
                // Both indices come from the X list; a range that resolves to 10 and 14 gives
                // length 5.
                var startIndex = Container.XData.FindSourceIndex(startXValue);
                var endIndex = Container.XData.FindSourceIndex(endXValue, false);

                if (endIndex > LastValidSourceIndex)
                    Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: GetSourceValuesAt, endIndex was bigger than lastValidSourceIndex ({0})", Filename);

                var length = endIndex - startIndex + 1;
                // Zero or negative lengths, and lengths of MaxDataSizeInMemory or more, leave the
                // result empty, as does a lock timeout.
                if (length > 0)
                {
                    if (length < MaxDataSizeInMemory)
                    {
                        length = Math.Min(length, MaxDataSizeInMemory);
                        var temp = GetSourceValues(startIndex, length);
                        if (temp.Any())
                            result = temp;
                    }
                    else
                        Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble: GetSourceValuesAt, number of values is bigger than maximum of {0} ({1})",
                            MaxDataSizeInMemory, Filename);
                }
            }
            finally { Monitor.Exit(SyncRoot); }
        }

        return result;
    }

    public override void InitializeDataStorage()
    {
        base.InitializeDataStorage();

        if (!Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
            Logger.Error(CultureInfo.InvariantCulture, "LargeListRandom: InitializeDataStorage() failed to obtain lock! ({0})", Filename);
        else
        {
            try
            {
                // The last loaded index becomes the last valid one; an empty store gives -1.
                if (SourceDataCount == 0) LastValidSourceIndex = -1;
                else LastValidSourceIndex = SourceDataCount - 1;
            }
            finally { Monitor.Exit(SyncRoot); }
        }
    }

    protected void ReplaceSourceSample(int sourceIndex, T value)
    {
        if (!Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
        {
            // On timeout the value is dropped after setting SyncBusy and logging.
            SyncBusy = true;
            Logger.Error(CultureInfo.InvariantCulture, "LargeListRandom: Flush() failed to obtain lock!");
            return;
        }

        try
        {
            // Lower indices live only in the file; with 1000 on disk, index 1005 is buffer entry
            // 5.
            if (sourceIndex < SourceDataCountOnlyOnDisk)
            {
                ReplaceSourceSampleOnDisk(sourceIndex, value);
            }
            else
            {
                SourceDataBuffer[sourceIndex - SourceDataCountOnlyOnDisk] = value;
            }

            // An exception above skips both assignments.
            LastValidSourceIndex = sourceIndex;
            LastValidSourceIndexIsUpdated = 20;
        }
        catch (Exception e)
        {
            Logger.Error(CultureInfo.InvariantCulture,
                $"LargeListRandom.ReplaceSourceSample encountered an exception with sourceIndex = {sourceIndex}; SourceDataCountOnDisk = {SourceDataCountOnlyOnDisk}; the resulting SourceDataBuffer index = {sourceIndex - SourceDataCountOnlyOnDisk}, and size {SourceDataBuffer.Count}.\nMessage: {e.Message}\n{e.StackTrace}");
        }
        finally
        {
            if (SyncBusy)
                Logger.Info(CultureInfo.InvariantCulture, "LargeListRandom: ReplaceSourceSample() held lock for others");

            Monitor.Exit(SyncRoot);
        }
    }

    protected override void PurgeMemory()
    {
        var memorySize = SourceDataBuffer.Count * InternalDataSize;
        if (memorySize > MaxDataSizeInMemory)
        {
            // Once over the limit, the oldest third moves to the disk-only range, e.g. 300 of 900
            // values. FirstVolatileSampleIndex shifts by the same count so it keeps pointing at
            // the same sample.
            var removeCount = SourceDataBuffer.Count / 3;
            SourceDataCountOnlyOnDisk += removeCount;
            SourceDataBuffer.RemoveRange(0, removeCount);

            FirstVolatileSampleIndex -= removeCount;
        }
    }

    protected abstract void Resample(bool resampleAll);

    protected abstract object ConvertStoredValueToSourceValue(T storedValue);
}
