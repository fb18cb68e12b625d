namespace Jalmetor.NovaScope.General.Enums.Nibpm;

/// <summary>
/// Novascope physical state.
/// </summary>
public enum NibpmPhysiocalState : int
{
    /// <summary> Physical device is off. </summary>
    Off,

    /// <summary> Physical device is waiting for commands. </summary>
    Waiting,

    /// <summary> Physical device is scanning for arterial activity. </summary>
    Scan,

    /// <summary> Physical device is adjusting hydraulic pressure step by step </summary>
    Adjust,
}
