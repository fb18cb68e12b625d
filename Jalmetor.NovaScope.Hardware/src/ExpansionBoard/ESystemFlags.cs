/*
 * Byte flags that can be combined; None sets no flag.
 */
namespace Jalmetor.NovaScope.Hardware.ExpansionBoard;

[Flags]
public enum ESystemFlags : byte
{
    None = 0x00,
    ClearEvents = 0x01,
    EnableWatchdog = 0x02
}
