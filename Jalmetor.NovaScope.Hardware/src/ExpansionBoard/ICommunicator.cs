/*
 * Contract for the expansion board link: error and connection state, connect and disconnect steps,
 * buffered and direct writes, a queue of received messages, and an error reset.
 */
using System.Collections.Generic;

namespace Jalmetor.NovaScope.Hardware.ExpansionBoard
{
    internal interface ICommunicator
    {
        bool InError { get; }
        bool IsConnected { get; }
        void InitConnectStateMachine(int intervalMsParam);

        void DoConnectStateMachine();
        void Disconnect();
        void BufferMessage(Message message);

        void WriteBuffer(Message heartBeat);
        Queue<Message> ReceiveMessages();

        void ResetErrors();
    }
}
