/*
 * Abstract SpO2 base that passes the SpO2 source identifier and the stub flag to
 * HwDeviceFunctionality; SetMode and Dispose(bool) do nothing, and the finalizer calls Dispose.
 */
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.SpO2;

namespace Jalmetor.NovaScope.Hardware.SpO2;

internal abstract class SpO2 : HwDeviceFunctionality, ISpO2
{
    public SpO2(bool useStub) : base(ESignalSourceIdentifier.SpO2, useStub, false) { }

    public void SetMode(int mode)
    {
    }

    ~SpO2()
    {
        this.Dispose();
    }

    protected override void Dispose(bool disposing)
    {
    }
}
