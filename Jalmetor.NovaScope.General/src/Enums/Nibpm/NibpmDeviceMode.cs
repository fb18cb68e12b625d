namespace Jalmetor.NovaScope.General.Enums.Nibpm;

/// <summary>
/// Novascope NanoCore device mode.
/// </summary>
public enum NibpmDeviceMode : int
{
    /// <summary> Unknown device mode. </summary>
    Unknown = 0,

    /// <summary> Device is starting up. </summary>
    StartingUp = 1,

    /// <summary> Device is idle, waiting for commands. </summary>
    Idle = 2,

    /// <summary> Device is measuring blood pressure. </summary>
    Measure = 3,

    /// <summary> Device is in steady test mode. </summary>
    TestSteady = 4,

    /// <summary> Device is in square test mode. </summary>
    TestSquare = 5,

    /// <summary> Device is in simulation test mode. </summary>
    TestSimulate = 6,

    /// <summary> Device has encountered an error. </summary>
    Error = 7,

    /// <summary> Device is in service mode (entering). </summary>
    Service = 8,

    /// <summary> Device is in service mode (running). </summary>
    ServiceRunning = 9,

    /// <summary> Device is in boot loader mode. </summary>
    BootLoader = 10,
}
