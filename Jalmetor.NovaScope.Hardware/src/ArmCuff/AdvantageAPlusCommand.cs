namespace Jalmetor.NovaScope.Hardware.ArmCuff;

/// <summary>
/// Contains Constants representing the device driver commands
/// </summary>
internal class AdvantageAPlusCommand
{
    /// <summary>
    /// Represents the background command
    /// </summary>
    public const byte Background = 0x79;

    /// <summary>
    /// Represents the set initial inflation pressure command
    /// </summary>
    public const int SetInitialInflate = 0x17;

    /// <summary>
    /// Represents the start the next BP command
    /// </summary>
    public const int StartBpPrs = 0x56;

    /// <summary>
    /// Represents the abort BP command
    /// </summary>
    public const int AbortBp = 0x79;

    /// <summary>
    /// Represents the get module data command
    /// </summary>
    public const int GetModuleData = 0x00;

    /// <summary>
    /// Represents the get return string command
    /// </summary>
    public const int GetReturnString = 0x79;

    /// <summary>
    /// Represents the reset command
    /// </summary>
    public const int Reset = 0x8A;

    /// <summary>
    /// Represents the start venous stasis command
    /// </summary>
    public const int VenousStasis = 0x86;

    /// <summary>
    /// Represents the enable service command
    /// </summary>
    public const int EnableService = 0x5A;

    /// <summary>
    /// Represents the check calibration command
    /// </summary>
    public const int CheckCalibration = 0x5B;

    /// <summary>
    /// Represents the check air leakage command
    /// </summary>
    public const int CheckAirLeak = 0x5C;

    /// <summary>
    /// Represents the blood pressure measurement command
    /// </summary>
    public const int StartBp = 0x20;

    /// <summary>
    /// Represents the start pre-deflation BP command
    /// </summary>
    public const int StartPredsBp = 0x87;

    /// <summary>
    /// Represents the start next BP command
    /// </summary>
    public const int StartPredsBpPrs = 0x57;

    /// <summary>
    /// Represents the Neonatal blood pressure measurement command
    /// </summary>
    public const int StartNeoBp = 0x28;

    /// <summary>
    /// Represents the start the next Neonatal BP command
    /// </summary>
    public const int StartNeoBpPrs = 0x58;

    /// <summary>
    /// Represents the cuff pressure reading command
    /// </summary>
    public const int GetCuffPressure = 0x79;

    /// <summary>
    /// Represents the blood pressure reading command
    /// </summary>
    public const int GetBpData = 0x79;

    /// <summary>
    /// Represents the set sleep mode of the module command
    /// </summary>
    public const int SetSleepMode = 0x81;

    /// <summary>
    /// Represents the control pneumatics command
    /// </summary>
    public const int ControlPneumatics = 0x0C;

    /// <summary>
    /// Represents the calibrate transducer command
    /// </summary>
    public const int CalibrateTransducer = 0x04;

    /// <summary>
    /// Represents the get return code command
    /// </summary>
    public const int GetReturnCode = 0x79;

    /// <summary>
    /// Represents the long term adult charge rate
    /// </summary>
    public const int LongTermAdult = 80;

    /// <summary>
    /// Represents the long term pediatric charge rate
    /// </summary>
    public const int LongTermPeds = 81;
    /// <summary>
    /// Represents the long term neonatal charge rate
    /// </summary>
    public const int LongTermNeo = 82;
    /// <summary>
    /// Represents the short term adult charge rate
    /// </summary>
    public const int ShortTermAdult = 83;
    /// <summary>
    /// Represents the short term pediatric charge rate
    /// </summary>
    public const int ShortTermPeds = 84;
    /// <summary>
    /// Represents the short term neonatal charge rate
    /// </summary>
    public const int ShortTermNeo = 85;
}
