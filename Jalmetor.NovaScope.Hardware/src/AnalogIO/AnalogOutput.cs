/*
 * Drives one analog output channel. Samples popped from the inherited signal data are shifted by a
 * configurable delay and held in a queue. Once their time falls within a 1250 ms window ahead of
 * the current hardware time, they become DAC sample messages. Each message is added to the
 * inherited outgoing collection under its lock, for the base class to drain. DoAnalogOutput must
 * get the current time converter before collecting, because the delay and window are cached in its
 * units. Assigning a source signal queues redirection settings that map the source's ADC counts to
 * this DAC, and CheckSettings compares the device's echo of them.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Hardware.ExpansionBoard;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.AnalogIO;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Hardware.AnalogIO;

internal class AnalogOutput
    : AnalogSignal,
      IAnalogOutput
{
    #region Member constants

    /// <summary>
    /// Only the bits under this mask of a source's identifier are compared with the AnalogIO source
    /// id, to decide whether the source has its own calibration scaling.
    /// </summary>
    private const byte DeviceBitMask = 0xE0;
    /// <summary>
    /// Action byte sent after the channel number in both direct DAC voltage commands.
    /// </summary>
    private const byte CalibrateSet = 0x01;

    /// <summary>
    /// Passed to the base as the channel bit mask; since it is zero, the channel byte of
    /// calibration messages is the bare signal number.
    /// </summary>
    private const int AnalogOutBitMask = 0x00;

    #endregion

    
    #region Private member data

    /// <summary>
    /// Holds delayed samples in the order they were popped; SendSamples only inspects the head, so
    /// it stops at the first sample beyond the window.
    /// </summary>
    private readonly Queue<Point> delayedSamples = new();
    private TimeSpan delay;
    /// <summary>
    /// The delay and window are cached in the units of the current time converter and recomputed
    /// when the converter changes.
    /// </summary>
    private double delayInUnits;
    private HwTimeConverter hwTimeConverter;
    private bool missingPcbOffsetLogged = true;
    private IHwSignal sourceSignal;
    private double windowSizeInUnits;
    #endregion

    
    #region Public constructor

    public AnalogOutput(ESignalIdentifier signalIdentifier, int signalNumber)
        : base(signalIdentifier, signalNumber, AnalogOutBitMask)
    {
        SetCalibrationDataReceivedTime(DateTime.MinValue);
    }

    #endregion
    
    #region Public properties

    /// <summary>
    /// While the field is null (before the first DoAnalogOutput or after Reset), every read returns
    /// a new default converter that is never stored. Assigning a different instance recomputes the
    /// cached delay and window in its units; reassigning the same one keeps them.
    /// </summary>
    private HwTimeConverter HwTimeConverter
    {
        get => hwTimeConverter ?? new HwTimeConverter(true);
        set
        {
            if (hwTimeConverter != value)
            {
                hwTimeConverter = value;

                delayInUnits = HwTimeConverter.TimeSpanToAbsoluteTime(delay);
                windowSizeInUnits = HwTimeConverter.TimeSpanToAbsoluteTime(TimeSpan.FromMilliseconds(1250));
            }
        }
    }
    
    /// <summary>
    /// The setter converts with whatever converter is current, possibly the fallback; a later
    /// change of converter converts the stored TimeSpan again.
    /// </summary>
    public TimeSpan Delay
    {
        get => delay;
        set
        {
            delay = value;
            delayInUnits = HwTimeConverter.TimeSpanToAbsoluteTime(value);
        }
    }

    /// <summary>
    /// Redirection settings are queued on every assignment, even when the value is unchanged or
    /// null.
    /// </summary>
    public IHwSignal SourceSignal
    {
        get => sourceSignal;
        set
        {
            if (sourceSignal != value) sourceSignal = value;

            SendRedirection();
        }
    }

    #endregion
    
    #region Public methods

    /// <summary>
    /// Converts volts to bits with the signal scaling only, clamps to a short and queues it with
    /// calibration bypassed. The value is sent high byte first as two's complement, e.g. 0x1234
    /// gives 0x12, 0x34 and -2 gives 0xFF, 0xFE.
    /// </summary>
    public void SendUncalibratedVoltageToDac(double valueVolt)
    {
        var valueBits = SignalScaling.ValueToBits(valueVolt);
        var value = DoubleToShort(valueBits);

        var data = new Collection<byte>
        {
            Convert.ToByte(SignalNumber), // chanel number
            CalibrateSet, // action
            Convert.ToByte((value & 0xFF00) >> 8), // value high
            Convert.ToByte(value & 0xFF) // value low
        };

        var message = new Message(ESignalSourceIdentifier.AnalogIO, (byte)EHwCommand.SendAnalogCalibrationCommand,
            data);

        lock (MessagesToBeSentToDevice) MessagesToBeSentToDevice.Add(message);
    }

    /// <summary>
    /// Same as the uncalibrated variant, except the bits pass through the calibration scaling
    /// before clamping, so the DAC gets the corrected code.
    /// </summary>
    public void SendCalibratedVoltageToDac(double valueVolt)
    {
        var valueBits = SignalScaling.ValueToBits(valueVolt);
        var calibratedDac = CalibrationScaling.BitsToDac(valueBits);
        var value = DoubleToShort(calibratedDac);

        var data = new Collection<byte>
        {
            Convert.ToByte(SignalNumber), // chanel number
            CalibrateSet, // action
            Convert.ToByte((value & 0xFF00) >> 8), // value high
            Convert.ToByte(value & 0xFF) // value low
        };

        var message = new Message(ESignalSourceIdentifier.AnalogIO, (byte)EHwCommand.SendAnalogCalibrationCommand,
            data);

        lock (MessagesToBeSentToDevice) MessagesToBeSentToDevice.Add(message);
    }

    /// <summary>
    /// Clearing the field makes later reads use the fallback converter, and it ensures the next
    /// DoAnalogOutput with a real converter recomputes delay and window. Pending and unread samples
    /// are dropped, then a 0 V uncalibrated command is queued.
    /// </summary>
    internal void Reset()
    {
        hwTimeConverter = null;

        delayedSamples.Clear();
        ClearSignalData();
        SendUncalibratedVoltageToDac(0);
    }

    /// <summary>
    /// The order matters: the converter is set first so the shift and window use its units, then
    /// new samples are queued, then everything due is sent.
    /// </summary>
    internal void DoAnalogOutput(HwTimeConverter hwTimeConverterParam)
    {
        HwTimeConverter = hwTimeConverterParam;

        CollectAndDelaySamples();

        SendSamples();

        // A backlog of more than 60000 samples after sending is logged and discarded entirely, not
        // trimmed.
        if (delayedSamples.Count > 60000)
        {
            Logger.Error(CultureInfo.InvariantCulture,
                $"AnalogOutput[{SignalNumber}]: SendSamples() {delayedSamples.Count} " +
                $"samples remained after sending, dropping them!");

            delayedSamples.Clear();
        }
        
    }

    /// <summary>
    /// Compares the device's echo of the redirection settings with what would be sent now, and only
    /// logs the result; nothing is resent. Gain is read from byte 1, the 32-bit offset from bytes 9
    /// to 12 (high byte first), and the source identifier from byte 13, matching the
    /// SendRedirection layout.
    /// </summary>
    internal void CheckSettings(Collection<byte> messageData)
    {
        var settings = GetRedirectionScaling(doLog: false);

        // Without a source the expected identifier is 0, matching the zero scaling that
        // GetRedirectionScaling returns.
        var signalIdentifierByte = sourceSignal != null ? Convert.ToByte((int)sourceSignal.SignalIdentifier) : (byte)0;

        var uCGain = ByteConverter.ToDouble(messageData.ToArray(), 1);
        // Gain must match within double.Epsilon, which in practice demands an exact match.
        var diff = Math.Abs(uCGain - settings.Gain);

        // The bytes are reversed because BitConverter reads host byte order, little-endian on
        // common platforms, while the device sends the high byte first.
        var uCOffset = BitConverter.ToInt32(new[]
        {
            messageData[12],
            messageData[11],
            messageData[10],
            messageData[9]
        }, 0);

        if ((messageData[13] != signalIdentifierByte) || (uCOffset != settings.Offset) || (diff > double.Epsilon))
        {
            Logger.Info(CultureInfo.InvariantCulture,
                $"AnalogOutput[{SignalNumber}]: redirection setup mismatch! " +
                $"(PC: {signalIdentifierByte} {settings.Gain} {settings.Offset} != " +
                $"uC: {messageData[13]} {uCGain} {uCOffset})");

            return;
        }

        Logger.Info(CultureInfo.InvariantCulture,
            $"AnalogOutput[{SignalNumber}]: setup OK!");
    }
    #endregion
    
    #region Private methods
    /// <summary>
    /// Point is a value type, so the copy is shifted and the popped sample itself is untouched.
    /// </summary>
    private void CollectAndDelaySamples()
    {
       foreach(var sample in PopAllSignalData())
        {
            // add delay to each sample
            var sampleOut = sample;
            sampleOut.X = sample.X + delayInUnits;

            delayedSamples.Enqueue(sampleOut);
        }
    }

    /// <summary>
    /// The boundary is computed once per call. For example, a current time of 1000 units and a 500
    /// unit window give 1500, so a head sample at 1400 is sent and one at 1600 ends the loop and
    /// stays queued. Samples that fail conversion are dequeued and dropped without a message.
    /// </summary>
    private void SendSamples()
    {
        var hasSamplesToSend = delayedSamples.Count > 0;

        if (hasSamplesToSend)
        {
            var timeBoundaryInUnits = HwTimeConverter.CurrentAbsoluteTime() + windowSizeInUnits;
            var inTimeBound = true;
            do
            {
                hasSamplesToSend = delayedSamples.Count > 0;

                if (hasSamplesToSend)
                {
                    var sample = delayedSamples.Peek();
                    inTimeBound = sample.X <= timeBoundaryInUnits;
                    if (inTimeBound)
                    {
                        delayedSamples.Dequeue();
                        var pcbSample = ConvertSample(sample);
                        if (pcbSample.IsValid) SendSample(pcbSample);
                    }
                }
            } while (hasSamplesToSend && inTimeBound);
        }
    }

    /// <summary>
    /// Maps user units to volts, volts to signal bits, and bits to a calibrated DAC code, then
    /// clamps to a short. A NaN or infinite DAC code, like a negative timestamp, yields the invalid
    /// (-1, -1) sample.
    /// </summary>
    private PcbSample ConvertSample(Point sample)
    {
        // A negative result means pcb time not yet available or the sample is too late.
        var timestamp = HwTimeConverter.AbsoluteTimeToPcbTime(sample.X);
        if (timestamp >= 0)
        {
            var magnitude = sample.Y;
            var voltage = UserScaling.UnitsToVolts(magnitude);

            var nonCalibratedBits = SignalScaling.ValueToBits(voltage);
            var calibratedDacBits = CalibrationScaling.BitsToDac(nonCalibratedBits);
            if (!double.IsNaN(calibratedDacBits) && !double.IsInfinity(calibratedDacBits))
            {
                var shortValue = DoubleToShort(calibratedDacBits);

                return new PcbSample
                {
                    X = timestamp,
                    Y = shortValue
                };
            }
        }
        else if (!missingPcbOffsetLogged)
        {
            missingPcbOffsetLogged = true;

            Logger.Info(CultureInfo.InvariantCulture,
                $"AnalogOutput[]: DoAnalogOutput -> pcb-offset not yet available, skipping samples until pcb-offset is available.");
        }

        return new PcbSample
        {
            X = -1,
            Y = -1
        };
    }

    /// <summary>
    /// Builds seven bytes, each field high byte first: the low 24 bits of the PCB timestamp, the
    /// low 16 bits of the channel mask, and the 16-bit DAC value. For channel 3 the mask bytes are
    /// 0x00, 0x08.
    /// </summary>
    private void SendSample(PcbSample pcbSample)
    {
        var data = new Collection<byte>
        {
            Convert.ToByte((pcbSample.X & 0xFF0000) >> 16),
            Convert.ToByte((pcbSample.X & 0xFF00) >> 8),
            Convert.ToByte(pcbSample.X & 0xFF),
            Convert.ToByte((SignalMask & 0xFF00) >> 8),
            Convert.ToByte(SignalMask & 0xFF),
            Convert.ToByte((pcbSample.Y & 0xFF00) >> 8),
            Convert.ToByte(pcbSample.Y & 0xFF)
        };

        var message = new Message(ESignalSourceIdentifier.AnalogIO, (byte)EHwCommand.SendSampleData, data);
        lock (MessagesToBeSentToDevice) MessagesToBeSentToDevice.Add(message);
    }

    /// <summary>
    /// Queues two messages with the same command: first the full settings (channel, gain bytes,
    /// 32-bit offset high byte first, source identifier or 0), then one carrying only the channel
    /// number.
    /// </summary>
    private void SendRedirection()
    {
        var data = new List<byte>
        {
            Convert.ToByte(SignalNumber) // chanel number
        };

        var scalingIdentifier = sourceSignal == null ? (byte)0 : Convert.ToByte((int)sourceSignal.SignalIdentifier);

        var scaling = GetRedirectionScaling(true);
        data.AddRange(ByteConverter.GetBytes(scaling.Gain));
        data.Add(Convert.ToByte((scaling.Offset & 0xFF000000) >> 24));
        data.Add(Convert.ToByte((scaling.Offset & 0xFF0000) >> 16));
        data.Add(Convert.ToByte((scaling.Offset & 0xFF00) >> 8));
        data.Add(Convert.ToByte(scaling.Offset & 0xFF));
        data.Add(scalingIdentifier);

        var message = new Message(ESignalSourceIdentifier.AnalogIO,
            (byte)EHwCommand.SendAnalogOutSettings, new Collection<byte>(data));
        lock (MessagesToBeSentToDevice) MessagesToBeSentToDevice.Add(message);

        var hwCommand = EHwCommand.SendAnalogOutSettings;
        message = new Message(ESignalSourceIdentifier.AnalogIO, (byte)hwCommand, new Collection<byte>
        {
            Convert.ToByte(SignalNumber)
        });
        lock (MessagesToBeSentToDevice) MessagesToBeSentToDevice.Add(message);
    }

    /// <summary>
    /// Builds the linear map from source ADC counts to this DAC by pushing ADC values 0 and 1
    /// through the source calibration and scaling, then through this channel's user, signal and
    /// calibration scalings. Offset is DAC(0) truncated to int, and gain is DAC(1) minus DAC(0),
    /// unrounded. For example, DAC(0) 100.7 and DAC(1) 103.2 give offset 100 and gain 2.5. With no
    /// source, gain and offset are 0.
    /// </summary>
    private PcbScaling GetRedirectionScaling(bool doLog)
    {
        if (sourceSignal == null)
            return new PcbScaling();

        var sourceSignalScaling = sourceSignal.SignalScaling;

        // A source that is not an AnalogIO signal gets a fresh default scaling in place of a
        // calibration.
        var sourceCalibrationScaling = new Scaling();
        if (((int)sourceSignal.SignalIdentifier & DeviceBitMask) == (int)ESignalSourceIdentifier.AnalogIO)
            sourceCalibrationScaling = ((AnalogSignal)sourceSignal).CalibrationScaling;

        var adcValueZero = sourceCalibrationScaling.AdcToBits(0);
        var valueZero = sourceSignalScaling.BitsToValue(adcValueZero);
        var voltageZero = UserScaling.UnitsToVolts(valueZero);

        var bitsZero = SignalScaling.ValueToBits(voltageZero);
        var dacValueZero = CalibrationScaling.BitsToDac(bitsZero);
        var dacValueOffset = DoubleToInt(dacValueZero);

        var adcValueOnePlusZero = sourceCalibrationScaling.AdcToBits(1);
        var valueOnePlusZero = sourceSignalScaling.BitsToValue(adcValueOnePlusZero);
        var voltageOnePlusZero = UserScaling.UnitsToVolts(valueOnePlusZero);

        var bitsOnePlusZero = SignalScaling.ValueToBits(voltageOnePlusZero);
        var dacValueOnePlusZero = CalibrationScaling.BitsToDac(bitsOnePlusZero);
        var dacValueGain = dacValueOnePlusZero - dacValueZero;

        return new PcbScaling
        {
            Gain = dacValueGain,
            Offset = dacValueOffset
        };
    }
    #endregion

    #region Private structures

    /// <summary>
    /// A negative timestamp marks a sample that must not be sent.
    /// </summary>
    private struct PcbSample
    {
        public int X { get; init; }
        public short Y { get; init; }

        public bool IsValid => X >= 0;
    }

    private struct PcbScaling
    {
        public double Gain { get; init; }
        public int Offset { get; init; }
    }
    #endregion
    
    #region Explicit IHwSignal

    /// <summary>
    /// Explicit interface members forward to the inherited properties.
    /// </summary>
    ESignalType IHwSignal.SignalType => SignalType;

    EBloodPressureLevel IHwSignal.BloodPressureType => BloodPressureType;

    string IHwSignal.Name => Name;

    string IHwSignal.Units => Units;

    double IHwSignal.MinValue => MinValue;

    double IHwSignal.MaxValue => MaxValue;

    int IHwSignal.Resolution => Resolution;

    string IHwSignal.ShortName => ShortName;

    int IHwSignal.SampleRate => SampleRate;

    #endregion
}
