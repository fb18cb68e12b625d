/*
 * Drives an arm-cuff device over a serial port and publishes its readings as a pressure waveform
 * stream and a beat-to-beat stream of systolic, diastolic, mean and heart-rate values. Subclasses
 * provide the device protocol: Start, ReadStatus, Abort, ProcessReceivedData and SendNextMessage.
 * A poller calls SendAndReceiveMessages repeatedly, which feeds received bytes to
 * ProcessReceivedData before SendNextMessage runs. Setting Identification is what marks
 * communication Ok, which StartingUp and ArmCuffStateMachine both wait for. Create chooses the
 * concrete driver and port from configuration and attached serial ports.
 */
namespace Jalmetor.NovaScope.Hardware.ArmCuff;

using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.ArmCuff;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Helpers;

/// <summary>
/// Base driver for arm cuff devices.
/// </summary>
[SuppressMessage("Major Code Smell", "S1168:Empty arrays and collections should be returned instead of null", Justification = "Convention by designer of .net interface")]
internal abstract class ArmCuffDriver : HwDeviceFunctionality
{
	/// <summary>
	/// Holds the waveform stream and the beat-to-beat stream. DataStreamsFromHw wraps this list in
	/// a read-only view rather than copying it.
	/// </summary>
	private readonly List<IHwStreamSignals> dataStreamsFromHw = [];

	private bool disposed;
	/// <summary>
	/// Counts StartingUp calls so startup can give up when no identification arrives.
	/// </summary>
	private int startupIteration;
	private bool startupReady;
	/// <summary>
	/// Zero or less means no deadline, so CheckTimeout stays false.
	/// </summary>
	private int timeoutInterval;
	private DateTime timeoutTime;
	private string identification = string.Empty;

	#region Events

	/// <summary>
	/// Starts with an empty handler, so raising it needs no null check.
	/// </summary>
	public event EventHandler<EventArgs<ArmCuffPressure>> MeasurementFinished = delegate { };

	#endregion Events

	#region Construction

	/// <summary>
	/// Initializes a new instance of the <see cref="ArmCuffDriver"/> class.
	/// </summary>
	/// <param name="portName">Name of the com port.</param>
	/// <param name="baudRate">Speed in communication.</param>
	[SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors", Justification = "OK")]
	protected ArmCuffDriver(string portName, int baudRate)
	: base(ESignalSourceIdentifier.ArmCuff, false, false)
	{
		Communicator = new SerialCommunicator(portName, baudRate);
		StartPressure = EArmCuffStartPressure.Automatic;
		CuffPressure = 0;
		// -1 means no leakage value is known. ConnectDevice, DisconnectDevice and StopDevice
		// restore this same reset state.
		AirLeakage = -1;
		CheckAirLeakageState = EProcessState.Inactive;

		HwDataSignals signals = new("Waveform");
		PressureSignal = new HwSignal(ESignalIdentifier.ArmCuffPressure);
		signals.AddSignal(PressureSignal);
		dataStreamsFromHw.Add(signals);

		signals = new("Beat-to-Beat");
		SysSignal = new HwSignal(ESignalIdentifier.SysArmCuff);
		MapSignal = new HwSignal(ESignalIdentifier.MapArmCuff);
		DiaSignal = new HwSignal(ESignalIdentifier.DiaArmCuff);
		HeartRateSignal = new HwSignal(ESignalIdentifier.HrArmCuff);
		signals.AddSignal(SysSignal);
		signals.AddSignal(DiaSignal);
		signals.AddSignal(MapSignal);
		signals.AddSignal(HeartRateSignal);
		dataStreamsFromHw.Add(signals);

		// The same HwSignal instances are also registered with the base list, so samples written
		// to them reach both places.
		ReceivingHwSignals.Add(PressureSignal);
		ReceivingHwSignals.Add(SysSignal);
		ReceivingHwSignals.Add(DiaSignal);
		ReceivingHwSignals.Add(MapSignal);
		ReceivingHwSignals.Add(HeartRateSignal);

		Logger.Info(CultureInfo.InvariantCulture, "{0}: Initialized, using '{1}'.", this.GetType().Name, portName);
	}

	#endregion Construction

	#region Properties

	protected SerialCommunicator Communicator { get; }

	public override ReadOnlyCollection<IHwStreamSignals> DataStreamsFromHw => new(this.dataStreamsFromHw);

	public override ReadOnlyCollection<IHwStreamSignals> DataStreamsToHw => new([]);

	protected string Identification
	{
		get => this.identification;

		// Receiving an identification is the only place here that sets CommunicationStatus to Ok.
		// It also records the text as version information and unblocks StartingUp.
		set
		{
			this.identification = value;
			CommunicationStatus = EHwCommunicationStatus.Ok;
			FactorySettings.Instance.AddVersionInformation("NIBP Arm", Identification);
			Logger.Info(CultureInfo.InvariantCulture, "{0} received device identification: '{1}'.", this.GetType().Name, this.identification);
		}
	}

	/// <summary>
	/// A null last status counts as no error. Any one of the four conditions makes the driver
	/// report an error.
	/// </summary>
	public bool InError => !IsConnected ||
						   Communicator.InError ||
						   CommunicationStatus == EHwCommunicationStatus.Unavailable ||
						   StatusList.LastStatus?.HasError == true;

	public bool IsConnected => Communicator.IsConnected;

	public int CuffPressure { get; protected set; }

	public int AirLeakage { get; protected set; }

	public EProcessState CheckAirLeakageState { get; protected set; }

	public ArmCuffPressure LastMeasurement { get; protected set; }

	public EArmCuffStartPressure StartPressure { get; set; }

	internal bool ResultsReceived { get; set; }

	public override bool IsAvailable
	{
		get
		{
			// Availability comes only from the hardware configuration setting, not from whether
			// the port exists.
			DeviceIdentificationResults identificationResults = SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>("DeviceIdentificationResult");
			return identificationResults.HardwareConfiguration.HasFlag(EHardwareModule.ArmCuff);
		}
	}

	protected HwSignal PressureSignal { get; }

	protected HwSignal SysSignal { get; }

	protected HwSignal MapSignal { get; }

	protected HwSignal DiaSignal { get; }

	protected HwSignal HeartRateSignal { get; }

	#endregion Properties

	#region creation methods

	/// <summary>
	/// Returns null when the port is disabled. An unparsable device type falls back to AdvantageAP,
	/// and a parsed value other than the two handled types throws. The configured port name is kept
	/// unless an FTDI 4232H port whose description ends in " A" is found. The first such port wins.
	/// </summary>
	public static ArmCuffDriver? Create(PortConfig config)
	{
		if (config.IsEnabled)
		{
			if (!Enum.TryParse(config.DeviceType, out EArmCuff device))
			{
				device = EArmCuff.AdvantageAP;
				Logger.Info(CultureInfo.InvariantCulture, "ArmCuffDriver: unknown type specified, assuming Advantage A+");
			}

			Logger.Info(CultureInfo.InvariantCulture, "ArmCuffDriver: Arm cuff port in config is: " + config.PortName);
			Logger.Info(CultureInfo.InvariantCulture, "ArmCuffDriver: Finding arm cuff port by description and type.");
			var comPort = config.PortName;
			foreach (var info in ComPortInfo.GetComPortsInfo())
			{
				if (info.FtdiInfo != null && info.FtdiInfo.DeviceType == "4232H" && info.FtdiInfo.Description.EndsWith(" A", StringComparison.Ordinal))
				{
					Logger.Info(CultureInfo.InvariantCulture, "ArmCuffDriver: Found arm cuff port by description and type: " + info.Name);
					comPort = info.Name;
					break;
				}
			}
			switch (device)
			{
				case EArmCuff.NIBScan:
					return new NibScanDriver(comPort);

				case EArmCuff.AdvantageAP:
					return new AdvantageAPlusDriver(comPort);

				default:
					throw new System.ArgumentException("ArmCuffDriver: unsupported driver requested!");
			}
		}

		Logger.Info(CultureInfo.InvariantCulture, "ArmCuffDriver: ArmCuff disabled.");
		return null;
	}

	#endregion creation methods

	#region Public methods

	/// <summary>
	/// Calls base.ClearError because this class's ClearError reconnects when disconnected. Calling
	/// it here would re-enter ConnectDevice. Init and ReadStatus run only after the port opened
	/// without error.
	/// </summary>
	public void ConnectDevice()
	{
		if (Communicator.IsPortAvailable())
		{
			CommunicationStatus = EHwCommunicationStatus.Connecting;
			base.ClearError();
			CuffPressure = 0;
			AirLeakage = -1;

			Communicator.ResetErrors();
			Communicator.OpenPort();
			if (InError)
			{
				CommunicationStatus = EHwCommunicationStatus.Unavailable;
				return;
			}

			if (IsConnected)
			{
				Init();

				// Read the current status
				ReadStatus();
			}
		}
		else
		{
			CommunicationStatus = EHwCommunicationStatus.Unavailable;
		}
	}

	public void DisconnectDevice()
	{
		CommunicationStatus = EHwCommunicationStatus.Disconnecting;
		Communicator.ClosePort();
		CuffPressure = 0;
		AirLeakage = -1;
		CommunicationStatus = EHwCommunicationStatus.Unavailable;
	}

	/// <summary>
	/// Sets an absolute deadline. For example, SetTimeout(5000) at time T makes CheckTimeout true
	/// after T plus 5 seconds, in the regional settings' clock.
	/// </summary>
	protected void SetTimeout(int timeout)
	{
		this.timeoutInterval = timeout;
		var regionalSettings = SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings");
		this.timeoutTime = regionalSettings.CurrentTimeZoneNow + TimeSpan.FromMilliseconds(this.timeoutInterval);
	}

	public bool CheckTimeout()
	{
		var regionalSettings = SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings");
		// Nothing clears the deadline here. Once it has passed, this stays true until SetTimeout
		// is called again.
		return this.timeoutInterval > 0 && regionalSettings.CurrentTimeZoneNow > this.timeoutTime;
	}

	public void SendAndReceiveMessages()
	{
		// Replies are processed before the next message is sent, so SendNextMessage sees the state
		// they updated.
		Communicator.ReceiveData(ProcessReceivedData);
		SendNextMessage();
	}

	#endregion Public methods

	#region Private methods

	protected void OnMeasurementFinished(ArmCuffPressure result)
	{
		MeasurementFinished(this, new EventArgs<ArmCuffPressure>(result));
	}

	/// <summary>
	/// Disposes the communicator only once and only when disposing.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (!this.disposed)
		{
			if (disposing)
			{
				Communicator.Dispose();
			}
			this.disposed = true;
		}
	}

	#endregion Private methods

	#region Abstract Methods

	public override void StartDevice() { }

	/// <summary>
	/// When disconnected, clearing an error means reconnecting. Otherwise status errors are cleared
	/// and the status is read again, so the device reports its current state.
	/// </summary>
	public override void ClearError()
	{
		if (!IsConnected)
		{
			ConnectDevice();
			return;
		}

		StatusList.ClearError();
		ReadStatus();
	}

	/// <summary>
	/// Does nothing when disconnected. Otherwise it aborts the device, resets readings and re-reads
	/// the status.
	/// </summary>
	public override void StopDevice()
	{
		if (IsConnected)
		{
			Abort();
			CuffPressure = 0;
			AirLeakage = -1;
			StatusList.ClearError();
			ReadStatus();
		}
	}

	public abstract void Start(EArmCuffStartPressure startPressure);

	public abstract void OnlyPressureMeasurement();

	public virtual EHwCommandResponse Init() => EHwCommandResponse.Success;

	public abstract void ReadStatus();

	public abstract void CheckAirLeakage();

	public abstract void CheckCalibration();

	public abstract void SupplySteadyPressure(int pressure, int time);

	public override bool StartingUp()
	{
		if (this.startupReady)
		{
			return true;
		}

		// Calls 1 to 41 pass the check. The 42nd call sets DriverError and returns true, so the
		// caller proceeds without waiting further. Each later call does the same again, since
		// startupReady stays false.
		if (this.startupIteration++ > 40)
		{
			DriverError = true;
			Logger.Error(CultureInfo.InvariantCulture, "ArmCuffDriver StartingUp() failed, continuing without ArmCuff...");
			return true;
		}

		this.startupReady = !string.IsNullOrEmpty(Identification);
		return this.startupReady;
	}

	public override bool ShuttingDown()
	{
		// Disconnects synchronously, so shutdown finishes in one call.
		DisconnectDevice();
		return true;
	}

	public override bool Run() => true;

	protected abstract void Abort();

	protected abstract void ProcessReceivedData(byte[] bytes);

	protected abstract void SendNextMessage();

	#endregion Abstract Methods
}
