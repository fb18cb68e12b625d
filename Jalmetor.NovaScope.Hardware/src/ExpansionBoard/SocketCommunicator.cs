/*
 * Carries framed, numbered, CRC-checked messages to and from the expansion board over a pair of
 * UDP sockets. A caller first calls InitConnectStateMachine and then calls DoConnectStateMachine
 * repeatedly at the given interval. That builds the sockets, connects the send socket, binds the
 * read socket, and moves through retry and startup waits until the state is Connected. Outgoing
 * messages are queued with BufferMessage and flushed by WriteBuffer, which numbers each one,
 * appends a CRC, frames it with Stx/Etx and escapes, and batches frames into datagrams.
 * ReceiveMessages drains the read socket, joins frames across calls, checks CRC and message index,
 * and queues a resend request when indices are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Constants;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Helpers;
namespace Jalmetor.NovaScope.Hardware.ExpansionBoard;
/// <summary>
/// Communicator for connecting with the expansion board via sockets.
/// </summary>
#pragma warning disable CA1001
public class SocketCommunicator : ICommunicator, IDisposable
#pragma warning restore CA1001
{
    /// <summary>
    /// Steps of the connect state machine. DoConnectStateMachine acts on the current step once per
    /// call, and it does nothing in Connected and Closed until another method sets a different
    /// state.
    /// </summary>
    private enum EConnectionState
    {
        FindPort = 0,
        WaitForRetry,
        OpenPort,
        WaitForStartup,
        Connected,
        Closed,
        Error
    }

    /// <summary>
    /// Frame start, frame end and escape bytes. Any of these three inside a payload is sent as Esc
    /// followed by the byte XOR 0xFF, so a raw Stx or Etx on the wire always marks a frame
    /// boundary.
    /// </summary>
    private const byte Stx = 0x02;
    private const byte Etx = 0x03;
    private const byte Esc = 0xFF;
    private const int ReadOffset = 1;

    /// <summary>
    /// Holds the still-escaped bytes of the frame being received. It survives across ReceiveData
    /// calls, so a frame split over datagrams is joined, and it is cleared after each Etx.
    /// </summary>
    private readonly List<byte> bytesReceiveBuffer = [];
    /// <summary>
    /// Lets only one ReceiveData caller decode at a time.
    /// </summary>
    private readonly object decodeLock = new();
    /// <summary>
    /// Synchronized because messages are enqueued by callers and by HandleResend while
    /// WriteBufferInt dequeues.
    /// </summary>
    private readonly Queue messagesSendBuffer = Queue.Synchronized(new Queue());
    /// <summary>
    /// Restarted at construction, on InitConnectStateMachine and on each frame that passes the CRC
    /// check.
    /// </summary>
    private readonly Stopwatch receivingTimeout = new();

    private readonly bool isClient;
    private readonly PortConfig portConfig;
    private readonly int socketPort;
    private EConnectionState connectionState = EConnectionState.FindPort;
    private bool disposed;
    /// <summary>
    /// Index the next received message should carry. HandleResend compares incoming indices with it
    /// on the 0..255 ring.
    /// </summary>
    private byte expectedMessageIndexNbr;
    private int intervalMs;
    private IPEndPoint? iPcReadEndPoint;
    private IPEndPoint? iPcSendEndPoint;
    /// <summary>
    /// Set by an Stx byte and cleared at the matching Etx. Bytes are buffered only while it is set.
    /// </summary>
    private bool isStxReceived;
    /// <summary>
    /// Index put in front of the next outgoing message. Being a byte, it wraps from 0xFF to 0x00.
    /// </summary>
    private byte nextMessageIndexNbr;
    /// <summary>
    /// Remaining OpenPort attempts before the machine gives up in Error.
    /// </summary>
    private int retriesLeft;
    private Socket? socketClientRead;
    private Socket? socketClientSend;
    /// <summary>
    /// Counts calls of DoConnectStateMachine for the WaitForRetry and WaitForStartup delays, so
    /// those delays depend on the call interval rather than a clock.
    /// </summary>
    private int waitCnt;
    /// <summary>
    /// Set by the first write timeout and cleared by a successful send or by ResetErrors. A second
    /// timeout while it is set raises InError.
    /// </summary>
    private bool writeTimeOut;

    /// <summary>
    /// Initializes a new instance of the <see cref="SocketCommunicator"/> class.
    /// </summary>
    /// <param name="port">Port that needs to be setup for communication.</param>
    /// <param name="isClient">Whether the socket is the client socket.</param>
    public SocketCommunicator(PortConfig port, bool isClient = true)
    {
        portConfig = port;
        this.isClient = isClient;

        // PortName carries the UDP port number as text. For example, "5000" gives socketPort 5000;
        // a non-numeric or null name sets InError and is logged.
        InError = !int.TryParse(portConfig?.PortName, out socketPort);
        if (InError)
        {
            Logger.Error(
                CultureInfo.InvariantCulture,
                $"{nameof(SocketCommunicator)}: Socket port not integer {portConfig?.PortName}");
        }
        else
        {
            receivingTimeout.Restart();
        }
    }

    /// <summary>
    /// The send socket must be connected and the read socket bound. A null socket counts as not
    /// open.
    /// </summary>
    private bool IsOpen => socketClientSend is {Connected: true} && socketClientRead is {IsBound: true};

    /// <inheritdoc/>
    public bool InError { get; private set; }

    /// <inheritdoc/>
    public bool IsConnected => IsOpen && connectionState == EConnectionState.Connected;

    /// <inheritdoc/>
    public void InitConnectStateMachine(int intervalMsParam)
    {
        ResetErrors();
        // OpenPort decrements this before testing, so the first two failures retry and the third
        // goes to Error.
        retriesLeft = 3;
        intervalMs = intervalMsParam;
        connectionState = InError ? EConnectionState.Error : EConnectionState.FindPort;
        receivingTimeout.Restart();
    }

    /// <inheritdoc/>
    public void DoConnectStateMachine()
    {
        switch (connectionState)
        {
            // Only missing sockets are created, so coming back here after WriteBuffer found the
            // send socket disconnected reuses the existing ones. With isClient the remote side is
            // reached on socketPort and replies are read on socketPort+1 at the loopback address;
            // a non-client swaps the two ports.
            case EConnectionState.FindPort:
                if (portConfig is not null)
                {
                    if (socketClientSend is null)
                    {
                        socketClientSend = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        socketClientSend.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, true);
                        socketClientSend.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 500);
                        socketClientSend.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 16384);

                        // If the configured IpAddress does not parse, iPcSendEndPoint stays null
                        // and the check below moves to Error.
                        if (IPAddress.TryParse(portConfig?.IpAddress, out IPAddress? address))
                        {
                            iPcSendEndPoint = new IPEndPoint(
                                address,
                                (isClient ? socketPort : socketPort + 1));
                        }
                    }

                    if (socketClientRead is null)
                    {
                        socketClientRead = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        socketClientRead.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, true);
                        socketClientRead.SetSocketOption(
                            SocketOptionLevel.Socket,
                            SocketOptionName.ReceiveTimeout,
                            500);
                        socketClientRead.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, 16384);
                        iPcReadEndPoint = new IPEndPoint(
                            IPAddress.Parse(@"127.0.0.1"),
                            (isClient ? socketPort + 1 : socketPort));
                    }
                }

                // Both endpoints must exist. With a null portConfig nothing is created, so the
                // state becomes Error.
                if (iPcSendEndPoint is not null && iPcReadEndPoint is not null)
                {
                    connectionState = EConnectionState.OpenPort;
                }
                else
                {
                    Logger.Info(
                        CultureInfo.InvariantCulture,
                        $"{nameof(SocketCommunicator)}: Using expansion board port from " +
                        $"SystemSettings: {portConfig?.PortName}, {portConfig?.BaudRate}");

                    connectionState = EConnectionState.Error;
                }

                break;
            case EConnectionState.WaitForRetry:
                // Waits about one second's worth of calls. With intervalMs 100, 1000/100 is 10, so
                // OpenPort is chosen on the 11th call after the failure.
                if (++waitCnt > 1000 / intervalMs)
                {
                    connectionState = EConnectionState.OpenPort;
                }

                break;
            case EConnectionState.OpenPort:
                // Each null check logs and leaves the state at OpenPort, so the next call checks
                // again.
                if (socketClientSend is null)
                {
                    Logger.Error(nameof(SocketCommunicator) + "." + nameof(DoConnectStateMachine) + ": " + nameof(socketClientSend) + " was null");
                    break;
                }

                if (socketClientRead is null)
                {
                    Logger.Error(nameof(SocketCommunicator) + "." + nameof(DoConnectStateMachine) + ": " + nameof(socketClientRead) + " was null");
                    break;
                }

                if (iPcSendEndPoint is null)
                {
                    Logger.Error(nameof(SocketCommunicator) + "." + nameof(DoConnectStateMachine) + ": " + nameof(iPcSendEndPoint) + " was null");
                    break;
                }

                if (iPcReadEndPoint is null)
                {
                    Logger.Error(nameof(SocketCommunicator) + "." + nameof(DoConnectStateMachine) + ": " + nameof(iPcReadEndPoint) + " was null");
                    break;
                }

                try
                {
                    // Connect on a UDP socket only records the default remote end point. Bind
                    // throws if another socket already holds that local port, which leads into the
                    // retry path below.
                    socketClientSend.Connect(iPcSendEndPoint);
                    socketClientRead.Bind(iPcReadEndPoint);
                    connectionState = EConnectionState.WaitForStartup;
                }
                catch (Exception exception)
                {
                    Logger.Info(
                        CultureInfo.InvariantCulture,
                        $"Winsock error: {exception}");

                    if (--retriesLeft > 0)
                    {
                        waitCnt = 0;
                        connectionState = EConnectionState.WaitForRetry;
                    }
                    else
                    {
                        Logger.Info(
                            CultureInfo.InvariantCulture,
                            $"{nameof(SocketCommunicator)}: Using expansion board port from " +
                            $"SystemSettings: {portConfig?.PortName}");

                        connectionState = EConnectionState.Error;
                    }
                }

                break;
            case EConnectionState.WaitForStartup:
                if (socketClientSend is null)
                {
                    Logger.Error(nameof(SocketCommunicator) + "." + nameof(DoConnectStateMachine) + ": " + nameof(socketClientSend) + " was null");
                    break;
                }

                if (socketClientRead is null)
                {
                    Logger.Error(nameof(SocketCommunicator) + "." + nameof(DoConnectStateMachine) + ": " + nameof(socketClientRead) + " was null");
                    break;
                }

                // Once waitCnt passes 150/intervalMs (for intervalMs 50 that is 3, so on the 4th
                // count) the state is settled. It becomes Connected if the send socket is
                // connected, the read socket bound and the send socket writable; FindPort if the
                // socket is not writable; Error if it is not connected or not bound.
                if (++waitCnt > 150 / intervalMs)
                {
                    connectionState = socketClientSend is {Connected: true} && socketClientRead.IsBound
                                          ? socketClientSend.Poll(-1, SelectMode.SelectWrite) ? EConnectionState.Connected : EConnectionState.FindPort
                                          : EConnectionState.Error;
                }

                // Runs on every call, so a send socket that stops being writable sends the machine
                // back to FindPort even before the wait ends. Poll with -1 blocks until the socket
                // is writable or fails.
                if (!socketClientSend.Poll(-1, SelectMode.SelectWrite))
                {
                    connectionState = EConnectionState.FindPort;
                }

                break;
            case EConnectionState.Error:
                // Stays in Error on each call, setting InError and logging again every time.
                // Another method has to set a new state.
                InError = true;

                Logger.Info(
                    CultureInfo.InvariantCulture,
                    $"{nameof(SocketCommunicator)}: Unable to open port");

                break;
            case EConnectionState.Connected:
                break;
            case EConnectionState.Closed:
                break;
        }
    }

    /// <inheritdoc/>
    public void Disconnect() => CloseSocket();

    /// <inheritdoc/>
    public void BufferMessage(Message message) => messagesSendBuffer.Enqueue(message);

    /// <inheritdoc/>
    public void WriteBuffer(Message heartBeat)
    {
        // Without a connected send socket the heartbeat is not sent and the machine goes back to
        // FindPort to rebuild the connection. Queued messages stay in the queue.
        if (socketClientSend?.Connected ?? false)
        {
            WriteBufferInt(heartBeat);
        }
        else
        {
            connectionState = EConnectionState.FindPort;
        }
    }

    /// <inheritdoc/>
    public Queue<Message> ReceiveMessages() => new(ReceiveData());

    /// <inheritdoc/>
    public void ResetErrors()
    {
        writeTimeOut = false;
        InError = false;
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs once. Later calls return at the disposed check.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            CloseSocket();
        }

        disposed = true;
    }

    /// <summary>
    /// Example: payload 0x10 0x02 0xFF becomes 0x02 0x10 0xFF 0xFD 0xFF 0x00 0x03, since 0x02^0xFF
    /// is 0xFD and 0xFF^0xFF is 0x00.
    /// </summary>
    private static Collection<byte> EncodeMessage(Collection<byte> data)
    {
        var encodedMessage = new Collection<byte> {Stx};
        foreach (var encode in data)
        {
            if (encode is Stx or Etx or Esc)
            {
                encodedMessage.Add(Esc);
                encodedMessage.Add((byte)(encode ^ 0xFF));
            }
            else
            {
                encodedMessage.Add(encode);
            }
        }

        encodedMessage.Add(Etx);

        return encodedMessage;
    }

    /// <summary>
    /// Reverses EncodeMessage on the bytes between Stx and Etx. Each Esc is dropped and the byte
    /// after it is XORed with 0xFF, so 0xFF 0xFD gives back 0x02. An Esc at the very end adds
    /// nothing.
    /// </summary>
    private static Collection<byte> DecodeMessage(List<byte> command)
    {
        var decodedMessage = new Collection<byte>();
        var prevEquals0xFf = false;
        foreach (var next in command)
        {
            if (next == Esc)
            {
                prevEquals0xFf = true;
                continue;
            }

            if (prevEquals0xFf)
            {
                prevEquals0xFf = false;
                decodedMessage.Add((byte)(next ^ 0xFF));
            }
            else
            {
                decodedMessage.Add(next);
            }
        }

        return decodedMessage;
    }

    /// <summary>
    /// Treats the last byte as the CRC and removes it from decodedMessage in place. On success the
    /// caller therefore builds the Message from index and payload only. The CRC is recomputed with
    /// MessageCrc over the remaining bytes.
    /// </summary>
    private static bool ValidateMessage(Collection<byte> decodedMessage)
    {
        var lastIndex = decodedMessage.Count - 1;
        var receivedMessageCrc = decodedMessage[lastIndex];
        decodedMessage.RemoveAt(lastIndex);

        var responseCrc = MessageCrc.CreateCrc(decodedMessage);

        if (responseCrc == receivedMessageCrc)
        {
            return true;
        }

        Logger.Error(
            CultureInfo.InvariantCulture,
            "SocketCommunicator: invalid CRC: 0x{0:x2}, expected: 0x{1:x2} (data: {2})",
            responseCrc,
            receivedMessageCrc,
            Message.ToHexString(decodedMessage));
        return false;
    }

    /// <summary>
    /// Puts nextMessageIndexNbr in front of the message bytes, appends a CRC over index plus
    /// payload, and frames the result. ValidateMessage and HandleResend on the receiving side
    /// expect this layout.
    /// </summary>
    private Collection<byte> CreateProtocolMessage(Message message)
    {
        var result = message.ConstructedMessage;
        result.Insert(0, nextMessageIndexNbr++);
        var crc = MessageCrc.CreateCrc(result);
        result.Add(crc);

        return EncodeMessage(result);
    }

    /// <summary>
    /// Each socket is closed only when connected or bound, always disposed, and set to null even
    /// when closing throws, so the next FindPort builds new sockets. DoConnectStateMachine does
    /// nothing in Closed, so InitConnectStateMachine must be called to connect again.
    /// </summary>
    private void CloseSocket()
    {
        if (socketClientSend is not null)
        {
            try
            {
                if (socketClientSend.Connected)
                {
                    socketClientSend.Close();
                }

                socketClientSend.Dispose();
            }
            catch (Exception e)
            {
                Logger.Error(e, $"{nameof(SocketCommunicator)}: Error while closing the {nameof(socketClientSend)}!");
            }
            finally
            {
                socketClientSend = null;
            }
        }

        if (socketClientRead is not null)
        {
            try
            {
                if (socketClientRead.IsBound)
                {
                    socketClientRead.Close();
                }

                socketClientRead.Dispose();
            }
            catch (Exception e)
            {
                Logger.Error(e, $"{nameof(SocketCommunicator)}: Error while closing the {nameof(socketClientRead)}!");
            }
            finally
            {
                socketClientRead = null;
            }
        }

        connectionState = EConnectionState.Closed;
    }

    private Collection<Message> ReceiveData()
    {
        var messages = new Collection<Message>();
        // When not connected nothing is read, and data waiting in the socket stays there for a
        // later call.
        if (!IsConnected)
        {
            return messages;
        }

        if (socketClientRead is null)
        {
            Logger.Error(nameof(SocketCommunicator) + "." + nameof(ReceiveData) + ": " + nameof(socketClientRead) + " was null");
            return messages;
        }

        // Waits at most 1 ms for the lock. A concurrent caller gets an empty collection and a log
        // entry instead of blocking.
        if (Monitor.TryEnter(decodeLock, 1))
        {
            try
            {
                // Reads until no data is waiting. Each Receive takes one datagram into a 1024-byte
                // array.
                while (socketClientRead.Available > 0)
                {
                    var read = new byte[1024];
                    var num = 0;
                    try
                    {
                        num = socketClientRead.Receive(read, 0, read.Length, SocketFlags.None);
                    }
                    catch (Exception)
                    {
                        // A failed receive leaves num at 0, so that round adds nothing, and it
                        // sends the state machine back to OpenPort. The loop keeps going while
                        // Available is positive.
                        connectionState = EConnectionState.OpenPort;
                    }

                    for (var i = 0; i < num; i++)
                    {
                        var newByte = read[i];
                        switch (newByte)
                        {
                            // Stx starts collecting. The Stx byte itself is not stored.
                            case Stx:
                                isStxReceived = true;
                                break;

                            // An Etx with no preceding Stx falls to default and is dropped because
                            // the flag is clear.
                            case Etx when isStxReceived:
                            {
                                isStxReceived = false;
                                // A frame needs more than two raw bytes to be decoded. Shorter
                                // ones are logged and discarded.
                                if (bytesReceiveBuffer.Count > 2)
                                {
                                    var decodedMessage = DecodeMessage(bytesReceiveBuffer);
                                    // A CRC mismatch drops the frame, and continue moves on to the
                                    // next received byte, so the index of that frame is never
                                    // checked.
                                    if (!ValidateMessage(decodedMessage))
                                    {
                                        bytesReceiveBuffer.Clear();
                                        continue;
                                    }

                                    var message = new Message(decodedMessage);
                                    receivingTimeout.Restart();

                                    messages.Add(message);

                                    // The index check runs after the message has been added, so a
                                    // resent or out-of-order message is still returned to the
                                    // caller.
                                    HandleResend(message);
                                }
                                else
                                {
                                    Logger.Error(
                                        CultureInfo.InvariantCulture,
                                        $"{nameof(SocketCommunicator)}: Message too short!");
                                }

                                bytesReceiveBuffer.Clear();
                                continue;
                            }

                            default:
                            {
                                if (isStxReceived)
                                {
                                    bytesReceiveBuffer.Add(newByte);
                                }

                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(decodeLock);
            }
        }
        else
        {
            Logger.Error(
                CultureInfo.InvariantCulture,
                $"{nameof(SocketCommunicator)}: {nameof(ReceiveData)}() called while still busy!");
        }

        return messages;
    }

    /// <summary>
    /// Compares the received index with the expected one on the 0..255 ring. For example, expected
    /// 0x02 and received 0xFE gives missing 4, an old resend; expected 0xFE and received 0x02 gives
    /// 252-256=-4, a newer message after missing ones.
    /// </summary>
    private void HandleResend(Message decoded)
    {
        // Test if missing messages
        var missing = expectedMessageIndexNbr - decoded.MessageIndexNbr;
        // Differences below -127 are folded up by 256 and above 127 down by 256, so that a wrap
        // from 0xFF to 0x00 is judged by the shortest distance on the ring.
        if (missing < -127)
        {
            missing += 256;
        }
        else if (missing > 127)
        {
            missing -= 256;
        }

        if (missing > 0)
        {
            // Ignore earlier messages, as they belong to an already handled request
            Logger.Info(
                $"{nameof(SocketCommunicator)}: received a resend message (expecting 0x{expectedMessageIndexNbr:X2}, receiving 0x{decoded.MessageIndexNbr:X2})");
        }
        else
        {
            if (missing < 0)
            {
                var missingMessageRequest = new Collection<byte>();
                // Lists each skipped index, from the expected one up to but not including the
                // received one. The byte loop wraps, so expected 0xFE and received 0x01 gives
                // 0xFE, 0xFF, 0x00.
                for (var loop = expectedMessageIndexNbr; loop != decoded.MessageIndexNbr; loop++)
                {
                    missingMessageRequest.Add(loop);
                }

                // The request is only queued. It goes out with the next WriteBuffer.
                BufferMessage(new Message(
                    ESignalSourceIdentifier.Resend,
                    ParIdNos.ResendMessages,
                    missingMessageRequest));

                Logger.Error(
                    $"{nameof(SocketCommunicator)}: missing messages (expecting 0x{expectedMessageIndexNbr:X2}, receiving 0x{decoded.MessageIndexNbr:X2}), requesting resend");
            }

            // Next message must have index one higher
            expectedMessageIndexNbr = (byte)(decoded.MessageIndexNbr + 1);
        }

        // A Resend message from the peer is only logged; no resend is performed here.
        if (decoded.Device == ESignalSourceIdentifier.Resend)
        {
            if (decoded.MessageData is null)
            {
                Logger.Error($"{nameof(SocketCommunicator)}.{nameof(HandleResend)}: " + nameof(decoded) + "." + nameof(decoded.MessageData) + " was null");
            }

            Logger.Info(
                $"{nameof(SocketCommunicator)}: Should resend 0x{decoded.MessageData?[0]:X2} - 0x{decoded.MessageData?[decoded.MessageData.Count - 1]:X2} to uC (commented out!)");
        }
    }

    private void SendCommand(byte[] command)
    {
        try
        {
            // Checked first, so a send attempted while the machine is not Connected is logged and
            // dropped without changing writeTimeOut.
            if (!IsConnected)
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    $"{nameof(SocketCommunicator)}: Socket is not connected!");
                return;
            }

            if (socketClientSend is null)
            {
                Logger.Error(nameof(SocketCommunicator) + "." + nameof(SendCommand) + ": decoded." + nameof(socketClientSend) + " was null");
                return;
            }

            if (iPcSendEndPoint is null)
            {
                Logger.Error(nameof(SocketCommunicator) + "." + nameof(SendCommand) + ": decoded." + nameof(iPcSendEndPoint) + " was null");
                return;
            }

            // Sends the whole batch as one datagram to iPcSendEndPoint.
            socketClientSend.SendTo(command, command.Length, SocketFlags.None, iPcSendEndPoint);

            // Clearing the flag here means only two timeouts in a row, with no successful send
            // between them, raise InError.
            writeTimeOut = false;
        }
        catch (TimeoutException)
        {
            // A timeout, whether thrown as TimeoutException or as a SocketException with TimedOut,
            // goes through the two-step rule instead of failing at once.
            HandleWriteTimeout();
        }
        catch (SocketException se) when (se.SocketErrorCode == SocketError.TimedOut)
        {
            HandleWriteTimeout();
        }
        catch (IOException ioe)
        {
            // The other caught write failures set InError at once, and WriteBufferInt then stops
            // sending.
            Logger.Error(ioe, $"{nameof(SocketCommunicator)}: IOException while writing to the port");
            InError = true;
        }
        catch (NullReferenceException nre)
        {
            Logger.Error(nre, $"{nameof(SocketCommunicator)}: NullReferenceException while writing to the port");
            InError = true;
        }
        catch (UnauthorizedAccessException uae)
        {
            Logger.Error(uae, $"{nameof(SocketCommunicator)}: UnauthorizedAccessException while writing to the port");
            InError = true;
        }
    }

    private void HandleWriteTimeout()
    {
        try
        {
            // The first timeout only drops this batch. A second one before any successful send
            // sets InError.
            if (!writeTimeOut)
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    $"{nameof(SocketCommunicator)}: First timeout while writing to the port, discard and continue");

                writeTimeOut = true;
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    $"{nameof(SocketCommunicator)}: Second timeout while writing to the port, raise error");
                InError = true;
            }
        }
        catch (IOException ioe)
        {
            Logger.Error(ioe, $"{nameof(SocketCommunicator)}: IOException while discarding output buffer");

            InError = true;
        }
        catch (InvalidOperationException ioe)
        {
            Logger.Error(ioe, $"{nameof(SocketCommunicator)}: InvalidOperationException while discarding output buffer");

            InError = true;
        }
    }

    private void WriteBufferInt(Message? heartbeat)
    {
        var writeData = new Collection<byte>();
        // Remembers whether InError was already set, so the error is logged only when this call
        // moves the state from no error to error.
        var hadError = InError;

        // The heartbeat is encoded first, then queued messages one by one. The loop ends when the
        // queue is empty or a send sets InError.
        while (heartbeat is not null && !InError)
        {
            heartbeat.LoggerMessage(isClient, ESignalSourceIdentifier.System);
            foreach (var next in CreateProtocolMessage(heartbeat))
            {
                writeData.Add(next);
            }

            // Frames are concatenated and sent once the batch reaches 512 bytes or no queued
            // message is left, so one datagram can exceed 512 bytes by up to one frame. For
            // example, with three small queued messages, all four frames go out in one datagram.
            if (writeData.Count >= 512 || messagesSendBuffer.Count == 0)
            {
                var buffer = new byte[writeData.Count];

                writeData.CopyTo(buffer, 0);
                writeData.Clear();

                SendCommand(buffer);
            }

            // Queue.Dequeue returns object. The as cast gives null for anything that is not a
            // Message, which ends the loop.
            heartbeat = messagesSendBuffer.Count > 0 ? messagesSendBuffer.Dequeue() as Message : null;
        }

        if (InError && !hadError)
        {
            Logger.Error(
                CultureInfo.InvariantCulture,
                $"{nameof(SocketCommunicator)}: Error writing to serial port");
        }
    }
}
