/*
 * Warning bits as a flags set: each member after NoWarning is one power of two, so several
 * warnings combine in one int.
 */
namespace Jalmetor.NovaScope.General.Enums.NanoCore;

/// <summary>
/// Warning enum.
/// </summary>
[System.Flags]
public enum EWarning : int
{
    /// <summary>
    /// Zero has no bit set, so HasFlag(NoWarning) is true for any value.
    /// </summary>
    NoWarning = 0,
    GeneralWarning = 1,
    PhysScan_warn_NewScanWithAHB = 2,
    PhysAdju_warn_BeatUpTimeOut = 4,
    PhysAdju_warn_BeatDownTimeOut = 8,
    ManoBeDe_warn_PulseVeryLow = 16,
    ManoBeDe_warn_NoPulse = 32,
    SignInMo_warn_DecreasePletSp = 64,
    OsciCont_warn_DecreasePletSp = 128,
    PreContr_warn_BadStart = 256,
    PreContr_warn_I2T_Protection = 512,
    PreContr_warn_HighCurrent = 1024,
    PreContr_warn_PlungerPosEnd = 2048,
    PreContr_warn_TrackingError = 4096,
    PreContr_warn_PowerLimit = 8192,
    SysIntgr_warn_PressureSensorTrend = 16384,
    /// <summary>
    /// Bit 15 is the highest used; for example, NoPulse 32 plus BadStart 256 gives 288.
    /// </summary>
    AppContr_warn_MeasurementLong = 32768,
}
