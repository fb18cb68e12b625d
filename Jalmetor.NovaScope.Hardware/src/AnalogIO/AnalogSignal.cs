/*
 * Base class for an analog channel: holds its channel number, user and calibration scalings, and a
 * collection of outgoing device messages. Each method here that queues a message adds it under a
 * lock on that collection, and GetMessagesToBeSentToDevice drains it under the same lock.
 * Calibration values change locally through SetCalibrationScalingVolts and reach the device only
 * when StoreCalibrationData queues them; RequestCalibrationData asks the device for them. The
 * static helpers clamp doubles to short or int for the byte payloads built here and in subclasses.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Hardware.ExpansionBoard;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.AnalogIO;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Hardware.AnalogIO;

internal class AnalogSignal
    : HwSignal,
      IAnalogSignal
{
    #region Private member data

    /// <summary>
    /// ORed with the signal number to form the channel byte of calibration messages.
    /// </summary>
    private readonly int analogSignalBitMask;

    #endregion
    
    #region Public properties

    public DateTime CalibrationDataReceivedTime { get; private set; } = DateTime.MinValue;

    #endregion
    
    #region Protected constructor

    protected AnalogSignal(ESignalIdentifier signalIdentifier, int signalNumber, int bitMask)
        : base(signalIdentifier)
    {
        // Created once and also used as the lock object, so it must never be replaced.
        MessagesToBeSentToDevice = new Collection<Message>();

        SignalNumber = signalNumber;
        analogSignalBitMask = bitMask;

        UserScaling = new Scaling();
        CalibrationScaling = new Scaling();
    }

    #endregion
    
    #region Public properties

    public Scaling CalibrationScaling { get; }

    internal int SignalNumber { get; }

    /// <summary>
    /// Sets one bit per channel, e.g. channel 5 gives 0x20; C# masks a uint shift count to five
    /// bits, so channel 32 would give 1 again.
    /// </summary>
    internal uint SignalMask => (uint)1 << SignalNumber;

    #endregion
    
    #region Protected properties

    protected Collection<Message> MessagesToBeSentToDevice { get; }

    #endregion
    
    #region Public properties

    public Scaling UserScaling { get; }

    #endregion
    
    #region Public methods

    public void SetCalibrationDataReceivedTime(DateTime dateTime)
    {
        CalibrationDataReceivedTime = dateTime;
    }

    /// <summary>
    /// Queues a one-byte payload, the channel byte, under the calibration data command that
    /// StoreCalibrationData also uses with a full payload. Convert.ToByte throws if the signal
    /// number ORed with the mask exceeds 255.
    /// </summary>
    public void RequestCalibrationData()
    {
        var data = new Collection<byte>
        {
            Convert.ToByte(SignalNumber | analogSignalBitMask)
        };

        lock (MessagesToBeSentToDevice) MessagesToBeSentToDevice.Add(new Message(ESignalSourceIdentifier.AnalogIO,
            (byte)EHwCommand.SendAnalogCalibrationData, data));
    }

    /// <summary>
    /// The payload is the channel byte, the gain bytes, then the offset truncated to int and sent
    /// high byte first. For example, -3.7 becomes -3 and the bytes 0xFF 0xFF 0xFF 0xFD.
    /// </summary>
    public void StoreCalibrationData()
    {
        Logger.Info(CultureInfo.InvariantCulture,
            $"AnalogSignal: calibration data for {ShortName}: gain: {CalibrationScaling.Gain:0.0#######}; offset {CalibrationScaling.Offset};");

        var data = new List<byte>
        {
            Convert.ToByte(SignalNumber | analogSignalBitMask)
        };

        data.AddRange(ByteConverter.GetBytes(CalibrationScaling.Gain));

        // get an int for the 2^31..0 bits
        var dacOffset = DoubleToInt(CalibrationScaling.Offset);

        data.Add(Convert.ToByte((dacOffset & 0xFF000000) >> 24));
        data.Add(Convert.ToByte((dacOffset & 0xFF0000) >> 16));
        data.Add(Convert.ToByte((dacOffset & 0xFF00) >> 8));
        data.Add(Convert.ToByte(dacOffset & 0xFF));

        var message = new Message(ESignalSourceIdentifier.AnalogIO,
            (byte)EHwCommand.SendAnalogCalibrationData, new Collection<byte>(data));

        lock (MessagesToBeSentToDevice) MessagesToBeSentToDevice.Add(message);
    }

    /// <summary>
    /// Gain is stored as given, but the offset is converted from volts to signal bits, so
    /// CalibrationScaling.Offset holds bits. Only local state changes; nothing is queued.
    /// </summary>
    public void SetCalibrationScalingVolts(double gain, double offsetVolts)
    {
        var oldGain = CalibrationScaling.Gain;
        var oldOffset = CalibrationScaling.Offset;
        var oldOffsetVolts = SignalScaling.BitsToValue(oldOffset);
        var offsetBits = SignalScaling.ValueToBits(offsetVolts);

        Logger.Info(
            CultureInfo.InvariantCulture,
            $"AnalogSignal: updating calibration for {ShortName}: gain {oldGain:0:0.0#######} => {gain:0:0.0#######}; " +
            $"offset: {oldOffsetVolts:0.0#######} => {offsetVolts:0.0#######}V (bits = {offsetBits})");


        CalibrationScaling.Gain = gain;
        CalibrationScaling.Offset = offsetBits;
    }
    #endregion
    
    #region Internal static methods

    /// <summary>
    /// NaN and infinity give 0, out-of-range values clamp to the limits, and the rest truncate
    /// toward zero: 40000 gives 32767, and -12.9 gives -12.
    /// </summary>
    internal static short DoubleToShort(double valueDouble)
    {
        short valueShort;
        if (double.IsNaN(valueDouble) || double.IsInfinity(valueDouble))
            valueShort = 0;
        else if (valueDouble >= short.MaxValue)
            valueShort = short.MaxValue;
        else if (valueDouble <= short.MinValue)
            valueShort = short.MinValue;
        else
            valueShort = (short)valueDouble;

        return valueShort;
    }
    
    /// <summary>
    /// Same rules for int: NaN or infinity give 0, and other values clamp or truncate toward zero.
    /// </summary>
    internal static int DoubleToInt(double valueDouble)
    {
        int valueInt;
        if (double.IsNaN(valueDouble) || double.IsInfinity(valueDouble))
            valueInt = 0;
        else if (valueDouble >= int.MaxValue)
            valueInt = int.MaxValue;
        else if (valueDouble <= int.MinValue)
            valueInt = int.MinValue;
        else
            valueInt = (int)valueDouble;

        return valueInt;
    }
    #endregion

    #region Internal methods

    /// <summary>
    /// Copies and empties the queue under the lock that every Add takes, so each message is handed
    /// out once.
    /// </summary>
    internal ReadOnlyCollection<Message> GetMessagesToBeSentToDevice()
    {
        lock (MessagesToBeSentToDevice)
        {
            // ReadOnlyCollection wraps its list instead of copying it, so the ToList copy is what
            // keeps the result intact after Clear.
            var messageListToBeSendToDevice = new ReadOnlyCollection<Message>(MessagesToBeSentToDevice.ToList());
            MessagesToBeSentToDevice.Clear();
            return messageListToBeSendToDevice;
        }
    }
    #endregion

    #region Explicit IHwSignal methods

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
