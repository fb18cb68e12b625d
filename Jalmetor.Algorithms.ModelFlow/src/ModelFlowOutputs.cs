/*
 * Aggregates the per-sample algorithm results (sample index, reconstructed waves, beat detection,
 * pressure-derived values, hemodynamics, indexed values) and converts them to and from a
 * ModelFlowAPI.SModelFlowOutputs struct. The parameterless constructor creates every part so that
 * StructToClass can update them in place. ClassToStruct builds a fresh outer struct from each
 * part's ToStruct.
 */
namespace Jalmetor.Algorithms.ModelFlow
{
  public class ModelFlowOutputs
  {
    public ModelFlowOutputs()
    {
      this.SampleIndex = new SampleIndex();
      this.Reconstructed = new Reconstructed();
      this.Detection = new Detection();
      this.PressureDerived = new PressureDerived();
      this.Hemodynamics = new Hemodynamics();
      this.Indexed = new Indexed();
    }

    /// <summary>
    /// Chains to the parameterless constructor first, because StructToClass calls Update on parts
    /// that must already exist.
    /// </summary>
    internal ModelFlowOutputs(ModelFlowAPI.SModelFlowOutputs modelFlowOutputs)
      : this()
    {
      StructToClass(modelFlowOutputs);
    }

    public SampleIndex SampleIndex { get; private set; }
    public Reconstructed Reconstructed { get; private set; }
    public Detection Detection { get; private set; }
    public PressureDerived PressureDerived { get; private set; }
    public Hemodynamics Hemodynamics { get; private set; }
    public Indexed Indexed { get; private set; }

    internal void StructToClass(ModelFlowAPI.SModelFlowOutputs modelFlowOutputs)
    {
      this.SampleIndex.Update(modelFlowOutputs.SampleIndex);
      this.Reconstructed.Update(modelFlowOutputs.Reconstructed);
      this.Detection.Update(modelFlowOutputs.Detection);
      this.PressureDerived.Update(modelFlowOutputs.PressureDerived);
      this.Hemodynamics.Update(modelFlowOutputs.Hemodynamics);
      this.Indexed.Update(modelFlowOutputs.Indexed);
    }

    /// <summary>
    /// No struct is kept here, unlike in the input classes; every field comes from the current
    /// property values.
    /// </summary>
    internal ModelFlowAPI.SModelFlowOutputs ClassToStruct()
    {
      return new ModelFlowAPI.SModelFlowOutputs()
      {
        SampleIndex = this.SampleIndex.ToStruct(),
        Reconstructed = this.Reconstructed.ToStruct(),
        Detection = this.Detection.ToStruct(),
        PressureDerived = this.PressureDerived.ToStruct(),
        Hemodynamics = this.Hemodynamics.ToStruct(),
        Indexed = this.Indexed.ToStruct()
      };
    }
  }
}
