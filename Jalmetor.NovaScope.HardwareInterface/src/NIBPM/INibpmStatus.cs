/*
 * Describes NIBPM device status on top of IHwStatus, with every member settable so whoever fills
 * it can update the Physiocal, mode, HCU and cuff fields in place.
 */
namespace Jalmetor.NovaScope.HardwareInterface.NIBPM;

using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.Nibpm;

public interface INibpmStatus : IHwStatus
{
	int PhysiocalState { get; set; }

	int PhysiocalQuality { get; set; }

	int PhysiocalInterval { get; set; }

	int BeatsToNextPhysiocal { get; set; }

	int BeatsSincePreviousPhysiocal { get; set; }

	NibpmDeviceMode Mode { get; set; }

	NibpmHcuStatus HcuStatus { get; set; }

	ECuffUsage CuffUsage { get; set; }

	ECuff CurrentCuff { get; set; }

	ECuff RequestedCuff { get; set; }

	/// <summary>
	/// These countdowns are long millisecond values, not beat counts like the Physiocal fields.
	/// </summary>
	long TimeTillCuffSwitchMilliseconds { get; set; }

	long TimeTillCuffRetryMilliseconds { get; set; }
}
