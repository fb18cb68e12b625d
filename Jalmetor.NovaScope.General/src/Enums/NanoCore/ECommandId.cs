namespace Jalmetor.NovaScope.General.Enums.NanoCore
{
    /// <summary>
    /// Command identifiers of the device communication protocol.
    /// </summary>
    public enum ECommandId : byte
    {
        #region empty placeholder
        /// <summary>
        /// Placeholder when no valid command has been defined.
        /// </summary>
        None = 0x00,
        #endregion

        #region NanoCore commands

        /// <summary>
        /// Command for check if connected peer is alive command.
        /// </summary>
        PAlive = 0x41, // 'A'

        /// <summary>
        /// Command for peripheral firmware data exchange command.
        /// </summary>
        FirmwareData = 0x42, // 'B'

        /// <summary>
        /// Command for NovaScope initiated measurements (via debug port).
        /// </summary>
        DSubcommand = 0x44, // 'D'

        /// <summary>
        /// Peripheral event marker command
        /// </summary>
        PPNEventMarker = 0x45, // 'E'

        /// <summary>
        /// Command to start flash firmware command.
        /// </summary>
        FlashFirmwareStart = 0x46, // 'F'

        /// <summary>
        /// Command for peripheral diagnostic subcommand
        /// </summary>
        PDSubcommand = 0x47, // 'G'

        /// <summary>
        /// Erase stored hardware info
        /// </summary>
        EraseHardwareInfo = 0x48, // 'H'

        /// <summary>
        /// Write current hardware info to non-volatile memory
        /// </summary>
        WriteHardwareInfo = 0x49, // 'I'

        /// <summary>
        /// Peripheral event status command
        /// </summary>
        PpnStatus = 0x53, // 'S'

        /// <summary>
        /// Repeat all communication packets starting from a certain time since PPN module start-up
        /// </summary>
        BufferResendFrom = 0x54, // 'T'

        /// <summary>
        /// Command for flash firmware sector header command.
        /// </summary>
        SectorHeader = 0x55, // 'U'
        
        /// <summary>
        /// Command for peripheral version info command
        /// </summary>
        PVersionInfo = 0x56, // 'V' (modified)
        
        /// <summary>
        /// Compressed data transmission via port connect (single time value) command.
        /// </summary>
        TransmissionCompressedSingleTime = 0x59, // 'Y'

        #endregion NanoCore commands


        #region Portapres commands

        /// <summary>
        /// This is the portapres specific alive message.
        /// </summary>
        Alive = 0x61, // 'a'

        /// <summary>
        /// Command for transmission of beat to beat value container.
        /// </summary>
        BeatToBeatDataTransmission = 0x62, // 'b'

        /// <summary>
        /// Command to check which cuff is currently being basis for system pressure.
        /// </summary>
        CuffUsage = 0x63, // 'c'

        /// <summary>
        /// Command for general data value transmission during measurements.
        /// </summary>
        DataTransmission = 0x64, // 'd'

        /// <summary>
        /// Command for start / stop execution.
        /// </summary>
        Execute = 0x65, // 'e'

        /// <summary>
        /// Command for port connect data transmission.
        /// </summary>
        PDataTransmission = 0x67, // 'g'

        /// <summary>
        /// Command to stop physiocal & cause it to push results up.
        /// </summary>
        PhysiocalEnable = 0x68, // 'h'

        /// <summary>
        /// Command for transmission of beat to beat value container for port connection.
        /// </summary>
        PBeatToBeatDataTransmission = 0x69, // 'i'

        /// <summary>
        /// Command for set operation mode.
        /// </summary>
        Mode = 0x6D, // 'm'

        /// <summary>
        /// Command for set patient data.
        /// </summary>
        PatientData = 0x70, // 'p'

        /// <summary>
        /// Peripheral status command
        /// </summary>
        Status = 0x73, // 's'

        /// <summary>
        /// Command for peripheral service test subcommand
        /// </summary>
        ServiceTest = 0x74, // 't'

        /// <summary>
        /// Spontaneous peripheral status changes command
        /// </summary>
        StatusUpdate = 0x75, // 'u'

        /// <summary>
        /// Peripheral version info command
        /// </summary>
        VersionInfo = 0x76, // 'v'

        /// <summary>
        /// Command to get physiocal status.
        /// </summary>
        PStatus = 0x77, // 'w'

        /// <summary>
        /// Command to check which cuff is currently being basis for system pressure
        /// </summary>
        PCuffUsage = 0x78, // 'x'

        /// <summary>
        /// Compressed data transmission
        /// </summary>
        TransmissionCompressed = 0x79, // 'y'

        /// <summary>
        /// Zero hydrostatic column at current height above heart level
        /// </summary>
        ZeroHcu = 0x7A, // 'z'
        #endregion
    }
}
