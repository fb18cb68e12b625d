using System;

namespace Jalmetor.Algorithms.ModelFlow
{
  /// <summary>
  /// Beat-derived flow, resistance and variation values copied from one native output.
  /// </summary>
  public class Hemodynamics
  {
    public Hemodynamics()
    {
    }

    internal Hemodynamics(ModelFlowAPI.SHemodynamics hemodynamics)
      : this()
    {
      Update(hemodynamics);
    }

    /// <summary>
    /// 1 if new data has arrived since previous call
    /// </summary>
    public bool NewData { get; set; }

    /// <summary>
    /// Time between systolic foot and upstroke. Upstroke is either the maximum slope or the slope across the user specified treshold of 50% of flow.
    /// </summary>
    public double TimeUpstroke_s { get; private set; }

    /// <summary>
    /// Stroke volume
    /// </summary>
    public double SV_ml { get; private set; }

    /// <summary>
    /// cardiac output (=(SV*HR)/1000)
    /// </summary>
    public double CO_l_per_min { get; private set; }

    /// <summary>
    /// Left ventricular ejection time corrected using Weissler's regression equation (116.6+4.2*HR)
    /// </summary>
    public double LVET_ms { get; private set; }

    /// <summary>
    /// The aortic input impedance
    /// </summary>
    public double Zao_MU { get; private set; }

    /// <summary>
    /// Windkessel compliance
    /// </summary>
    public double Cwk_ml_per_mmHg { get; private set; }

    /// <summary>
    /// Peripheral vascular resistance = LPF( diastolic pressure/flow)*1377.9 (wiggers factor)
    /// </summary>
    public double Rp_MU { get; private set; }

    /// <summary>
    /// Total peripheral resistance = MAP/CO
    /// </summary>
    public double TPR_MU { get; private set; }

    /// <summary>
    /// Maximum aorta area
    /// </summary>
    public double MaxAortaArea_mm2 { get; private set; }

    /// <summary>
    /// Stroke Predictor Variation = internal use
    /// </summary>
    public double SPV { get; private set; }

    /// <summary>
    /// Pressure Predictor Variation = internal use
    /// </summary>
    public double PPV { get; private set; }

    /// <summary>
    /// Stroke Volume Variation =  internal use
    /// </summary>
    public double SVV { get; private set; }

    internal void Update(ModelFlowAPI.SHemodynamics hemodynamics)
    {
      // Any nonzero native flag reads as true; ToStruct writes it back as 1.
      NewData = Convert.ToBoolean(hemodynamics.NewData);
      TimeUpstroke_s = hemodynamics.TimeUpstroke_s;
      SV_ml = hemodynamics.SV_ml;
      CO_l_per_min = hemodynamics.CO_l_per_min;
      LVET_ms = hemodynamics.LVET_ms;
      // The MU suffix names the unit of the native value; it is passed through unscaled.
      Zao_MU = hemodynamics.Zao_MU;
      Cwk_ml_per_mmHg = hemodynamics.Cwk_ml_per_mmHg;
      Rp_MU = hemodynamics.Rp_MU;
      TPR_MU = hemodynamics.TPR_MU;
      MaxAortaArea_mm2 = hemodynamics.MaxAortaArea_mm2;
      SPV = hemodynamics.SPV;
      PPV = hemodynamics.PPV;
      SVV = hemodynamics.SVV;
    }

    /// <summary>
    /// Builds a new struct each call; no native fields beyond these are preserved.
    /// </summary>
    internal ModelFlowAPI.SHemodynamics ToStruct()
    {
      return new ModelFlowAPI.SHemodynamics()
      {
        NewData = Convert.ToInt32(NewData),
        TimeUpstroke_s = TimeUpstroke_s,
        SV_ml = SV_ml,
        CO_l_per_min = CO_l_per_min,
        LVET_ms = LVET_ms,
        Zao_MU = Zao_MU,
        Cwk_ml_per_mmHg = Cwk_ml_per_mmHg,
        Rp_MU = Rp_MU,
        TPR_MU = TPR_MU,
        MaxAortaArea_mm2 = MaxAortaArea_mm2,
        SPV = SPV,
        PPV = PPV,
        SVV = SVV
      };
    }
  }
}
