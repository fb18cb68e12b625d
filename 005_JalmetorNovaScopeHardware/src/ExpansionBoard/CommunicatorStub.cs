using System.Collections.Generic;
using System.Collections.ObjectModel;

using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface.ExpansionBoard;

namespace Jalmetor.NovaScope.Hardware.ExpansionBoard;

/// <summary>
/// Test link that returns the same fixed set of sensor status messages on every call.
/// </summary>
internal class CommunicatorStub : ICommunicator
{
    private readonly SystemInfo systemInfo;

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
            eSender: ESignalSourceIdentifier.ExpansionBoard,
            type: (byte)EMessageType.SensorStatusMsg,
            data: new Collection<byte>
            {
                0, 20, 16, 0, 32
            }
        );
        var msgAnalog = new Message(
            eSender: ESignalSourceIdentifier.AnalogIO,
            type: (byte)EMessageType.SensorStatusMsg,
            data: new Collection<byte>
            {
                CommStatus(EHwModules.AnalogIo),
                0, 0, 0
            }
        );
        var msgSpO2 = new Message(
            eSender: ESignalSourceIdentifier.SpO2,
            type: (byte)EMessageType.SensorStatusMsg,
            data: new Collection<byte>
            {
                CommStatus(EHwModules.SpO2),
                0, 0, 0
            }
        );
        var msgEcg = new Message(
            eSender: ESignalSourceIdentifier.Ecg,
            type: (byte)EMessageType.SensorStatusMsg,
            data: new Collection<byte>
            {
                CommStatus(EHwModules.Ecg),
                0, 0, 0
            }
        );
        // Reports the HCU as not connected by sending the value 4, so a device using this link
        // will never see a reconnect.
        var msgNibpm = new Message(
            eSender: ESignalSourceIdentifier.NIBPM,
            type: (byte)EMessageType.SensorStatusMsg,
            new Collection<byte> {
                4, // HcuStatus: 0=disconnected, 1=busy, 2=connected, 3=simulation, 4=not connected (no HCU configured)
                0, 0, 0
            }
        );

        var bubbleMsg = new Message(
            ESignalSourceIdentifier.NIBPM,
            (byte)EMessageType.NibpmBubble,
            new Collection<byte> { 255, 0, 255 }
        );

        result.Enqueue(msgSystem);
        result.Enqueue(msgAnalog);
        result.Enqueue(msgSpO2);
        result.Enqueue(msgEcg);
        result.Enqueue(msgNibpm);
        result.Enqueue(bubbleMsg);
        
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
            return 4;
        }
        return 0;
    }
}
