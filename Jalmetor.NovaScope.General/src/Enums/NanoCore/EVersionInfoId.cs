namespace Jalmetor.NovaScope.General.Enums.NanoCore;

/// <summary>
/// Version Information
///
/// @Note Keep in sync with NanoCore Mailbox EVersionInfoId
/// </summary>
public enum EVersionInfoId : int
{
	/// <summary>
	/// Application and Bootloader follow Hardware with a gap. A new id must use the firmware
	/// number, not the next free one.
	/// </summary>
	Hardware		= 0,
	Application		= 10,
	Bootloader		= 11,
}
