/*
 * Sends one HL7 message to the remote system configured on the owning Hl7Sender and reports the
 * outcome as an ESendResult. Each call archives the message through MessageFiles and opens a new
 * TCP connection with Mllp.Connect. It then applies the timeout, writes the MLLP-framed message
 * and reads one framed reply. ResponseMessage.CheckAcknowledgmentCode maps the decoded reply's
 * code to a result, and the call then disconnects. A failing network step sets the result and
 * skips the steps after it.
 */
using Jalmetor.Connectivity.Enums;
using Jalmetor.NovaScope.Logging;
using System.Net.Sockets;

namespace Jalmetor.Connectivity.HL7.V2;

internal class SpecificMessageSender
{
    protected readonly Hl7Sender Hl7Sender;

    internal SpecificMessageSender(Hl7Sender hl7Sender)
    {
        Hl7Sender = hl7Sender;
    }

    internal ESendResult Send(string messageAsString, string mshSegmentAsString, out string responseMessageAsString)
    {
        var resultCode = ESendResult.Successful;
        responseMessageAsString = string.Empty;

        try
        {
            // Write a file containing the HL7 message.
            if (!string.IsNullOrWhiteSpace(Hl7Sender.ConfigurationItems.MessagesDirectoryPath))
            {
                // The copy is written before connecting, so it exists even when the remote system
                // cannot be reached. Write errors are logged inside MessageFiles and do not stop
                // the send.
                Hl7Sender.MessageFiles.Write(Hl7Sender.ConfigurationItems.MessagesDirectoryPath, messageAsString, Hl7Sender.ConfigurationItems.CharacterSet);
            }

            // Connect to remote system.
            TcpClient tcpClient = Mllp.Connect(Hl7Sender.ConfigurationItems);
            // A null client means either the settings failed IsValid or the connection failed;
            // both give SocketProblem.
            if (tcpClient != null)
            {
                NetworkStream networkStream = tcpClient.GetStream();
                if (networkStream != null)
                {
                    // Configure TCP communication timeout.
                    var timeout = Hl7Sender.ConfigurationItems.Timeout;
                    // A null or non-positive timeout compares false and leaves the stream's
                    // defaults in place; 5000 sets 5000 ms for both reading and writing.
                    if (timeout > 0)
                    {
                        networkStream.ReadTimeout = timeout.Value;
                        networkStream.WriteTimeout = timeout.Value;
                    }

                    // Send message
                    Logger.Info($"Send HL7 MDM message with the following MSH segment:{Environment.NewLine}{mshSegmentAsString}");
                    if (!Mllp.SendMessage(networkStream, messageAsString, Hl7Sender.ConfigurationItems.CharacterSet))
                    {
                        resultCode = ESendResult.SendMessageProblem;
                    }

                    // Receive response message (ACK)
                    if (resultCode == ESendResult.Successful)
                    {
                        // False when the stream ends before a complete frame or when reading
                        // throws, for example on a read timeout.
                        if (Mllp.ReceiveMessage(networkStream, out var messageAsBytes))
                        {
                            ECharacterSet? eCharacterSet = CharacterEncoding.GetCharacterSet(messageAsBytes);
                            if (eCharacterSet != null)
                            {
                                responseMessageAsString = CharacterEncoding.GetMessageAsString(messageAsBytes, (ECharacterSet)eCharacterSet);
                                Logger.Info($"The following response message has been received:{Environment.NewLine}{responseMessageAsString}");

                                resultCode = ResponseMessage.CheckAcknowledgmentCode(responseMessageAsString);
                            }
                            else
                            {
                                resultCode = ESendResult.ResponseContentProblem;
                            }
                        }
                        else
                        {
                            resultCode = ESendResult.ReceiveResponseProblem;
                        }
                    }

                    // Disconnect from remote system.
                    Mllp.Disconnect(tcpClient, networkStream);
                }
            }
            else
            {
                resultCode = ESendResult.SocketProblem;
            }
        }
        catch (Exception ex)
        {
            // Any exception not caught inside the helpers, such as one from GetStream, is reported
            // as SendMessageProblem.
            Logger.Error(ex, $"Problem while creating HL7 MDM message, sending this message or receiving the ACK.");
            resultCode = ESendResult.SendMessageProblem;
        }

        return resultCode;
    }
}
