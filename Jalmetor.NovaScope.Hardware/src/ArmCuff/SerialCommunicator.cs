/*
 * Wraps one serial port with fixed 8-N-1 framing and ISO-8859-1 text encoding. OpenPort creates
 * and configures the port lazily. Any I/O failure sets InError, after which ReceiveData and
 * SendCommand do nothing until ResetErrors is called. Received text is turned back into bytes and
 * handed to a callback under a lock, so callbacks never overlap.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Hardware.ArmCuff;

internal class SerialCommunicator : IDisposable
{
    private const StopBits StopBits = System.IO.Ports.StopBits.One;
    private const Parity Parity = System.IO.Ports.Parity.None;
    private const int DataBits = 8;
    /// <summary>
    /// ISO-8859-1 maps each byte 0–255 to exactly one character, so ReadExisting followed by
    /// GetBytes returns the received bytes unchanged.
    /// </summary>
    private const string EncodingType = "iso-8859-1";
    private readonly int baudRate;
    private readonly object decodeLock = new();
    private readonly string portName;
    private bool disposed;
    private SerialPort? port;

    public SerialCommunicator(string portName, int baudRate)
    {
        this.portName = portName;
        this.baudRate = baudRate;
    }

    public bool InError { get; private set; }

    public bool IsConnected => port is { IsOpen: true };

    /// <summary>
    /// Falls back to a new ISO-8859-1 encoding while no port exists, so commands can be encoded
    /// before the port opens.
    /// </summary>
    public Encoding Encoding
    {
        get
        {
            if (port == null)
                return Encoding.GetEncoding(EncodingType);

            return port.Encoding;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void OpenPort()
    {
        try
        {
            // The port object and its 500 ms timeouts are created once and then reused.
            if (port == null)
            {
                port = new SerialPort();
                port.WriteTimeout = 500;
                port.ReadTimeout = 500;
            }

            // Settings are applied only to a closed port whose name the system currently lists.
            if (port.IsOpen == false && IsPortAvailable())
            {
                port.PortName = portName;
                port.BaudRate = baudRate;
                port.StopBits = StopBits;
                port.Parity = Parity;
                port.DataBits = DataBits;
                port.Encoding = Encoding.GetEncoding(EncodingType);
                port.Open();
            }
        }
        catch (UnauthorizedAccessException)
        {
            InError = true;
            port = null;
        }
        catch (IOException)
        {
            InError = true;
            port = null;
        }

        // Also reached when the name was not listed: the unopened port is dropped and InError is
        // set.
        if (port is { IsOpen: false })
        {
            InError = true;
            port = null;
        }

        if (port is { IsOpen: true })
        {
            // Stale bytes from before opening are discarded.
            port.DiscardInBuffer();
            port.DiscardOutBuffer();
            Logger.Info(CultureInfo.InvariantCulture, $"SerialCommunicator: Opened port {port.PortName} @ {port.BaudRate}!");
        }
    }

    internal void ClosePort()
    {
        if (port != null)
        {
            try
            {
                // A port that is not open is only disposed; the reference is cleared in every
                // case.
                if (port.IsOpen)
                    port.Close();
                else
                    port.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SerialCommunicator: Error while closing the port!");
            }
            finally
            {
                port = null;
            }
        }
    }

    public void ResetErrors()
    {
        InError = false;
    }

    public void ReceiveData(Action<byte[]> processReceivedData)
    {
        // If the lock is not obtained within the factory timeout, the call is logged and dropped
        // without reading.
        if (Monitor.TryEnter(decodeLock, General.FactorySettings.LockTimeout))
        {
            try
            {
                if (!IsConnected || InError || port == null)
                    return;

                if (port.BytesToRead > 0)
                {
                    var text = port.ReadExisting();
                    var bytes = port.Encoding.GetBytes(text);
                    // The callback runs inside the lock, so a slow handler delays the next
                    // receive.
                    processReceivedData(bytes);
                }
            }
            catch (TimeoutException)
            {
                // Each of these failures sets InError and stops further reads until ResetErrors.
                InError = true;
            }
            catch (UnauthorizedAccessException)
            {
                InError = true;
            }
            catch (IOException)
            {
                InError = true;
            }
            catch (NullReferenceException)
            {
                InError = true;
            }
            finally
            {
                Monitor.Exit(decodeLock);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "ArmCuff.SerialCommunication: ReceiveData() failed to obtain lock!");
        }
    }

    public void SendCommand(byte[] command)
    {
        try
        {
            // This path takes no lock; when the port is not connected or is in error, the command
            // is silently discarded.
            if (!IsConnected || InError || port == null)
                return;

            port.Write(command, 0, command.Length);
        }
        catch (TimeoutException)
        {
            InError = true;
        }
        catch (IOException)
        {
            InError = true;
        }
        catch (NullReferenceException)
        {
            InError = true;
        }
    }

    public bool IsPortAvailable()
    {
        var result = false;

        try
        {
            // Exact, case-sensitive name comparison.
            if (SerialPort.GetPortNames()
                    .Any(serialPortName => serialPortName.Equals(portName)))
            {
                result = true;
            }
        }
        catch (IOException)
        {
            Logger.Info(
                CultureInfo.InvariantCulture,
                "ArmCuff.SerialCommunicator.IsPortAvailable: IOException caught, continuing with IsPortAvailable=false");
        }

        return result;
    }

    // cleanup
    private void Dispose(bool disposing)
    {
        // Repeat calls do nothing; the port is closed only on an explicit Dispose.
        if (disposed) return;

        if (disposing)
        {
            // close serial port here, or else the port will be blocked
            ClosePort();
        }

        disposed = true;
    }
}
