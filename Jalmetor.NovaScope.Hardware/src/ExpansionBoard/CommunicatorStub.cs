using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface.ExpansionBoard;

namespace Jalmetor.NovaScope.Hardware.ExpansionBoard;

/// <summary>
/// Test link that returns the same fixed set of status messages on every call, followed by the
/// samples that came due since the previous call for each module the reference number lists.
/// </summary>
internal class CommunicatorStub : ICommunicator
{
    /// <summary>
    /// 100 Hz, in device time units of 0.1 ms.
    /// </summary>
    private const long SamplePeriod = 100;

    /// <summary>
    /// DateTime ticks per device time unit.
    /// </summary>
    private const long TicksPerTimeUnit = 1000;

    /// <summary>
    /// The waves repeat once a second.
    /// </summary>
    private const long WavePeriod = 10000;

    private readonly SystemInfo systemInfo;
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private long nextSampleTime = -1;

    public CommunicatorStub(SystemInfo systemInfo)
    {
        this.systemInfo = systemInfo;
        IsConnected = false;
    }

    #region ICommunicator Members

    public bool IsReceivingValidMsgs => true;

    public bool InError => false;

    public bool IsConnected { get; private set; }

    public void InitConnectStateMachine(int intervalMsParam)
    {
        //  no implementation for stub
    }

    public void DoConnectStateMachine()
    {
        IsConnected = true;
    }

    public void Disconnect()
    {
        IsConnected = false;
    }

    public void BufferMessage(Message message)
    {
        //  no implementation for stub
    }

    public void WriteBuffer(Message heartBeat)
    {
        //  no implementation for stub
    }

    public Queue<Message> ReceiveMessages()
    {
        var result = new Queue<Message>();

        var msgSystem = new Message(
            device: ESignalSourceIdentifier.ExpansionBoard,
            command: (byte)ESystemCommand.ReceiveStatus,
            data: new Collection<byte>
            {
                0, 20, 16, 0, 32
            }
        );
        var msgAnalog = new Message(
            device: ESignalSourceIdentifier.AnalogIO,
            command: (byte)EHwCommand.ReceiveDeviceState,
            data: new Collection<byte>
            {
                CommStatus(EHwModules.AnalogIo),
                0, 0, 0
            }
        );
        var msgSpO2 = new Message(
            device: ESignalSourceIdentifier.SpO2,
            command: (byte)EHwCommand.ReceiveDeviceState,
            data: new Collection<byte>
            {
                CommStatus(EHwModules.SpO2),
                0, 0, 0
            }
        );
        var msgEcg = new Message(
            device: ESignalSourceIdentifier.Ecg,
            command: (byte)EHwCommand.ReceiveDeviceState,
            data: new Collection<byte>
            {
                CommStatus(EHwModules.Ecg),
                0, 0, 0
            }
        );
        // The NIBPM module is always present and reports communication status 4, Ok.
        var msgNibpm = new Message(
            ESignalSourceIdentifier.NIBPM,
            (byte)EHwCommand.ReceiveDeviceState,
            new Collection<byte> {
                (byte)EHwCommunicationStatus.Ok,
                0, 0, 0
            }
        );

        result.Enqueue(msgSystem);
        result.Enqueue(msgAnalog);
        result.Enqueue(msgSpO2);
        result.Enqueue(msgEcg);
        result.Enqueue(msgNibpm);

        AddSampleData(result);

        return result;
    }

    public void ResetErrors()
    {}

    #endregion

    /// <summary>
    /// Returns 4 when the module's flag is set in the minor part of the reference number, and 0
    /// when it is not.
    /// </summary>
    private byte CommStatus(EHwModules module)
    {
        var modules = (EHwModules)(int)systemInfo.ReferenceNumber.Minor;
        if (modules.HasFlag(module))
        {
            return (byte)EHwCommunicationStatus.Ok;
        }
        return 0;
    }

    /// <summary>
    /// Adds a sample data message per module and due sample: ECG leads I to C1, the SpO2 wave and
    /// both analog inputs carry a sine wave. The time stamp is the stub's 24-bit device clock.
    /// </summary>
    private void AddSampleData(Queue<Message> result)
    {
        long now = clock.Elapsed.Ticks / TicksPerTimeUnit;
        // The first call, or one after more than a wave period without a call, starts at now.
        if (nextSampleTime < 0 || now - nextSampleTime > WavePeriod)
        {
            nextSampleTime = now;
        }

        for (; nextSampleTime <= now; nextSampleTime += SamplePeriod)
        {
            double wave = Math.Sin(2 * Math.PI * nextSampleTime / WavePeriod);
            AddSample(result, EHwModules.Ecg, ESignalSourceIdentifier.Ecg, 0x007F, (short)(16000 * wave));
            AddSample(result, EHwModules.SpO2, ESignalSourceIdentifier.SpO2, 0x0004, (short)(10000 * wave));
            AddSample(result, EHwModules.AnalogIo, ESignalSourceIdentifier.AnalogIO, 0x0003, (short)(5 * wave));
        }
    }

    /// <summary>
    /// Sample data payload: time stamp (3 bytes) and signal mask (2 bytes), MSB first, then the
    /// value (MSB first) of every signal in the mask.
    /// </summary>
    private void AddSample(Queue<Message> result, EHwModules module, ESignalSourceIdentifier device, ushort mask, short value)
    {
        if (CommStatus(module) == 0)
        {
            return;
        }

        int time = (int)(nextSampleTime & 0xFFFFFF);
        var data = new Collection<byte> { (byte)(time >> 16), (byte)(time >> 8), (byte)time, (byte)(mask >> 8), (byte)mask };
        for (int i = 0; i < BitCount.GetBitCount(mask); i++)
        {
            data.Add((byte)(value >> 8));
            data.Add((byte)value);
        }

        result.Enqueue(new Message(device, (byte)EHwCommand.ReceiveSampleData, data));
    }
}
