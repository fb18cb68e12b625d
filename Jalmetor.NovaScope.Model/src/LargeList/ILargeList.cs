namespace Jalmetor.NovaScope.Model.LargeList
{
  /// <summary>
  /// Base contract for sample lists that cache part of their data in memory and keep the rest in a
  /// disk file. SourceDataCount includes the disk samples, so it is never below
  /// SourceDataCountOnlyOnDisk. Clear also clears the disk, while Flush frees the buffer for reuse
  /// and starts a new data file.
  /// </summary>
  public interface ILargeList : IDisposable
  {
    /// <summary>
    /// Number of samples in the source data store (including disk)
    /// </summary>
    int SourceDataCount { get; }
    /// <summary>
    /// Number of samples in the source on disk only
    /// </summary>
    int SourceDataCountOnlyOnDisk { get; }
    /// <summary>
    /// The path the source data is stored on
    /// </summary>
    string DataStoragePath { get; set; }
    /// <summary>
    /// The number of samples cached in the internal data store
    /// </summary>
    int InternalDataSize { get; }

    /// <summary>
    /// A flag indicating if the data storage is currently connected
    /// </summary>
    bool DataStorageConnected { get; }


    /// <summary>
    /// Resets the values and clears the disk
    /// </summary>
    void Clear();
    /// <summary>
    /// Flushes the data in the internal buffer to the disk allowing it to be re-used. Could also save the data on the disk if writeToDisk is true.
    /// A new Datafile is created on the disk to store the remainding data. This can be used for multi-measurements
    /// </summary>
    void Flush(bool writeToDisk);
    /// <summary>
    /// Connects this list to the Datastorage.
    /// </summary>
    void ConnectToDataStorage();
    /// <summary>
    /// Initializes a new datafille. Does not disconnect the current storage. This can be used for multi-measurements
    /// </summary>
    void InitializeDataStorage();
    /// <summary>
    /// Disconnects this list from the Datastorage.
    /// </summary>
    void DisconnectFromStorage();
    /// <summary>
    /// Crops all the data based on the source indexes.
    /// </summary>
    void CropOnIndexes(int startSourceIndex, int endSourceIndex);
  }
}
