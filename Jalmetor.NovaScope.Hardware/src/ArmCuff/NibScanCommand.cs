namespace Jalmetor.NovaScope.Hardware.ArmCuff;

/// <summary>
/// Command codes for the <see cref="NibScanDriver"/> arm cuff device.
/// </summary>
internal abstract class NibScanCommand
{
	/// <summary>
	/// Values are protocol command codes and must match what the device expects.
	/// </summary>
	public const int StartMeasuring = 1;
	public const int SelectManualMode = 3;
	public const int SelectManoMeterMode = 14;
	public const int StartReboot = 16;
	public const int StartLeakageTest = 17;
	public const int ReadStatus = 18;
	public const int RequestInitialMessage = 28;
}
