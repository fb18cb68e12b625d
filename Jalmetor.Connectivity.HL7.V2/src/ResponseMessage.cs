/*
 * Handles HL7 2.5.1 acknowledgments in both directions and keeps no state. CheckAcknowledgmentCode
 * parses the ACK returned after a send and maps its MSA acknowledgment code to an ESendResult.
 * Send parses a received request only to get its MSH segment. SendResponseAck then builds an ACK
 * addressed back to the request's sender and chooses AA, AR or AE from the flags set by
 * ReceivedMessages.HandleReceivedMessage. It encodes the ACK with the same PipeParser and writes
 * it as ASCII through Mllp.SendMessage.
 */
using Jalmetor.NovaScope.Logging;
using NHapi.Base.Model;
using NHapi.Base.Parser;
using NHapi.Model.V251.Segment;
using System.Net.Sockets;
using NHapi.Model.V251.Message;
using Jalmetor.Connectivity.Enums;

namespace Jalmetor.Connectivity.HL7.V2;

internal static class ResponseMessage
{
    /// <summary>
    /// Anything that is not a parsable 2.5.1 ACK, including a parser exception, gives
    /// ResponseContentProblem.
    /// </summary>
    internal static ESendResult CheckAcknowledgmentCode(string responseMessageAsString)
    {
        ESendResult resultCode;

        try
        {
            if ((new PipeParser()).Parse(responseMessageAsString, "2.5.1") is ACK ackMessage)
            {
                // The code is compared in upper case, so "aa" counts as AA. A missing MSA value
                // becomes an empty string and is logged.
                var acknowledgmentCode = ackMessage.MSA?.AcknowledgmentCode?.Value?.ToUpperInvariant() ?? string.Empty;

                switch (acknowledgmentCode)
                {
                    case "AA":
                        resultCode = ESendResult.Successful;
                        break;
                    case "AE":
                        resultCode = ESendResult.ApplicationErrorReceived;
                        break;
                    case "AR":
                        resultCode = ESendResult.ApplicationRejectedReceived;
                        break;
                    case "":
                        Logger.Error($"Received HL7 response message does not contain acknowledgement code.");
                        resultCode = ESendResult.ResponseContentProblem;
                        break;
                    // Any other code, for example CA, is treated as a content problem without a
                    // log entry.
                    default:
                        resultCode = ESendResult.ResponseContentProblem;
                        break;
                }
            }
            else
            {
                Logger.Error($"Received HL7 response message cannot be converted to 2.5.1 ACK message.");
                resultCode = ESendResult.ResponseContentProblem;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Received HL7 response message cannot be converted to 2.5.1 ACK message.");
            resultCode = ESendResult.ResponseContentProblem;
        }

        return resultCode;
    }
    /// <summary>
    /// When parsing fails, the error is logged and the ACK is still sent with a null MSH, so every
    /// field copied from the request stays empty.
    /// </summary>
    internal static bool Send(NetworkStream networkStream, string requestMessageAsString, bool isRequestMessageHandled, bool isRequestMessageCorrect, string requestMessageProblemDescription)
    {
        var pipeParser = new PipeParser();
        MSH nHapiRequestMessageMshSegment = null;
        try
        {
            if (pipeParser.Parse(requestMessageAsString, "2.5.1").GetStructure(name: "MSH") is MSH castedMshSegment)
            {
                nHapiRequestMessageMshSegment = castedMshSegment;
            }
        }
        catch(Exception ex)
        {
            Logger.Error(ex, "Error during sending of file"); 
        }

        return SendResponseAck(networkStream, isRequestMessageHandled, isRequestMessageCorrect, requestMessageProblemDescription, nHapiRequestMessageMshSegment, pipeParser);
    }

    /// <summary>
    /// Handled and correct gives AA, handled but not correct gives AR with the problem text, and
    /// not handled gives AE naming the request's message code, such as "Message type ADT not
    /// supported.". Returns false if building, encoding or writing fails.
    /// </summary>
    private static bool SendResponseAck(NetworkStream networkStream, bool isRequestMessageHandled, bool isRequestMessageCorrect, string requestMessageProblemDescription, MSH nHapiRequestMessageMshSegment, ParserBase pipeParser)
    {
        var isResponseMessageSuccessfullySent = false;

        // Try to send ACK
        try
        {
            // Create response message (ACK will be sent)
            var ackMessage                                      = new ACK();
            MSH mshResponseMessageSegment                       = ackMessage.MSH;
            mshResponseMessageSegment.FieldSeparator.Value      = "|";
            mshResponseMessageSegment.EncodingCharacters.Value  = "^~\\&";
            // Sender and receiver are swapped, so the ACK names the request's receiver as its
            // sender and goes back to the request's sender.
            mshResponseMessageSegment.SendingApplication.NamespaceID.Value  = nHapiRequestMessageMshSegment?.ReceivingApplication?.NamespaceID?.Value;
            mshResponseMessageSegment.SendingFacility.NamespaceID.Value     = nHapiRequestMessageMshSegment?.ReceivingFacility?.NamespaceID?.Value;
            mshResponseMessageSegment.ReceivingApplication.NamespaceID.Value = nHapiRequestMessageMshSegment?.SendingApplication?.NamespaceID?.Value;
            mshResponseMessageSegment.ReceivingFacility.NamespaceID.Value    = nHapiRequestMessageMshSegment?.SendingFacility?.NamespaceID?.Value;
            mshResponseMessageSegment.DateTimeOfMessage.Time.SetLongDate(DateTime.Now);
            mshResponseMessageSegment.MessageType.MessageCode.Value          = "ACK";
            // The trigger event is copied so that the ACK answers the same event as the request.
            mshResponseMessageSegment.MessageType.TriggerEvent.Value = nHapiRequestMessageMshSegment?.MessageType?.TriggerEvent?.Value;
            mshResponseMessageSegment.MessageType.MessageStructure.Value = "ACK";
            // Keeps the first 20 of the 36 characters of the default GUID text, so the ID has 20
            // characters, three of them hyphens.
            mshResponseMessageSegment.MessageControlID.Value             = Guid.NewGuid().ToString()[..20];
            mshResponseMessageSegment.ProcessingID.ProcessingID.Value    = nHapiRequestMessageMshSegment?.ProcessingID?.ProcessingID?.Value;
            mshResponseMessageSegment.VersionID.VersionID.Value = "2.5.1";
            // Declares ASCII, which matches the ECharacterSet.Ascii used to write the ACK below.
            mshResponseMessageSegment.GetCharacterSet(0).Value = "ASCII";
            MSA msa = ackMessage.MSA;
            if (isRequestMessageHandled)
            {
                msa.AcknowledgmentCode.Value = isRequestMessageCorrect ? "AA" : "AR";
                msa.TextMessage.Value = requestMessageProblemDescription;
            }
            else
            {
                msa.AcknowledgmentCode.Value = "AE";
                msa.TextMessage.Value = @"Message type " + nHapiRequestMessageMshSegment?.MessageType?.MessageCode?.Value + @" not supported.";
            }
            // MSA-2 repeats the request's control ID so the requester can match this ACK to its
            // message.
            msa.MessageControlID.Value = nHapiRequestMessageMshSegment?.MessageControlID?.Value;
            
            string responseMessageAsString = pipeParser.Encode(ackMessage);

            isResponseMessageSuccessfullySent = Mllp.SendMessage(networkStream, responseMessageAsString, ECharacterSet.Ascii);
        }
        catch(Exception ex)
        {
            Logger.Error(ex, "ResponseMessage: Error during sending of ACK message");
        }

        return isResponseMessageSuccessfullySent;
    }
}
