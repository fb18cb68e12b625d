namespace Jalmetor.NovaScope.HardwareInterface.HardwareDummy
{
    using System;
    using System.Collections.Generic;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Settings;

    /// <summary>
    /// This status stands in for a device without hardware. Origin is always null, and the type id
    /// is fixed at 0xFF.
    /// </summary>
    public class HwStatusDummy : IHwStatus
    {
        private EHwCommunicationStatus communicationStatus;

        /// <summary>
        /// Initializes a new instance of the HwStatusDummy class.
        /// </summary>
        private HwStatusDummy()
        {
        }

        /// <summary>
        /// Initializes a new instance of the HwStatusDummy class.
        /// </summary>
        /// <param name="state">The state of the communication with different hardware group</param>
        public HwStatusDummy(EHwCommunicationStatus state)
        {
            this.ObjectTypeId = 0xFF;
            // The system time is taken once at construction, from the regional settings' time
            // zone, and never changes afterwards.
            this.ActiveSystemTime = SettingsManager.Instance.GetSettingOnly<RegionalSettings>(nameof(RegionalSettings)).CurrentTimeZoneNow;
            this.CommunicationStatus = state;
        }

        /// <inheritdoc/>
        public int ObjectTypeId { get; private set; }

        /// <inheritdoc/>
        public int ObjectSize
        {
            get
            {
                // Loading a 100-byte buffer yields the byte count LoadBytes consumes: 4+1+4+4+1+8
                // = 22. It runs the setters of a scratch instance with the buffer's values.
                var bytes = new byte[100];
                return new HwStatusDummy().LoadBytes(bytes);
            }
        }

        /// <summary>
        /// Converts the status to raw data.
        /// </summary>
        /// <returns>raw data</returns>
        public byte[] ConvertToDiskValue()
        {
            // The field order and widths must match LoadBytes exactly. BitConverter uses the
            // machine's byte order and writes a bool as one byte.
            var resultBytes = new List<byte>();
            resultBytes.AddRange(BitConverter.GetBytes(this.ObjectTypeId));
            resultBytes.AddRange(BitConverter.GetBytes(this.IsBusy));
            resultBytes.AddRange(BitConverter.GetBytes(this.CurrentWarningId));
            resultBytes.AddRange(BitConverter.GetBytes(this.LastErrorId));
            // The status is stored as a single byte, so enum values must fit in 0..255.
            resultBytes.Add((byte)this.CommunicationStatus);
            resultBytes.AddRange(BitConverter.GetBytes(this.AbsoluteTime));

            return resultBytes.ToArray();
        }

        /// <inheritdoc/>
        public IHwDeviceFunctionality? Origin => null;

        /// <inheritdoc/>
        public EHwCommunicationStatus CommunicationStatus
        {
            get
            {
                return this.communicationStatus;
            }

            private set
            {
                this.communicationStatus = value;

                // Entering Error also records its numeric value as LastErrorId, so HasError
                // follows it when that value is positive.
                if (this.communicationStatus == EHwCommunicationStatus.Error)
                {
                    this.LastErrorId = (int)EHwCommunicationStatus.Error;
                }
            }
        }

        /// <inheritdoc/>
        public bool IsBusy { get; private set; }

        /// <inheritdoc/>
        public bool HasError => this.LastErrorId > 0;

        /// <inheritdoc/>
        public bool HasWarning => this.CurrentWarningId > 0;

        /// <inheritdoc/>
        public double AbsoluteTime { get; private set; }

        /// <inheritdoc/>
        public DateTime ActiveSystemTime { get; }

        /// <inheritdoc/>
        public int CurrentWarningId { get; private set; }

        /// <inheritdoc/>
        public int LastErrorId { get; private set; }

        /// <inheritdoc/>
        public int LoadBytes(byte[] data)
        {
            var index = 0;
            this.ObjectTypeId = BitConverter.ToInt32(data, index);
            index += 4;
            this.IsBusy = BitConverter.ToBoolean(data, index);
            index++;
            this.CurrentWarningId = BitConverter.ToInt32(data, index);
            index += 4;
            this.LastErrorId = BitConverter.ToInt32(data, index);
            index += 4;
            // This is read after LastErrorId, so an Error status overrides the error id that
            // was just loaded.
            this.CommunicationStatus = (EHwCommunicationStatus)data[index];
            index++;
            this.AbsoluteTime = BitConverter.ToDouble(data, index);
            index += 8;
            // The returned value is the number of bytes consumed (22), which ObjectSize relies on.
            return index;
        }

        /// <inheritdoc/>
        public IHwStatus DeepCopy() => new HwStatusDummy(this);

        /// <summary>
        /// Initializes a new instance of the HwStatusDummy class as a copy of another instance.
        /// </summary>
        /// <param name="source">The instance to copy</param>
        private HwStatusDummy(HwStatusDummy source)
        {
            this.ObjectTypeId = source.ObjectTypeId;
            this.ActiveSystemTime = source.ActiveSystemTime;
            this.communicationStatus = source.communicationStatus;
            this.IsBusy = source.IsBusy;
            this.AbsoluteTime = source.AbsoluteTime;
            this.CurrentWarningId = source.CurrentWarningId;
            this.LastErrorId = source.LastErrorId;
        }

        /// <summary>
        /// Called to dispose
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Destructor to force the dispose function.
        /// </summary>
        ~HwStatusDummy()
        {
            // Dispose is empty, so the finalizer has no effect beyond running it.
            this.Dispose();
        }
    }
}
