/*
 * Converts calibrate-flow settings between the ModelFlowAPI struct and a class with one percentage
 * property, treating a zero percentage as 100.
 */
namespace Jalmetor.Algorithms.ModelFlow
{
  internal class CalibrateFlow
  {
    private ModelFlowAPI.SCalibrateFlow calibrateFlowStruct;

    public CalibrateFlow()
    {
      this.CalFlowFactor_perc = 100.0;
    }

    internal CalibrateFlow(ModelFlowAPI.SCalibrateFlow calibrateFlow)
      : this()
    {
      // A zero factor from the struct takes the default of 100 set by the parameterless
      // constructor, so 0 becomes 100.0 before FromStruct reads it.
      if (calibrateFlow.CalFlowFactor_perc == 0)
      {
        calibrateFlow.CalFlowFactor_perc = this.CalFlowFactor_perc;
      }
      FromStruct(calibrateFlow);
    }

    /// <summary>
    /// Percentage to adjust calibrated flow 100.0=100%
    /// </summary>
    public double CalFlowFactor_perc { get; set; }

    #region Internal conversion methods

    internal void FromStruct(ModelFlowAPI.SCalibrateFlow calibrateFlow)
    {
      calibrateFlowStruct = calibrateFlow;

      CalFlowFactor_perc = calibrateFlowStruct.CalFlowFactor_perc;

      // to ensure compatible with previous version in which this parameter did not exist.
      if (CalFlowFactor_perc == 0)
      {
        CalFlowFactor_perc = 100;
      }
    }

    internal ModelFlowAPI.SCalibrateFlow ToStruct()
    {
      // Only the percentage is written back; the struct's other fields stay as last read by
      // FromStruct.
      calibrateFlowStruct.CalFlowFactor_perc = CalFlowFactor_perc;

      return calibrateFlowStruct;
    }

        #endregion
    }
}
