/*
 * Extends IHwSignal with an integer width and a flag for hiding the signal during Physiocal.
 */
namespace Jalmetor.NovaScope.HardwareInterface.Ohmeda;

public interface IOhmedaSignal : IHwSignal
{
	int Width { get; }
	bool HideDuringPhysiocal { get; }
}
