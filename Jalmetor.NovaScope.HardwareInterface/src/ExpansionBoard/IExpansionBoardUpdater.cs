namespace Jalmetor.NovaScope.HardwareInterface.ExpansionBoard
{
    /// <summary>
    /// Interface to the expansion board updater functionality.
    /// </summary>
    public interface IExpansionBoardUpdater
    {
        /// <summary>
        /// Sets serial number if not already set.
        /// </summary>
        /// <param name="serialNumber">Serial number.</param>
        /// <param name="refMajor">Reference number major (if known, shortened to 4).</param>
        /// <param name="refMinor">Reference number minor (if known).</param>
        void SetSystemInfo(string serialNumber, string refMajor, long refMinor);
    }
}
