/*
 * Int error codes in two ranges: codes 1 to 30 have their own names, and the 1000 range repeats
 * EError's names with 1000 added to each value.
 */
namespace Jalmetor.NovaScope.General.Enums.Nibpm;

/// <summary>
/// Novascope error, a combination of errors.
/// </summary>
public enum NibpmError : int
{
    /// <summary>
    /// Zero means no error, as in EError, but codes 1 to 30 share numbers with EError and not
    /// meanings, so a plain cast from EError changes the meaning.
    /// </summary>
    NoError = 0,
    Online = 1,
    NoCommunication = 2,
    CommunicationSignalInUse = 3,
    NoDevice = 4,
    Disconnected = 5,
    NullPointer = 6,
    /// <summary>
    /// These match ENackError MessageNotAllowed and ParamValueOutOfRange, which are also 7 and 8.
    /// </summary>
    NotAllowed = 7,
    OutOfRange = 8,
    NoDriver = 9,
    WatchdogBarked = 10,
    ADCTimeout = 11,
    Electronics = 12,
    FingerTooThin = 13,
    ManometerNulling = 14,
    ADCNulling = 15,
    PressureUnstable = 16,
    CuffCable = 17,
    CpuOverload = 18,
    CuffOddSignal = 19,
    CuffConnection = 20,
    NoPlethysmogram = 21,
    AirSupply = 22,
    PowerSupply = 23,
    PressureOutOfRange = 24,
    PressureNoPattern = 25,
    CheckPressureXDucer = 26,
    RealTimeClock = 27,
    FrontEndConnection = 28,
    ReconnectFrontEnd = 29,
    FinalStop = 30,

    /// <summary>
    /// Each value here is the EError value plus 1000; for example,
    /// EError.PreContr_erro_CuffPreExceed 22 becomes 1022.
    /// </summary>
    GeneralError = 1001,
    LedContr_erro_LowControlVolt = 1002,
    LedContr_erro_HighControlVolt = 1003,
    LedContr_erro_HighLedCurrent = 1004,
    LedContr_erro_TooManyIteratio = 1005,
    LedContr_erro_CurrBelowDrift = 1006,
    LedContr_erro_CurrAboveDrift = 1007,
    LedContr_erro_VoltBelowRange = 1008,
    LedContr_erro_VoltAboveRange = 1009,
    Plethysm_erro_TooMuchLight = 1010,
    PhysScan_erro_SyncBeatTimeOut = 1011,
    PhysScan_erro_ScanFailed = 1012,
    PhysScan_erro_BeatDownTimeOut = 1013,
    PresMoni_erro_IncorrectPress = 1014,
    PresMoni_erro_UnstablePress = 1015,
    ManoBeDe_erro_PressTooLow = 1016,
    SignInMo_erro_MeanPressLow = 1017,
    SignInMo_erro_UnacceptableP = 1018,
    SignInMo_erro_MeanPressHigh = 1019,
    PreContr_erro_CuffPreSensRang = 1020,
    PreContr_erro_VolPreSensRang = 1021,
    PreContr_erro_CuffPreExceed = 1022,
    PreContr_erro_CuffPreExceLong = 1023,
    PreContr_erro_VolPreExceed = 1024,
    PreContr_erro_CurrExceedLong = 1025,
    SysIntgr_erro_VoltageSenseFailure = 1026,
    SysIntgr_erro_HcuRefSenseFailure = 1027,
    SysIntgr_erro_PletRefSenseFailure = 1028,
    SysIntgr_erro_HouseTempSenseFailure = 1029,
    SysIntgr_erro_cuffPressureSenseFailure = 1030,
    SysIntgr_erro_volumePressureSenseFailure = 1031,
    SysIntgr_erro_VoltageOutLimits = 1032,
    SysIntgr_erro_HcuRefOutLimits = 1033,
    SysIntgr_erro_PletRefOutLimits = 1034,
    SysIntgr_erro_cuffPressureSignalOffset = 1035,
    SysIntgr_erro_volumePressureSignalOffset = 1036,
    SysIntgr_erro_pressureSensorTimeout = 1037,
    /// <summary>
    /// 1038 is absent, matching the gap at 38 in EError, so the offset still holds: PressureToHigh
    /// 39 becomes 1039.
    /// </summary>
    AppContr_erro_PressureToHigh = 1039,
    AppContr_erro_caseTemperatureOutLimits = 1040,
    AppContr_erro_pcbTemperatureOutLimits = 1041,
    AppContr_erro_MeasurementToLong = 1042,
    HcuContr_erro_hcuOffsetToBig = 1043,
    HcuContr_erro_NotAllowed = 1044,
    /// <summary>
    /// No EError member has the value 45, so this code has no counterpart there.
    /// </summary>
    FirmwareUpdateRequired = 1045,

    /// <summary>
    /// 999 lies between the 1 to 30 range and the 1000 range, so it collides with no other member.
    /// </summary>
    NotImplemented = 999,
}
