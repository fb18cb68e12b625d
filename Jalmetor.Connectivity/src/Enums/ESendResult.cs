/*
 * Outcome codes for sending a measurement: Successful, a failure category, or Unknown.
 */
namespace Jalmetor.Connectivity.Enums;

public enum ESendResult
{
    Successful,
    IncorrectArguments,
    SocketProblem,
    SendMessageProblem,
    ReceiveResponseProblem,
    ResponseContentProblem,
    ApplicationErrorReceived,
    ApplicationRejectedReceived,
    Unknown
}
