using System.Collections.ObjectModel;
using System.Globalization;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Hardware.ExpansionBoard;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Hardware;

/// <summary>
/// Base of every device driver. It holds the state all drivers share and reads the two messages
/// every module on the expansion board sends: its device state and its sample data.
/// </summary>
public abstract class HwDeviceFunctionality : IHwDeviceFunctionality
{
    /// <summary>
    /// Sample data payload: a 24-bit device time stamp, then a 16-bit signal mask, both MSB first.
    /// </summary>
    private const int SampleHeaderSize = 5;

    protected HwDeviceFunctionality(ESignalSourceIdentifier deviceType, bool useStub, bool isPortapresNano = false)
    {
        DeviceType = deviceType;
        UseStub = useStub;
        IsPortapresNano = isPortapresNano;
        StatusList = new HwStatusList();
    }

    public ESignalSourceIdentifier DeviceType { get; }

    public bool UseStub { get; }

    public bool IsPortapresNano { get; }

    public bool DriverError { get; protected set; }

    public IHwStatusList StatusList { get; }

    public EHwCommunicationStatus CommunicationStatus { get; protected internal set; }

    public IHwTimeConverter? HwTimeConverter { get; set; }

    /// <summary>
    /// The state byte of the last device state message. Bit n set means the device buffer for
    /// channel n is full.
    /// </summary>
    public uint BufferStatus { get; private set; }

    public event EventHandler<EventArgs<InstrumentEvent>>? HwDeviceSignalEvent;

    public abstract bool IsAvailable { get; }

    public abstract ReadOnlyCollection<IHwStreamSignals> DataStreamsFromHw { get; }

    public abstract ReadOnlyCollection<IHwStreamSignals> DataStreamsToHw { get; }

    /// <summary>
    /// The signals filled from sample data; bit n of the sample mask addresses entry n.
    /// </summary>
    protected Collection<HwSignal> ReceivingHwSignals { get; } = new();

    public abstract bool StartingUp();

    public abstract bool ShuttingDown();

    public abstract bool Run();

    public abstract void StartDevice();

    public abstract void StopDevice();

    public virtual void InitializeDevice()
    {
    }

    public virtual void UpdateSettings()
    {
    }

    public virtual void ClearError()
    {
        DriverError = false;
        StatusList.ClearError();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Reads the device state and the sample data; every other message goes to
    /// <see cref="DispatchUnhandledMessageFromDevice"/>.
    /// </summary>
    internal virtual void DispatchMessageFromDevice(Message message)
    {
        switch (message.HwCommand)
        {
            case EHwCommand.ReceiveDeviceState:
                HandleDeviceState(message.MessageData);
                break;
            case EHwCommand.ReceiveSampleData:
                HandleSampleData(message.MessageData);
                break;
            default:
                DispatchUnhandledMessageFromDevice(message);
                break;
        }
    }

    protected virtual void DispatchUnhandledMessageFromDevice(Message message)
    {
    }

    internal virtual ReadOnlyCollection<Message> GetMessagesToBeSentToDevice() => new(Array.Empty<Message>());

    /// <summary>
    /// Lets a driver look at a raw sample of a signal marked NeedPreviewSample before it is
    /// stored; null drops the sample.
    /// </summary>
    protected virtual short? PreviewSample(HwSignal hwSignal, double absoluteTime, short? sampleValueRaw) => sampleValueRaw;

    /// <summary>
    /// Device state payload: communication status, state, warning (MSB first). A status of 0 means
    /// the module is still starting up.
    /// </summary>
    private void HandleDeviceState(Collection<byte> data)
    {
        if (data.Count < 2)
        {
            Logger.Error(CultureInfo.InvariantCulture, "{0}: device state too short ({1} bytes)", DeviceType, data.Count);
            return;
        }

        CommunicationStatus = data[0] == 0 ? EHwCommunicationStatus.StartingUp : (EHwCommunicationStatus)data[0];
        BufferStatus = data[1];
    }

    private void HandleSampleData(Collection<byte> data)
    {
        if (data.Count < SampleHeaderSize)
        {
            Logger.Error(CultureInfo.InvariantCulture, "{0}: sample data too short ({1} bytes)", DeviceType, data.Count);
            return;
        }

        ushort mask = (ushort)((data[3] << 8) | data[4]);
        if (data.Count < SampleHeaderSize + 2 * BitCount.GetBitCount(mask))
        {
            Logger.Error(CultureInfo.InvariantCulture, "{0}: sample data of mask 0x{1:X4} too short ({2} bytes)", DeviceType, mask, data.Count);
            return;
        }

        if (HwTimeConverter is not HwTimeConverter converter)
        {
            Logger.Error(CultureInfo.InvariantCulture, "{0}: sample data without a HwTimeConverter", DeviceType);
            return;
        }

        int pcbTime = (data[0] << 16) | (data[1] << 8) | data[2];
        double absoluteTime = converter.PcbTimeToAbsoluteTime(pcbTime, DeviceType);

        int index = SampleHeaderSize;
        for (int bit = 0; bit < 16; bit++)
        {
            if ((mask & (1 << bit)) == 0)
            {
                continue;
            }

            short? sample = (short)((data[index] << 8) | data[index + 1]);
            index += 2;

            // Values of signals this driver does not have are skipped.
            if (bit >= ReceivingHwSignals.Count)
            {
                continue;
            }

            HwSignal signal = ReceivingHwSignals[bit];
            if (signal.NeedPreviewSample)
            {
                sample = PreviewSample(signal, absoluteTime, sample);
            }

            if (sample != null)
            {
                signal.PushUnscaledSignalData(absoluteTime, sample.Value);
            }
        }
    }
}
