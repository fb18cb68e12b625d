using System;

namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// List of electrodes used by ECG.
    /// </summary>
    [Flags]
    public enum EEcgElectrodes
    {
        /// <summary>
        /// Bit 32 is not used, so Respiration is 64.
        /// </summary>
        None = 0,

        LeftLeg = 1,

        RightLeg = 2,

        LeftArm = 4,

        RightArm = 8,

        Chest = 16,

        Respiration = 64
    }
}
