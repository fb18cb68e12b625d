using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Hardware;
using Jalmetor.NovaScope.Hardware.ExpansionBoard;
using Jalmetor.NovaScope.HardwareInterface.ExpansionBoard;
using Jalmetor.NovaScope.Settings.Helpers;
using Xunit;

namespace Jalmetor.Tests;

/// <summary>
/// Jalmetor.NovaScope.Hardware on the paths that stay clear of WPF types: the expansion board link. The device clock
/// and the communication state machine read their settings through SettingsManager, and the drivers
/// hold signals of WPF points; neither loads here.
/// </summary>
public class HardwareTests
{
    [Fact]
    public void TheSocketLinkFramesEscapesAndChecksMessagesAndDropsADamagedOne()
    {
        int port = FreePortPair();
        using var board = new SocketCommunicator(new PortConfig(port.ToString(CultureInfo.InvariantCulture), 0, string.Empty, "127.0.0.1"), isClient: false);
        using var pc = new SocketCommunicator(new PortConfig(port.ToString(CultureInfo.InvariantCulture), 0, string.Empty, "127.0.0.1"), isClient: true);
        Connect(board);
        Connect(pc);

        // Data bytes equal to the frame start, the frame end and the escape byte.
        Collection<byte> data = [0x02, 0x03, 0xFF, 0x41];
        pc.BufferMessage(new Message(ESignalSourceIdentifier.Ecg, (byte)EHwCommand.SendLiteralCommand, data));
        pc.WriteBuffer(Heartbeat());

        var received = Receive(board, 2);
        Assert.Equal(ESignalSourceIdentifier.ExpansionBoard, received[0].Device);
        Assert.Equal(ESystemCommand.SendStatusRequest, received[0].SystemCommand);
        Assert.Equal(ESignalSourceIdentifier.Ecg, received[1].Device);
        Assert.Equal(EHwCommand.SendLiteralCommand, received[1].HwCommand);
        Assert.Equal(data, received[1].MessageData);
        Assert.Equal(1, received[1].MessageIndexNbr);

        // A frame whose data byte was changed on the way keeps the check byte of the original; its
        // index 2 is sent escaped.
        Collection<byte> body = [2, (byte)ESignalSourceIdentifier.Ecg | (byte)EHwCommand.ReceiveLiteralCommand, 0x41];
        byte check = MessageCrc.CreateCrc(body);
        using (var peer = new UdpClient())
        {
            byte[] frame = [0x02, 0xFF, 0xFD, body[1], 0x40, check, 0x03];
            peer.Send(frame, frame.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        pc.WriteBuffer(Heartbeat());
        var after = Receive(board, 1);
        Assert.Single(after);
        Assert.Equal(ESystemCommand.SendStatusRequest, after[0].SystemCommand);
    }

    [Fact]
    public void AnIndexThatWrapsPastFfAfterAGapAsksForTheSkippedMessages()
    {
        int port = FreePortPair();
        using var board = new SocketCommunicator(new PortConfig(port.ToString(CultureInfo.InvariantCulture), 0, string.Empty, "127.0.0.1"), isClient: false);
        using var pc = new SocketCommunicator(new PortConfig(port.ToString(CultureInfo.InvariantCulture), 0, string.Empty, "127.0.0.1"), isClient: true);
        Connect(board);
        Connect(pc);

        // 0x7F and 0xFE bring the expected index to 0xFF; 0x02 then skips 0xFF, 0x00 and 0x01.
        using (var peer = new UdpClient())
        {
            foreach (byte index in new byte[] { 0x7F, 0xFE, 0x02 })
            {
                Collection<byte> body = [index, (byte)ESignalSourceIdentifier.Ecg | (byte)EHwCommand.ReceiveLiteralCommand, 0x41];
                body.Add(MessageCrc.CreateCrc(body));
                List<byte> frame = [0x02];
                foreach (var b in body)
                {
                    frame.AddRange(b is 0x02 or 0x03 or 0xFF ? [0xFF, (byte)(b ^ 0xFF)] : [b]);
                }

                frame.Add(0x03);
                peer.Send(frame.ToArray(), frame.Count, new IPEndPoint(IPAddress.Loopback, port));
            }
        }

        Assert.Equal(3, Receive(board, 3).Count);
        board.WriteBuffer(Heartbeat());

        var resends = Receive(pc, 4).Where(m => m.Device == ESignalSourceIdentifier.Resend).ToList();
        Assert.Equal(3, resends.Count);
        Assert.Equal(new byte[] { 0xFF, 0x00, 0x01 }, resends[2].MessageData);
    }

    [Fact]
    public void ReadingTheSizeOfAStatusKeepsItsFieldsAndAShortRecordIsRejected()
    {
        // Base layout: type id (4), busy (1), warning (4), error (4), state (1), time (8); the board adds 13.
        var data = new byte[35];
        BitConverter.GetBytes((int)ESignalSourceIdentifier.ExpansionBoard).CopyTo(data, 0);
        BitConverter.GetBytes(9).CopyTo(data, 9);
        var status = new ExpansionBoardStatus(data);

        Assert.Equal(35, status.ObjectSize);
        Assert.Equal(9, status.LastErrorId);
        Assert.Equal((int)ESignalSourceIdentifier.ExpansionBoard, status.ObjectTypeId);
        Assert.Null(HwStatusDataFactory.Create(new byte[3], 0, 3));
    }

    [Fact]
    public void FanConfigurationsWithTheSameWireGainsAreEqualAndHashAlike()
    {
        // 0.0504 and 0.0506 are both sent as 50, yet show as 0.050 and 0.051.
        var first = new FanConfiguration { Mode = EFanMode.Auto, MaxPwm = 30, ProportionalGain = 2, IntegralGain = 0.0504 };
        var second = new FanConfiguration { Mode = EFanMode.Auto, MaxPwm = 30, ProportionalGain = 2, IntegralGain = 0.0506 };

        Assert.Equal(first, second);
        Assert.Equal(first.GetHashCode(), second.GetHashCode());
    }

    private static Message Heartbeat() =>
        new(ESignalSourceIdentifier.ExpansionBoard, (byte)ESystemCommand.SendStatusRequest, [0]);

    private static void Connect(SocketCommunicator communicator)
    {
        communicator.InitConnectStateMachine(10);
        for (int i = 0; i < 100 && !communicator.IsConnected; i++)
        {
            communicator.DoConnectStateMachine();
        }

        Assert.True(communicator.IsConnected);
    }

    private static List<Message> Receive(SocketCommunicator communicator, int count)
    {
        List<Message> messages = [];
        for (int i = 0; i < 200 && messages.Count < count; i++)
        {
            messages.AddRange(communicator.ReceiveMessages());
            Thread.Sleep(10);
        }

        return messages;
    }

    /// <summary>
    /// The link uses two ports, a free one and the next.
    /// </summary>
    private static int FreePortPair()
    {
        for (int attempt = 0; attempt < 20; attempt++)
        {
            using var first = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int port = ((IPEndPoint)first.Client.LocalEndPoint!).Port;
            try
            {
                using var second = new UdpClient(new IPEndPoint(IPAddress.Loopback, port + 1));
                return port;
            }
            catch (SocketException)
            {
            }
        }

        throw new InvalidOperationException("no two adjacent free ports");
    }
}
