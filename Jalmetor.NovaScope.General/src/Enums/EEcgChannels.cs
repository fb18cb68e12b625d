using System;

namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// List of channels used by ECG.
    /// </summary>
    [Flags]
    public enum EEcgChannels
    {
        /// <summary>
        /// Bits 256 to 1024 are not used, so C2 jumps to 2048.
        /// </summary>
        None = 0,

        I = 1,

        II = 2,

        III = 4,

        aVR = 8,

        aVL = 16,

        aVF = 32,

        C1 = 64,

        Respiratory = 128,

        C2 = 2048,

        C3 = 4096,

        C4 = 8192,

        C5 = 16384,

        C6 = 32768,

        /// <summary>
        /// ThreeLeads includes Respiratory as well as I, II and III.
        /// </summary>
        ThreeLeads = I | II | III | Respiratory,

        /// <summary>
        /// FiveLeads and SixLeads have the same value, so converting the value to a name cannot
        /// tell them apart.
        /// </summary>
        FiveLeads = I | II | III | aVR | aVL | aVF | Respiratory | C1,

        // Always map six leads to four so do not specify them here.
        SixLeads = I | II | III | aVR | aVL | aVF | Respiratory | C1,

        /// <summary>
        /// TwelveLeads is every defined bit except None.
        /// </summary>
        TwelveLeads = I | II | III | aVR | aVL | aVF | Respiratory | C1 | C2 | C3 | C4 | C5 | C6
    }
}
