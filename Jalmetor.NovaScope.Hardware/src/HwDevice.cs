using System.Collections.ObjectModel;
using Jalmetor.NovaScope.HardwareInterface;

namespace Jalmetor.NovaScope.Hardware;

/// <summary>
/// A device of the instrument as its users see it: a name, its driver and the driver's streams.
/// </summary>
public class HwDevice : IHwDevice
{
    public HwDevice(string name, IHwDeviceFunctionality deviceFunctionality)
    {
        Name = name;
        IDeviceFunctionality = deviceFunctionality;
    }

    public string Name { get; }

    public IHwDeviceFunctionality IDeviceFunctionality { get; }

    public ReadOnlyCollection<IHwStreamSignals> DataStreamsFromHw => IDeviceFunctionality.DataStreamsFromHw;

    public ReadOnlyCollection<IHwStreamSignals> DataStreamsToHw => IDeviceFunctionality.DataStreamsToHw;
}
