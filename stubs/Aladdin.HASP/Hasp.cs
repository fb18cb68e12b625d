// Stand-in for the managed API of the licence protection key (dongle). It holds only what
// Jalmetor.NovaScope.Model's LicenseManager calls, written from that caller. There is no key on
// this machine, so every licence update is refused: Update never reports StatusOk.

namespace Aladdin.HASP
{
    /// <summary>
    /// Result of a call on the protection key.
    /// </summary>
    public enum HaspStatus
    {
        StatusOk = 0,
        InternalError,
        CantOpenFile,
        KeyNotFound,
    }

    /// <summary>
    /// The protection key.
    /// </summary>
    public static class Hasp
    {
        /// <summary>
        /// Writes a licence update (v2c text) onto the key and gives back its acknowledgement. No
        /// key is present, so nothing is written, the acknowledgement stays null and the update is
        /// refused.
        /// </summary>
        public static HaspStatus Update(string updateData, ref string? acknowledgeData)
        {
            acknowledgeData = null;
            return HaspStatus.KeyNotFound;
        }
    }
}
