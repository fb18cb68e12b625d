using System;

namespace Jalmetor.Algorithms.ModelFlow
{
  /// <summary>
  /// Per-beat pressure summaries for both the reconstructed brachial and finger waves.
  /// </summary>
  public class PressureDerived
  {
    public PressureDerived()
    {
    }

    internal PressureDerived(ModelFlowAPI.SPressureDerived pressureDerived)
      : this()
    {
      Update(pressureDerived);
    }

    /// <summary>
    /// 1 if new data has arrived since previous call
    /// </summary>
    public bool NewData { get; set; }

    /// <summary>
    /// Time between systolic foot and systolic max or 50% max
    /// </summary>
    public double TimeUpstroke_s { get; private set; }

    /// <summary>
    /// Systolic pressure unit estimated SYS_MMHG and SYS_REBAP_MMHG
    /// </summary>
    public double DeltaSYSreBAP_mmHg { get; private set; }

    /// <summary>
    /// Reconstructed systolic brachial pressure
    /// </summary>
    public double SysReBAP_mmHg { get; private set; }

    /// <summary>
    /// Reconstructed diastolic brachial pressure
    /// </summary>
    public double DiaReBAP_mmHg { get; private set; }

    /// <summary>
    /// Reconstructed mean brachial pressure
    /// </summary>
    public double MapReBAP_mmHg { get; private set; }

    /// <summary>
    /// Systolic finger pressure
    /// </summary>
    public double SysFinAP_mmHg { get; private set; }

    /// <summary>
    /// Diastolic finger pressure
    /// </summary>
    public double DiaFinAP_mmHg { get; private set; }

    /// <summary>
    /// Mean finger pressure
    /// </summary>
    public double MapFinAP_mmHg { get; private set; }

    /// <summary>
    /// Inter beat interval
    /// </summary>
    public double IBI_ms { get; private set; }

    /// <summary>
    /// Heart rate
    /// </summary>
    public double HR_beats_per_min { get; private set; }

    /// <summary>
    /// Max slope of the pulse (mmHg/s)
    /// </summary>
    public double Dpdt_mmHg_per_s { get; private set; }

    /// <summary>
    /// Rate pressure product (HR*SYS)
    /// </summary>
    public double RPP_mmHg_per_min { get; private set; }

    /// <summary>
    /// Systolic pressure time integral
    /// </summary>
    public double SPTI_mmHg_s { get; private set; }

    /// <summary>
    /// Diastolic pressure time integral
    /// </summary>
    public double DPTI_mmHg_s { get; private set; }

    /// <summary>
    /// Diastolic /systolic pressure - time integral ratio
    /// </summary>
    public double DPTI_per_SPTI { get; private set; }

    /// <summary>
    /// Overwrites every field including NewData, so a value cleared by the caller is lost on the
    /// next update.
    /// </summary>
    internal void Update(ModelFlowAPI.SPressureDerived pressureDerived)
    {
      NewData = Convert.ToBoolean(pressureDerived.NewData);
      TimeUpstroke_s = pressureDerived.TimeUpstroke_s;
      DeltaSYSreBAP_mmHg = pressureDerived.DeltaSYSreBAP_mmHg;
      SysReBAP_mmHg = pressureDerived.SysReBAP_mmHg;
      DiaReBAP_mmHg = pressureDerived.DiaReBAP_mmHg;
      MapReBAP_mmHg = pressureDerived.MapReBAP_mmHg;
      SysFinAP_mmHg = pressureDerived.SysFinAP_mmHg;
      DiaFinAP_mmHg = pressureDerived.DiaFinAP_mmHg;
      MapFinAP_mmHg = pressureDerived.MapFinAP_mmHg;
      IBI_ms = pressureDerived.IBI_ms;
      HR_beats_per_min = pressureDerived.HR_beats_per_min;
      Dpdt_mmHg_per_s = pressureDerived.Dpdt_mmHg_per_s;
      RPP_mmHg_per_min = pressureDerived.RPP_mmHg_per_min;
      SPTI_mmHg_s = pressureDerived.SPTI_mmHg_s;
      DPTI_mmHg_s = pressureDerived.DPTI_mmHg_s;
      DPTI_per_SPTI = pressureDerived.DPTI_per_SPTI;
    }

    /// <summary>
    /// Returns a fresh struct; NewData goes back as 1 or 0.
    /// </summary>
    internal ModelFlowAPI.SPressureDerived ToStruct()
    {
      return new ModelFlowAPI.SPressureDerived()
      {
        NewData = Convert.ToInt32(NewData),
        TimeUpstroke_s = TimeUpstroke_s,
        DeltaSYSreBAP_mmHg = DeltaSYSreBAP_mmHg,
        SysReBAP_mmHg = SysReBAP_mmHg,
        DiaReBAP_mmHg = DiaReBAP_mmHg,
        MapReBAP_mmHg = MapReBAP_mmHg,
        SysFinAP_mmHg = SysFinAP_mmHg,
        DiaFinAP_mmHg = DiaFinAP_mmHg,
        MapFinAP_mmHg = MapFinAP_mmHg,
        IBI_ms = IBI_ms,
        HR_beats_per_min = HR_beats_per_min,
        Dpdt_mmHg_per_s = Dpdt_mmHg_per_s,
        RPP_mmHg_per_min = RPP_mmHg_per_min,
        SPTI_mmHg_s = SPTI_mmHg_s,
        DPTI_mmHg_s = DPTI_mmHg_s,
        DPTI_per_SPTI = DPTI_per_SPTI
      };
    }
  }
}
