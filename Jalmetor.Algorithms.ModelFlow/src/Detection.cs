using System;

namespace Jalmetor.Algorithms.ModelFlow
{
  /// <summary>
  /// Beat detection flags from native, each stored there as int.
  /// </summary>
  public class Detection
  {
    public Detection()
    {
    }

    internal Detection(ModelFlowAPI.SDetection detection)
      : this()
    {
      Update(detection);
    }

    /// <summary>
    /// Indicates if detection box (maximum change of SBP between two beats) is activated
    /// </summary>
    public bool DetectPhysiocalActive { get; private set; }

    /// <summary>
    /// Strong indication that there is no valid beat but a local noise max
    /// </summary>
    public bool DetectNoBeat { get; private set; }

    /// <summary>
    /// A false beat was detected. The last detected beat is probably an artefact and not a true beat.
    /// </summary>
    public bool DetectFalseBeat { get; private set; }

    /// <summary>
    /// Any nonzero int reads as true; a round trip stores 1, not the original value.
    /// </summary>
    internal void Update(ModelFlowAPI.SDetection detection)
    {
      DetectPhysiocalActive = Convert.ToBoolean(detection.DetectPhysiocalActive);
      DetectNoBeat = Convert.ToBoolean(detection.DetectNoBeat);
      DetectFalseBeat = Convert.ToBoolean(detection.DetectFalseBeat);
    }

    internal ModelFlowAPI.SDetection ToStruct()
    {
      return new ModelFlowAPI.SDetection()
      {
        DetectPhysiocalActive = Convert.ToInt32(DetectPhysiocalActive),
        DetectNoBeat = Convert.ToInt32(DetectNoBeat),
        DetectFalseBeat = Convert.ToInt32(DetectFalseBeat)
      };
    }
  }
}
