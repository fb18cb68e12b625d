namespace Jalmetor.NovaScope.HardwareInterface
{
    using System.Collections.ObjectModel;
    using Jalmetor.NovaScope.General.Enums;

    /// <summary>
    /// Hardware status list handling the hardware status.
    /// </summary>
    public interface IHwStatusList
    {
        /// <summary>
        /// Gets the last hardware device status.
        /// </summary>
        IHwStatus LastStatus { get; }

        /// <summary>
        /// Gets all status data and clears the list.
        /// </summary>
        /// <returns>List of status data</returns>
        Collection<IHwStatus> PopAllStatusData();

        /// <summary>
        /// Send new status data.
        /// </summary>
        /// <param name="newData">New status data.</param>
        void PushStatusData(IHwStatus newData);

        /// <summary>
        /// Clears hardware device error.
        /// </summary>
        void ClearError();
    }
}
