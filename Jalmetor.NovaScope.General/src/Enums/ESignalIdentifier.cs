/*
 * Numbers every signal the program knows. Hardware signals sit just above the matching
 * ESignalSourceIdentifier value (0x20 analog IO, 0x40 NIBPM, 0x60 ECG, 0x80 SpO2, 0xC0 arm cuff),
 * so they all fit in one byte. Algorithm signals add a small offset to their algorithm source id,
 * which already carries AlgorithmIdentifierBase 0x10000000. For example, SysReBAP 0x10001004 is
 * ModelFlow 0x10001000 plus 4.
 */
namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// Identifiers of the signals. Hardware signals use the plain source id range,
    /// algorithm signals are based on the algorithm source ids.
    /// </summary>
    public enum ESignalIdentifier
    {
        Undefined = 0,
        Marker = 1,

        /// <summary>
        /// The NIBPM block runs from 0x40 to 0x4A with no gaps, so 0x4B is the next free value.
        /// </summary>
        FinAP = 0x40,
        SysFinAP = 0x41,
        DiaFinAP = 0x42,
        MapFinAP = 0x43,
        HrAP = 0x44,
        IbiAP = 0x45,
        Height = 0x46,
        Pleth = 0x47,
        PhysiocalStatus = 0x48,
        BeatArtifact = 0x49,
        FinAPLvl = 0x4A,

        SpO2 = 0x80,
        SpO2HR = 0x81,
        SpO2Wave = 0x82,
        SpO2Blip = 0x83,
        SpO2Mod = 0x84,

        EcgI = 0x60,
        EcgII = 0x61,
        EcgIII = 0x62,
        EcgAvr = 0x63,
        EcgAvl = 0x64,
        EcgAvf = 0x65,
        EcgC1 = 0x66,
        EcgRespWave = 0x67,
        EcgHR = 0x68,
        EcgRR = 0x69,
        EcgHRValue = 0x6A,
        EcgRespRate = 0x6B,
        EcgPacingDetection = 0x6C,

        /// <summary>
        /// Inputs start at 0x20 and outputs at 0x28, so 0x22 to 0x27 are not used here. The eight
        /// outputs fill 0x28 to 0x2F.
        /// </summary>
        AnaIn1 = 0x20,
        AnaIn2 = 0x21,
        AnaOut1 = 0x28,
        AnaOut2 = 0x29,
        AnaOut3 = 0x2A,
        AnaOut4 = 0x2B,
        AnaOut5 = 0x2C,
        AnaOut6 = 0x2D,
        AnaOut7 = 0x2E,
        AnaOut8 = 0x2F,

        ArmCuffPressure = 0xC0,
        SysArmCuff = 0xC1,
        DiaArmCuff = 0xC2,
        MapArmCuff = 0xC3,
        HrArmCuff = 0xC4,

        /// <summary>
        /// These ModelFlow ids are listed out of numeric order, but their offsets fill 0x00 to 0x1D
        /// with no gap and no duplicate, so check the whole block when adding one.
        /// </summary>
        ReBAP = 0x10001000,
        ReAoP = 0x10001001,
        Flow = 0x10001009,
        Physiocal = 0x10001002,
        NoBeat = 0x10001003,
        SysReBAP = 0x10001004,
        DiaReBAP = 0x10001005,
        MapReBAP = 0x10001006,
        SysFinAPModelFlow = 0x1000101B,
        DiaFinAPModelFlow = 0x1000101C,
        MapFinAPModelFlow = 0x1000101D,
        IbiMF = 0x10001007,
        HrMF = 0x10001008,
        DpDtReBAP = 0x1000100E,
        SPTI = 0x1000100F,
        RPP = 0x10001010,
        DPTI = 0x10001011,
        DPTIPerSPTI = 0x10001012,
        SV = 0x1000100A,
        CO = 0x1000100B,
        LVET = 0x10001013,
        ZAo = 0x10001014,
        Cwk = 0x10001015,
        RP = 0x10001016,
        TPR = 0x10001017,
        MaxAortaArea = 0x1000101A,
        BSA = 0x10001018,
        SVI = 0x1000100C,
        CI = 0x1000100D,
        TPRI = 0x10001019,

        BRS = 0x10002000,

        /// <summary>
        /// These sit on the AT source id 0x10003000, and BeatClassification uses offset 0x80 in the
        /// same range.
        /// </summary>
        ULF = 0x10003000,
        VLF = 0x10003001,
        LF = 0x10003002,
        LFNorm = 0x10003003,
        HF = 0x10003004,
        HFNorm = 0x10003005,
        LF_HFRatio = 0x10003006,
        PowerLaw = 0x10003007,
        SDNN = 0x10003008,
        SDANN = 0x10003009,
        RMSDD = 0x1000300A,
        HRVI = 0x1000300B,
        PNN50 = 0x1000300C,
        TP = 0x1000300D,
        BeatClassification = 0x10003080,

        /// <summary>
        /// PAirway's value is the GAT source id 0x10006000 itself.
        /// </summary>
        PAirway = 0x10006000,

        AverageCO = 0x10004000,

        /// <summary>
        /// Equals the AddHcu source id.
        /// </summary>
        finApHcu = 0x10005000,

        Constant = 0x1000C000,
        SineWave = 0x1000C001,
        BlockWave = 0x1000C002,

        InvertedFin = 0x1000D000,
        InvertedHeight = 0x1000D001,
        InvertedIbi = 0x1000D002,

        AverageSys = 0x1000E000,
        AverageMap = 0x1000E001,
        AverageFin = 0x1000E002,

        /// <summary>
        /// Sixteen replay slots, at offsets 0x0 to 0xF on the FileReplay source id 0x1000B000.
        /// </summary>
        File000 = 0x1000B000,
        File001 = 0x1000B001,
        File002 = 0x1000B002,
        File003 = 0x1000B003,
        File004 = 0x1000B004,
        File005 = 0x1000B005,
        File006 = 0x1000B006,
        File007 = 0x1000B007,
        File008 = 0x1000B008,
        File009 = 0x1000B009,
        File010 = 0x1000B00A,
        File011 = 0x1000B00B,
        File012 = 0x1000B00C,
        File013 = 0x1000B00D,
        File014 = 0x1000B00E,
        File015 = 0x1000B00F,

        /// <summary>
        /// Heart-rate signals use the HeartRate source id 0x1000A000 and its next two offsets.
        /// </summary>
        Hr = 0x1000A000,
        HrSource = 0x1000A001,
        HrSourceSignal = 0x1000A002,

        /// <summary>
        /// Status stream of the ECG module, which also carries its pacing pulses. It takes the last
        /// id of the ECG 0x60 range.
        /// </summary>
        EcgStatus = 0x7F,

        /// <summary>
        /// ECG chest leads C2..C6 (EEcgChannels C2..C6, twelve-lead cable), after the ECG block.
        /// </summary>
        EcgC2 = 0x70,
        EcgC3 = 0x71,
        EcgC4 = 0x72,
        EcgC5 = 0x73,
        EcgC6 = 0x74
    }
}
