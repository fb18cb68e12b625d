namespace Jalmetor.NovaScope.General.Enums.NanoCore;

/// <summary>
/// Error enum. Every asynchronous bit corresponds with an error
/// that can abort the measurement.
///
/// Note that a lot of errors are considered internal and are
/// converted to "NonInvBPerror" without decimals, so the
/// actual cause is concealed to set apps.
/// </summary>
public enum EError : int
{
    /// <summary>
    /// Zero is the only value meaning the measurement was not aborted. Codes run 1 to 44 with no
    /// member at 38, so a raw 38 cast to this type prints as the number.
    /// </summary>
    NoError = 0,
    GeneralError = 1,
    LedContr_erro_LowControlVolt = 2,
    LedContr_erro_HighControlVolt = 3,
    LedContr_erro_HighLedCurrent = 4,
    LedContr_erro_TooManyIteratio = 5,
    LedContr_erro_CurrBelowDrift = 6,
    LedContr_erro_CurrAboveDrift = 7,
    LedContr_erro_VoltBelowRange = 8,
    LedContr_erro_VoltAboveRange = 9,
    Plethysm_erro_TooMuchLight = 10,
    PhysScan_erro_SyncBeatTimeOut = 11,
    PhysScan_erro_ScanFailed = 12,
    PhysScan_erro_BeatDownTimeOut = 13,
    PresMoni_erro_IncorrectPress = 14,
    PresMoni_erro_UnstablePress = 15,
    ManoBeDe_erro_PressTooLow = 16,
    SignInMo_erro_MeanPressLow = 17,
    SignInMo_erro_UnacceptableP = 18,
    SignInMo_erro_MeanPressHigh = 19,
    PreContr_erro_CuffPreSensRang = 20,
    PreContr_erro_VolPreSensRang = 21,
    PreContr_erro_CuffPreExceed = 22,
    PreContr_erro_CuffPreExceLong = 23,
    PreContr_erro_VolPreExceed = 24,
    PreContr_erro_CurrExceedLong = 25,
    SysIntgr_erro_VoltageSenseFailure = 26,
    SysIntgr_erro_HcuRefSenseFailure = 27,
    SysIntgr_erro_PletRefSenseFailure = 28,
    SysIntgr_erro_HouseTempSenseFailure = 29,
    SysIntgr_erro_cuffPressureSenseFailure = 30,
    SysIntgr_erro_volumePressureSenseFailure = 31,
    SysIntgr_erro_VoltageOutLimits = 32,
    SysIntgr_erro_HcuRefOutLimits = 33,
    SysIntgr_erro_PletRefOutLimits = 34,
    SysIntgr_erro_cuffPressureSignalOffset = 35,
    SysIntgr_erro_volumePressureSignalOffset = 36,
    SysIntgr_erro_pressureSensorTimeout = 37,
    /// <summary>
    /// The numbering skips 38 here. Code 39 maps to NibpmError 1039 by adding 1000.
    /// </summary>
    AppContr_erro_PressureToHigh = 39,
    AppContr_erro_caseTemperatureOutLimits = 40,
    AppContr_erro_pcbTemperatureOutLimits = 41,
    AppContr_erro_MeasurementToLong = 42,
    HcuContr_erro_hcuOffsetToBig = 43,
    HcuContr_erro_NotAllowed = 44,
}
