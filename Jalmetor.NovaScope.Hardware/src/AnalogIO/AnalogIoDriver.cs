/*
 * Drives the analog I/O module, which has two inputs and eight outputs, each wrapped in its own
 * single-signal data stream. StartingUp is polled repeatedly and requests calibration data until
 * every channel has a received time, giving up after a bounded number of polls. Run drives each
 * output whose buffer status bit is clear, and records a status entry when the communication
 * status changes. DispatchUnhandledMessageFromDevice routes settings and calibration replies to
 * the channel indexed by the first data byte. GetMessagesToBeSentToDevice drains the pending
 * messages of every channel on each call, and ShuttingDown resets the startup counters.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.AnalogIO;
using Jalmetor.NovaScope.Hardware.ExpansionBoard;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Hardware.AnalogIO;

/// <summary>
/// The channel objects own calibration, settings checks and message generation, while this class
/// sequences them and routes device replies to them.
/// </summary>
internal class AnalogIoDriver : HwDeviceFunctionality, IAnalogIo
{
    /// <summary>
    /// In calibration replies, a set top bit in data byte 0 marks an analog input, and a clear top
    /// bit marks an output.
    /// </summary>
    private const byte MsbBitMask = 0b_1000_0000;
    /// <summary>
    /// The low seven bits of byte 0 give the input index; for example, 0x81 selects
    /// AnalogInputs[1].
    /// </summary>
    private const byte SignalNumberBitMask = 0b_0111_1111;

    private readonly List<IHwStreamSignals> dataStreamsFromHw;
    private readonly List<IHwStreamSignals> dataStreamsToHw;

    /// <summary>
    /// Collects outgoing messages between drains; it is replaced rather than cleared after each
    /// drain.
    /// </summary>
    private Collection<Message> messagesToBeSentToDevice;

    /// <summary>
    /// Counts StartingUp polls that reached the calibration stage; ShuttingDown resets it.
    /// </summary>
    private int startupIteration;
    /// <summary>
    /// Once set, StartingUp returns true without checking calibration again, until ShuttingDown
    /// clears it.
    /// </summary>
    private bool startupReady;

    public AnalogIoDriver(bool useStub) : base(ESignalSourceIdentifier.AnalogIO, useStub)
    {
        AnalogInputs = new Collection<IAnalogInput>();
        AnalogOutputs = new Collection<IAnalogOutput>();

        // The numbers passed to each channel equal its position in its collection, and incoming
        // replies are routed by that position, so adding or reordering channels must keep the two
        // aligned.
        AnalogInputs.Add(new AnalogInput(ESignalIdentifier.AnaIn1, 000));
        AnalogInputs.Add(new AnalogInput(ESignalIdentifier.AnaIn2, 001));

        AnalogOutputs.Add(new AnalogOutput(ESignalIdentifier.AnaOut1, 000));
        AnalogOutputs.Add(new AnalogOutput(ESignalIdentifier.AnaOut2, 001));
        AnalogOutputs.Add(new AnalogOutput(ESignalIdentifier.AnaOut3, 002));
        AnalogOutputs.Add(new AnalogOutput(ESignalIdentifier.AnaOut4, 003));
        AnalogOutputs.Add(new AnalogOutput(ESignalIdentifier.AnaOut5, 004));
        AnalogOutputs.Add(new AnalogOutput(ESignalIdentifier.AnaOut6, 005));
        AnalogOutputs.Add(new AnalogOutput(ESignalIdentifier.AnaOut7, 006));
        AnalogOutputs.Add(new AnalogOutput(ESignalIdentifier.AnaOut8, 007));

        dataStreamsFromHw = [];
        dataStreamsToHw = [];

        foreach (var analogInput in AnalogInputs)
        {
            var dataSignals = new HwDataSignals(analogInput.SignalIdentifier.ToString());
            dataSignals.AddSignal(analogInput);
            // Only the inputs are registered as receiving signals. The cast throws if an input is
            // not an HwSignal.
            ReceivingHwSignals.Add((HwSignal)analogInput);
            dataStreamsFromHw.Add(dataSignals);
        }

        foreach (var analogOutput in AnalogOutputs)
        {
            var dataSignals = new HwDataSignals(analogOutput.SignalIdentifier.ToString());
            dataSignals.AddSignal(analogOutput);
            dataStreamsToHw.Add(dataSignals);
        }

        messagesToBeSentToDevice = [];
    }

    public Collection<IAnalogOutput> AnalogOutputs { get; }
    public Collection<IAnalogInput> AnalogInputs { get; }

    /// <summary>
    /// Each access wraps the live list in a new read-only view, so later changes to the list show
    /// through the view; it is not a snapshot.
    /// </summary>
    public override ReadOnlyCollection<IHwStreamSignals> DataStreamsFromHw
        => new(dataStreamsFromHw);

    public override ReadOnlyCollection<IHwStreamSignals> DataStreamsToHw
        => new(dataStreamsToHw);

    /// <summary>
    /// Reads the identification result from settings on every access, so availability follows the
    /// AnalogIO flag in the current hardware configuration.
    /// </summary>
    public override bool IsAvailable
        => SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>("DeviceIdentificationResult")
            .HardwareConfiguration
            .HasFlag(EHardwareModule.AnalogIO);

    public override void StartDevice()
    {
    }

    public override void StopDevice()
    {
        // Where and Cast skip any IAnalogOutput that is not the concrete AnalogOutput, so only
        // those outputs are reset.
        foreach (var analogOutput in AnalogOutputs.Where(x => x is AnalogOutput).Cast<AnalogOutput>())
        {
            analogOutput.Reset();
        }
    }

    public override bool StartingUp()
    {
        // In stub mode or after an earlier failure, startup is reported as finished so that it
        // never blocks the other devices.
        if (DriverError || UseStub)
        {
            return true;
        }

        if (startupReady)
        {
            return true;
        }

        // The post-increment makes the 22nd unfinished poll fail: the first poll compares 0, and
        // the 22nd compares 21 > 20. Startup then continues with DriverError set.
        if (startupIteration++ > 20)
        {
            DriverError = true;
            Logger.Error(CultureInfo.InvariantCulture,
                "AnalogIODriver: StartingUp() failed, continuing without AnalogIO...");

            return true;
        }

        // Calibration messages for all inputs
        var ready = true;
        var requestCount = 0;
        foreach (var analogInput in AnalogInputs.Where(x => x is AnalogInput).Cast<AnalogInput>())
        {
            if (analogInput.CalibrationDataReceivedTime == DateTime.MinValue)
            {
                analogInput.SampleFrequency = 0; // by setting frequency to zero the first request will be a setting
                // Inputs that are still missing calibration are re-requested on every poll with no
                // cap, and each request counts toward the output limit below.
                analogInput.RequestCalibrationData();
                requestCount++;
                ready = false;
            }
        }

        // ... and all outputs
        foreach (var analogOutput in AnalogOutputs.Where(x => x is AnalogOutput).Cast<AnalogOutput>())
        {
            if (analogOutput.CalibrationDataReceivedTime == DateTime.MinValue)
            {
                // With both inputs pending, only two outputs are requested per poll. Once the
                // inputs are done, four are requested per poll, so the eight outputs need at least
                // two polls.
                if (requestCount < 4) // limit load
                {
                    analogOutput.RequestCalibrationData();
                    requestCount++;
                }

                // An output that was not requested because of the cap still holds startup back.
                ready = false;
            }
        }

        if (ready)
        {
            startupReady = true;
        }

        // Returns false until every channel has received calibration, and the caller keeps
        // polling.
        return startupReady;
    }

    public override bool Run()
    {
        if (HwTimeConverter == null)
        {
            Logger.Error("AnalogIoDriver.Run: this.HwTimeConverter was null");
            return false;
        }

        foreach (var analogOutput in AnalogOutputs.Where(x => x is AnalogOutput).Cast<AnalogOutput>())
        {
            // An output is driven this cycle only when its mask bit is clear in BufferStatus.
            if ((BufferStatus & analogOutput.SignalMask) == 0)
            {
                if(HwTimeConverter is HwTimeConverter converter)
                {
                    analogOutput.DoAnalogOutput(converter);
                }

                else Logger.Error("AnalogIoDriver.Run: converter was not of type HwTimeConverter but {converter}", HwTimeConverter);
            }
        }

        // A status entry is pushed on the first run, and after that only when the communication
        // status differs from the last entry. Busy is true while the status is StartingUp, and the
        // warning and error ids are always 0.
        if (StatusList.LastStatus == null || StatusList.LastStatus.CommunicationStatus != CommunicationStatus)
        {
            var currentStatus = new AnalogIoStatus(this, HwTimeConverter.CurrentAbsoluteTime(),
                CommunicationStatus == EHwCommunicationStatus.StartingUp, 0, 0, CommunicationStatus);
            StatusList.PushStatusData(currentStatus);
        }

        return true;
    }

    public override bool ShuttingDown()
    {
        startupReady = false;
        startupIteration = 0;
        return true;
    }

    /// <summary>
    /// Ignores replies from other devices and unknown commands. A channel byte outside the
    /// collection range throws from the indexer.
    /// </summary>
    protected override void DispatchUnhandledMessageFromDevice(Message message)
    {
        if (message.MessageData == null)
        {
            Logger.Error("AnalogIoDriver.DispatchUnhandledMessageFromDevice: message.MessageData was null");
            return;
        }

        if (message.Device == ESignalSourceIdentifier.AnalogIO)
        {
            switch (message.HwCommand)
            {
                case EHwCommand.ReceiveAnalogInSettings:
                {
                    // Input settings replies carry 2 bytes, and the input index is taken from byte
                    // 0 with the top bit masked off.
                    if (message.MessageData.Count == 2)
                    {
                        ((AnalogInput)AnalogInputs[message.MessageData[0] & SignalNumberBitMask]).CheckSettings(
                            message.MessageData);
                    }
                    else
                    {
                        Logger.Error(CultureInfo.InvariantCulture,
                            "AnalogIODriver: received invalid ana-in settings '{0}', please check embedded firmware (version)!",
                            message.ToHexString());
                    }
                }
                    break;
                case EHwCommand.ReceiveAnalogOutSettings:
                {
                    // Output settings replies carry 14 bytes, and byte 0 is used as the output
                    // index without masking.
                    if (message.MessageData.Count == 14)
                    {
                        ((AnalogOutput)AnalogOutputs[message.MessageData[0]]).CheckSettings(message.MessageData);
                    }
                    else
                    {
                        Logger.Error(CultureInfo.InvariantCulture,
                            "AnalogIODriver: received invalid ana-in settings '{0}', please check embedded firmware (version)!",
                            message.ToHexString());
                    }
                }
                    break;
                case EHwCommand.ReceiveAnalogCalibrationData:
                {
                    // Calibration reply layout: byte 0 selects the channel, the gain is decoded
                    // from byte 1 onward, and bytes 9 to 12 hold the signed offset.
                    if (message.MessageData.Count == 13)
                    {
                        var gain = ByteConverter.ToDouble(message.MessageData.ToArray(), offset: 1);
                        // The offset bytes are reversed before conversion, so on a little-endian
                        // host byte 9 is the most significant. For example, 00 00 01 00 in bytes 9
                        // to 12 gives 256.
                        double offset = BitConverter.ToInt32([
                            message.MessageData[12],
                            message.MessageData[11],
                            message.MessageData[10],
                            message.MessageData[9]
                        ]);

                        var dataValid = true;
                        dataValid &= !double.IsInfinity(gain);
                        dataValid &= !double.IsNaN(gain);
                        // The gain must lie strictly between 0.5 and 1.5, and the offset must be
                        // smaller than 1024 in magnitude. For example, gain 1.2 with offset -300
                        // is accepted, while gain 1.6 is rejected.
                        dataValid &= Math.Abs(gain - 1) < 0.5;
                        dataValid &= !double.IsInfinity(offset);
                        dataValid &= !double.IsNaN(offset);
                        dataValid &= Math.Abs(offset) < 1024;

                        // For example, byte 0 = 0x01 has the top bit clear, so it selects
                        // AnalogOutputs[1].
                        if ((message.MessageData[0] & MsbBitMask) >> 7 == 1)
                        {
                            var analogInput = (AnalogInput)AnalogInputs[message.MessageData[0] & SignalNumberBitMask];

                            // The received time is set even when the data turn out invalid, so
                            // StartingUp counts the channel as calibrated either way.
                            analogInput.SetCalibrationDataReceivedTime(SettingsManager.Instance
                                .GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow);

                            Logger.Info(CultureInfo.InvariantCulture,
                                "AnalogIODriver: received calibration data for analog input {0}; gain: {1:0.0#######}; offset: {2};",
                                analogInput.Name, gain, offset);

                            if (dataValid)
                            {
                                analogInput.CalibrationScaling.Gain = gain;
                                analogInput.CalibrationScaling.Offset = offset;
                            }
                            else
                            {
                                Logger.Error(CultureInfo.InvariantCulture,
                                    "AnalogIODriver: received invalid calibration data, please check embedded firmware!");
                                // Invalid data are replaced by identity scaling (gain 1, offset
                                // 0), and that scaling is stored.
                                analogInput.CalibrationScaling.Gain = 1;
                                analogInput.CalibrationScaling.Offset = 0;
                                analogInput.StoreCalibrationData();
                            }
                        }
                        else
                        {
                            var analogOutput = (AnalogOutput)AnalogOutputs[message.MessageData[0]];

                            analogOutput.SetCalibrationDataReceivedTime(SettingsManager.Instance
                                .GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow);

                            Logger.Info(CultureInfo.InvariantCulture,
                                "AnalogIODriver: received calibration data for analog output {0}; gain: {1:0.0#######}; offset: {2};",
                                analogOutput.Name, gain, offset);

                            if (dataValid)
                            {
                                analogOutput.CalibrationScaling.Gain = gain;
                                analogOutput.CalibrationScaling.Offset = offset;
                            }
                            else
                            {
                                Logger.Error(CultureInfo.InvariantCulture,
                                    "AnalogIODriver: received invalid calibration data, please check embedded firmware!");
                                // As with the inputs, identity scaling replaces the invalid data
                                // before it is stored.
                                analogOutput.CalibrationScaling.Gain = 1;
                                analogOutput.CalibrationScaling.Offset = 0;
                                analogOutput.StoreCalibrationData();
                            }
                        }
                    }
                    else
                    {
                        Logger.Error(CultureInfo.InvariantCulture,
                            "AnalogIODriver: received invalid calibration data, please check embedded firmware (version)!");
                    }
                }
                    break;
            }
        }
    }

    /// <summary>
    /// Output messages are queued before input messages.
    /// </summary>
    internal override ReadOnlyCollection<Message> GetMessagesToBeSentToDevice()
    {
        foreach (var analogOutput in AnalogOutputs.Where(x => x is AnalogOutput).Cast<AnalogOutput>())
        {
            foreach (var message in analogOutput.GetMessagesToBeSentToDevice())
            {
                messagesToBeSentToDevice.Add(message);
            }
        }

        foreach (var analogInput in AnalogInputs.Where(x => x is AnalogInput).Cast<AnalogInput>())
        {
            foreach (var message in analogInput.GetMessagesToBeSentToDevice())
            {
                messagesToBeSentToDevice.Add(message);
            }
        }

        var retVal = new ReadOnlyCollection<Message>(messagesToBeSentToDevice);
        // Assigning a new collection instead of clearing the old one keeps the returned read-only
        // view, which wraps the old collection, from being emptied.
        messagesToBeSentToDevice = [];
        return retVal;
    }
}
