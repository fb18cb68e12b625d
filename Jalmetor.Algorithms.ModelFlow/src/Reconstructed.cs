namespace Jalmetor.Algorithms.ModelFlow
{
  /// <summary>
  /// Each reconstructed sample comes with its delay, so sample Index minus the delay locates it;
  /// e.g. index 1000 with delay 40 belongs to sample 960.
  /// </summary>
  public class Reconstructed
  {
    public Reconstructed()
    {
    }

    internal Reconstructed(ModelFlowAPI.SReconstructed reconstructed)
      : this()
    {
      Update(reconstructed);
    }

    /// <summary>
    /// Input brachial pulsewave delay in samples (current index - reconstructed index)
    /// </summary>
    public int ReBAPDelay_samples { get; private set; }

    /// <summary>
    /// Reconstructed brachial pulsewave
    /// </summary>
    public double ReBAP_mmHg { get; private set; }

    /// <summary>
    /// Aortic pulse wave delay in samples (current index - reconstructed index)
    /// </summary>
    public int ReAoPDelay_samples { get; private set; }

    /// <summary>
    /// Reconstructed aorotic pulse wave
    /// </summary>
    public double ReAoP_mmHg { get; private set; }

    /// <summary>
    /// Flow delay in samples (current index - reconstructed index)
    /// </summary>
    public int FlowDelay_samples { get; private set; }

    /// <summary>
    /// Reconstructed flow
    /// </summary>
    public double Flow_l_per_min { get; private set; }

    /// <summary>
    /// Delays are passed through as native gives them; nothing here checks they are nonnegative.
    /// </summary>
    internal void Update(ModelFlowAPI.SReconstructed reconstructed)
    {
      ReBAPDelay_samples = reconstructed.ReBAPDelay_samples;
      ReBAP_mmHg = reconstructed.ReBAP_mmHg;
      ReAoPDelay_samples = reconstructed.ReAoPDelay_samples;
      ReAoP_mmHg = reconstructed.ReAoP_mmHg;
      FlowDelay_samples = reconstructed.FlowDelay_samples;
      Flow_l_per_min = reconstructed.Flow_l_per_min;
    }

    internal ModelFlowAPI.SReconstructed ToStruct()
    {
      return new ModelFlowAPI.SReconstructed()
      {
        ReBAPDelay_samples = ReBAPDelay_samples,
        ReBAP_mmHg = ReBAP_mmHg,
        ReAoPDelay_samples = ReAoPDelay_samples,
        ReAoP_mmHg = ReAoP_mmHg,
        FlowDelay_samples = FlowDelay_samples,
        Flow_l_per_min = Flow_l_per_min
      };
    }
  }
}
