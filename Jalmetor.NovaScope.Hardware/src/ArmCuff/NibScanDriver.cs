/*
 * Drives an arm-cuff module over a 4800-baud serial link. Outgoing commands are eight-byte frames
 * built from a two-digit code and an ASCII-hex checksum. Incoming bytes are collected between STX
 * and CR and routed by payload length. A 7-byte payload carries the live cuff pressure and the
 * 3-byte "999" marks its end. A 39-byte checksummed payload yields the version string, a status
 * record and the systolic, diastolic, mean and heart-rate results. The caution value from pressure
 * frames is carried into later status records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface.ArmCuff;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Hardware.ArmCuff;

internal class NibScanDriver : ArmCuffDriver
{
    private const int BaudRate = 4800;

    private const byte Stx = 0x02;
    private const byte Etx = 0x03;
    private const byte Cr = 0x0D;

    private const int TimeoutInterval = 2500;
    /// <summary>
    /// Set by each pressure frame and read when the next status frame builds its record.
    /// </summary>
    private int caution;
    /// <summary>
    /// Holds the bytes of the current frame; it is cleared only when a CR ends the frame, so a
    /// repeated STX keeps the bytes gathered so far.
    /// </summary>
    private readonly List<byte> receivingMessage = new();
    private bool startOfMessageReceived;

    public NibScanDriver(string portName)
        : base(portName, BaudRate)
    {
    }

    public override void Start(EArmCuffStartPressure startPressure)
    {
        // Mode, measuring type and start pressure are set before the start command; the enum
        // values themselves serve as command codes.
        SelectManualMode();
        SelectMeasuringMode(EMeasuringMode.MeasuringModeAdult);
        SelectStartPressure(startPressure);
        StartMeasuring();
    }

    public override void OnlyPressureMeasurement()
    {
        // Unsupported operations throw, so callers must not invoke them for this module.
        throw new NotImplementedException("not implemented for NIBScan module!");
    }

    public override void ReadStatus()
    {
        var nibCommand = ConstructCommand(NibScanCommand.ReadStatus);
        Communicator.SendCommand(nibCommand);
    }

    public override void CheckAirLeakage()
    {
        throw new NotImplementedException("not implemented for NIBScan module!");
    }

    public override void CheckCalibration()
    {
        throw new NotImplementedException("not implemented for NIBScan module!");
    }

    public override void SupplySteadyPressure(int pressure, int time)
    {
        throw new NotImplementedException("not implemented for NIBScan module!");
    }

    protected override void Abort()
    {
        // A fixed three-byte frame, without the code digits and checksum that ConstructCommand
        // adds.
        byte[] nibCommand = {Stx, 0x58, Etx};
        Communicator.SendCommand(nibCommand);
    }

    protected override void ProcessReceivedData(byte[] bytes)
    {
        // Bytes outside an STX…CR frame are dropped; ETX is not special and is stored like any
        // payload byte.
        foreach (var b in bytes)
            switch (b)
            {
                case Stx:
                    startOfMessageReceived = true;
                    break;

                case Cr when startOfMessageReceived:
                    // Drops the last byte collected before the carriage return, so the length
                    // checks in the handlers count the payload without that trailing byte. An
                    // empty frame has none.
                    if (receivingMessage.Count > 0)
                        receivingMessage.RemoveAt(receivingMessage.Count - 1);
                    // Each handler returns false when the length does not match, so the payload
                    // length picks the handler; a frame that none accepts is discarded.
                    if (!HandleCuffPressure())
                        if (!HandleEndOfCuffPressure())
                            HandleStatus();

                    // The timeout is re-armed after every framed message, whether or not a handler
                    // accepted it.
                    SetTimeout(TimeoutInterval);
                    startOfMessageReceived = false;
                    receivingMessage.Clear();
                    break;

                default:
                {
                    if (startOfMessageReceived)
                        receivingMessage.Add(b);

                    break;
                }
            }
    }

    /// <summary>
    /// Commands are written directly through the communicator, so there is no queue to drain.
    /// </summary>
    protected override void SendNextMessage()
    {
    }

    /// <summary>
    /// Sum of the first count bytes modulo 256; for example, a running total of 0x1A4 reduces to
    /// 0xA4.
    /// </summary>
    private static int Checksum(IList<byte> msg, int count)
    {
        var sum = 0;

        for (var i = 0; i < count; i++)
            sum = (sum + msg[i]) & 0xff;

        return sum;
    }

    /// <summary>
    /// For code 5, "05" gives 0x30 and 0x35; adding the two 0x3B bytes makes 219 = 0xDB, so bytes 5
    /// and 6 hold 'D' and 'B'. Only the first two characters of the code string are used.
    /// </summary>
    private byte[] ConstructCommand(int code)
    {
        var command = new byte[8];
        var s = code.ToString("00", CultureInfo.InvariantCulture);

        command[0] = Stx;
        command[1] = Communicator.Encoding.GetBytes(s)[0];
        command[2] = Communicator.Encoding.GetBytes(s)[1];
        command[3] = 0x3B;
        command[4] = 0x3B;

        var sum = command[1] + command[2] + command[3] + command[4];
        var crc = sum.ToString("X2", CultureInfo.InvariantCulture);
        command[5] = Communicator.Encoding.GetBytes(crc)[0];
        command[6] = Communicator.Encoding.GetBytes(crc)[1];

        command[7] = Etx;

        return command;
    }

    private int ReadHexNumber(params byte[] chars)
    {
        return ReadInteger(NumberStyles.HexNumber, chars);
    }

    private int ReadInteger(params byte[] chars)
    {
        return ReadInteger(NumberStyles.Any, chars);
    }

    private int ReadInteger(NumberStyles numberStyles, params byte[] chars)
    {
        // A parse failure leaves number at 0, so malformed digits read as 0 instead of throwing.
        int.TryParse(Communicator.Encoding.GetString(chars), numberStyles, CultureInfo.InvariantCulture, out var number);

        return number;
    }

    private void StartMeasuring()
    {
        var nibCommand = ConstructCommand(NibScanCommand.StartMeasuring);
        Communicator.SendCommand(nibCommand);
    }

    private void SelectManualMode()
    {
        var nibCommand = ConstructCommand(NibScanCommand.SelectManualMode);
        Communicator.SendCommand(nibCommand);
    }

    private void SelectStartPressure(EArmCuffStartPressure startPressure)
    {
        var nibCommand = ConstructCommand((int)startPressure);
        Communicator.SendCommand(nibCommand);
    }

    private void SelectMeasuringMode(EMeasuringMode measuringMode)
    {
        var nibCommand = ConstructCommand((int)measuringMode);
        Communicator.SendCommand(nibCommand);
    }

    private void RequestInitialMessage()
    {
        var nibCommand = ConstructCommand(NibScanCommand.RequestInitialMessage);
        Communicator.SendCommand(nibCommand);
    }

    private bool HandleCuffPressure()
    {
        // Without the concrete time converter no timestamp can be made, so the frame is rejected
        // and the next handler is tried.
        if (HwTimeConverter is not HwTimeConverter hwTimeConverter)
        {
            Logger.Error("NIBScanDriver.HandleCuffPressure: HandleStatusData was not HwTimeConverter");
            return false;
        }

        var buffer = receivingMessage;

        if (buffer.Count != 7)
            return false; // not a complete cuff pressure

        try
        {
            // Bytes 0–2 hold the pressure digits and byte 4 holds the caution digit; bytes 3, 5
            // and 6 are not read.
            CuffPressure = ReadInteger(buffer[0], buffer[1], buffer[2]);
            caution = ReadInteger(buffer[4]);

            var absoluteTime = hwTimeConverter.CurrentAbsoluteTime();
            PressureSignal.PushUnscaledSignalData(absoluteTime, CuffPressure);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private bool HandleStatus()
    {
        var buffer = receivingMessage;

        if (buffer.Count != 39)
            return false; // not a complete status message

        // The two hex characters at 37–38 must equal the Checksum of the first 37 bytes, or the
        // frame is rejected.
        try
        {
            // checksum
            if (ReadHexNumber(buffer[37], buffer[38])
                != Checksum(buffer, buffer.Count - 2))
                return false;

            // operational mode
            var operationalMode = ReadInteger(buffer[1]);

            // Operational mode 0 only supplies the version string from the digits at 11 and 12;
            // for example, '2' and '5' give "V2.5".
            if (operationalMode == 0)
            {
                var major = ReadInteger(buffer[11]);
                var minor = ReadInteger(buffer[12]);
                Identification = string.Format(CultureInfo.InvariantCulture, "V{0}.{1}", major, minor);
                return true;
            }

            // While the communication status is not Ok, a status frame only requests the initial
            // message and counts as handled.
            if (CommunicationStatus != EHwCommunicationStatus.Ok)
            {
                RequestInitialMessage();
                return true;
            }

            if (HwTimeConverter is not HwTimeConverter hwTimeConverter)
            {
                Logger.Error("NIBScanDriver.HandleStatus: HandleStatusData was not HwTimeConverter");
                return false;
            }

            // cycle mode
            var cycleMode = ReadInteger(buffer[4]);
            var statusA0 = ReadInteger(buffer[7], buffer[8]);
            // This local hides the field: the field from the last pressure frame becomes the
            // warning id, and this two-digit value from bytes 11–12 becomes the error id.
            var caution = ReadInteger(buffer[11], buffer[12]);
            var absoluteTime = hwTimeConverter.CurrentAbsoluteTime();
            HwStatus deviceStatus = new NibScanStatus(this,
                absoluteTime,
                EHwCommunicationStatus.Ok,
                operationalMode,
                cycleMode,
                statusA0, this.caution, caution);
            StatusList.PushStatusData(deviceStatus);

            // Three-digit fields at 15–17, 18–20, 21–23 and 26–28; all four results share one
            // timestamp.
            var systolicPressure = ReadInteger(buffer[15], buffer[16], buffer[17]);
            var diastolicPressure = ReadInteger(buffer[18], buffer[19], buffer[20]);
            var meanPressure = ReadInteger(buffer[21], buffer[22], buffer[23]);
            var heartRate = ReadInteger(buffer[26], buffer[27], buffer[28]);
            SysSignal.PushUnscaledSignalData(absoluteTime, systolicPressure);
            DiaSignal.PushUnscaledSignalData(absoluteTime, diastolicPressure);
            MapSignal.PushUnscaledSignalData(absoluteTime, meanPressure);
            HeartRateSignal.PushUnscaledSignalData(absoluteTime, heartRate);

            LastMeasurement = new ArmCuffPressure(systolicPressure, diastolicPressure, meanPressure, heartRate);
            // Marks that a complete result is now held in LastMeasurement.
            ResultsReceived = true;

            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private bool HandleEndOfCuffPressure()
    {
        var buffer = receivingMessage;

        // Only recognizes the marker; returning true stops the chain so the frame is not parsed as
        // a status.
        return buffer.Count == 3 && buffer[0] == '9' && buffer[1] == '9' && buffer[2] == '9';
    }
}
