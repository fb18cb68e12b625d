namespace Jalmetor.NovaScope.General.Enums.Nibpm;

/// <summary>
/// Novascope warning, a combination of warnings.
/// </summary>
public enum NibpmWarning : int
{
    /// <summary> No warning. </summary>
    NoWarning = 0,

    /// <summary> Physical device disconnected. </summary>
    PhysiocalOff = 1,

    /// <summary> Physical device has an error. </summary>
    PhysiocalError = 2,

    /// <summary> Photo plethysmogram is low. </summary>
    PlethysmLow = 3,

    /// <summary> Artery is contracted. </summary>
    ArteryContracted = 4,

    /// <summary> Marker. </summary>
    Marker = 5,

    /// <summary> No pulse detected. </summary>
    NoPulse = 6,

    /// <summary> Connect front end. </summary>
    ConnectFrontEnd = 7,

    /// <summary> Connect to NanoCore. </summary>
    ConnectNanoCore = 8,

    /// <summary> Connect to Portapres. </summary>
    ConnectPortapres = 9,

    /// <summary> Hydrostatic column unit is not connected. </summary>
    HcuNotConnected = 100,

    /// <summary> Hydrostatic column unit is not zeroed. </summary>
    HcuNotZeroed = 101,

    /// <summary>
    /// From here each value is 1000 plus one EWarning bit. For example, 1024 becomes 2024. The type
    /// has no Flags attribute, so only single warnings map to a member. A combined 2 | 8 would give
    /// 1010, which has no member.
    /// </summary>
    GeneralWarning = 1001,
    PhysScan_warn_NewScanWithAHB = 1002,
    PhysAdju_warn_BeatUpTimeOut = 1004,
    PhysAdju_warn_BeatDownTimeOut = 1008,
    ManoBeDe_warn_PulseVeryLow = 1016,
    ManoBeDe_warn_NoPulse = 1032,
    SignInMo_warn_DecreasePletSp = 1064,
    OsciCont_warn_DecreasePletSp = 1128,
    PreContr_warn_BadStart = 1256,
    PreContr_warn_I2T_Protection = 1512,
    PreContr_warn_HighCurrent = 2024,
    PreContr_warn_PlungerPosEnd = 3048,
    PreContr_warn_TrackingError = 5096,
    PreContr_warn_PowerLimit = 9192,
    SysIntgr_warn_PressureSensorTrend = 17384,
    /// <summary>
    /// 1000 + 32768 = 33768. Values 1 to 9 and 100 to 101 above are plain counts, not bits.
    /// </summary>
    AppContr_warn_MeasurementLong = 33768,
}
