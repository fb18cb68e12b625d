using System.Collections.ObjectModel;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Hardware.AnalogIO;
using Jalmetor.NovaScope.Hardware.ArmCuff;
using Jalmetor.NovaScope.Hardware.Ecg;
using Jalmetor.NovaScope.Hardware.ExpansionBoard;
using Jalmetor.NovaScope.Hardware.NIBPM;
using Jalmetor.NovaScope.Hardware.Ohmeda;
using Jalmetor.NovaScope.Hardware.SpO2;
using Jalmetor.NovaScope.Hardware.Stubs;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.AnalogIO;
using Jalmetor.NovaScope.HardwareInterface.ArmCuff;
using Jalmetor.NovaScope.HardwareInterface.Ecg;
using Jalmetor.NovaScope.HardwareInterface.ExpansionBoard;
using Jalmetor.NovaScope.HardwareInterface.NIBPM;
using Jalmetor.NovaScope.HardwareInterface.Ohmeda;
using Jalmetor.NovaScope.HardwareInterface.SpO2;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Hardware;

/// <summary>
/// Instrument with no devices attached: it always reports disconnected, lists no devices and its
/// commands do nothing.
/// </summary>
public sealed class Instrument : IInstrument
{
    public Instrument()
    {
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    #region IInstrument Members

    public event EventHandler<Jalmetor.NovaScope.General.EventArgs<InstrumentEvent>>? InstrumentSignalEvent;

    public ECommunicateState CommunicateState => ECommunicateState.Disconnected;

    public ReadOnlyCollection<IHwDevice> Devices => new([]);

    /// <summary>
    /// These device properties are never assigned here and stay null despite their non-null types.
    /// </summary>
    public IExpansionBoard ExpansionBoard { get; }

    public INibpm Nibpm { get; }

    public IAnalogIo AnaIo { get; }

    public IEcg Ecg { get; }

    public ISpO2 SpO2 { get; }

    public IOhmeda Ohmeda { get; }

    public IArmCuff ArmCuff { get; }

    public void Disconnect()
    {
    }

    public void DoPowerDown()
    {
    }

    public void Connect()
    {
    }

    public void InitializeAllDevices()
    {
    }

    public void StartAllDevices()
    {
    }

    public void StopAllDevices()
    {
    }

    public void Reset()
    {
    }

    #endregion

    /// <summary>
    /// Passes a device signal event on as the instrument event, keeping the original sender.
    /// </summary>
    private void NIBPM_HWDeviceSignalEvent(object sender,
        Jalmetor.NovaScope.General.EventArgs<InstrumentEvent> e)
    {
        InstrumentSignalEvent?.Invoke(sender, e);
    }

    #region Ext Board

    public void UpdateNibpmType(ENibpmHwType nibpmType)
    {
    }

    #endregion
}
