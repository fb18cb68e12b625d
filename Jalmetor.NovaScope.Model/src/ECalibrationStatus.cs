/*
 * Stages and outcomes of a calibration, from None through the waiting states to Success, Failed or
 * Interrupted.
 */
namespace Jalmetor.NovaScope.Model
{
  public enum ECalibrationStatus
  {
    None,
    Start,
    WaitingBeforeRecalibrate,
    WaitingForStablePressure,
    WaitingForBeatsAfterPhysiocalEnable,
    WaitingForBeatsAfterPhysiocal,
    ReadyToStart,
    Running,
    Success,
    Failed,
    Interrupted
  }
}
