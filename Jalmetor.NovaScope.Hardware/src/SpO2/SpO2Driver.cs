/*
 * Drives the SpO2 function: it declares five incoming signals grouped into three streams and,
 * during startup, asks the device for its identification until a reply arrives. Outgoing requests
 * pile up in a queue that GetMessagesToBeSentToDevice hands out and replaces. Replies arrive as
 * literal-command messages through DispatchUnhandledMessageFromDevice and are parsed by
 * HandleLiteralData. A version reply sets Identification, which lets StartingUp report success; an
 * error reply stores an error id that the next status reply reports and then clears. Status
 * replies are unpacked bit by bit into an SpO2Status and pushed to the status list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Jalmetor.NovaScope.Debug;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Hardware.ExpansionBoard;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Hardware.SpO2;

internal class SpO2Driver : SpO2
{
    /// <summary>
    /// Each signal is added once to ReceivingHwSignals and once to exactly one stream:
    /// pulseAmplitude and pulseWidth to the high-frequency stream, pulseSignal and pulseTime to the
    /// low-frequency stream, and modulationSignal alone.
    /// </summary>
    public SpO2Driver(bool useStub) : base(useStub)
    {
        HwDataSignals hwLowFreqSignals = new("LowFrequent");
        HwDataSignals hwHighFreqSignals = new("HighFrequent");
        HwDataSignals hwModulationSignals = new("Modulation");

        HwSignal pulseSignal = new HwSignal(ESignalIdentifier.SpO2);
        HwSignal pulseTime = new HwSignal(ESignalIdentifier.SpO2HR);
        HwSignal pulseAmplitude = new HwSignal(ESignalIdentifier.SpO2Wave);
        HwSignal pulseWidth = new HwSignal(ESignalIdentifier.SpO2Blip);
        HwSignal modulationSignal = new HwSignal(ESignalIdentifier.SpO2Mod);

        ReceivingHwSignals.Add(pulseSignal);
        ReceivingHwSignals.Add(pulseTime);
        ReceivingHwSignals.Add(pulseAmplitude);
        ReceivingHwSignals.Add(pulseWidth);
        ReceivingHwSignals.Add(modulationSignal);

        hwHighFreqSignals.AddSignal(pulseAmplitude);
        hwHighFreqSignals.AddSignal(pulseWidth);

        hwLowFreqSignals.AddSignal(pulseSignal);
        hwLowFreqSignals.AddSignal(pulseTime);

        hwModulationSignals.AddSignal(modulationSignal);

        // The order of these adds is the order DataStreamsFromHw exposes: high-frequency,
        // low-frequency, modulation.
        this.dataStreamsFromHw.Add(hwHighFreqSignals);
        this.dataStreamsFromHw.Add(hwLowFreqSignals);
        this.dataStreamsFromHw.Add(hwModulationSignals);
    }

    private readonly List<IHwStreamSignals> dataStreamsFromHw = new();

    public override ReadOnlyCollection<IHwStreamSignals> DataStreamsFromHw
    {
        // ReadOnlyCollection wraps the live list instead of copying it, so any later change to the
        // list shows through wrappers already returned.
        get { return new ReadOnlyCollection<IHwStreamSignals>(this.dataStreamsFromHw); }
    }

    public override ReadOnlyCollection<IHwStreamSignals> DataStreamsToHw
    {
        // A fresh empty collection on each call; this driver declares no stream data towards the
        // device.
        get { return new ReadOnlyCollection<IHwStreamSignals>(new List<IHwStreamSignals>(0)); }
    }

    public override bool IsAvailable
    {
        get
        {
            // Assumes the identification setting exists; reading it throws if it is missing.
            return SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>(
                "DeviceIdentificationResult")!.HardwareConfiguration.HasFlag(
                EHardwareModule.SpO2);
        }
    }

    /// <summary>
    /// Not readonly because GetMessagesToBeSentToDevice swaps in a new collection rather than
    /// clearing this one.
    /// </summary>
    private Collection<Message> messagesToSend = new();

    /// <summary>
    /// Stays empty until a version reply is parsed; StartingUp treats a non-empty value as the
    /// device being identified.
    /// </summary>
    private string Identification { get; set; } = string.Empty;

    ~SpO2Driver()
    {
        this.StopDevice();
    }

    public virtual EHwCommandResponse Init()
    {
        return EHwCommandResponse.Success;
    }

    public override void StartDevice()
    {
    }

    public override void StopDevice()
    {
    }

    /// <summary>
    /// Error id from the most recent error reply; HandleStatus reports it in one status and then
    /// resets it to 0.
    /// </summary>
    private int receivedErrorId;
    private int startupIteration;
    private bool startupReady;

    /// <summary>
    /// Returns true once startup is over, whether by identification, stub mode, an earlier driver
    /// error or timeout; false means not finished yet.
    /// </summary>
    public override bool StartingUp()
    {
        if (this.DriverError || this.UseStub)
        {
            return true;
        }

        if (this.startupReady)
        {
            return true;
        }

        // The post-increment compares the old value, so calls that see 0 through 10 go on and the
        // 12th unready call sets DriverError and gives up.
        if (this.startupIteration++ > 10)
        {
            this.DriverError = true;
            Logger.Error(CultureInfo.InvariantCulture,
                "SpO2Driver: StartingUp() failed, continuing without SpO2...");
            return true;
        }

        // A new request is queued on every unidentified pass, so several requests can be
        // outstanding before one is answered.
        if (string.IsNullOrEmpty(this.Identification))
        {
            this.RequestIdentification();
        }

        // The request just queued cannot be answered within this call, so readiness comes from a
        // reply handled between calls.
        this.startupReady = !string.IsNullOrEmpty(this.Identification);

        return this.startupReady;
    }

    public override bool Run()
    {
        return true;
    }

    public override bool ShuttingDown()
    {
        return true;
    }

    protected override void DispatchUnhandledMessageFromDevice(Message message)
    {
        // Messages from other sources, and commands other than ReceiveLiteralCommand, are dropped
        // without logging.
        if (message.Device != ESignalSourceIdentifier.SpO2)
        {
            return;
        }

        switch (message.HwCommand)
        {
            case EHwCommand.ReceiveLiteralCommand:
                if (message.MessageData == null)
                {
                    Logger.Error("SpO2Driver.DispatchUnhandledMessageFromDevice: message.MessageData was null");
                    return;
                }

                this.HandleLiteralData(message.MessageData);
                break;
        }
    }

    internal override ReadOnlyCollection<Message> GetMessagesToBeSentToDevice()
    {
        // Snapshot then swap: the returned wrapper keeps the old collection, and requests queued
        // afterwards go into the new one.
        var messageToSend = new ReadOnlyCollection<Message>(this.messagesToSend);
        this.messagesToSend = new Collection<Message>();

        return messageToSend;
    }

    private void HandleLiteralData(Collection<byte> data)
    {
        // Replies of two bytes or fewer are ignored; each case below also checks that its own
        // fields are present.
        if (data.Count <= 2)
        {
            return;
        }

        // The first byte selects the reply kind; 86 is also the request code that
        // RequestIdentification sends.
        const int CH_ERROR = 69;
        const int CH_VERSION_MESSAGE = 86;
        const int CH_STATUS_DATA = 106;

        switch (data[0])
        {
            case CH_ERROR:
                if (data.Count > 4)
                {
                    // Bytes 3 and 4 form a big-endian 16-bit id, e.g. 0x01, 0x02 gives 258; a
                    // shorter error reply leaves the previous id in place.
                    this.receivedErrorId = (data[3] << 8) | data[4];
                }
                break;
            case CH_VERSION_MESSAGE:
                // Byte 1 holds the text length from byte 2 on; it is capped to the bytes present,
                // e.g. declared 20 with 10 bytes gives 8.
                int length = Math.Min(data[1], data.Count - 2);
                // Count is at least 3 here, so length is never negative; the collection is copied
                // to an array because GetString needs one for the offset overload.
                this.Identification =
                    Encoding.ASCII.GetString(new List<byte>(data).ToArray(), 2, length);
                FactorySettings.Instance.AddVersionInformation("SpO2", this.Identification);

                Logger.Info(CultureInfo.InvariantCulture,
                    "SpO2Driver received device identification: '" + this.Identification + "'");
                break;
            case CH_STATUS_DATA:
                if (data.Count > 7)
                {
                    // Only bytes 6 and 7 carry status bits, so a reply needs at least 8 bytes.
                    this.HandleStatus(data[6], data[7]);
                }
                break;
        }
    }

    /// <summary>
    /// msb holds four 2-bit fields (bits 7-6, 5-4, 3-2, 1-0) and lsb holds three flags (bits 4, 3,
    /// 2) plus a 2-bit alarm level; e.g. msb 0x44 gives sensor state 1, pulse search 0,
    /// interference 1, clock 0.
    /// </summary>
    private void HandleStatus(byte msb, byte lsb)
    {
        // A null converter or one of another type skips the status entirely, and the stored error
        // id is kept for the next one.
        if (this.HwTimeConverter is not Hardware.HwTimeConverter)
        {
            Logger.Error("SpO2Driver.HandleStatus: HandleStatusData was not HwTimeConverter");
            return;
        }

        var spo2StatusSensorState = (msb & 0xC0) >> 6;
        var spo2StatusPulseSearch = (msb & 0x30) >> 4;
        var spo2StatusInterference = (msb & 0x0C) >> 2;
        var spo2StatusClock = msb & 0x03;

        var spo2StatusResetBit = (lsb & 0x10) == 0x10;
        var spo2StatusPulseTimeout = (lsb & 0x08) == 0x08;
        var spo2StatusPulseFound = (lsb & 0x04) == 0x04;
        var spo2StatusBlockAlarm = lsb & 0x03;

        // currentWarningId goes in as 0; the SpO2Status constructor replaces it with a warning
        // derived from the decoded fields.
        var spo2Status = new SpO2Status
        (
            this,
            this.HwTimeConverter.CurrentAbsoluteTime(),
            busy: this.CommunicationStatus == EHwCommunicationStatus.StartingUp,
            currentWarningId: 0,
            lastErrorId: this.receivedErrorId,
            state: this.CommunicationStatus,
            spo2StatusSensorState,
            spo2StatusPulseSearch,
            spo2StatusInterference,
            spo2StatusClock,
            spo2StatusResetBit,
            spo2StatusPulseTimeout,
            spo2StatusPulseFound,
            spo2StatusBlockAlarm
        );

        this.StatusList.PushStatusData(spo2Status);
        // Clearing after the push means each error id appears in exactly one status.
        this.receivedErrorId = 0;
    }

    /// <summary>
    /// Builds the two-byte literal [86, 0x00] and queues it; it leaves only when
    /// GetMessagesToBeSentToDevice next collects the queue.
    /// </summary>
    private void RequestIdentification()
    {
        const int count = 2;
        List<byte> messageBytes = new(count);
        // SetCount makes the list's length 2 so that AsSpan covers both bytes; with only capacity
        // set, the span would be empty.
        CollectionsMarshal.SetCount(messageBytes, count);
        Span<byte> dataBytes = CollectionsMarshal.AsSpan(messageBytes);
        int dataIterator = 0;

        dataBytes[dataIterator] = 86;
        ++dataIterator;

        dataBytes[dataIterator] = 0x00; //we get all the versions...
        ++dataIterator;

        Collection<byte> messageData = new(messageBytes);

        Message message = new(ESignalSourceIdentifier.SpO2, (byte)EHwCommand.SendLiteralCommand, messageData);

        if (message.MessageData == null)
        {
            Logger.Error("SpO2Driver.RequestIdentification: message.MessageData was null");
        }

        this.messagesToSend.Add(message);
    }
}
