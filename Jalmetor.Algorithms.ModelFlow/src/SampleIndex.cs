namespace Jalmetor.Algorithms.ModelFlow
{
  /// <summary>
  /// Position of the current sample in the stream since start.
  /// </summary>
  public class SampleIndex
  {
    public SampleIndex()
    {
    }

    internal SampleIndex(ModelFlowAPI.SSampleIndex sampleIndex)
      : this()
    {
      Update(sampleIndex);
    }

    /// <summary>
    /// Sample time since start in seconds. Can stop at max. float value=3600s
    /// </summary>
    public double SampleTime_sec { get; private set; }

    /// <summary>
    /// Sample index since start 0..max. uint.
    /// </summary>
    public long Index { get; private set; }

    internal void Update(ModelFlowAPI.SSampleIndex sampleIndex)
    {
      SampleTime_sec = sampleIndex.SampleTime_sec;
      // Index is held as long but returned to native as uint, so values above uint.MaxValue wrap
      // on ToStruct.
      Index = sampleIndex.Index;
    }

    internal ModelFlowAPI.SSampleIndex ToStruct()
    {
      return new ModelFlowAPI.SSampleIndex()
      {
        SampleTime_sec = SampleTime_sec,
        Index = (uint)Index
      };
    }
  }
}
