/*
 * Drives a serial link to the expansion board. A polled state machine finds and opens the port.
 * Outgoing messages are numbered, checksummed and framed, and incoming bytes are rebuilt into
 * checked messages. InitConnectStateMachine must run first, then DoConnectStateMachine must be
 * called repeatedly at the given interval until IsConnected is true; until then reads return
 * nothing and writes only log. BufferMessage queues messages that the next WriteBuffer call sends
 * behind the heartbeat, and a frame may span ReceiveMessages calls because the partial frame and
 * its start flag are kept in fields.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Helpers;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace Jalmetor.NovaScope.Hardware.ExpansionBoard
{
    /// <summary>
    /// The serial protocol for the expansion board.
    /// </summary>
    internal class SerialCommunicator : ICommunicator, IDisposable
    {
        /// <summary>
        /// Marks the start of a message
        /// </summary>
        private const byte Stx = 0x02;

        /// <summary>
        /// Marks the end of a message
        /// </summary>
        private const byte Etx = 0x03;

        /// <summary>
        /// Used to mark a data value as identical to its marker (because of an overlap)
        /// </summary>
        private const byte Esc = 0xFF;

        /// <summary>
        /// Written onto the settings config in the constructor and used for a port found by
        /// description; the settings fallback uses the settings BaudRate instead.
        /// </summary>
        private const int DefaultBaudRate = 585600;
        private const StopBits StopBits = System.IO.Ports.StopBits.One;
        private const Parity Parity = System.IO.Ports.Parity.None;
        private const int DataBits = 8;
        /// <summary>
        /// ISO-8859-1 maps each of the 256 byte values to one character and back, so ReceiveData
        /// can turn the string from ReadExisting back into the exact bytes received.
        /// </summary>
        private const string EncodingType = "iso-8859-1";

        /// <summary>
        /// From the portConfig in the systemSettings file
        /// </summary>
        private readonly PortConfig portConfigFromSettings;

        /// <summary>
        /// Current step of DoConnectStateMachine; ClosePort forces it to Closed, which only
        /// InitConnectStateMachine leaves.
        /// </summary>
        private EConnectionState connectionState;
        private bool disposed;
        /// <summary>
        /// Index one past the last received message, wrapping as a byte; HandleResend compares
        /// incoming indexes against it.
        /// </summary>
        private byte expectedMessageIndexNbr;
        private int intervalMs;
        /// <summary>
        /// True between a received Stx and the next Etx; bytes arriving while it is false are
        /// dropped.
        /// </summary>
        private bool isStxReceived;
        /// <summary>
        /// Index stamped on the next outgoing frame; a byte, so it wraps from 255 to 0.
        /// </summary>
        private byte nextMessageIndexNbr;

        private SerialPort port;

        /// <summary>
        /// Port actually used; once set by a search or the fallback, later FindPort steps skip the
        /// search.
        /// </summary>
        private PortConfig portConfig;
        /// <summary>
        /// Searches remaining before falling back to the settings port.
        /// </summary>
        private int retriesLeft;

        /// <summary>
        /// Counts state machine calls in the WaitForRetry and WaitForStartup states, to turn
        /// intervalMs into a delay.
        /// </summary>
        private int waitCnt;
        /// <summary>
        /// Set by the first write timeout and cleared by any successful write, so only two timeouts
        /// in a row raise InError.
        /// </summary>
        private bool writeTimeOut;

        /// <summary>
        /// Raw, still-escaped bytes of the frame being received, kept between ReceiveData calls.
        /// </summary>
        private readonly List<byte> bytesReceiveBuffer = new List<byte>();
        private readonly object decodeLock = new object();
        /// <summary>
        /// Synchronized wrapper so single Enqueue and Dequeue calls are safe from different
        /// threads; entries are Message objects.
        /// </summary>
        private readonly Queue messagesSendBuffer = Queue.Synchronized(new Queue());

        /// <summary>
        /// Restarted in the constructor and on every valid received message.
        /// </summary>
        private readonly Stopwatch receivingTimeout = new Stopwatch();

        public SerialCommunicator(PortConfig port)
        {
            this.portConfigFromSettings = port;
            // Overwrites DefaultBaudRate on the passed settings object itself, not on a copy.
            this.portConfigFromSettings.DefaultBaudRate = SerialCommunicator.DefaultBaudRate;
            this.InError = false;
            this.receivingTimeout.Restart();
        }

        private bool IsOpen => this.port is { IsOpen: true };

        public bool InError { get; private set; }

        /// <summary>
        /// Both conditions are needed: an open port still counts as not connected during
        /// WaitForStartup.
        /// </summary>
        public bool IsConnected => this.IsOpen && this.connectionState == EConnectionState.Connected;

        /// <summary>
        /// intervalMs must be the caller's polling period and nonzero, because the wait states
        /// divide by it. portConfig is not cleared, so a port found earlier is reused without a new
        /// search.
        /// </summary>
        public void InitConnectStateMachine(int intervalMsParam)
        {
            this.ResetErrors();
            // FindPort decrements before testing: 3 to 2 and 2 to 1 lead to a retry, 1 to 0 leads
            // to the fallback, so three searches in all.
            this.retriesLeft = 3; // Retry finding the port three times
            this.intervalMs = intervalMsParam; // For WaitForStartup and WaitForRetry state
            this.connectionState = EConnectionState.FindPort;
        }

        /// <summary>
        /// Does one step per call and never blocks; the caller polls it every intervalMs.
        /// </summary>
        public void DoConnectStateMachine()
        {
            switch (this.connectionState)
            {
                case EConnectionState.FindPort:
                {
                    // First look for the port by description, only the expansion board has that description
                    if (this.portConfig == null)
                    {
                        Logger.Info(CultureInfo.InvariantCulture,
                            "SerialCommunicator: Finding expansion board port by description. Retries left: "
                            + this.retriesLeft);
                        // Takes the first port whose description matches, or null when none does.
                        var q = ComPortInfo.GetComPortsInfo()
                            .Find(p => p.Description.Equals("Jalmetor NOVA EB"));
                        if (q != null)
                        {
                            this.portConfig = new PortConfig(q.Name, SerialCommunicator.DefaultBaudRate);
                            Logger.Info(CultureInfo.InvariantCulture,
                                "SerialCommunicator: Found expansion board port by description: "
                                + q.Name);
                        }
                    }

                    // Check if we found a port
                    if (this.portConfig != null)
                    {
                        this.connectionState = EConnectionState.OpenPort;
                        break;
                    }

                    // No port found
                    if (--this.retriesLeft > 0)
                    {
                        // Try again
                        this.waitCnt = 0;
                        // waitCnt restarts so each retry waits its full delay.
                        this.connectionState = EConnectionState.WaitForRetry;
                    }
                    else
                    {
                        // Retries exhausted, use settings
                        this.portConfig = this.portConfigFromSettings;
                        Logger.Info(CultureInfo.InvariantCulture,
                            "SerialCommunicator: Using expansion board port from SystemSettings: "
                            + this.portConfigFromSettings.PortName
                            + ", "
                            + this.portConfigFromSettings.BaudRate);
                        this.connectionState = EConnectionState.OpenPort;
                    }

                    break;
                }

                case EConnectionState.WaitForRetry:
                {
                    // With intervalMs 50 the limit is 20, so the 21st call here, about one second
                    // later, returns to FindPort.
                    if (++this.waitCnt > 1000 / this.intervalMs)
                    {
                        this.connectionState = EConnectionState.FindPort;
                    }

                    break;
                }

                case EConnectionState.OpenPort:
                    // On failure OpenPort leaves port null through ClosePort, so IsOpen is false
                    // and the state becomes Error.
                    this.OpenPort();
                    if (this.IsOpen)
                    {
                        this.waitCnt = 0;
                        this.connectionState = EConnectionState.WaitForStartup;
                    }
                    else
                    {
                        this.connectionState = EConnectionState.Error;
                        Logger.Info(CultureInfo.InvariantCulture, "SerialCommunicator: No valid port found");
                    }

                    break;

                case EConnectionState.WaitForStartup:
                {
                    // Guards against the port being closed between the OpenPort and WaitForStartup
                    // steps.
                    if (this.port == null)
                    {
                        Logger.Error(
                            "SerialCommunicator.DoConnectStateMachine: port was null, state was {state}",
                            this.connectionState);
                        break;
                    }

                    // There is a firmware bug that seems to occur directly after power ON (after the 550s), so don't enforce the END after OPEN handshake for now
                    if (++this.waitCnt > 150 / this.intervalMs)
                    {
                        // Discard anything when there is no (correct) startup message
                        this.port.DiscardInBuffer();
                        // Reached once waitCnt exceeds 150 / intervalMs; with intervalMs 50 that
                        // is the fourth call. Startup bytes are discarded just above, so the first
                        // ReceiveData call starts from an empty input buffer.
                        this.connectionState = EConnectionState.Connected;
                    }

                    break;
                }

                case EConnectionState.Error:
                    // The machine does not leave Error by itself: each later call sets InError and
                    // logs again, until InitConnectStateMachine restarts it.
                    this.InError = true;

                    Logger.Info(CultureInfo.InvariantCulture, "SerialCommunicator: Unable to open port");
                    break;
                // No work in these states; after ClosePort the link stays down until
                // InitConnectStateMachine is called again.
                case EConnectionState.Connected:
                case EConnectionState.Closed:
                default:
                    break;
            }
        }

        /// <summary>
        /// Closes the port and sets the state to Closed, so IsConnected turns false and reads and
        /// writes stop.
        /// </summary>
        public void Disconnect()
        {
            this.ClosePort();
        }

        public void BufferMessage(Message message)
        {
            // Nothing is sent here; the message waits until the next WriteBuffer call drains the
            // queue.
            this.messagesSendBuffer.Enqueue(message);
        }

        /// <summary>
        /// Sends the heartbeat first, then every queued message, unless InError stops the loop.
        /// </summary>
        public void WriteBuffer(Message heartBeat)
        {
            this.WriteBufferInt(heartBeat);
        }

        public Queue<Message> ReceiveMessages()
        {
            // Returns an empty queue when not connected, when another thread is decoding, or when
            // no whole frame has arrived.
            return new Queue<Message>(this.ReceiveData());
        }

        /// <summary>
        /// Also resets the timeout memory, so the next write timeout counts as a first one again.
        /// </summary>
        public void ResetErrors()
        {
            this.writeTimeOut = false;
            this.InError = false;
        }

        /// <summary>
        /// Standard IDisposable implementation
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated Dispose calls close the port only once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.ClosePort();
            }
            this.disposed = true;
        }

        /// <summary>
        /// Frames data between Stx and Etx and escapes any byte equal to a marker by writing Esc
        /// and then the byte XOR 0xFF. For example, data 0x41 0x02 becomes 0x02 0x41 0xFF 0xFD
        /// 0x03. Escaped bytes never equal Stx, Etx or Esc, so markers inside the frame are
        /// unambiguous.
        /// </summary>
        private static Collection<byte> EncodeMessage(Collection<byte> data)
        {
            var encodedData = new Collection<byte> { Stx };

            foreach (byte byteValue in data)
            {
                if (byteValue == SerialCommunicator.Stx
                    || byteValue == SerialCommunicator.Etx
                    || byteValue == SerialCommunicator.Esc)
                {
                    encodedData.Add(SerialCommunicator.Esc);
                    // XOR with Esc maps 0x02 to 0xFD, 0x03 to 0xFC and 0xFF to 0x00.
                    encodedData.Add((byte)(byteValue ^ SerialCommunicator.Esc));
                }
                else
                {
                    encodedData.Add(byteValue);
                }
            }

            encodedData.Add(SerialCommunicator.Etx);
            return encodedData;
        }

        /// <summary>
        /// Reverses EncodeMessage for the bytes between Stx and Etx: each Esc is dropped and the
        /// following byte is XORed back, so 0xFF 0xFD becomes 0x02.
        /// </summary>
        private static Collection<byte> DecodeMessage(List<byte> command)
        {
            var decodedData = new Collection<byte>();
            var foundEscape = false;

            foreach (byte z in command)
            {
                if (z == SerialCommunicator.Esc)
                {
                    foundEscape = true;
                }
                else if (foundEscape)
                {
                    foundEscape = false;
                    // XOR is its own inverse, so this recovers the byte EncodeMessage escaped.
                    decodedData.Add((byte)(z ^ SerialCommunicator.Esc));
                }
                else
                {
                    decodedData.Add(z);
                }
            }

            return decodedData;
        }

        /// <summary>
        /// Takes the last byte as the CRC and removes it from the collection in place, so the
        /// caller's collection holds only index and payload afterwards. It returns whether
        /// MessageCrc over the remaining bytes equals that CRC, and expects at least one byte.
        /// </summary>
        private static bool ValidateMessage(Collection<byte> decodedMessage)
        {
            int crcIndex = decodedMessage.Count - 1;
            byte receivedCrc = decodedMessage[crcIndex];
            decodedMessage.RemoveAt(crcIndex);
            byte checkCrc = MessageCrc.CreateCrc(decodedMessage);
            if (checkCrc != receivedCrc)
            {
                Logger.Error(CultureInfo.InvariantCulture,
                    "SerialCommunicator: invalid CRC: 0x{0:x2}, expected: 0x{1:x2} "
                    + "(data: {2})",
                    checkCrc,
                    receivedCrc,
                    Message.ToHexString(decodedMessage));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the package containing the start, end, ID and CRC
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <returns>
        /// Full message.
        /// </returns>
        private Collection<byte> CreateProtocolMessage(Message message)
        {
            // Builds the frame body as index, then payload, then a CRC over both, and escapes and
            // frames it; ValidateMessage checks the same layout on received frames.
            var toProcess = message.ConstructedMessage;
            // The post-increment uses the current index and advances it, so successive frames
            // carry 0, 1, ... 255, 0.
            toProcess.Insert(0, this.nextMessageIndexNbr++);
            byte crc = MessageCrc.CreateCrc(toProcess);
            toProcess.Add(crc);
            return SerialCommunicator.EncodeMessage(toProcess);
        }

        private void OpenPort()
        {
            // Without a port name there is nothing to open; port stays as it was, so the caller
            // sees IsOpen false.
            if (this.portConfig == null || string.IsNullOrEmpty(this.portConfig.PortName))
            {
                return;
            }

            try
            {
                // Timeouts and buffer sizes are set only when the SerialPort is created; the
                // object is then reused across open attempts.
                if (this.port == null)
                {
                    this.port = new SerialPort();
                    this.port.WriteTimeout = 500;
                    this.port.ReadTimeout = 500;
                    this.port.WriteBufferSize = 16384; // Needed for expansion board data
                    this.port.ReadBufferSize = 16384;
                }

                if (!this.port.IsOpen)
                {
                    this.port.PortName = this.portConfig.PortName;
                    this.port.BaudRate = this.portConfig.BaudRate;
                    this.port.StopBits = SerialCommunicator.StopBits;
                    this.port.Parity = SerialCommunicator.Parity;
                    this.port.DataBits = SerialCommunicator.DataBits;
                    this.port.Encoding = Encoding.GetEncoding(SerialCommunicator.EncodingType);

                    // Opens only if the OS lists a port whose name contains the configured one,
                    // which avoids an exception for a missing port.
                    if (SerialPort.GetPortNames().Any(x => x.Contains(this.portConfig.PortName)))
                    {
                        this.port.Open();
                    }
                    else
                    {
                        Logger.Error(CultureInfo.InvariantCulture, "SerialCommunicator: Port does not exist");
                    }
                }
            }
            catch (IOException e)
            {
                Logger.Error(
                    CultureInfo.CurrentCulture,
                    "SerialCommunicator: Error opening the port: {0}",
                    e);
                // ClosePort sets port to null and the state to Closed; DoConnectStateMachine then
                // sees IsOpen false and moves to Error.
                this.ClosePort();
            }
            catch (UnauthorizedAccessException e)
            {
                Logger.Error(
                    CultureInfo.CurrentCulture,
                    "SerialCommunicator: Error opening the port: {0}",
                    e);
                this.ClosePort();
            }

            // Catches the case where Open returned or was skipped without the port actually being
            // open.
            if (this.port is { IsOpen: false })
            {
                Logger.Error(CultureInfo.InvariantCulture, "SerialCommunicator: The port is not open after opening it");
                this.ClosePort();
            }
        }

        /// <summary>
        /// Closes an open port or disposes an unopened one, logs any exception, and always drops
        /// the reference so the next OpenPort builds a new SerialPort.
        /// </summary>
        private void ClosePort()
        {
            if (this.port != null)
            {
                try
                {
                    if (this.port.IsOpen)
                    {
                        this.port.Close();
                    }
                    else
                    {
                        this.port.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "SerialCommunicator: Error while closing the port!");
                }
                finally
                {
                    this.port = null;
                }
            }

            // Set even when port was already null, so IsConnected is false after any close.
            this.connectionState = EConnectionState.Closed;
        }

        /// <summary>
        /// Reads everything waiting, feeds each byte to the frame assembler, and returns every
        /// frame that passes the CRC check in arrival order. A frame cut off at the end of a read
        /// is finished on a later call from bytesReceiveBuffer.
        /// </summary>
        private Collection<Message> ReceiveData()
        {
            var mailbox = new Collection<Message>();

            if (!this.IsConnected)
            {
                return mailbox;
            }

            if (this.port == null)
            {
                Logger.Error("SerialCommunicator.DoConnectStateMachine: port was null");
                return mailbox;
            }

            // Thead safe this method:
            if (!Monitor.TryEnter(this.decodeLock, 1))
            {
                // This means that decodeLock is already in the hands of another thread (we are dealing with actual multi-threading)
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "SerialCommunicator: ReceiveData() called while still busy!");
                return mailbox;
            }

            try
            {
                // ReadExisting does not block, and this check skips the call entirely when nothing
                // has arrived.
                if (this.port.BytesToRead > 0)
                {
                    string data = this.port.ReadExisting();

                    // Gets the raw bytes back from ReadExisting's string with the ISO-8859-1
                    // encoding set in OpenPort.
                    foreach (byte receivedByte in this.port.Encoding.GetBytes(data))
                    {
                        // An Etx only ends a frame after an Stx; an Etx seen outside a frame falls
                        // through and is ignored.
                        if (receivedByte == SerialCommunicator.Etx && this.isStxReceived)
                        {
                            this.isStxReceived = false;

                            // A frame needs more than two raw bytes, at least an index, some data
                            // and the CRC; shorter ones are logged and dropped.
                            if (this.bytesReceiveBuffer.Count > 2)
                            {
                                Collection<byte> protocolReceived =
                                    SerialCommunicator.DecodeMessage(this.bytesReceiveBuffer);

                                if (!SerialCommunicator.ValidateMessage(protocolReceived))
                                {
                                    // The frame is dropped and decoding continues with the next
                                    // byte, so one corrupt frame does not lose later frames in the
                                    // same read.
                                    this.bytesReceiveBuffer.Clear();

                                    // Invalid CRC, maybe it is just the next message in the buffer!
                                    continue;
                                }

                                var decoded = new Message(protocolReceived);
                                this.receivingTimeout.Restart();

                                // Only add messages to the queue
                                mailbox.Add(decoded);
                                // Runs after the message is queued, so a message with an
                                // unexpected index is still delivered.
                                this.HandleResend(decoded);
                            }
                            else
                            {
                                Logger.Error(
                                    CultureInfo.InvariantCulture,
                                    "SerialCommunicator: Message too short!");
                            }

                            this.bytesReceiveBuffer.Clear();
                        }
                        else if (receivedByte == SerialCommunicator.Stx)
                        {
                            this.isStxReceived = true;
                        }
                        else if (this.isStxReceived)
                        {
                            // Bytes before the first Stx are dropped, which lets the reader resync
                            // after noise or a partial start.
                            this.bytesReceiveBuffer.Add(receivedByte);
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this.decodeLock);
            }

            return mailbox;
        }

        /// <summary>
        /// Compares the received index with the expected one and logs resends or gaps, then expects
        /// the index after the received one. The difference is taken in int with a wrap fix:
        /// expected 0x01 and received 0xFF gives 1 - 255 = -254, plus 256 = 2, so it counts as a
        /// resend of an older message.
        /// </summary>
        private void HandleResend(Message decoded)
        {
            // Should not happen for the expansion board!
            int diff = this.expectedMessageIndexNbr - decoded.MessageIndexNbr;
            if (diff < -127)
            {
                diff += 0x100;
            }

            if (diff > 0)
            {
                // We received a resend message from the ECG module!
                Logger.Info(
                    "SerialCommunicator: received a resend message (expecting 0x{ExpectedMessageIndexNbr:X2}, "
                    + "receiving 0x{MessageIndexNbr:X2})",
                    this.expectedMessageIndexNbr,
                    decoded.MessageIndexNbr);
            }
            else if (diff < 0)
            {
                Logger.Error(
                    "SerialCommunicator: missing messages (expecting 0x{ExpectedMessageIndexNbr:X2}, receiving "
                    + "0x{DecodedMessageIndexNbr:X2}), skipping requesting resend",
                    this.expectedMessageIndexNbr,
                    decoded.MessageIndexNbr);
            }

            // Follows the received index even after a gap or resend; the byte cast wraps 0xFF + 1
            // to 0x00.
            this.expectedMessageIndexNbr = (byte)(decoded.MessageIndexNbr + 1);

            // Only logs the requested range of first to last data byte; no bytes are sent again
            // here.
            if (decoded.Device == ESignalSourceIdentifier.Resend)
            {
                if (decoded.MessageData == null)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "SerialCommunicator: decoded.MessageData null");
                }

                Logger.Info(
                    CultureInfo.InvariantCulture,
                    "SerialCommunicator: Should resend 0x{0:X2} - 0x{1:X2} to uC (commented out!)",
                    decoded.MessageData?[0] ?? 0,
                    decoded.MessageData?[decoded.MessageData.Count - 1] ?? 0);
            }
        }

        /// <summary>
        /// Writes one batch; a failure never throws to the caller but is recorded in writeTimeOut
        /// or InError, which stops WriteBufferInt.
        /// </summary>
        private void SendCommand(byte[] command)
        {
            try
            {
                if (!this.IsConnected)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "SerialCommunicator: Port is not connected!");
                    return;
                }

                if (this.port == null)
                {
                    Logger.Error("SerialCommunicator.DoConnectStateMachine: port was null");
                    return;
                }

                // we have a connection. Send the data
                this.port.Write(command, 0, command.Length);

                // A successful write clears the first-timeout mark, so only timeouts back to back
                // raise InError.
                this.writeTimeOut = false;
            }
            catch (TimeoutException)
            {
                this.HandleWriteTimeout();
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "SerialCommunicator: IOException while writing to the port");
                this.InError = true;
            }
            catch (NullReferenceException ex)
            {
                Logger.Error(ex, "SerialCommunicator: NullReferenceException while writing to the port");
                this.InError = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.Error(ex, "SerialCommunicator: UnauthorizedAccessException while writing to the port");
                this.InError = true;
            }
        }

        /// <summary>
        /// On a first timeout, discards unsent output and keeps going; on a second timeout in a
        /// row, sets InError. A failure while discarding also sets InError.
        /// </summary>
        private void HandleWriteTimeout()
        {
            try
            {
                if (this.port == null)
                {
                    Logger.Error("SerialCommunicator.DoConnectStateMachine: port was null");
                    return;
                }

                if (!this.writeTimeOut)
                {
                    Logger.Error(
                        CultureInfo.InvariantCulture,
                        "SerialCommunicator: First timeout while writing to the port, discard and continue");
                    this.port.DiscardOutBuffer();
                    this.writeTimeOut = true;
                }
                else
                {
                    Logger.Error(
                        CultureInfo.InvariantCulture,
                        "SerialCommunicator: Second timeout while writing to the port, raise error");
                    this.InError = true;
                }
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "SerialCommunicator: IOException while discarding output buffer");
                this.InError = true;
            }
            catch (InvalidOperationException ex)
            {
                Logger.Error(ex, "SerialCommunicator: InvalidOperationException while discarding output buffer");
                this.InError = true;
            }
        }

        /// <summary>
        /// Frames the heartbeat and then each queued message, and writes the frames in batches.
        /// wasInError keeps an error that was already set from being logged again.
        /// </summary>
        private void WriteBufferInt(Message heartbeat)
        {
            var bData = new Collection<byte>();
            bool wasInError = this.InError;

            Message currentMessage = heartbeat;
            while (currentMessage != null && !this.InError)
            {
                foreach (byte b in this.CreateProtocolMessage(currentMessage))
                {
                    bData.Add(b);
                }

                // Flushes once at least 512 bytes are collected or the queue is empty; with
                // 200-byte frames and several queued, the third frame triggers a 600-byte write.
                if (bData.Count >= 512 || this.messagesSendBuffer.Count == 0)
                {
                    var outData = new byte[bData.Count];
                    bData.CopyTo(outData, 0);
                    bData.Clear();
                    this.SendCommand(outData);
                }

                // An entry that is not a Message becomes null and ends the loop. Messages still
                // queued when InError stops the loop stay for a later call.
                currentMessage = this.messagesSendBuffer.Count > 0
                    ? this.messagesSendBuffer.Dequeue() as Message
                    : null;
            }

            // Logs only when this call turned InError on, not when it was already set.
            if (this.InError && !wasInError)
            {
                Logger.Error(CultureInfo.InvariantCulture, "SerialCommunicator: Error writing to serial port");
            }
        }

        /// <summary>
        /// Steps of DoConnectStateMachine: FindPort and WaitForRetry repeat until a port is chosen,
        /// OpenPort leads to WaitForStartup and then Connected, or to Error.
        /// </summary>
        private enum EConnectionState
        {
            FindPort,
            WaitForRetry,
            OpenPort,
            WaitForStartup,
            Connected,
            Closed,
            Error
        }
    }
}
