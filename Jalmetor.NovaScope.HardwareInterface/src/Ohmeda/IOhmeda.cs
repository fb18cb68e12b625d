/*
 * Declares a disposable Ohmeda output device that holds a collection of signals added by
 * identifier and is told when Physiocal is active.
 */
namespace Jalmetor.NovaScope.HardwareInterface.Ohmeda;

using System;
using System.Collections.Generic;
using Jalmetor.NovaScope.General.Enums;

public interface IOhmeda : IHwDeviceFunctionality, IDisposable
{
	ICollection<IOhmedaSignal> OhmedaOutputs { get; }

	void PhysiocalActive(double time, bool isActive);

	void ClearOhmedaOutputs();

	IHwSignal AddOhmedaSignal(ESignalIdentifier signalIdentifier);

	void PrintHeader();

	string TestLoopBack();
}
