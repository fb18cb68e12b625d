/*
 * Builds the instrument's drivers from the port configuration and hands their control to a
 * communication state machine. The constructor creates each driver and keeps it in a property. It
 * then wraps the drivers as named HwDevice entries and subscribes to each entry's signal event.
 * Last, it builds the state machine, which receives the device list. After that, the connect,
 * initialize, start, stop, disconnect and power-down calls and the Devices list all pass through
 * the state machine. Device signal events come back out as InstrumentSignalEvent.
 */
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
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Hardware;

/// <summary>
/// The instrument: creates the drivers from the port configuration, wraps them as devices and runs
/// them through the communication state machine.
/// </summary>
public sealed class Instrument : IInstrument, IDisposable
{
    /// <summary>
    /// Created last in the constructor, after every device is wired up; Dispose disposes it.
    /// </summary>
    private readonly CommunicationStateMachine communicationStateMachine;

    public Instrument()
    {
        PortConfigurationSettings portConfiguration =
            SettingsManager.Instance.GetSettingOnly<PortConfigurationSettings>("PortConfigurationSettings");

        // Without an enabled expansion board port the drivers run as stubs on the CommunicatorStub.
        bool useStub = !portConfiguration.ExpansionBoardPortConfig.IsEnabled;

        // Five drivers take the stub flag, while the Ohmeda driver and the arm cuff state machine
        // take their own port configuration instead.
        ExpansionBoardDriver expansionBoard = new(useStub);
        NibpmStub nibpm = new(useStub);
        EcgDriver ecg = new(useStub, SettingsManager.Instance.GetSetting<EcgMelrotorSettings>("EcgMelrotorSettings"));
        SpO2Driver spO2 = new(useStub);
        AnalogIoDriver anaIo = new(useStub);
        OhmedaDriver ohmeda = new(portConfiguration.OhmedaPortConfig);
        ArmCuffStateMachine armCuff = new(portConfiguration.ArmCuffPortConfig);

        // The properties hold the same driver objects that are wrapped into the device list below,
        // seen through their interfaces.
        ExpansionBoard = expansionBoard;
        Nibpm = nibpm;
        Ecg = ecg;
        SpO2 = spO2;
        AnaIo = anaIo;
        Ohmeda = ohmeda;
        ArmCuff = armCuff;

        // The arm cuff is left out here because its driver may be absent; it is appended below
        // only when present.
        Collection<IHwDevice> devices =
        [
            new HwDevice("ExpansionBoard", expansionBoard),
            new HwDevice("NIBPM", nibpm),
            new HwDevice("ECG", ecg),
            new HwDevice("SpO2", spO2),
            new HwDevice("AnalogIO", anaIo),
            new HwDevice("Ohmeda", ohmeda)
        ];

        // A disabled arm cuff has no driver, and so no device.
        if (armCuff.HwDeviceFunctionality != null)
        {
            devices.Add(new HwDevice("ArmCuff", armCuff.HwDeviceFunctionality));
        }

        // Subscribing before the state machine is built means any signal raised while it is
        // constructed already reaches InstrumentSignalEvent.
        foreach (IHwDevice device in devices)
        {
            device.IDeviceFunctionality.HwDeviceSignalEvent += Device_HwDeviceSignalEvent;
        }

        // Besides the devices, the state machine gets the arm cuff state machine itself and this
        // instrument.
        communicationStateMachine = new CommunicationStateMachine(portConfiguration.ExpansionBoardPortConfig, devices, armCuff, this);
    }

    public void Dispose()
    {
        communicationStateMachine.Dispose();
        GC.SuppressFinalize(this);
    }

    #region IInstrument Members

    public event EventHandler<Jalmetor.NovaScope.General.EventArgs<InstrumentEvent>>? InstrumentSignalEvent;

    public ECommunicateState CommunicateState => communicationStateMachine.CommunicateState;

    /// <summary>
    /// Comes from the state machine, not from the local collection built in the constructor.
    /// </summary>
    public ReadOnlyCollection<IHwDevice> Devices => communicationStateMachine.Devices;

    public IExpansionBoard ExpansionBoard { get; }

    public INibpm Nibpm { get; }

    public IAnalogIo AnaIo { get; }

    public IEcg Ecg { get; }

    public ISpO2 SpO2 { get; }

    public IOhmeda Ohmeda { get; }

    public IArmCuff ArmCuff { get; }

    public void Disconnect() => communicationStateMachine.Disconnect();

    public void DoPowerDown() => communicationStateMachine.DoPowerDown();

    public void Connect() => communicationStateMachine.Connect();

    public void InitializeAllDevices() => communicationStateMachine.InitializeAllDevices();

    public void StartAllDevices() => communicationStateMachine.StartAllDevices();

    public void StopAllDevices() => communicationStateMachine.StopAllDevices();

    public void Reset()
    {
    }

    #endregion

    /// <summary>
    /// Passes a device signal event on as the instrument event, keeping the original sender.
    /// </summary>
    private void Device_HwDeviceSignalEvent(object sender,
        Jalmetor.NovaScope.General.EventArgs<InstrumentEvent> e)
    {
        // With no subscriber the null-conditional call drops the event; the sender passed on is
        // the original device sender, not this instrument.
        InstrumentSignalEvent?.Invoke(sender, e);
    }

    #region Ext Board

    public void UpdateNibpmType(ENibpmHwType nibpmType)
    {
    }

    #endregion
}
