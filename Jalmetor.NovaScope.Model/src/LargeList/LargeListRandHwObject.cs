/*
 * Keeps a series of hardware objects paired with the shared x series, without compression or
 * averaging: each object converts itself to bytes for disk, and the view data is the raw slice of
 * samples between the first and last x axis view index. GetSourceValues joins the part already on
 * disk (SourceDataCountOnlyOnDisk samples) with the in-memory buffer, and Resample takes that
 * result as the view data.
 */
using System.Globalization;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.Exceptions;

namespace Jalmetor.NovaScope.Model.LargeList;

/// <summary>
///     Stores large amounts of data, only a subset of samples is stored in memory.
/// </summary>
public abstract class LargeListRandHwObject : LargeListRandom<IHwObject, IHwObject>, ILargeListHwObject
{
    protected LargeListRandHwObject(LargeListContainer parentContainer, string storagePath) : base(parentContainer, storagePath)
    {
    }

    /// <summary>
    /// Replaced wholesale by Resample; a reference taken earlier is cleared on the next Resample
    /// but does not receive the new values.
    /// </summary>
    public ICollection<IHwObject> GetViewData { get; private set; } = new List<IHwObject>();

    protected override IHwObject? InvalidValue => null;

    public IHwObject? GetViewValueAt(double xValue)
    {
        // The index comes from the x series' view lookup; anything outside the current view data
        // returns null.
        var index = Container.XData.FindViewIndex(xValue);
        if (index >= 0 && index < GetViewData.Count)
        {
            return GetViewData.ToList()[index];
        }
        return InvalidValue;
    }

    /// <summary>
    /// This returns a copy of the buffer, a slice read from disk, or both joined. indexOffset is the
    /// source index of the first element returned, and it stays -1 if the lock is not obtained.
    /// </summary>
    internal ICollection<IHwObject> GetSourceValues(int startIndex, int endIndex, out int indexOffset)
    {
        ICollection<IHwObject> returnValues = new List<IHwObject>();
        indexOffset = -1;
        if (Monitor.TryEnter(SyncRoot, FactorySettings.LockTimeout))
        {
            try
            {
                // Start already past the disk part: the whole buffer is returned, not only up to
                // endIndex, and indexOffset is the buffer's first source index.
                if (startIndex >= SourceDataCountOnlyOnDisk)
                {
                    returnValues = SourceDataBuffer.ToList();
                    indexOffset = SourceDataCountOnlyOnDisk;
                }
                else if (startIndex < SourceDataCountOnlyOnDisk && endIndex < SourceDataCountOnlyOnDisk)
                {
                    // Range wholly on disk, read as endIndex - startIndex samples.
                    returnValues = GetStoredValuesFromDisk(startIndex, endIndex - startIndex);
                    indexOffset = startIndex;
                }
                else if (startIndex < SourceDataCountOnlyOnDisk && endIndex >= SourceDataCountOnlyOnDisk)
                {
                    // Range straddling the boundary: the disk part is read first and the buffer
                    // samples up to endIndex are appended after it.
                    var diskCount = SourceDataCountOnlyOnDisk - 1 - startIndex;
                    returnValues = GetStoredValuesFromDisk(startIndex, diskCount);
                    for (int i = 0; i <= endIndex - SourceDataCountOnlyOnDisk; i++)
                    {
                        returnValues.Add(SourceDataBuffer.ToList()[i]);
                    }
                    indexOffset = startIndex;
                }
                else
                {
                    throw new ModelException("Resampling of an Y list has gone wrong, indexes are invalid!");
                }
            }
            finally
            {
                // SyncBusy is set by a caller that failed to get the lock; the next holder logs
                // when it releases.
                if (SyncBusy)
                {
                    Logger.Info(CultureInfo.InvariantCulture, "LargeListRandHwObject: GetSourceValues(...) held lock for others");
                }
                Monitor.Exit(SyncRoot);
            }
        }
        else
        {
            SyncBusy = true;
            Logger.Error(CultureInfo.InvariantCulture, "LargeListRandHwObject: GetSourceValues(...) failed to obtain lock!");
        }

        return returnValues;
    }

    public override int AddSourceSample(double xValue, IHwObject yValue)
    {
        var compressed = yValue;
        // This path takes no lock; a negative x index skips the y write but is still returned.
        var xIndex = Container.XData.InsertSourceValue(xValue);
        if (xIndex >= 0)
        {
            ReplaceSourceSample(xIndex, compressed);
        }
        // The first object added fixes InternalDataSize, the byte size the status-data subclass
        // passes to its factory when recreating objects from disk.
        if (InternalDataSize == 0)
        {
            // Set the internal data size to the size of the first incoming data
            InternalDataSize = compressed.ObjectSize;
        }
        return xIndex;
    }
    protected override void Resample(bool resampleAll)
    {
        // resampleAll has no effect here: the view data is always cleared and fetched again in
        // full.
        var viewValueIndexes = XAxis.GetViewIndexes;
        GetViewData.Clear();
        if (viewValueIndexes.Count == 0)
        {
            return;
        }
        var startIndex = viewValueIndexes[0];
        var lastIndex = viewValueIndexes[viewValueIndexes.Count - 1];
        var sourceValues = GetSourceValues(startIndex, lastIndex, out var indexOffset);
        // Continue if source data and view data is meaningful
        if (viewValueIndexes.Count == 0 || sourceValues.Count == 0)
        {
            return;
        }
        // The fetched collection itself becomes the view data.
        GetViewData = sourceValues;
    }

    protected override byte[] ConvertStoredValueToDiskValue(IHwObject value)
    {
        return value.ConvertToDiskValue();
    }

    protected override void ClearViewData()
    {
        GetViewData.Clear();
    }
}
