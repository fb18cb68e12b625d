/*
 * Runs a polled state machine over an ArmCuffDriver through Disconnected, Connecting, Idle,
 * Measuring and Disconnecting. Each DoStateMachine call runs one step and makes at most one
 * transition. Connect and RequestArmMeasurement only set flags for later steps to act on. Leakage,
 * calibration and steady-pressure requests go straight to the driver when it is connected. With no
 * driver (port disabled), properties return defaults and the state never leaves Disconnected
 * because IsAvailable is false. The driver's MeasurementFinished is re-raised with this object as
 * sender.
 */
namespace Jalmetor.NovaScope.Hardware.ArmCuff;

using System.Diagnostics;
using System.Globalization;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.ArmCuff;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Helpers;

internal class ArmCuffStateMachine : IArmCuff
{
	private readonly ArmCuffDriver? driver;
	/// <summary>
	/// Restarted at the end of any step where cuff pressure exceeds 20. TimeSinceLastMeasurement
	/// therefore measures time since the cuff was last pressurised.
	/// </summary>
	private readonly Stopwatch lastMeasurementEnd = new Stopwatch();

	private bool armMeasurementRequest;
	private bool connectRequest;

	private int connectRetries;
	private bool disposed;
	/// <summary>
	/// Steps left until the next periodic ReadStatus. The count decreases only on steps where the
	/// driver is connected.
	/// </summary>
	private int reqStatusInterval = 20;
	/// <summary>
	/// Steps to wait in Disconnected before reconnecting. It starts at 0, so a connect can happen
	/// on the first step.
	/// </summary>
	private int sleep;
	private EArmCuffState state;
	/// <summary>
	/// Reset at the start of each step. The first satisfied DoConditionalChangeState wins, so call
	/// order sets priority.
	/// </summary>
	private bool stateChanged;

	public event EventHandler<EventArgs<ArmCuffPressure>> MeasurementFinished = delegate { };

	#region Construction
	public ArmCuffStateMachine(PortConfig config)
	{
		this.driver = ArmCuffDriver.Create(config);
		if (this.driver != null)
		{
			this.driver.MeasurementFinished += OnMeasurementFinished;
		}

		this.lastMeasurementEnd.Restart();
	}
	#endregion Construction

	#region Properties

	public HwDeviceFunctionality HwDeviceFunctionality => this.driver;

	/// <summary>
	/// Without a driver, each call returns a new empty list.
	/// </summary>
	public IHwStatusList StatusList => this.driver == null ? new HwStatusList() : this.driver.StatusList;

	public bool IsAvailable => this.driver != null && this.driver.IsAvailable;

	public bool InError => this.driver != null && this.driver.InError;

	public bool IsConnected => this.driver != null && this.driver.IsConnected;

	public ArmCuffPressure? LastMeasurement => this.driver?.LastMeasurement;

	public int AirLeakage => this.driver == null ? -1 : this.driver.AirLeakage;

	public EProcessState CheckAirLeakageState => this.driver == null ? EProcessState.Inactive : this.driver.CheckAirLeakageState;

	/// <summary>
	/// Reports -1 without a driver, while the driver itself resets pressure to 0.
	/// </summary>
	public int CuffPressure => this.driver == null ? -1 : this.driver.CuffPressure;

	public TimeSpan TimeSinceLastMeasurement => this.lastMeasurementEnd.Elapsed;

	/// <summary>
	/// True from the request until Idle clears it, throughout Measuring, and while cuff pressure is
	/// still above 15, for example during deflation.
	/// </summary>
	public bool IsMeasuring => this.armMeasurementRequest || this.state == EArmCuffState.Measuring || (this.driver != null && this.driver.CuffPressure > 15);

	#endregion Properties

	#region IArmCuff

	/// <summary>
	/// Clearing a driver error may reconnect first. The request only sets a flag, and Idle starts
	/// the measurement once cuff pressure is 15 or less.
	/// </summary>
	public void RequestArmMeasurement(EArmCuffStartPressure startPressure)
	{
		if (this.driver != null)
		{
			// removes error in driver.
			if (this.driver.InError)
			{
				this.driver.ClearError();
			}
		}

		if (IsConnected)
		{
			Logger.Info(CultureInfo.InvariantCulture, "ArmCuffStateMachine: requesting new arm-measurement (" + startPressure + ").");
			if (this.driver == null)
			{
				Logger.Error("ArmCuffStateMachine.RequestArmMeasurement: driver was null");
				return;
			}

			this.driver.StartPressure = startPressure;
			this.armMeasurementRequest = true;
		}
		else
		{
			Logger.Error(CultureInfo.InvariantCulture, "ArmCuffStateMachine: not connected! cannot start new arm-measurement!");
		}
	}

	public void RequestOnlyPressureMeasurement()
	{
		if (IsConnected)
		{
			Logger.Info(CultureInfo.InvariantCulture, "ArmCuffStateMachine: RequestExternalPressureMeasurement()");
			if (this.driver == null)
			{
				Logger.Error("ArmCuffStateMachine.RequestOnlyPressureMeasurement: driver was null");
				return;
			}

			this.driver.OnlyPressureMeasurement();
		}
	}

	/// <summary>
	/// Acted on by the Disconnected step once sleep has run out and the module is available.
	/// </summary>
	public void Connect()
	{
		this.connectRequest = true;
	}

	public void Disconnect()
	{
		// With connectRequest false, Connecting, Idle and Measuring move to Disconnecting on their
		// next step.
		this.armMeasurementRequest = false;
		this.connectRequest = false;
	}

	public void Abort()
	{
		this.armMeasurementRequest = false;
		// Stops the device immediately rather than waiting for a state-machine step.
		this.driver?.StopDevice();
	}

	public void CheckAirLeakage()
	{
		if (IsConnected)
		{
			Logger.Info(CultureInfo.InvariantCulture, "ArmCuffStateMachine: CheckAirLeakage()");
			if (this.driver == null)
			{
				Logger.Error("ArmCuffStateMachine.CheckAirLeakage: driver was null");
				return;
			}

			this.driver.CheckAirLeakage();
		}
	}

	public void CheckCalibration()
	{
		if (IsConnected)
		{
			Logger.Info(CultureInfo.InvariantCulture, "ArmCuffStateMachine: CheckCalibration()");
			if (this.driver == null)
			{
				Logger.Error("ArmCuffStateMachine.CheckCalibration: driver was null");
				return;
			}

			this.driver.CheckCalibration();
		}
	}

	public void SupplySteadyPressure(int pressure, int time)
	{
		if (IsConnected)
		{
			Logger.Info(CultureInfo.InvariantCulture, "ArmCuffStateMachine: SupplySteadyPressure({0}mmHg, {1}sec)", pressure, time);
			if (this.driver == null)
			{
				Logger.Error("ArmCuffStateMachine.SupplySteadyPressure: driver was null");
				return;
			}

			this.driver.SupplySteadyPressure(pressure, time);
		}
	}
	#endregion IArmCuff

	#region IDisposable

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	#endregion

	#region IManagedDevice

	public void StopDevice() => Abort();

	#endregion IManagedDevice

	#region Private / internal methods

	private void OnMeasurementFinished(object? sender, EventArgs<ArmCuffPressure> e)
	{
		MeasurementFinished(this, e);
	}

	/// <summary>
	/// Must be called periodically. The sleep and status intervals count calls, so their real
	/// durations depend on the call rate.
	/// </summary>
	public void DoStateMachine()
	{
		DoIntStateMachine();
	}

	private void Dispose(bool disposing)
	{
		if (!this.disposed)
		{
			if (disposing && this.driver != null)
			{
				// Unsubscribes before disposing so the disposed driver keeps no reference to this
				// object.
				this.driver.MeasurementFinished -= OnMeasurementFinished;
				this.driver.Dispose();
			}

			this.disposed = true;
		}
	}

	private void DoConditionalChangeState(bool condition, EArmCuffState newState)
	{
		if (condition && !this.stateChanged)
		{
			DoChangeState(newState);
		}
	}

	/// <summary>
	/// Runs the entry action for newState, then records it. When the driver is null, the early
	/// returns leave state and stateChanged unchanged.
	/// </summary>
	private void DoChangeState(EArmCuffState newState)
	{
		Logger.Info(CultureInfo.InvariantCulture, "ArmCuffStateMachine: Entering new state: {0}", newState);

		switch (newState)
		{
			case EArmCuffState.Disconnected:
				// Ten steps must pass before Disconnected may try Connecting again.
				this.sleep = 10;
				// After more than 11 entries into Disconnected, connect requests are dropped. The
				// counter is reset on entering Idle, so the limit covers attempts since the last connect.
				if (this.connectRetries++ > 10)
				{
					Logger.Info(CultureInfo.InvariantCulture, "ArmCuffStateMachine: unable to connect");
					this.connectRequest = false;
				}

				break;

			case EArmCuffState.Connecting:
				if (this.driver == null)
				{
					Logger.Error("ArmCuffStateMachine.DoChangeState: {state} driver was null", newState);
					return;
				}

				// Opens the port synchronously. The Connecting step then reads the outcome from
				// CommunicationStatus.
				this.driver.ConnectDevice();
				break;

			case EArmCuffState.Idle:
				// Entering Idle also drops a measurement request made while still Connecting.
				this.armMeasurementRequest = false;
				this.connectRetries = 0;
				break;

			case EArmCuffState.Measuring:
				if (this.driver == null)
				{
					Logger.Error("ArmCuffStateMachine.DoChangeState: {state} driver was null", newState);
					return;
				}

				// Reset before Start so a true value left from the previous measurement cannot end
				// this one at once.
				this.driver.ResultsReceived = false;
				this.driver.Start(this.driver.StartPressure);
				break;

			case EArmCuffState.Disconnecting:
				if (this.driver == null)
				{
					Logger.Error("ArmCuffStateMachine.DoChangeState: {state} driver was null", newState);
					return;
				}

				this.driver.DisconnectDevice();
				break;

			default:
				throw new ArgumentException("ArmCuffStateMachine: invalid new state");
		}

		this.stateChanged = true;
		this.state = newState;
	}

	private void DoIntStateMachine()
	{
		this.stateChanged = false;

		switch (this.state)
		{
			case EArmCuffState.Disconnected:
				// Entry sets sleep to 10, so the 10th step afterwards is the first that can
				// connect. The decrement runs every step, so sleep keeps going negative while
				// waiting for a connect request.
				DoConditionalChangeState(--this.sleep <= 0 && IsAvailable && this.connectRequest, EArmCuffState.Connecting);
				break;

			case EArmCuffState.Connecting:
				if (this.driver == null)
				{
					Logger.Error("ArmCuffStateMachine.DoIntStateMachine: {state} driver was null", this.state);
					return;
				}

				// A disconnect request takes priority over every other transition in this state.
				DoConditionalChangeState(!this.connectRequest, EArmCuffState.Disconnecting);
				DoRequestStatus();
				DoReceiveMessages();
				// Ok comes from the driver receiving its identification; Disconnected sends the
				// cycle back to Disconnected so it retries.
				DoConditionalChangeState(this.driver.CommunicationStatus == EHwCommunicationStatus.Ok, EArmCuffState.Idle);
				DoConditionalChangeState(this.driver.CommunicationStatus == EHwCommunicationStatus.Disconnected, EArmCuffState.Disconnected);
				// The deadline used here is whatever the subclass last passed to SetTimeout.
				DoConditionalChangeState(InError || this.driver.CheckTimeout(), EArmCuffState.Disconnecting);
				break;

			case EArmCuffState.Idle:
				if (this.driver == null)
				{
					Logger.Error("ArmCuffStateMachine.DoIntStateMachine: {state} driver was null", this.state);
					return;
				}

				DoConditionalChangeState(!this.connectRequest, EArmCuffState.Disconnecting);
				DoRequestStatus();
				DoReceiveMessages();
				DoConditionalChangeState(!IsConnected || this.driver.CheckTimeout(), EArmCuffState.Disconnecting);
				// Idle keeps polling status, so CuffPressure is fresh when deciding whether the
				// cuff is deflated enough to start.
				DoConditionalChangeState(this.armMeasurementRequest && this.driver.CuffPressure <= 15, EArmCuffState.Measuring);
				break;

			case EArmCuffState.Measuring:
				if (this.driver == null)
				{
					Logger.Error("ArmCuffStateMachine.DoIntStateMachine: {state} driver was null", this.state);
					return;
				}

				DoConditionalChangeState(!this.connectRequest, EArmCuffState.Disconnecting);
				// No periodic ReadStatus runs while measuring. Only queued messages are exchanged.
				DoReceiveMessages();
				DoConditionalChangeState(!IsConnected || this.driver.CheckTimeout(), EArmCuffState.Disconnecting);
				// Results and errors both return to Idle, which clears the request, so a failed
				// measurement is not retried.
				DoConditionalChangeState(this.driver.ResultsReceived, EArmCuffState.Idle);
				DoConditionalChangeState(this.driver.InError, EArmCuffState.Idle);
				break;

			case EArmCuffState.Disconnecting:
				// DisconnectDevice already closed the port on entry, so this normally passes on
				// the next step.
				DoConditionalChangeState(!IsConnected, EArmCuffState.Disconnected);
				break;

			default:
				throw new ArgumentException("invalid state");
		}

		// Without a driver CuffPressure is -1, so the stopwatch only keeps running.
		if (CuffPressure > 20)
		{
			this.lastMeasurementEnd.Restart();
		}
	}

	private void DoRequestStatus()
	{
		// For example, with the interval at 20, ReadStatus runs on the 20th connected call and the
		// count resets to 20.
		if (IsConnected && --this.reqStatusInterval <= 0)
		{
			if (this.driver == null)
			{
				Logger.Error("ArmCuffStateMachine.DoRequestStatus: driver was null");
				return;
			}

			this.driver.ReadStatus();
			this.reqStatusInterval = 20;
		}
	}

	private void DoReceiveMessages()
	{
		if (this.driver == null)
		{
			Logger.Error("ArmCuffStateMachine.DoReceiveMessages: driver was null");
			return;
		}

		this.driver.SendAndReceiveMessages();
	}

	#endregion Private / internal methods
}
