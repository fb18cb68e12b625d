namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// Each signal is marked with a source id. These source ids indicate the origin where the physical
    /// values were originally taken from. This piece of information is important for adding and
    /// deleting signals in the backup store...
    /// </summary>
    public enum ESignalSourceIdentifier
    {
        /// <summary>
        /// A null container, if a connection was
        /// not initialized successfully.
        /// </summary>
        ExpansionBoard = 0x00,

        /// <summary>
        /// A analog input or output.
        /// </summary>
        AnalogIO = 0x20,

        /// <summary>
        /// The NIBPM AFCS device data server.
        /// </summary>
        NIBPM = 0x40, // origin is the host computer

        /// <summary>
        /// A hardware device for providing Ecg waveform data, ended with succes.
        /// </summary>
        Ecg = 0x60,

        /// <summary>
        /// A hardware device for providing SpO2 waveform data.
        /// </summary>
        SpO2 = 0x80,

        /// <summary>
        /// A hardware device for providing ARM Cuff data, ended with success.
        /// </summary>
        ArmCuff = 0xC0,

        /// <summary>
        /// A hardware device for providing Ohmeda data, ended with success.
        /// </summary>
        Ohmeda = 0xD0,

        /// <summary>
        /// A resend container
        /// </summary>
        Resend = 0xE0,

        /// <summary>
        /// A system container for additional internal signals.
        /// </summary>
        System = 0xFF,

        /// <summary>
        /// Filter value for cleaning source id from algorithm id
        /// </summary>
        AlgorithmIdentifierMask = 0x0FFFFFFF,

        /// <summary>
        /// Starting value for Algorithm source ids
        /// </summary>
        AlgorithmIdentifierBase = 0x10000000,

        /// <summary>
        /// A null container, if default container needs to be addressed
        /// </summary>
        None = AlgorithmIdentifierBase + 0x00,

        /// <summary>
        /// The Middleware BP server, only algorithm source id.
        /// </summary>
        ModelFlow = AlgorithmIdentifierBase + 0x00001000,

        /// <summary>
        /// Barorefelex sensitivity
        /// </summary>
        BRS = AlgorithmIdentifierBase + 0x00002000,

        /// <summary>
        /// Total peripheral resistance
        /// </summary>
        AT = AlgorithmIdentifierBase + 0x00003000,

        /// <summary>
        /// Average cardiac output
        /// </summary>
        AverageCO = AlgorithmIdentifierBase + 0x00004000,

        /// <summary>
        /// Hydrostatic Column Const
        /// </summary>
        AddHcu = AlgorithmIdentifierBase + 0x00005000,

        /// <summary>
        /// Tilt adjusted maximum
        /// </summary>
        GAT = AlgorithmIdentifierBase + 0x00006000,

        /// <summary>
        /// Heart Rate
        /// </summary>
        HeartRate = AlgorithmIdentifierBase + 0x0000A000,

        /// <summary>
        /// A file replay container
        /// </summary>
        FileReplay = AlgorithmIdentifierBase + 0x0000B000,

        /// <summary>
        /// The Generate software plug-in.
        /// </summary>
        Generate = AlgorithmIdentifierBase + 0x0000C000,

        /// <summary>
        /// Inverted
        /// </summary>
        Inverted = AlgorithmIdentifierBase + 0x0000D000,

        /// <summary>
        /// Average of systolic blood pressure
        /// </summary>
        Average = AlgorithmIdentifierBase + 0x0000E000,

        /// <summary>
        /// Dummy source
        /// </summary>
        Dummy = AlgorithmIdentifierBase + 0x0000F000
    }
}
