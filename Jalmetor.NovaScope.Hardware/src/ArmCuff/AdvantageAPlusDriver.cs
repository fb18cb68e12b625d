/*
 * Drives an arm-cuff blood-pressure module over a serial link. Public operations build checksummed
 * frames with ConstructCommand and put them on a shared queue. Each SendNextMessage call sends at
 * most one of them, and only once the current command no longer waits for an acknowledgment; with
 * an empty queue and pressure monitoring on, it polls cuff pressure instead. ProcessReceivedData
 * rebuilds module frames byte by byte, verifies their checksum and dispatches them by length and
 * packet type. The handlers update the current command's ack state, the cuff pressure, the
 * measurement signals, the identification string, the leak result and the status list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Constants;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface.ArmCuff;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Hardware.ArmCuff;

internal class AdvantageAPlusDriver : ArmCuffDriver
{
    private const int BaudRate = 9600;                  // communication speed

    private const int AckTimeout = 1000;                // 1000 ms

    /// <summary>
    /// Every frame built by ConstructCommand begins with HostStart; ProcessReceivedData ignores
    /// incoming bytes until it sees ModuleStart.
    /// </summary>
    private const byte HostStart   = 0x3a;              // constant value to mark host's start of message
    private const byte ModuleStart = 0x3e;              // constant value to mark module's start of message

    /// <summary>
    /// Wrapped with Queue.Synchronized so that each Enqueue, Dequeue and Clear call is
    /// synchronized, since callers enqueue while SendNextMessage dequeues.
    /// </summary>
    private readonly Queue queue = Queue.Synchronized(new Queue());
    /// <summary>
    /// Holds the frame being received, starting with its ModuleStart byte; it is cleared when a
    /// frame completes or a new start byte arrives.
    /// </summary>
    private readonly List<byte> receivingMessage = new List<byte>();

    /// <summary>
    /// Set by each pressure packet (type 0x01) and cleared by the air-leak task, which uses it to
    /// tell whether pressure updates are still arriving.
    /// </summary>
    private bool isCuffPressureUpdated;
    /// <summary>
    /// Total frame length taken from the second received byte; it counts the start byte and the
    /// checksum.
    /// </summary>
    private int messageLength;
    /// <summary>
    /// When true and the queue is empty, SendNextMessage sends a cuff-pressure request instead of
    /// staying idle.
    /// </summary>
    private bool monitorPressure;
    private bool startOfMessageReceived;

    /// <summary>
    /// The command sent last, whose AckState is updated by 4-byte replies; it starts as Empty,
    /// which needs no ack, so the first queued command can go out at once.
    /// </summary>
    private Command command = Command.Empty;

    /// <summary>
    /// Instantiates the hardware dependent driver
    /// </summary>
    /// <param name="portName">The serial port the instrument is attached</param>
    public AdvantageAPlusDriver(string portName) : base(portName, BaudRate)
    {
        isCuffPressureUpdated = false;
    }

    /// <inheritdoc />
    public override EHwCommandResponse Init()
    {
        // Both requests are only queued, so Success is returned before the module has answered
        // either of them.
        var identificationBytes = ConstructCommand(AdvantageAPlusCommand.GetModuleData);
        Enqueue(identificationBytes);

        // SetSleepMode is sent with four zero data bytes; the frame is 0x3a, command, four zeros,
        // checksum.
        var intervalModeMessage = ConstructCommand(AdvantageAPlusCommand.SetSleepMode, new byte[4]);
        Enqueue(intervalModeMessage);
        CuffPressure = 0;
        return EHwCommandResponse.Success;
    }

    /// <inheritdoc />
    public override void Start(EArmCuffStartPressure startPressure)
    {
        StartPressure = startPressure;
        // The initial-inflate frame is queued before the start frame, so the module gets the
        // pressure setting first.
        SelectStartPressure(StartPressure);
        SystemCounters.Instance.Get($"AdvantageAPlusDriver.Start_{startPressure}")?.Increment();
        StartMeasuring();
    }

    /// <inheritdoc />
    public override void OnlyPressureMeasurement()
    {
        // The frame's command byte is not Background, so it waits for its ack; once the queue
        // drains, the monitorPressure flag makes SendNextMessage poll pressure.
        Enqueue(ConstructCommand(AdvantageAPlusCommand.ControlPneumatics, 0x00, 0x01, 0x01));
        monitorPressure = true;                         // start monitoring
    }

    /// <inheritdoc />
    public override void ReadStatus()
    {
        // The identification request is repeated on each call until a 67-byte reply has been
        // parsed by HandleReturnString and Identification is set.
        if(string.IsNullOrEmpty(Identification))
        {
            byte[] identificationBytes = ConstructCommand(AdvantageAPlusCommand.GetModuleData);
            Enqueue(identificationBytes);

            byte[] receiveStringBytes = ConstructCommand(AdvantageAPlusCommand.GetReturnString, 0x02, 0x40);
            Enqueue(receiveStringBytes);
        }

        // A status is pushed only when none exists yet or the communication status has changed
        // since the last one.
        if (StatusList.LastStatus == null || StatusList.LastStatus.CommunicationStatus != CommunicationStatus)
        {
            if (HwTimeConverter is not HwTimeConverter localHwTimeConverter)
            {
                Logger.Error("AdvantageAPlusDriver.ReadStatus: HandleStatusData was not HwTimeConverter");
                return;
            }

            AdvantageAPlusStatus status = new AdvantageAPlusStatus(this, localHwTimeConverter.CurrentAbsoluteTime(), CommunicationStatus, 0);
            StatusList.PushStatusData(status);
        }
    }

    /// <inheritdoc />
    public override void CheckAirLeakage()
    {
        // AirLeakage stays -1 until a 0x04 packet from the module stores its leak rate.
        AirLeakage = -1;
        EnableService();
        SystemCounters.Instance.Get("AdvantageAPlusDriver.CheckAirLeakage")?.Increment();
        Enqueue(ConstructCommand(AdvantageAPlusCommand.CheckAirLeak));
        // Runs in the background so the caller is not blocked; the state stays Busy or Started
        // while pressure updates keep arriving and ends Stopped unless a leak result sets Finished
        // within about 3 seconds after they stop.
        new Task(() =>
        {
            CheckAirLeakageState = EProcessState.Busy;
            // The first wait gives the module time to send a pressure packet; if none has arrived
            // by then, the loop is skipped entirely.
            Thread.Sleep(500);
            while (isCuffPressureUpdated && CheckAirLeakageState != EProcessState.Finished)
            {
                isCuffPressureUpdated  = false;
                CheckAirLeakageState = EProcessState.Started;
                Thread.Sleep(500);
            }

            Thread.Sleep(3000);

            if (CheckAirLeakageState != EProcessState.Finished)
            {
                CheckAirLeakageState = EProcessState.Stopped;
            }
        }).Start();
    }

    /// <inheritdoc />
    public override void CheckCalibration()
    {
        EnableService();
        SystemCounters.Instance.Get("AdvantageAPlusDriver.CheckCalibration")?.Increment();
        Enqueue(ConstructCommand(AdvantageAPlusCommand.CheckCalibration));
    }

    /// <inheritdoc />
    public override void SupplySteadyPressure(int pressure, int time)
    {
        // Both ranges are inclusive and fit in one byte, so the casts below keep their values; for
        // example, 80 mmHg for 60 s is sent as data bytes 80, 60, 0.
        if (pressure is < 30 or > 140)
        {
            throw new ArgumentOutOfRangeException(nameof(pressure), "Requested pressure outside of valid range 30 - 140 mmHg!");
        }

        if (time is < 10 or > 120)
        {
            throw new ArgumentOutOfRangeException(nameof(time), "Requested time outside of valid range 10 - 120 sec!");
        }
        SystemCounters.Instance.Get("AdvantageAPlusDriver.SupplySteadyPressure")?.Increment();
        Enqueue(ConstructCommand(AdvantageAPlusCommand.VenousStasis, (byte)pressure, (byte)time, 0x00));
    }

    /// <inheritdoc />
    protected override void Abort()
    {
        // Nothing is sent while disconnected, and the queue is left as it is in that case.
        if (!IsConnected)
        {
            return;
        }

        SendAbort();
        // SendAbort has already sent its frame directly, so this timeout covers the reply to that
        // frame.
        SetTimeout(5000);
    }

    /// <inheritdoc />
    protected override void ProcessReceivedData(byte[] bytes)
    {
        foreach (byte element in bytes)
        {
            // Bytes outside a frame are discarded until a ModuleStart byte arrives; inside a
            // frame, a ModuleStart value is stored as ordinary data.
            if (startOfMessageReceived)
            {
                receivingMessage.Add(element);

                // The count check for completion is skipped on the byte that carries the length,
                // so the smallest frame ends at its third byte.
                if (receivingMessage.Count == 2)
                {
                    // Length received
                    messageLength = element;
                }
                else if (receivingMessage.Count >= messageLength)
                {
                    // Message completely received
                    byte checksum = Checksum(receivingMessage, receivingMessage.Count);
                    // The module's checksum makes all bytes of a frame, start byte included, sum
                    // to 0 modulo 256.
                    if (checksum != 0)
                    {
                        // After a failed checksum the frame is dropped, but the timeout handling
                        // and the reset below still run.
                        Logger.Error(CultureInfo.InvariantCulture, "AdvantageAPlusDriver: message checksum failed dropping message '{0}'.", BytesToString(receivingMessage));
                    }
                    else
                    {
                        switch (messageLength)
                        {
                            // A 4-byte frame is start, length, one data byte and checksum; the
                            // data byte is an ack or status code.
                            case 4:
                            {
                                byte dataByte = receivingMessage[2];
                                HandleFourByteResponse(dataByte);
                                break;
                            }

                            case 5:
                            {
                                if (HwTimeConverter is not HwTimeConverter localHwTimeConverter)
                                {
                                    Logger.Error("AdvantageAPlusDriver.ReadStatus: HandleStatusData was not HwTimeConverter");
                                    break;
                                }

                                var currentTimeStamp = localHwTimeConverter.CurrentAbsoluteTime();
                                // Little-endian pressure: bytes 0x2C and 0x01 give 44 + 1 × 256 =
                                // 300.
                                CuffPressure = receivingMessage[2] + receivingMessage[3] * 256;
                                PressureSignal.PushUnscaledSignalData(currentTimeStamp, CuffPressure);
                                break;
                            }
                            // A 67-byte frame is taken as the module's return string with its
                            // fixed-position fields.
                            case 67:
                            {
                                HandleReturnString(receivingMessage.ToArray());
                                break;
                            }

                            default:
                            {
                                // For other lengths, the third byte selects how HandleResponse
                                // reads the rest of the frame.
                                byte packetType = receivingMessage[2];
                                HandleResponse(packetType);
                                break;
                            }
                        }
                    }

                    // While a foreground command still waits for its ack, its timeout keeps
                    // running; otherwise any complete frame clears it.
                    if (!command.IsWaitingForAck)
                    {
                        SetTimeout(0);
                    }

                    receivingMessage.Clear();
                    startOfMessageReceived = false;
                }
            }
            else if (element == ModuleStart)
            {
                // Start
                startOfMessageReceived = true;
                receivingMessage.Clear();
                receivingMessage.Add(element);
            }
        }
    }

    /// <inheritdoc />
    protected override void SendNextMessage()
    {
        Command nextCommand = null;
        // Nothing new is sent while the current command waits for CmdExecuted; an 'O' ack alone is
        // not enough.
        if (!command.IsWaitingForAck)
        {
            if (queue.Count > 0)
            {
                nextCommand = (Command)queue.Dequeue();
            }
            else if (monitorPressure)
            {
                // Refresh the pressure
                nextCommand = new Command(ConstructCommand(AdvantageAPlusCommand.GetCuffPressure, 0x05, 0x00));
            }
        }

        if (nextCommand != null)
        {
            command = nextCommand;
            // Foreground commands get the 1000 ms ack timeout; commands that need no ack get 0.
            SetTimeout(command.IsWaitingForAck ? AckTimeout : 0);
            Communicator.SendCommand(command.Bytes);
        }
    }

    /// <summary>
    /// Calculates the checksum for the first 'count' bytes of the given 'msg'
    /// </summary>
    /// <param name="msg">The input messages</param>
    /// <param name="count">Number of bytes of the input message to include</param>
    /// <returns>Checksum byte</returns>
    private static byte Checksum(IList<byte> msg, int count)
    {
        int result = 0;
        for (int index = 0; index < count; index++)
        {
            // The running sum is kept to one byte; for example, 0x3a + 0xd0 = 0x10a becomes 0x0a.
            result = (result + msg[index]) & 0xff;
        }

        return (byte)result;
    }

    /// <summary>
    /// Provides a command with correct fromat to be send to the device
    /// </summary>
    /// <param name="command">The command intended</param>
    /// <param name="data">Any data parameters for the command</param>
    /// <returns>A byte representation of the command in ready to be send via the serial port</returns>
    private static byte[] ConstructCommand(byte command, params byte[] data)
    {
        List<byte> result       = new List<byte> { HostStart, command };
        result.AddRange(data);
        // The appended byte brings the frame's sum to 0 modulo 256. For example, for
        // GetModuleData, 0x3a + 0x00 = 58 and 256 − 58 = 198, so the frame is 3a 00 c6. A sum of 0
        // gives 256, which the byte cast turns into 0.
        byte       checksum     = (byte)(256 - Checksum(result, result.Count));
        result.Add(checksum);

        return result.ToArray();
    }

    /// <summary>
    /// Combines two bytes into a little-endian integer; for example, lsb 0x78 and msb 0x00 give
    /// 120.
    /// </summary>
    private static int ReadInteger(byte lsb, byte msb) => (msb << 8) + lsb;

    private static string BytesToString(IEnumerable<byte> bytes)
    {
        StringBuilder sb = new StringBuilder();
        foreach (var element in bytes)
        {
            // Produces lowercase, space-separated hex such as "3e 04 4f 6f".
            sb.Append($" {element:x2}");
        }

        return sb.ToString().Trim();
    }

    /// <summary>
    /// Handles loss of communication or user initiated state transition to idle state
    /// </summary>
    private void SendAbort()
    {
        // Pending commands are discarded and polling is stopped, so nothing queued is sent after
        // this frame.
        queue.Clear();
        monitorPressure = false;
        byte[] byteCommand = ConstructCommand(AdvantageAPlusCommand.GetCuffPressure, 0x01, 0x00);
        // The frame is sent directly, bypassing the queue, and becomes the current command whose
        // ack state later replies update.
        command = new Command(byteCommand);
        Communicator.SendCommand(byteCommand);
    }

    /// <summary>
    /// Selects the actual start pressure for the following BP measurement
    /// </summary>
    private void SelectStartPressure(EArmCuffStartPressure startPressure)
    {
        //  Start/next pressure must be specified in data
        byte pressure = startPressure switch
        {
            EArmCuffStartPressure.StartPressure100 => 100,
            EArmCuffStartPressure.StartPressure120 => 120,
            EArmCuffStartPressure.StartPressure140 => 140,
            EArmCuffStartPressure.StartPressure160 => 160,
            EArmCuffStartPressure.StartPressure180 => 180,
            _                                => 140,
        };

        Enqueue(ConstructCommand(AdvantageAPlusCommand.SetInitialInflate, pressure, 0x00));
    }

    /// <summary>
    /// Starts a blood pressure measurement
    /// </summary>
    private void StartMeasuring()
    {
        // Standard BP squeeze command
        Enqueue(ConstructCommand(AdvantageAPlusCommand.StartBpPrs));
        // Polling is turned off so that pressure requests do not interleave with the measurement.
        monitorPressure = false;
    }

    /// <summary>
    /// Enables the service commands
    /// </summary>
    private void EnableService()
    {
        Enqueue(ConstructCommand(AdvantageAPlusCommand.EnableService));
        // Service commands are queued behind this enable frame, so it always reaches the module
        // before them.
        monitorPressure = false;
    }

    private void Enqueue(byte[] commandParam)
    {
        queue.Enqueue(new Command(commandParam));
    }

    private void HandleResponse(byte packetType)
    {
        if (HwTimeConverter is not HwTimeConverter localHwTimeConverter)
        {
            Logger.Error("AdvantageAPlusDriver.HandleResponse: HandleStatusData was not HwTimeConverter");
            return;
        }

        var currentTimeStamp = localHwTimeConverter.CurrentAbsoluteTime();

        switch (packetType)
        {
            case 0x01:
                // In a type 0x01 packet, the pressure is at bytes 3 and 4, one byte later than in
                // the 5-byte frame, because byte 2 holds the type.
                CuffPressure = receivingMessage[3] + receivingMessage[4] * 256;
                PressureSignal.PushUnscaledSignalData(currentTimeStamp, CuffPressure);
                isCuffPressureUpdated = true;
                break;
            case 0x03:
            {
                // Fixed offsets within a type 0x03 packet: systolic at bytes 3–4, diastolic at
                // 5–6, status at 8, heart rate at 17–18, mean at 19–20 and error code at 21.
                int systolic = ReadInteger(receivingMessage[3], receivingMessage[4]);
                int diastolic = ReadInteger(receivingMessage[5], receivingMessage[6]);
                var measurementStatus = receivingMessage[8];
                int heart_rate = ReadInteger(receivingMessage[17], receivingMessage[18]);
                int mean = ReadInteger(receivingMessage[19], receivingMessage[20]);
                var errorcode = receivingMessage[21];

                // Results are stored only when the status byte is 0x01; a status is still pushed
                // for every 0x03 packet.
                if (measurementStatus == 0x01)
                {
                    if (errorcode == 0)
                    {
                        SysSignal.PushUnscaledSignalData(currentTimeStamp, systolic);
                        DiaSignal.PushUnscaledSignalData(currentTimeStamp, diastolic);
                        MapSignal.PushUnscaledSignalData(currentTimeStamp, mean);
                        HeartRateSignal.PushUnscaledSignalData(currentTimeStamp, heart_rate);

                        LastMeasurement = new ArmCuffPressure(systolic, diastolic, mean, heart_rate);
                        OnMeasurementFinished(LastMeasurement);
                        ResultsReceived = true;
                    }
                    else
                    {
                        // On error, an empty measurement is stored and ResultsReceived is still
                        // set, so a waiting caller sees completion without values.
                        LastMeasurement = new ArmCuffPressure();
                        CuffPressure = 0;
                        ResultsReceived = true;

                        string errorstring = receivingMessage.Aggregate(string.Empty, (current, dataByte) => current + $" {dataByte:X2}");
                        Logger.Info(CultureInfo.InvariantCulture, "AdvantageAPlusDriver: BP error! code = {0}, [{1}]", errorcode, errorstring.Trim());
                    }
                }

                // An error code of 0x56 is reported in the pushed status as 0, meaning no error.
                if (errorcode == 0x56)
                {
                    errorcode = 0;
                }

                var status = new AdvantageAPlusStatus(this, currentTimeStamp, CommunicationStatus, errorcode);
                StatusList.PushStatusData(status);
                break;
            }

            case 0x04:
                int startPressure = receivingMessage[3];
                int endPressure = receivingMessage[4];
                byte leakageRate = receivingMessage[5];
                Logger.Info(CultureInfo.InvariantCulture, "AdvantageAPlusDriver: Air leakage test performed => start pressure: {0}, end pressure {1}, leak rate: {2} mmHg/min", startPressure, endPressure, leakageRate);
                AirLeakage = leakageRate;
                // Finished ends the air-leak background task's loop and keeps it from overwriting
                // the state with Stopped.
                CheckAirLeakageState = EProcessState.Finished;
                break;
        }
    }

    private void HandleReturnString(byte[] array)
    {
        // Fields are read at fixed offsets: model at bytes 2–8, version at 10–16, serial number at
        // 18–33, retailer at 34–49 and configuration at 50–62; only some of them also have NUL
        // characters trimmed.
        string model = Encoding.ASCII.GetString(array, 2, 7).Trim().Trim(CharConstants.CharNull);
        string version = Encoding.ASCII.GetString(array, 10, 7).Trim().Trim(CharConstants.CharNull);
        string serialNumber = Encoding.ASCII.GetString(array, 18, 16).Trim();
        string retailer = Encoding.ASCII.GetString(array, 34, 16).Trim();
        string configuration = Encoding.ASCII.GetString(array, 50, 13).Trim().Trim(CharConstants.CharNull);
        Identification = string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}, {4}", model, version, serialNumber, retailer, configuration);
    }

    private void HandleFourByteResponse(byte dataByte)
    {
        switch (dataByte)
        {
            case 0x4f: // 'O' - OK ack
                // 'O' only moves the command to CmdReceived, so it still blocks the next send
                // until 'K' arrives; the timeout is cleared meanwhile.
                SetTimeout(0);
                command.AckState = Command.State.CmdReceived;
                break;
            case 0x4b: // 'K' - command execution ack
                command.AckState = Command.State.CmdExecuted;
                break;
            case 0x42: // 'B' - buffer fill
            case 0x54: // 'T' - busy
                command.AckState = Command.State.Init;
                // The same bytes are resent at once and the ack state starts over from Init.
                Communicator.SendCommand(command.Bytes);
                break;
            case 0x44: // 'D' - command data out of range
            case 0x45: // 'E' - command setup parameter error
            case 0x4e: // 'N' - command not available
                Logger.Error(CultureInfo.InvariantCulture, "AdvantageAPlusDriver: command invalid, communication stopped! command was '{0}'.", command);
                // Replacing the command with Empty and clearing the queue drops all pending work;
                // commands queued later can be sent again, since Empty needs no ack.
                command = Command.Empty;
                queue.Clear();
                DriverError = true;
                break;
            case 0x41: // 'A' - abort command ack
                command.AckState = Command.State.CmdExecuted;
                SetTimeout(0);
                Logger.Info(CultureInfo.InvariantCulture, "AdvantageAPlusDriver: abort acknowledged.");
                break;
            case 0x52: // 'R' - no cuff pressure available
            case 0x53: // 'S' - unit sleeping and unaffected by command
            case 0x58: // 'X' - air pressure leak detected
            case 0x59: // 'Y' - conversion error received A/D
                // These codes are logged with their byte value and ASCII character only; the
                // command's ack state is left unchanged.
                Logger.Info(CultureInfo.InvariantCulture, "AdvantageAPlusDriver: unhandled 4-byte message, data '0x{0:x2}' ('{1}').", dataByte, Encoding.ASCII.GetString(new[] {dataByte}));
                break;
            default:
                Logger.Error(CultureInfo.InvariantCulture, "AdvantageAPlusDriver: message invalid, dropping message '{0}'.", BytesToString(receivingMessage));
                break;
        }
    }

    /// <summary>
    /// Pairs a frame's bytes with its ack progress so that SendNextMessage can tell whether to hold
    /// back further commands.
    /// </summary>
    private class Command
    {
        /// <summary>
        /// A single Background byte: too short to be a foreground or abort command, so it never
        /// waits for an ack.
        /// </summary>
        public static readonly Command Empty = new Command(new[] { AdvantageAPlusCommand.Background });

        public Command(byte[] bytes)
        {
            // An empty array throws, so Bytes[0] always exists; the ack checks below still test
            // the length before reading further bytes.
            Bytes = bytes.Length > 0
                        ? bytes
                        : throw new InvalidOperationException("invalid command");
            AckState = State.Init;
        }

        public enum State
        {
            Init,
            CmdReceived,
            CmdExecuted,
        }

        public byte[] Bytes { get; }

        public State AckState { get; set; }

        /// <summary>
        /// True only for commands that need an ack and have not yet reached CmdExecuted.
        /// </summary>
        public bool IsWaitingForAck => IsAckRequired && !IsAcked;

        /// <summary>
        /// Command was acknowledged and executed.
        /// </summary>
        private bool IsAcked => AckState == State.CmdExecuted;

        /// <summary>
        /// Not all commands (e.g. 'Background') require acknowledgment.
        /// We always wait for acknowledgment to send the next command.
        /// </summary>
        private bool IsAckRequired => IsForegroundCmd || IsAbortCmd;

        /// <summary>
        /// Background commands are commands that setup the Module to repeatedly monitor its sensors or
        /// update its pneumatics as configured.
        /// </summary>
        private bool IsForegroundCmd => Bytes.Length > 1 && Bytes[1] != AdvantageAPlusCommand.Background;

        /// <summary>
        /// Matches frames whose command byte is Background, whose next byte equals StartBp and
        /// whose fourth byte is 0.
        /// </summary>
        private bool IsAbortCmd => Bytes.Length > 3 && Bytes[1] == AdvantageAPlusCommand.Background && Bytes[2] == AdvantageAPlusCommand.StartBp && Bytes[3] == 0;

        public override string ToString() => BytesToString(Bytes);
    }
}
