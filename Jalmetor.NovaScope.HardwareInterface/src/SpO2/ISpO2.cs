/*
 * Declares a disposable SpO2 device whose mode is set by integer, and a read-only status giving
 * integer sensor, pulse and alarm codes plus boolean flags.
 */
namespace Jalmetor.NovaScope.HardwareInterface.SpO2;

using System;

public interface ISpO2 : IHwDeviceFunctionality, IDisposable
{
	void SetMode(int mode);
}

public interface ISpO2Status : IHwStatus
{
	public int SensorState { get; }

	public int PulseSearch { get; }

	public int Interference { get; }

	public int CLock { get; }

	public bool ResetBit { get; }

	public bool PulseTimeout { get; }

	public bool PulseFound { get; }

	public int Alarm { get; }
}
