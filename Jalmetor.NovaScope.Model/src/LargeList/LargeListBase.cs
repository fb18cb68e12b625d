/*
 * Keeps a sequence of fixed-size samples split into a prefix stored only in a binary file and a
 * tail in SourceDataBuffer, addressed by a source index: indexes below SourceDataCountOnlyOnDisk
 * map to file offset index * InternalDataSize, the rest to the buffer. Flush appends unwritten
 * buffer samples to the file; PurgeMemory then moves a written block from the buffer front into
 * the disk-only count. Disk reads go through GetStoredValuesFromDisk, which keeps a read-ahead
 * cache of at most 1 MiB. Each public operation takes SyncRoot with a timed lock and skips its
 * work when that fails, and Monitor reentrancy lets nested calls between these methods proceed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.Exceptions;

namespace Jalmetor.NovaScope.Model.LargeList
{
    /// <summary>
    /// Derived types define how a T becomes InternalDataSize bytes; the file holds these records
    /// back to back from offset 0, which is what lets InitializeDataStorage derive the sample count
    /// from the file length.
    /// </summary>
    public abstract class LargeListBase<T> : IDisposable, ILargeList
    {
        /// <summary>
        /// Upper bound in bytes (1 MiB) for the read-ahead cache and for a request that may be
        /// served by filling it.
        /// </summary>
        protected const int MaxDataSizeInMemory = 1024 * 1024;
        /// <summary>
        /// Buffer size in bytes passed to both FileStream openings of the data file in
        /// InitializeDataStorage.
        /// </summary>
        private const int StreamBufferSize = 128;

        /// <summary>
        /// Lock for all access to the file, the buffer and the cache; being protected, derived
        /// types can take it too.
        /// </summary>
        protected readonly object SyncRoot = new ();

        /// <summary>
        /// Reader and writer share dataFileStream, so a seek through one moves the other; binWriter
        /// stays null when an existing file was opened read-only.
        /// </summary>
        private BinaryReader? binReader;
        private BinaryWriter? binWriter;
        /// <summary>
        /// Byte range from cacheStartPosition up to, not including, cacheEndPosition that is copied
        /// in readAheadCache; -1 for both means nothing is cached.
        /// </summary>
        private long cacheEndPosition;
        private long cacheStartPosition;
        private FileStream? dataFileStream;
        private bool disposed;
        private string dataStoragePath = string.Empty;
        protected string Filename = string.Empty;
        /// <summary>
        /// Source index just past the last disk read, used to tell whether the next read continues
        /// it.
        /// </summary>
        private int previousReadIndexEnd;
        /// <summary>
        /// Countdown of consecutive continuing reads; at zero or below, a read-only file may fill
        /// the cache on a miss.
        /// </summary>
        private int readAhead;
        private byte[] readAheadCache;
        /// <summary>
        /// Set when a caller fails to get SyncRoot; see SyncBusy for how it is consumed.
        /// </summary>
        private bool syncBusy;

        /// <summary>
        /// Setting DataStoragePath here runs its validation, so a relative or file-less path throws
        /// ModelException. The file itself is not opened; that happens in InitializeDataStorage.
        /// </summary>
        protected LargeListBase(string dataStoragePath, LargeListContainer container)
        {
            this.SourceDataCountOnlyOnDisk = 0;
            this.Container = container;
            this.SourceDataBuffer = new List<T>();
            this.DataStoragePath = dataStoragePath;

            // Both positions at -1 make every cache-hit test in GetStoredValuesFromDisk fail until
            // a cache is loaded.
            this.cacheStartPosition = -1;
            this.cacheEndPosition = -1;
            this.readAheadCache = [];
        }

        public LargeListContainer Container { get; protected init; }

        /// <summary>
        /// Returned by GetStoredValue for an index outside 0 to SourceDataCount - 1.
        /// </summary>
        protected abstract T InvalidValue { get; }

        /// <summary>
        /// Samples at source indexes SourceDataCountOnlyOnDisk and above, in order; entries before
        /// FirstVolatileSampleIndex are also already in the file.
        /// </summary>
        protected List<T> SourceDataBuffer { get; }

        /// <summary>
        /// Buffer index of the first sample not yet written to the file. Flush writes from here to
        /// the buffer end and then moves it to the buffer count; PurgeMemory lowers it by the
        /// number of samples it drops from the front.
        /// </summary>
        protected int FirstVolatileSampleIndex { get; set; }

        /// <summary>
        /// Reading this property returns the flag and clears it, so it reports true once per failed
        /// lock. Example: while thread A holds SyncRoot, thread B times out and sets it; A's
        /// finally block then reads true, logs that it held the lock for others, and the flag is
        /// false again.
        /// </summary>
        protected bool SyncBusy
        {
            get
            {
                if (!this.syncBusy)
                    return false;
                this.syncBusy = false;
                return true;
            }
            set => this.syncBusy = value;
        }

        #region IDisposable Support

        /// <summary>
        /// Dispose(true) disconnects the storage, which first flushes pending samples to a writable
        /// file.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support

        public int SourceDataCount
        {
            // Total logical length, e.g. 10000 samples only on disk and 250 in memory give 10250.
            get => this.SourceDataBuffer.Count + this.SourceDataCountOnlyOnDisk;
        }

        /// <summary>
        /// Count of leading samples held in the file and no longer in the buffer; it is also the
        /// source index where the buffer begins.
        /// </summary>
        public int SourceDataCountOnlyOnDisk { get; protected set; }

        /// <summary>
        /// Must be an absolute path ending in a file name, otherwise ModelException; setting it
        /// also updates Filename, used in log messages. Changing it does not reopen the file.
        /// </summary>
        public string DataStoragePath
        {
            get => this.dataStoragePath;
            set
            {
                if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(Path.GetFileName(value)))
                {
                    throw new ModelException(string.Format(CultureInfo.InvariantCulture,
                        "AvailableValuesPathFileName: '{0}' does not contain a correct file name.", value));
                }

                if (!Path.IsPathRooted(value))
                {
                    throw new ModelException(string.Format(CultureInfo.InvariantCulture,
                        "AvailableValuesPathFileName: '{0}' does not contain a correct path.", value));
                }

                this.dataStoragePath = value;
                this.Filename = Path.GetFileName(value);
            }
        }

        /// <summary>
        /// Byte size of one record in the file; it must be set before the storage is opened or
        /// read, since every offset and the count of an existing file are derived from it.
        /// </summary>
        public int InternalDataSize { get; set; }

        /// <summary>
        /// A read-only file counts as connected, since only the stream and reader are required.
        /// </summary>
        public bool DataStorageConnected
        {
            get => this.dataFileStream != null && this.binReader != null;
        }

        /// <summary>
        /// Connecting goes through the container, which initializes the X list and every Y list,
        /// not only this one.
        /// </summary>
        public void ConnectToDataStorage()
        {
            if (this.DataStorageConnected)
            {
                return;
            }

            this.Container.ConnectDataStorages();
        }

        public void DisconnectFromStorage()
        {
            if (!this.DataStorageConnected)
            {
                return;
            }

            if (Monitor.TryEnter(this.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    // Pending buffer samples are written before the stream closes, and Flush(true)
                    // also purges memory. A read-only file has no writer, so its unwritten samples
                    // stay only in memory.
                    if (this.binWriter != null)
                    {
                        this.Flush(true);
                        this.binWriter.Flush();
                    }

                    this.binWriter = null;
                    this.binReader = null;
                    this.dataFileStream?.Close();
                    this.dataFileStream?.Dispose();
                    this.dataFileStream = null;
                    // The cache is dropped because the file may be replaced before the next
                    // connect, as CropDataOnDisk does.
                    this.readAheadCache = [];
                    this.cacheStartPosition = -1;
                    this.cacheEndPosition = -1;
                }
                finally
                {
                    if (this.SyncBusy)
                        Logger.Info(CultureInfo.InvariantCulture, "LargeListBase: DisconnectFromStorage() held lock for others");
                    Monitor.Exit(this.SyncRoot);
                }
            }
            else
            {
                // The operation is skipped entirely when the lock times out; the flag lets the
                // holder log that it blocked someone.
                this.SyncBusy = true;
                Logger.Error(CultureInfo.InvariantCulture, "LargeListBase: DisconnectFromStorage() failed to obtain lock!");
            }
        }

        /// <summary>
        /// With writeToDisk false, only the pending mark is advanced; nothing is written or purged.
        /// </summary>
        public void Flush(bool writeToDisk)
        {
            if (Monitor.TryEnter(this.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    //This saves all the not already written data from memory to hard disk
                    if ((this.SourceDataBuffer.Count == this.FirstVolatileSampleIndex) ||
                        ((this.binWriter == null) && (writeToDisk)))
                    {
                        // Either nothing is pending, or writing was asked for on a file opened
                        // read-only; in that second case the pending mark stays, so the samples
                        // still count as pending.
                        return;
                    }

                    if (writeToDisk && (this.binWriter != null))
                    {
                        //Store the data starting with the first volatile index
                        this.binWriter.BaseStream.Position = this.binWriter.BaseStream.Length;
                        // The range from FirstVolatileSampleIndex covers exactly the unwritten
                        // samples, e.g. buffer count 120 with index 100 appends 20 records.
                        foreach (var sample in this.SourceDataBuffer.GetRange(this.FirstVolatileSampleIndex,
                            this.SourceDataBuffer.Count - this.FirstVolatileSampleIndex))
                        {
                            this.binWriter.Write(this.ConvertStoredValueToDiskValue(sample));
                        }
                    }

                    // The buffer index now counts as written even when nothing reached the disk,
                    // for example when writeToDisk is false. Those samples are then no longer
                    // treated as pending, but stay in memory since they are not on disk.
                    this.FirstVolatileSampleIndex = this.SourceDataBuffer.Count;
                    // Purging must come after the write above, because PurgeMemory drops buffer
                    // samples on the assumption that the file already holds them.
                    if (writeToDisk)
                        this.PurgeMemory();
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so callers get no signal that the write
                    // failed.
                    Logger.Error(CultureInfo.InvariantCulture, "LargeList: Flush(\"{0}\") found error: {1}", this.Filename,
                        ex.Message);
                }
                finally
                {
                    if (this.SyncBusy)
                        Logger.Info(CultureInfo.InvariantCulture, "LargeListBase: Flush() held lock for others");
                    Monitor.Exit(this.SyncRoot);
                }
            }
            else
            {
                this.SyncBusy = true;
                Logger.Error(CultureInfo.InvariantCulture, "LargeListBase: Flush() failed to obtain lock!");
            }
        }

        /// <summary>
        /// Resets the list to empty: buffer, disk-only count, pending mark and derived view data.
        /// </summary>
        public void Clear()
        {
            if (Monitor.TryEnter(this.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    this.SourceDataBuffer.Clear();
                    this.SourceDataCountOnlyOnDisk = 0;

                    if (this.binWriter != null)
                    {
                        // The writer is flushed before truncating so no buffered bytes land in the
                        // file after SetLength(0). For a read-only file nothing is truncated, yet
                        // the counts still drop to zero.
                        this.binWriter.Flush();
                        this.binWriter.BaseStream.SetLength(0);
                    }

                    this.FirstVolatileSampleIndex = 0;

                    this.ClearViewData();
                }
                finally
                {
                    if (this.SyncBusy)
                        Logger.Info(CultureInfo.InvariantCulture, "LargeListBase: Clear() held lock for others");
                    Monitor.Exit(this.SyncRoot);
                }
            }
            else
            {
                this.SyncBusy = true;
                Logger.Error(CultureInfo.InvariantCulture, "LargeListBase: Clear() failed to obtain lock!");
            }
        }

        /// <summary>
        /// Keeps only the samples between startSourceIndex and endSourceIndex, first in the buffer,
        /// then in the file.
        /// </summary>
        public void CropOnIndexes(int startSourceIndex, int endSourceIndex)
        {
            if (Monitor.TryEnter(this.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    // If the start time is too high, all X values are removed, so there is no data, except the negative
                    // index items...
                    this.CropSourceDataBuffer(startSourceIndex, endSourceIndex);

                    // The order matters: CropSourceDataBuffer maps indexes using the current
                    // SourceDataCountOnlyOnDisk, which CropDataOnDisk then replaces with the kept
                    // disk count.
                    this.CropDataOnDisk(startSourceIndex, endSourceIndex);
                }
                finally
                {
                    if (this.SyncBusy)
                        Logger.Info(CultureInfo.InvariantCulture, "LargeListBase: CropOnIndexes() held lock for others");
                    Monitor.Exit(this.SyncRoot);
                }
            }
            else
            {
                this.SyncBusy = true;
                Logger.Error(CultureInfo.InvariantCulture, "LargeListBase: CropOnIndexes(startSourceIndex, endSourceIndex) failed to obtain lock!");
            }
        }

        /// <summary>
        /// Opens the file named by DataStoragePath: a new file read/write with both reader and
        /// writer, an existing one read-only. Exceptions are logged and rethrown, and the lock is
        /// released either way.
        /// </summary>
        public virtual void InitializeDataStorage()
        {
            if (Monitor.TryEnter(this.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    //We create the binary writer on file creation and keep it open
                    if (!File.Exists(this.DataStoragePath))
                    {
                        // One ReadWrite stream serves appends, in-place writes and reads;
                        // FileShare.ReadWrite lets other handles open the same file.
                        this.dataFileStream = new FileStream(this.DataStoragePath, FileMode.OpenOrCreate,
                            FileAccess.ReadWrite, FileShare.ReadWrite,
                            StreamBufferSize, false);
                        this.binWriter = new BinaryWriter(this.dataFileStream);
                        this.binReader = new BinaryReader(this.dataFileStream);
                    }
                    else
                    {
                        // An existing file is opened for reading only
                        var fileStream = new FileStream(this.DataStoragePath, FileMode.Open, FileAccess.Read,
                            FileShare.ReadWrite,
                            StreamBufferSize, false);
                        this.dataFileStream = fileStream;
                        this.binWriter = null;
                        this.binReader = new BinaryReader(fileStream);

                        // Only whole records count: a 1000-byte file with InternalDataSize 8 gives
                        // 125 samples, and a 1004-byte file gives 125 as well.
                        this.SourceDataCountOnlyOnDisk =
                            (int)Math.Floor(new FileInfo(this.DataStoragePath).Length / (double)this.InternalDataSize);
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error(exc, "LargeListBase: Failed to create: {0}", this.DataStoragePath);
                    throw;
                }
                finally
                {
                    if (this.SyncBusy)
                        Logger.Info(CultureInfo.InvariantCulture, "LargeListBase: InitializeDataStorage() held lock for others");
                    Monitor.Exit(this.SyncRoot);
                }
            }
            else
            {
                this.SyncBusy = true;
                Logger.Error(CultureInfo.InvariantCulture, "LargeListBase: InitializeDataStorage() failed to obtain lock!");
            }
        }

        /// <summary>
        /// The finalizer path only marks the object disposed; the file is disconnected only through
        /// Dispose().
        /// </summary>
        ~LargeListBase() =>
            // Do not change this code. Put cleanup code in Dispose(bool disposing).
            this.Dispose(false);

        /// <summary>
        /// Must return exactly InternalDataSize bytes, since offsets, the shifting in
        /// StoreValueOnDisk and the record count all assume that size.
        /// </summary>
        protected abstract byte[] ConvertStoredValueToDiskValue(T value);

        /// <summary>
        /// Decodes the record that starts at byte startIndex of inputData.
        /// </summary>
        protected abstract T ConvertDiskValueToStoredValue(byte[] inputData, int startIndex);

        /// <summary>
        /// Called by Clear while SyncRoot is held.
        /// </summary>
        protected abstract void ClearViewData();

        /// <summary>
        /// Called from Flush only after a write to disk. Example: buffer 30001, disk-only 0 and
        /// pending mark 30001 become buffer 20001, disk-only 10000 and mark 20001; every sample
        /// keeps its source index because the disk-only count grows by what the buffer loses. At
        /// 30000 or fewer nothing happens.
        /// </summary>
        protected virtual void PurgeMemory()
        {
            if (this.SourceDataBuffer.Count > 30000)
            {
                this.SourceDataCountOnlyOnDisk += 10000;

                this.SourceDataBuffer.RemoveRange(0, 10000);

                this.FirstVolatileSampleIndex -= 10000;
            }
        }

        /// <summary>
        /// Inserts value at sourceIndex, shifting later samples up by one, rather than overwriting.
        /// </summary>
        public void StoreValue(int sourceIndex, T value)
        {
            if (Monitor.TryEnter(this.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    if (sourceIndex >= this.SourceDataCountOnlyOnDisk)
                    {
                        // Example: disk-only 100 and buffer 20 give memoryIndex 5 for sourceIndex
                        // 105, inserted before the current buffer entry 5; sourceIndex 120
                        // appends.
                        var memoryIndex = sourceIndex - this.SourceDataCountOnlyOnDisk;
                        if (memoryIndex > this.SourceDataBuffer.Count)
                        {
                            // An index beyond the buffer end still appends, so the sample lands at
                            // SourceDataCount rather than at sourceIndex.
                            Logger.Info(CultureInfo.InvariantCulture, "LargeListBase: FPNOVAS-1281: StoreValue() added with higher index than initially expected.");
                            this.SourceDataBuffer.Add(value);
                        }
                        else if (memoryIndex == this.SourceDataBuffer.Count)
                            this.SourceDataBuffer.Add(value);
                        else
                            this.SourceDataBuffer.Insert(memoryIndex, value);
                    }
                    else
                    {
                        // Indexes inside the disk-only part are inserted into the file itself,
                        // which does nothing for a read-only file.
                        this.StoreValueOnDisk(sourceIndex, value);
                    }
                }
                catch (Exception exc)
                {
                    // Failures are logged with the stack trace only and not rethrown.
                    Logger.Error(CultureInfo.InvariantCulture, "LargeListBase: exception occurred, stacktrace: " + exc.StackTrace);
                }
                finally
                {
                    if (this.SyncBusy)
                        Logger.Info(CultureInfo.InvariantCulture, "LargeListBase: StoreValue() held lock for others");
                    Monitor.Exit(this.SyncRoot);
                }
            }
            else
            {
                this.SyncBusy = true;
                Logger.Error(CultureInfo.InvariantCulture, "LargeListBase: StoreValue(sourceIndex, value) failed to obtain lock!");
            }
        }

        /// <summary>
        /// Only the disposing path touches the storage; from the finalizer, the stream and other
        /// managed objects are left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.DisconnectFromStorage();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Out of range gives InvalidValue, the memory part is indexed directly, and the disk part
        /// is read as a one-record range. If the lock times out it returns default(T), not
        /// InvalidValue.
        /// </summary>
        protected T? GetStoredValue(int sourceIndex)
        {
            if (Monitor.TryEnter(this.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    if ((sourceIndex < 0) || (sourceIndex >= this.SourceDataCount))
                    {
                        return this.InvalidValue;
                    }

                    if (sourceIndex >= this.SourceDataCountOnlyOnDisk)
                    {
                        return this.SourceDataBuffer[sourceIndex - this.SourceDataCountOnlyOnDisk];
                    }

                    // The cast holds because GetStoredValuesFromDisk builds a List<T>.
                    return ((List<T>)this.GetStoredValuesFromDisk(sourceIndex, 1))[0];
                }
                finally
                {
                    if (this.SyncBusy)
                        Logger.Info(CultureInfo.InvariantCulture, "LargeListBase: GetStoredValue() held lock for others");
                    Monitor.Exit(this.SyncRoot);
                }
            }
            else
            {
                this.SyncBusy = true;
                Logger.Error(CultureInfo.InvariantCulture, "LargeListBase: GetStoredValue(sourceIndex) failed to obtain lock!");
                return default(T);
            }
        }

        /// <summary>
        /// Returns up to count samples from startIndex, clamped to the stored range, and an empty
        /// list when the lock is not obtained.
        /// </summary>
        protected ICollection<T>? GetStoredValues(int startIndex, int count)
        {
            ICollection<T> result = new List<T>();
            // Own timeout of 100000 ms (100 s) instead of FactorySettings.LockTimeout.
            const int LockTimeout = 100000;
            if (Monitor.TryEnter(this.SyncRoot, LockTimeout))
            {
                try
                {
                    //sometimes we have more "count" than source values
                    startIndex = Math.Min(Math.Max(0, startIndex), this.SourceDataCount);
                    // Example: with SourceDataCount 100, startIndex -5 becomes 0, startIndex 95
                    // with count 20 yields count 5, and a start past the end gives count 0.
                    count = Math.Max(0, Math.Min(count, this.SourceDataCount - startIndex));
                    var endIndex = startIndex + count;
                    // The range either lies wholly in memory, wholly on disk, or spans both, split
                    // at SourceDataCountOnlyOnDisk.
                    if (startIndex >= this.SourceDataCountOnlyOnDisk)
                    {
                        // start index in memory results in data only from memory
                        result = this.SourceDataBuffer.GetRange(startIndex - this.SourceDataCountOnlyOnDisk,
                            count);
                    }
                    else if ((startIndex < this.SourceDataCountOnlyOnDisk) &&
                             (endIndex <= this.SourceDataCountOnlyOnDisk))
                    {
                        result = this.GetStoredValuesFromDisk(startIndex, count);
                    }
                    else if ((startIndex < this.SourceDataCountOnlyOnDisk) &&
                             (endIndex > this.SourceDataCountOnlyOnDisk))
                    {
                        // Example: disk-only 100, startIndex 90 and count 20 read 10 records from
                        // disk and append buffer entries 0 to 9.
                        var x = this.GetStoredValuesFromDisk(startIndex, this.SourceDataCountOnlyOnDisk - startIndex);
                        ((List<T>)x).AddRange(this.SourceDataBuffer.GetRange(0,
                            endIndex - this.SourceDataCountOnlyOnDisk));
                        result = x;
                    }
                    else
                    {
                        throw new ModelException("Resampling of an Y list has gone wrong, indexes are invalid!");
                    }
                }
                finally
                {
                    if (this.SyncBusy)
                        Logger.Info(CultureInfo.InvariantCulture, "LargeListBase: GetStoredValues(startIndex, count) held lock for others");
                    Monitor.Exit(this.SyncRoot);
                }
            }
            else
            {
                this.SyncBusy = true;
                Logger.Error(CultureInfo.InvariantCulture, "LargeListBase: GetStoredValues(startIndex, count) failed to obtain lock!");
            }

            return result;
        }

        /// <summary>
        /// Inserts one record at sourceIndex by shifting the rest of the file up one record,
        /// walking forward in chunks of up to 128 KiB and carrying the last record of each chunk to
        /// the next write. For a read-only file it does nothing.
        /// </summary>
        protected void StoreValueOnDisk(int sourceIndex, T value)
        {
            if (Monitor.TryEnter(this.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    var valueAsArray = this.ConvertStoredValueToDiskValue(value);

                    const int MaxWriteSize = 32 * 1024 * 4;
                    var extraMem = new byte[MaxWriteSize];

                    if (this.binWriter != null)
                    {
                        //Insert at the right index
                        this.binWriter.BaseStream.Position = sourceIndex * this.InternalDataSize;
                        int length;
                        // Example with records A B C and sourceIndex 1: the read returns B C, X B
                        // is written back in its place and C becomes the carried value; the next
                        // read finds the end of file, so C is appended, giving A X B C. The loop
                        // relies on each read returning whole records.
                        while ((length = this.binWriter.BaseStream.Read(extraMem, 0, MaxWriteSize)) > 0)
                        {
                            this.binWriter.BaseStream.Position -= length;
                            this.binWriter.BaseStream.Write(valueAsArray, 0, valueAsArray.Length);
                            this.binWriter.BaseStream.Write(extraMem, 0, length - this.InternalDataSize);
                            Array.Copy(extraMem, length - this.InternalDataSize, valueAsArray, 0, valueAsArray.Length);
                        }

                        // Writes the carried record, which extends the file by one record.
                        this.binWriter.BaseStream.Write(valueAsArray, 0, valueAsArray.Length);
                        this.binWriter.BaseStream.Flush();
                        this.binWriter.BaseStream.Position = this.binWriter.BaseStream.Length;

                        // The inserted record now belongs to the disk-only part.
                        this.SourceDataCountOnlyOnDisk += 1;
                    }
                }
                finally
                {
                    if (this.SyncBusy)
                        Logger.Info(CultureInfo.InvariantCulture, "LargeListBase: StoreValueOnDisk(sourceIndex, value) held lock for others");
                    Monitor.Exit(this.SyncRoot);
                }
            }
            else
            {
                this.SyncBusy = true;
                Logger.Error(CultureInfo.InvariantCulture, "LargeListBase: StoreValueOnDisk(sourceIndex, value) failed to obtain lock!");
            }
        }

        /// <summary>
        /// Overwrites the record at index in place and restores the stream position, so a position
        /// set elsewhere is kept; does nothing for a read-only file. The read-ahead cache needs no
        /// update because cache hits happen only when the file has no writer.
        /// </summary>
        protected void ReplaceSourceSampleOnDisk(int index, T value)
        {
            if (Monitor.TryEnter(this.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    if (this.binWriter != null)
                    {
                        var tmpPos = this.binWriter.BaseStream.Position;
                        this.binWriter.BaseStream.Position = index * this.InternalDataSize;
                        this.binWriter.Write(this.ConvertStoredValueToDiskValue(value));
                        this.binWriter.Flush();
                        this.binWriter.BaseStream.Position = tmpPos;
                    }
                }
                finally
                {
                    if (this.SyncBusy)
                        Logger.Info(CultureInfo.InvariantCulture, "LargeListBase: ReplaceSourceSampleOnDisk() held lock for others");
                    Monitor.Exit(this.SyncRoot);
                }
            }
            else
            {
                this.SyncBusy = true;
                Logger.Error(CultureInfo.InvariantCulture, "LargeListBase: ReplaceSourceSampleOnDisk() failed to obtain lock!");
            }
        }

        /// <summary>
        /// Reads count records from beginIndex and decodes them. Cache hits, full or partial, are
        /// used only for read-only files, so writes through binWriter never meet stale cached
        /// bytes. On a miss the cache is refilled when the file is read-only and a run of
        /// continuing reads has been seen, or whenever the whole disk-only part fits in 1 MiB.
        /// </summary>
        protected ICollection<T> GetStoredValuesFromDisk(int beginIndex, int count)
        {
            //Cache for DataValue scan
            var result = new List<T>();

            if (Monitor.TryEnter(this.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    // Example: InternalDataSize 8 and count 100 give 800 bytes.
                    var length = this.InternalDataSize * count;

                    var temp = new byte[length];
                    var isReadOnlyFile = true;

                    // Flush(true) writes the stream buffer and asks the OS to flush to the device;
                    // having a writer also rules out the cache hits below.
                    if (this.binWriter != null)
                    {
                        //First flush to disk if binWriter is active
                        ((FileStream)this.binWriter.BaseStream).Flush(true);

                        isReadOnlyFile = false;
                    }

                    //Now actually read the correct stream
                    if (this.DataStorageConnected)
                    {
                        // A read starting where the previous one ended lowers readAhead, any other
                        // read sets it to 3, so the fourth read of an unbroken run reaches 0. Both
                        // fields start at 0, so a first read at index 0 already counts as
                        // continuing.
                        long beginPosition = this.InternalDataSize * beginIndex;

                        // if reading from page is appends, increase cache
                        if (beginIndex == this.previousReadIndexEnd)
                            this.readAhead--;
                        else
                            this.readAhead = 3;

                        // start read ahead
                        this.previousReadIndexEnd = beginIndex + count;
                        //Data in cache
                        if (isReadOnlyFile && (beginPosition >= this.cacheStartPosition) &&
                            (beginPosition + length <= this.cacheEndPosition))
                        {
                            //Copy bytes from cache
                            Buffer.BlockCopy(this.readAheadCache, (int)(beginPosition - this.cacheStartPosition), temp,
                                0, length);
                        }
                        //Data partly in cache
                        else if (isReadOnlyFile && (beginPosition >= this.cacheStartPosition) &&
                                 (beginPosition < this.cacheEndPosition))
                        {
                            // Example: cache bytes 0 to 8000 and a request of 800 bytes at 7900:
                            // 100 bytes come from the cache and 700 are read from the file at
                            // offset 8000.
                            var partLength = (int)(this.cacheEndPosition - beginPosition);

                            //Copy bytes from cache
                            Buffer.BlockCopy(this.readAheadCache, (int)(beginPosition - this.cacheStartPosition), temp,
                                0, partLength);

                            //Load remaining bytes from disk
                            if (this.binReader == null)
                            {
                                Jalmetor.NovaScope.Logging.Logger.Error("LargeListBase.GetStoredValuesFromDisk: binReader was null while using cache");
                                throw new NullReferenceException("binReader was null while using cache");
                            }
                            this.binReader.BaseStream.Position = this.cacheEndPosition;
                            this.binReader.Read(temp, partLength, length - partLength);
                        }
                        else
                        {
                            //Data not in cache
                            if ((isReadOnlyFile && (this.readAhead <= 0 && length        <= MaxDataSizeInMemory)) || (this.SourceDataCountOnlyOnDisk * this.InternalDataSize <= MaxDataSizeInMemory))
                            {
                                //Data could be buffered

                                if (this.binReader == null)
                                {
                                    Jalmetor.NovaScope.Logging.Logger.Error("LargeListBase.GetStoredValuesFromDisk: binReader was null while using cache, with new read ahead");
                                    throw new NullReferenceException("binReader was null while using cache, with new read ahead");
                                }

                                // Near the file start (beginIndex up to 300) or when the whole
                                // disk part fits, the cache starts at byte 0; otherwise it starts
                                // at the request. Example: 1000 records of 8 bytes give an
                                // 8000-byte cache of the whole disk part, so later reads of a
                                // read-only file anywhere in it hit the cache.
                                var cacheSize = 0;
                                if (beginIndex <= 300 ||
                                    (this.SourceDataCountOnlyOnDisk * this.InternalDataSize <= MaxDataSizeInMemory))
                                {
                                    cacheSize = Math.Min(this.SourceDataCountOnlyOnDisk * this.InternalDataSize,
                                        MaxDataSizeInMemory);
                                    this.binReader.BaseStream.Position = 0;
                                    this.cacheStartPosition = 0;
                                    this.cacheEndPosition = cacheSize;
                                }
                                else
                                {
                                    cacheSize = Math.Min((this.SourceDataCountOnlyOnDisk - beginIndex) *
                                                         this.InternalDataSize, MaxDataSizeInMemory);
                                    this.binReader.BaseStream.Position = beginPosition;
                                    this.cacheStartPosition = beginPosition;
                                    this.cacheEndPosition = beginPosition + cacheSize;
                                }

                                this.readAheadCache = new byte[cacheSize];
                                this.binReader.Read(this.readAheadCache, 0, cacheSize);

                                // The requested bytes are copied out of the freshly loaded cache.
                                Buffer.BlockCopy(this.readAheadCache, (int)(beginPosition - this.cacheStartPosition),
                                    temp, 0, length);
                            }
                            else
                            {
                                //Data too big to buffer because badly formatted XData
                                if (this.binReader == null)
                                {
                                    Jalmetor.NovaScope.Logging.Logger.Error("LargeListBase.GetStoredValuesFromDisk: binReader was null while using cache, without new read ahead");
                                    throw new NullReferenceException("binReader was null while using cache, without new read ahead");
                                }

                                this.binReader.BaseStream.Position = beginPosition;
                                this.binReader.Read(temp, 0, length);

                                //Cache only small timespans to bypass resample problem!
                                if ((this.readAheadCache.Length == 0) && (length > this.InternalDataSize))
                                {
                                    // Seeds an empty cache with at most the first 1 MiB of this
                                    // read, only when it spans more than one record.
                                    var cacheSize = Math.Min(length, MaxDataSizeInMemory);
                                    this.readAheadCache = new byte[cacheSize];
                                    Buffer.BlockCopy(temp, 0, this.readAheadCache, 0, cacheSize);
                                    this.cacheStartPosition = beginPosition;
                                    this.cacheEndPosition = beginPosition + cacheSize;
                                }
                            }
                        }
                    }

                    //Now store for resulting stream
                    for (var rawDataTempIndex = 0; rawDataTempIndex < length; rawDataTempIndex += this.InternalDataSize)
                    {
                        // Records are decoded at steps of InternalDataSize through temp; a null
                        // value is left out, so the list can be shorter than count.
                        var value = this.ConvertDiskValueToStoredValue(temp, rawDataTempIndex);
                        if (value != null)
                            result.Add(value);
                    }
                }
                finally
                {
                    if (this.SyncBusy)
                        Logger.Info(CultureInfo.InvariantCulture, "LargeListBase: GetStoredValuesFromDisk() held lock for others");
                    Monitor.Exit(this.SyncRoot);
                }
            }
            else
            {
                this.SyncBusy = true;
                Logger.Error(CultureInfo.InvariantCulture, "LargeListBase: GetStoredValuesFromDisk() failed to obtain lock!");
            }

            // If the lock timed out the list is empty.
            return result;
        }

        /// <summary>
        /// Translates source indexes to buffer indexes by subtracting SourceDataCountOnlyOnDisk;
        /// endIndex is treated as the last retained sample.
        /// </summary>
        private void CropSourceDataBuffer(int startIndex, int endIndex)
        {
            var cropStartIndex = startIndex - this.SourceDataCountOnlyOnDisk;
            var cropEndIndex = endIndex - this.SourceDataCountOnlyOnDisk;

            // The leading removal happens only when cropStartIndex is positive and also below
            // SourceDataCountOnlyOnDisk.
            if (cropStartIndex > 0 && cropStartIndex < SourceDataCountOnlyOnDisk)
                this.SourceDataBuffer.RemoveRange(0, cropStartIndex);

            // Example: disk-only 100, buffer 50 and endIndex 120 give cropEndIndex 20, so buffer
            // entries 21 to 49 are removed and 21 remain; an endIndex below 100 gives a negative
            // value and empties the buffer.
            if (cropEndIndex > -1)
            {
                if (cropEndIndex < this.SourceDataBuffer.Count - 1)
                    this.SourceDataBuffer.RemoveRange(cropEndIndex + 1, this.SourceDataBuffer.Count - 1 - cropEndIndex);
            }
            else
            {
                this.SourceDataBuffer.Clear();
            }
        }

        /// <summary>
        /// Copies the kept records to a temporary file beside the data file and, when anything was
        /// cut, swaps it in and reconnects. Records from startIndex up to, not including, the
        /// smaller of endIndex and SourceDataCountOnlyOnDisk are kept.
        /// </summary>
        private void CropDataOnDisk(int startIndex, int endIndex)
        {
            var tempOutputFile = this.dataStoragePath + ".tmp";
            var modified = false;

            using (var outputStream = new FileStream(tempOutputFile, FileMode.Create))
            {
                using (var outputWriter = new BinaryWriter(outputStream))
                {
                    // only need to delete if data is on disk
                    int amountToKeep = Math.Min(endIndex, this.SourceDataCountOnlyOnDisk) - startIndex;
                    // Example: startIndex 10, endIndex 50 and 100 records on disk keep 40 records;
                    // a zero or negative amount leaves the data file untouched.
                    if (amountToKeep > 0)
                    {
                        if (startIndex > 0 || endIndex < this.SourceDataCountOnlyOnDisk - 1)
                        {
                            // we want to delete data on disk
                            int length;
                            // The copy buffer is capped at 50 MiB, so larger ranges are copied in
                            // several passes.
                            var buf = new byte[Math.Min(amountToKeep * this.InternalDataSize, 50 * 1024 * 1024)];

                            if (this.binReader == null)
                            {
                                Jalmetor.NovaScope.Logging.Logger.Error("LargeListBase.CropDataOnDisk: binReader was null ");
                                throw new NullReferenceException("binReader was null");
                            }

                            if (Monitor.TryEnter(this.SyncRoot, FactorySettings.LockTimeout))
                            {
                                try
                                {
                                    this.binReader.BaseStream.Position = startIndex * this.InternalDataSize;
                                    // remaining bounds the copy to the kept bytes even when the
                                    // file holds more, such as records written from the buffer.
                                    long remaining = (long)amountToKeep * this.InternalDataSize;

                                    // Only the kept samples are copied, up to endIndex
                                    while (remaining > 0 && (length = this.binReader.Read(buf, 0, (int)Math.Min(buf.Length, remaining))) > 0)
                                    {
                                        outputWriter.Write(buf, 0, length);
                                        remaining -= length;
                                    }
                                }
                                finally
                                {
                                    if (this.SyncBusy)
                                        Logger.Info(CultureInfo.InvariantCulture,
                                            "LargeListBase: CropDataOnDisk() held lock for others");
                                    Monitor.Exit(this.SyncRoot);
                                }
                            }
                            else
                            {
                                this.SyncBusy = true;
                                Logger.Error(CultureInfo.InvariantCulture,
                                    "LargeListBase: CropDataOnDisk() failed to obtain lock!");
                            }

                            // The kept records become the whole disk-only part.
                            this.SourceDataCountOnlyOnDisk = amountToKeep;
                            modified = true;
                        }
                    }
                }
            }

            // rename files so if things go wrong, we don't lose the XData
            if (modified)
            {
                // Disconnecting closes the stream so the file can be replaced; reconnecting goes
                // through the container and, since the file now exists, reopens it read-only and
                // recounts the records from its length.
                this.DisconnectFromStorage();
                File.Move(tempOutputFile, this.dataStoragePath, true);
                this.ConnectToDataStorage();
            }
        }
    }
}
