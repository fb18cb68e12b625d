namespace Jalmetor.NovaScope.Hardware.ExpansionBoard;

/// <summary>
/// Command bytes of the parameter (resend) channel.
/// </summary>
internal static class ParIdNos
{
    public const byte ResendMessages = (byte)EHwCommand.SendMessageResendRequest;
}
