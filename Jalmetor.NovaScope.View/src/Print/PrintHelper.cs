using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.View.Print
{
    /// <summary>
    /// Sends a finished PDF as is to a network printer that takes raw jobs on a TCP port (9100).
    /// </summary>
    public class PrintHelper
    {
        private const int ConnectTimeoutMs = 1000;

        private readonly string pdfFile;
        private readonly string host;
        private readonly int port;

        public PrintHelper(string pdfFile, string host, int port)
        {
            this.pdfFile = pdfFile;
            this.host = host;
            this.port = port;
        }

        /// <summary>
        /// The first address of the host (a name or an address) that accepts a connection on the
        /// port, or null when none does.
        /// </summary>
        public static IPAddress? CheckHostIp(string host, int port)
        {
            using var socket = ConnectToHost(host, port, out var address);
            return address;
        }

        public static bool CheckHostIpAndPortNumber(string host, int port)
        {
            return CheckHostIp(host, port) != null;
        }

        /// <summary>
        /// Sends the bytes of the PDF file to the printer; false when the file or the printer
        /// cannot be reached.
        /// </summary>
        public bool PrintData()
        {
            try
            {
                var data = File.ReadAllBytes(pdfFile);
                var socket = ConnectToHost(host, port, out _);
                if (socket == null)
                {
                    Logger.Error($"{nameof(PrintHelper)}: printer {host}:{port} does not answer");
                    return false;
                }

                using (var stream = new NetworkStream(socket, true))
                {
                    stream.Write(data, 0, data.Length);
                    stream.Flush();
                }

                Logger.Info($"{nameof(PrintHelper)}: sent {data.Length} bytes of {pdfFile} to {host}:{port}");
                return true;
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                Logger.Error($"{nameof(PrintHelper)}: printing {pdfFile} on {host}:{port} failed: {e.Message}");
                return false;
            }
        }

        private static Socket? ConnectToHost(string host, int port, out IPAddress? address)
        {
            address = null;
            if (string.IsNullOrWhiteSpace(host))
            {
                return null;
            }

            IPAddress[] candidates;
            try
            {
                candidates = IPAddress.TryParse(host.Trim(), out var parsed) ? new[] { parsed } : Dns.GetHostAddresses(host.Trim());
            }
            catch (SocketException e)
            {
                Logger.Error($"{nameof(PrintHelper)}: host '{host}' not found: {e.Message}");
                return null;
            }

            foreach (var candidate in candidates)
            {
                // A non-blocking connect lets a printer that is switched off answer within the
                // timeout instead of the system's much longer one.
                var socket = new Socket(candidate.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { Blocking = false };
                try
                {
                    socket.Connect(candidate, port);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.WouldBlock || e.SocketErrorCode == SocketError.InProgress)
                {
                }
                catch (SocketException)
                {
                    socket.Dispose();
                    continue;
                }

                if (socket.Poll(ConnectTimeoutMs * 1000, SelectMode.SelectWrite) && (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error)! == 0)
                {
                    socket.Blocking = true;
                    address = candidate;
                    return socket;
                }

                socket.Dispose();
            }

            return null;
        }
    }
}
