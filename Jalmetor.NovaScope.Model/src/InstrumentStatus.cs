/*
 * Collects status entries for an instrument's devices and flushes them together. Entries are
 * either passed in ready-made or built from a signal source identifier and a hardware status list,
 * and FlushData passes its disk flag to each entry in the order they were added.
 */
namespace Jalmetor.NovaScope.Model
{
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.HardwareInterface;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    internal class InstrumentStatus
    {
        private readonly List<DeviceStatus> deviceStatuses;

        public InstrumentStatus()
        {
            this.deviceStatuses = new List<DeviceStatus>();
        }

        /// <summary>
        /// Wraps the live list rather than a snapshot, so entries added later also appear through a
        /// view returned earlier, while callers still cannot add or remove entries themselves.
        /// </summary>
        public ReadOnlyCollection<DeviceStatus> DeviceStatuses => new ReadOnlyCollection<DeviceStatus>(this.deviceStatuses);

        public void AddHwStatus(ESignalSourceIdentifier deviceType, IHwStatusList hwStatusList)
        {
            this.deviceStatuses.Add(new DeviceStatus(deviceType, hwStatusList));
        }

        public void AddDeviceStatus(DeviceStatus deviceStatus)
        {
            this.deviceStatuses.Add(deviceStatus);
        }

        public void FlushData(bool writeToDisk = true)
        {
            foreach (var device in this.deviceStatuses)
            {
                device.Flush(writeToDisk);
            }
        }
    }
}
