/*
 * Reasons a mailbox message is refused, each fitting in one byte, visible only inside this
 * assembly.
 */
namespace Jalmetor.NovaScope.General.Enums.NanoCore;

/// <summary>
/// Mailbox Ack/Nack error try.
/// </summary>
internal enum ENackError : byte
{
    MessageNotAllowed = 7,
    ParamValueOutOfRange = 8,
    IncorrectMessageDataLength = 0xFC,
    NotImplemented = 0xFD,
    NotSupportedMessageID = 0xFE,
    UnknownMessageID = 0xFF,
}
