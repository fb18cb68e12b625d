using System;

namespace Jalmetor.Algorithms.ModelFlow
{
  /// <summary>
  /// The native struct holds the flags as int; they become bool here and go back as 0 or 1.
  /// </summary>
  internal class CalibratePressure
  {
    private ModelFlowAPI.SCalibratePressure calibratePressureStruct;

    public CalibratePressure()
    {
    }

    internal CalibratePressure(ModelFlowAPI.SCalibratePressure calibratePressure)
      : this()
    {
      FromStruct(calibratePressure);
    }

    /// <summary>
    /// Enable/disable calibration. true =  Enable calibration support
    /// </summary>
    public bool CalActive { get; set; }

    /// <summary>
    /// Calibration SBP / finger MMHg
    /// </summary>
    public double CalSYS_mmHg { get; set; }

    /// <summary>
    /// Calibration DBP / finger MMHg
    /// </summary>
    public double CalDIA_mmHg { get; set; }

    /// <summary>
    /// To force recalculation of the calibration.
    /// </summary>
    public bool CalCalcNow { get; set; }

    /// <summary>
    /// The slot which functions to set RBGMC
    /// </summary>
    public uint CalSetReadSlot { get; set; }

    /// <summary>
    /// The slot which functions to write RBGMC
    /// </summary>
    public uint CalSetWriteSlot { get; set; }

    /// <summary>
    /// The slot which functions to reset RBGMC
    /// </summary>
    public uint CalResetSlot { get; set; }

    /// <summary>
    /// Any nonzero native flag value reads as true, so a round trip turns values such as 2 into 1.
    /// </summary>
    internal void FromStruct(ModelFlowAPI.SCalibratePressure calibratePressure)
    {
      calibratePressureStruct = calibratePressure;

      CalActive = Convert.ToBoolean(calibratePressureStruct.CalActive);
      CalSYS_mmHg = calibratePressureStruct.CalSYS_mmHg;
      CalDIA_mmHg = calibratePressureStruct.CalDIA_mmHg;
      CalCalcNow = Convert.ToBoolean(calibratePressureStruct.CalCalcNow);
      CalSetReadSlot = calibratePressureStruct.CalSetReadSlot;
      CalSetWriteSlot = calibratePressureStruct.CalSetWriteSlot;
      CalResetSlot = calibratePressureStruct.CalResetSlot;
    }

    internal ModelFlowAPI.SCalibratePressure ToStruct()
    {
      // Convert.ToInt32 on bool gives exactly 1 or 0.
      calibratePressureStruct.CalActive = Convert.ToInt32(CalActive);
      calibratePressureStruct.CalSYS_mmHg = CalSYS_mmHg;
      calibratePressureStruct.CalDIA_mmHg = CalDIA_mmHg;
      calibratePressureStruct.CalCalcNow = Convert.ToInt32(CalCalcNow);
      calibratePressureStruct.CalSetReadSlot = CalSetReadSlot;
      calibratePressureStruct.CalSetWriteSlot = CalSetWriteSlot;
      calibratePressureStruct.CalResetSlot = CalResetSlot;

      return calibratePressureStruct;
    }
  }
}
