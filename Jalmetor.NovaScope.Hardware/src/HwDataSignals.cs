using System.Collections.ObjectModel;
using Jalmetor.NovaScope.HardwareInterface;

namespace Jalmetor.NovaScope.Hardware;

/// <summary>
/// A named stream of the signals a driver delivers or takes.
/// </summary>
public class HwDataSignals : IHwStreamSignals
{
    private readonly List<IHwSignal> signals = [];

    public HwDataSignals(string name) => Name = name;

    public string Name { get; }

    public ReadOnlyCollection<IHwSignal> Signals => new(signals);

    public void AddSignal(IHwSignal signal) => signals.Add(signal);
}
