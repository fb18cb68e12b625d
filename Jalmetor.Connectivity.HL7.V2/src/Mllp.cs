using Jalmetor.Connectivity.Enums;
using Jalmetor.NovaScope.Logging;
using System.Net.Sockets;
using System.Text;

namespace Jalmetor.Connectivity.HL7.V2;

internal abstract class Mllp
{
    private const byte StartBlockCharacter = 0x0B;
    private const byte EndBlockCharacter = 0x1C;
    private const byte CarriageReturn = 0x0D;

    internal static TcpClient Connect(Hl7SenderConfigurationItems hl7SenderConfigurationItems)
    {
        TcpClient tcpClient = null;
        try
        {
            // Open a TCP socket on IP address and port
            // Check that RemoteHostName and RemotePortNumber are valid.
            if (hl7SenderConfigurationItems is { IsValid: true } && hl7SenderConfigurationItems.RemotePortNumber is { } remotePort)
            {
                tcpClient = new TcpClient(hl7SenderConfigurationItems.RemoteHostName, remotePort);
            }
            else
            {
                Logger.Error("Unable to connect to remote system as MLLP sender configuration item(s) are not valid.");
            }
        }
        catch (ArgumentNullException ex)
        {
            Logger.Error(ex, "Unable to connect to remote system as the remote hostname parameter is null.");
        }
        catch (ArgumentOutOfRangeException ex)
        {
            Logger.Error(ex, "Unable to connect to remote system as the remote port parameter is not between MinPort and MaxPort.");
        }
        catch (SocketException ex)
        {
            Logger.Error(ex, $"Unable to connect to remote system {hl7SenderConfigurationItems.RemoteHostName} on port {hl7SenderConfigurationItems.RemotePortNumber} as an error occurred when accessing the socket: error code {ex.ErrorCode} (see \"Windows Sockets version 2 API error code\" from Microsoft for more information)");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Unable to connect to remote system.");
        }

        return tcpClient;
    }

    internal static bool SendMessage(NetworkStream networkStream, string messageAsString, ECharacterSet eCharacterSet)
    {
        var isMessageSuccessfullySent = true;

        try
        {
            // Add Minimal Lower Layer Protocol (MLLP) "Wrapper"
            //    - 0x0B at the start of the message
            //    - 0x1C 0x0D at the end of the message
            // This method is only used for sending (so all messages are sent over with the correct see "message container")
            string requestMessageEncoded = AddMllpContainer(messageAsString);

            // Encoding is typically ASCII.
            Encoding characterEncoding = CharacterEncoding.GetEncoding(eCharacterSet);

            // Use stream that can write to the network with the available characterEncoding.
            StreamWriter sw = new StreamWriter(networkStream, characterEncoding);

            // Now write the data.
            Logger.Info($"Send MLLP encoded message consisting out of {requestMessageEncoded.Length} characters to remote HL7 system.");
            sw.Write(requestMessageEncoded);

            // Guarantee that the message will be sent.
            sw.Flush();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Problem occurred while sending message to remote HL7 system.");
            isMessageSuccessfullySent = false;
        }

        return isMessageSuccessfullySent;
    }

    internal static bool ReceiveMessage(NetworkStream networkStream, out byte[] messageAsByteArray)
    {
        var messageIsSuccessfullyReceived = false;
        messageAsByteArray = Array.Empty<byte>();

        try
        {
            var messageAsByteList = new List<byte>();
            var isEndCharactersReceived = false;

            while (!isEndCharactersReceived)
            {
                var nextByte = networkStream.ReadByte();
                if (nextByte == -1)
                {
                    break;
                }

                messageAsByteList.Add((byte)nextByte);
                isEndCharactersReceived = HasMllpContainer(messageAsByteList);
            }

            if (isEndCharactersReceived)
            {
                RemoveMllpContainer(messageAsByteList);

                messageAsByteArray = messageAsByteList.ToArray();
                messageIsSuccessfullyReceived = true;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Problem occurred while receiving message from remote HL7 system.");
            messageIsSuccessfullyReceived = false;
        }

        return messageIsSuccessfullyReceived;
    }

    internal static void Disconnect(TcpClient tcpClient, NetworkStream networkStream)
    {
        // Close socket
        try
        {
            tcpClient.Close();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Problem occurred while disconnecting from remote system.");
        }

        // Close stream
        try
        {
            networkStream.Dispose();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Problem occurred while disconnecting from remote system.");
        }
    }

    private static string AddMllpContainer(string messageAsString)
    {
        var messageStringBuilder = new StringBuilder(messageAsString);

        // 0x0B at the start of the message
        // ASCII = 11
        messageStringBuilder.Insert(0, (char)StartBlockCharacter);

        // 0x1C 0x0D at the end of the message
        // End Block ASCII = 28 (hex 1C)
        // Carriage Return ASCII = 13 (hex 0D)
        messageStringBuilder.Append((char)EndBlockCharacter);
        messageStringBuilder.Append((char)CarriageReturn);

        return messageStringBuilder.ToString();
    }

    private static void RemoveMllpContainer(List<byte> bytes)
    {
        // Remove first byte (<SB>)
        bytes.RemoveAt(0);

        // Remove the last two bytes (<EB><CR>)
        bytes.RemoveRange(index: bytes.Count - 2, count: 2);
    }

    private static bool HasMllpContainer(List<byte> bytes)
    {
        var hasCorrectMllpContainer = false;
        if ((bytes.Count > 2) && (bytes[0] == StartBlockCharacter) && (bytes[bytes.Count - 2] == EndBlockCharacter) && (bytes[bytes.Count - 1] == CarriageReturn))
        {
            hasCorrectMllpContainer = true;
        }

        return hasCorrectMllpContainer;
    }
}
