using System;

namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enumeration provides ids for NovaScope side hardware modules for readability.
    /// </summary>
    [Flags]
    public enum EHardwareModule
    {
        /// <summary>
        /// Main board
        /// </summary>
        Basic = 1 << 8,

        /// <summary>
        /// ECG  board
        /// </summary>
        ECG = 1 << 0,

        /// <summary>
        /// Respiration  board
        /// </summary>
        Respiration = 1 << 1,

        /// <summary>
        /// SpO2  board
        /// </summary>
        SpO2 = 1 << 2,

        /// <summary>
        /// Arm cuff board
        /// </summary>
        ArmCuff = 1 << 3,

        /// <summary>
        /// Analog IO
        /// </summary>
        AnalogIO = 1 << 4
    }
}
