/*
 * Buffers hardware status samples for one signal source in disk-backed large lists. The first
 * constructor derives the X and Y data-file paths in the factory temp directory from the device
 * type. The second wraps data that has already been loaded and uses an empty status list.
 * UpdateDataFromHardware drains the hardware list into Data, Flush writes the X data and then the
 * Y data, and both do nothing after disposal. Dispose releases the container, while reaching the
 * finalizer only logs an error.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.Hardware;

using System.Globalization;

namespace Jalmetor.NovaScope.Model
{
    public class DeviceStatus : IDisposable
    {
        private readonly IHwStatusList hwStatusList;
        private bool disposed;

        public DeviceStatus(ESignalSourceIdentifier deviceType, IHwStatusList hwStatusList)
        {
            DeviceType = deviceType;
            this.hwStatusList = hwStatusList;

            // The paths depend only on the device type, so for example the X file is
            // "DeviceStatus_X_<deviceType>.nsd". Two instances for the same device therefore point
            // at the same files.
            string xPath = DataFileName.Create(FactorySettings.Instance.TempDirectory, EDataType.DeviceStatus, EAxis.AxisX, DeviceType);
            string yPath = DataFileName.Create(FactorySettings.Instance.TempDirectory, EDataType.DeviceStatus, EAxis.AxisY, DeviceType);
            var container = new LargeListContainer(xPath)
            {
                TimeConverter = new TimeConverter()
            };
            Data = new LargeListRandHwStatusData(container, yPath);
        }

        // Constructor to use when loading the measurement because the Hardwarestatus list doesn't exist then
        public DeviceStatus(ESignalSourceIdentifier deviceType, LargeListRandHwStatusData largeListRandHwStatusData)
        {
            DeviceType = deviceType;
            // An empty list gives UpdateDataFromHardware something to drain, so loaded data
            // changes only when clear is requested.
            hwStatusList = new HwStatusList();
            Data = largeListRandHwStatusData;
        }

        public ESignalSourceIdentifier DeviceType { get; }
        public LargeListRandHwStatusData Data { get; }

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization keeps the error message in Dispose(false) for instances
            // that were never disposed.
            GC.SuppressFinalize(this);
        }

        ~DeviceStatus()
        {
            Dispose(false);
        }

        internal void Flush(bool writeToDisk)
        {
            if (disposed)
            {
                return;
            }

            Data.Container.XData.Flush(writeToDisk);
            Data.Flush(writeToDisk);
        }

        internal void UpdateDataFromHardware(bool clear)
        {
            if (disposed)
            {
                return;
            }

            // Retrieve the data from the hardwarestatuslist
            var hwStatusArray = hwStatusList.PopAllStatusData();

            // The list is drained before this check, so clearing also discards any pending
            // hardware samples instead of leaving them to be added later.
            if (clear)
            {
                Data.Clear();
                return;
            }

            // Add the data to the LargeList
            foreach (var hw in hwStatusArray)
            {
                // Each sample is added at its own AbsoluteTime, keeping the hardware's timing.
                Data.AddSourceSample(hw.AbsoluteTime, hw);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;

                if (disposing)
                {
                    // Only the managed container is released here; the finalizer path logs an
                    // error and touches no other objects.
                    Data.Container.Dispose();
                }
                else
                {
                    Logger.Error(CultureInfo.InvariantCulture, "DeviceStatus: Dispose(false) was called, please call IDisposable.Dispose()!");
                }
            }
        }

        #endregion
    }
}
