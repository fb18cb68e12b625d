namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// Member values are minutes, except for Switch240Min.
    /// </summary>
    public enum ECuffSwitchInterval
    {
        /// <summary>
        /// Zero means the cuffs are not switched.
        /// </summary>
        None = 0,
        Switch1Min = 1,
        Switch5Min = 5,
        Switch10Min = 10,
        Switch15Min = 15,
        Switch20Min = 20,
        Switch25Min = 25,
        Switch30Min = 30,
        Switch35Min = 35,
        Switch40Min = 40,
        Switch45Min = 45,
        Switch50Min = 50,
        Switch55Min = 55,
        Switch60Min = 60,
        Switch75Min = 75,
        Switch90Min = 90,
        Switch105Min = 105,
        Switch120Min = 120,
        Switch150Min = 150,
        Switch180Min = 180,
        Switch210Min = 210,
        /// <summary>
        /// 239 is not 240; code that reads the value as minutes gets 239.
        /// </summary>
        Switch240Min = 239,   // The max possible value is 255 (one byte) but legcay N7 software does not have more than 239.
    }
}
