/*
 * Groups the algorithm inputs (patient, pressure, pressure and flow calibration, ventilation)
 * built from a ModelFlowAPI.SModelFlowInputs struct. The constructor creates a wrapper for each
 * part from its sub-struct. FromStruct refreshes those same wrappers in place. ToStruct gathers
 * their structs back into the stored outer struct, whose other fields keep the values from the
 * last struct given.
 */
namespace Jalmetor.Algorithms.ModelFlow
{
  internal class ModelFlowInputs
  {
    private ModelFlowAPI.SModelFlowInputs modelFlowInputStruct;

    public ModelFlowInputs(ModelFlowAPI.SModelFlowInputs modelFlowInputStruct)
    {
      this.modelFlowInputStruct = modelFlowInputStruct;

      this.Patient = new Patient(this.modelFlowInputStruct.Patient);
      this.Pressure = new Pressure(this.modelFlowInputStruct.Pressure);
      this.CalibratePressure = new CalibratePressure(this.modelFlowInputStruct.CalibratePressure);
      this.CalibrateFlow = new CalibrateFlow(this.modelFlowInputStruct.CalibrateFlow);
      this.Ventilation = new Ventilation(this.modelFlowInputStruct.Ventilation);
    }

    public bool OnlyCalcOutput { get; private set; }
    public Patient Patient { get; set; }
    public Pressure Pressure { get; private set; }
    public CalibratePressure CalibratePressure { get; set; }
    public CalibrateFlow CalibrateFlow { get; set; }
    public Ventilation Ventilation { get; set; }

    /// <summary>
    /// Updates the existing part objects rather than creating new ones, so callers holding
    /// references to them see the new values.
    /// </summary>
    internal void FromStruct(ModelFlowAPI.SModelFlowInputs modelFlowInputStruct)
    {
      this.modelFlowInputStruct = modelFlowInputStruct;

      this.Patient.FromStruct(this.modelFlowInputStruct.Patient);
      this.Pressure.FromStruct(this.modelFlowInputStruct.Pressure);
      this.CalibratePressure.FromStruct(this.modelFlowInputStruct.CalibratePressure);
      this.CalibrateFlow.FromStruct(this.modelFlowInputStruct.CalibrateFlow);
      this.Ventilation.FromStruct(this.modelFlowInputStruct.Ventilation);
    }

    /// <summary>
    /// Each part's ToStruct also keeps its own unmapped fields, so the result mixes current
    /// property values with the last struct read.
    /// </summary>
    internal ModelFlowAPI.SModelFlowInputs ToStruct()
    {
      modelFlowInputStruct.Patient = this.Patient.ToStruct();
      modelFlowInputStruct.Pressure = this.Pressure.ToStruct();
      modelFlowInputStruct.CalibratePressure = this.CalibratePressure.ToStruct();
      modelFlowInputStruct.CalibrateFlow = this.CalibrateFlow.ToStruct();
      modelFlowInputStruct.Ventilation = this.Ventilation.ToStruct();

      return modelFlowInputStruct;
    }
  }
}
