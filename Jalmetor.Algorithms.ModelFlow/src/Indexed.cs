/*
 * Holds the indexed hemodynamic outputs read from a ModelFlowAPI.SIndexed struct as read-only
 * properties that only Update can set. ToStruct builds a new struct from the current values rather
 * than reusing a stored one.
 */
namespace Jalmetor.Algorithms.ModelFlow
{
  public class Indexed
  {
    public Indexed()
    {
    }

    internal Indexed(ModelFlowAPI.SIndexed indexed)
      : this()
    {
      Update(indexed);
    }

    /// <summary>
    /// Body surface area
    /// </summary>
    public double BSA_m2 { get; private set; }

    /// <summary>
    /// Stroke volume index
    /// </summary>
    public double SVI_ml_per_m2 { get; private set; }

    /// <summary>
    /// Cardiac index
    /// </summary>
    public double CI_l_per_min_m2 { get; private set; }

    /// <summary>
    /// Total peripheral resistance index.
    /// </summary>
    public double TPRI_MU_m2 { get; private set; }

    /// <summary>
    /// Copies all four values straight from the struct, with no checks or unit conversion.
    /// </summary>
    internal void Update(ModelFlowAPI.SIndexed indexed)
    {
      BSA_m2 = indexed.BSA_m2;
      SVI_ml_per_m2 = indexed.SVI_ml_per_m2;
      CI_l_per_min_m2 = indexed.CI_l_per_min_m2;
      TPRI_MU_m2 = indexed.TPRI_MU_m2;
    }

    internal ModelFlowAPI.SIndexed ToStruct()
    {
      return new ModelFlowAPI.SIndexed()
      {
        BSA_m2 = BSA_m2,
        SVI_ml_per_m2 = SVI_ml_per_m2,
        CI_l_per_min_m2 = CI_l_per_min_m2,
        TPRI_MU_m2 = TPRI_MU_m2
      };
    }
  }
}
