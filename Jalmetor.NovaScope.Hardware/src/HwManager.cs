using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;

namespace Jalmetor.NovaScope.Hardware;

/// <summary>
/// The hardware layer as the model sees it: owns the instrument and passes its events on.
/// </summary>
public class HwManager : IHardware
{
    private readonly Instrument instrument;

    public HwManager()
    {
        instrument = new Instrument();
        instrument.InstrumentSignalEvent += (sender, e) => HardwareSignalEvent?.Invoke(sender, e);
    }

    public event EventHandler<EventArgs<InstrumentEvent>>? HardwareSignalEvent;

    public IInstrument Instrument => instrument;

    public ECommunicateState CommunicateState => instrument.CommunicateState;

    public void Connect() => instrument.Connect();

    public void Disconnect() => instrument.Disconnect();

    public void DoPowerDown() => instrument.DoPowerDown();
}
