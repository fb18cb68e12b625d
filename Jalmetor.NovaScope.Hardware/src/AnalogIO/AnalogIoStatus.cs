/*
 * Holds one status entry for the analog I/O module, built either from the driver's values or from
 * bytes. DeepCopy builds a new entry from the same field values.
 */
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;

namespace Jalmetor.NovaScope.Hardware.AnalogIO;

public sealed class AnalogIoStatus : HwStatus
{
    /// <summary>
    /// The size is measured once by loading a 100-byte buffer and reading ObjectSize.
    /// </summary>
    internal static readonly int Size = new AnalogIoStatus(new byte[100]).ObjectSize;

    public AnalogIoStatus(IHwDeviceFunctionality origin, double absoluteTime, bool busy, int currentWarningId,
        int lastErrorId, EHwCommunicationStatus state) :
        base(origin, absoluteTime, busy, currentWarningId, lastErrorId, state)
    {
    }

    public AnalogIoStatus(byte[] inputSubset)
    {
        LoadBytes(inputSubset);
    }

    ~AnalogIoStatus()
    {
        Dispose();
    }

    public override IHwStatus DeepCopy()
        => new AnalogIoStatus(Origin, AbsoluteTime, IsBusy, CurrentWarningId, LastErrorId, CommunicationStatus);
}
