/*
 * Streams selected physiological signals as ASCII text rows over a serial port at 9600 baud, 8
 * data bits, no parity and one stop bit. The constructor picks the port, StartDevice opens it and
 * starts a background thread, and each Run call pulls new samples into every OhmedaSignal, aligns
 * them to the first two SysFinAP sample times, and builds at most one data row plus an optional
 * vertical header. Run hands the bytes to the thread through bytesToSend under a lock and an
 * AutoResetEvent, and the thread writes them to the port. PhysiocalActive records a time-ordered
 * on/off history that Run uses to mask signals flagged to hide while that state is active.
 */
namespace Jalmetor.NovaScope.Hardware.Ohmeda
{
   using System;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.Globalization;
   using System.IO.Ports;
   using System.Linq;
   using System.Text;
   using System.Threading;
   using Logging;
   using NovaScope.General;
   using NovaScope.General.Enums;
   using NovaScope.HardwareInterface;
   using NovaScope.HardwareInterface.Ohmeda;
   using NovaScope.Settings;
   using NovaScope.Settings.Helpers;

   /// <summary>
   /// Hardware driver for Ohmeda interface
   /// </summary>
   public class OhmedaDriver : HwDeviceFunctionality, IOhmeda
   {
      /// <summary>
      /// Serial settings used by the constructor when it creates the port.
      /// </summary>
      private const int OhmedaBaudRate = 9600;
      private const Parity OhmedaParity = Parity.None;
      private const int OhmedaDataBits = 8;
      private const StopBits OhmedaStopBits = StopBits.One;
      /// <summary>
      /// Every header row starts with the comment character; the delimiter follows the timestamp
      /// and each field of a data row.
      /// </summary>
      private const char CommentChar = '#';
      private const char Delimiter = ';';

      /// <summary>
      /// Name of the timestamp column in the vertical header.
      /// </summary>
      private const string TimestampName = "time";
      /// <summary>
      /// Cap on each signal's SampleData and on the state history; older entries are dropped first.
      /// </summary>
      private const int MaxNbrSamples = 2000;

      /// <summary>
      /// List where data (message content) is stored until it is sent the device.
      /// </summary>
      private readonly List<byte> bytesToSend = new List<byte>();

      /// <summary>
      /// Lock object used when accessing bytesToSend
      /// </summary>
      private readonly object bytesToSendLock = new object();

      /// <summary>
      /// List of data streams from Ohmeda that NovaScope supports.
      /// </summary>
      private readonly List<IHwStreamSignals> dataStreamsFromHw = new List<IHwStreamSignals>();

      /// <summary>
      /// List of data streams to Ohmeda that NovaScope supports.
      /// </summary>
      private readonly List<IHwStreamSignals> dataStreamsToHw = new List<IHwStreamSignals>();

      /// <summary>
      /// Header rows built by CreateHeader, rebuilt from scratch each time a header is requested.
      /// </summary>
      private readonly List<string> header = new List<string>();

      /// <summary>
      /// List of messages that been sent to the device and should be sent to external IO system
      /// </summary>
      private readonly List<ExpansionBoard.Message> messagesToSendToDevice = new List<ExpansionBoard.Message>();

      /// <summary>
      /// Collection of streams to export to Ohmeda
      /// </summary>
      private readonly Collection<OhmedaSignal> ohmedaOutputs = new Collection<OhmedaSignal>();

      /// <summary>
      /// Full physiocal active history. Used to sync with when Ohmeda output is produced
      /// </summary>
      private readonly List<Tuple<double, bool>> physiocalActive = new List<Tuple<double, bool>>();

      /// <summary>
      /// Lock for accessing physiocal active history
      /// </summary>
      private readonly object physiocalActiveLock = new object();

      /// <summary>
      /// Lock object used when accessing serial port
      /// </summary>
      private readonly object serialPortLock = new object();

      /// <summary>
      /// Stays null when the port is disabled or not present, so every user checks it first.
      /// </summary>
      private readonly SerialPort serialPort;

      /// <summary>
      /// Signals us when the communication thread should read from its datasource and try to send it to HW.
      /// </summary>
      private readonly EventWaitHandle waitHandle = new AutoResetEvent(false);

      /// <summary>
      /// Set by StartDevice and cleared on a write failure or in Dispose; the thread loops while it
      /// is true and Run discards data while it is false.
      /// </summary>
      private bool isSerialPortConnected;

      /// <summary>
      /// Cached versions of the logging signals that DataLoggerManager uses.
      /// </summary>
      private ICollection<IOhmedaSignal> ohmedaOutputsLocked;

      /// <summary>
      /// Flag for checking if ohmedaOutputs has changed. Used to tell if DataLoggerManager has to refresh it's cache
      /// </summary>
      private bool ohmedaOutputsChanged = true;

      /// <summary>
      /// Indicates if we have to create a new file (file header has to be written)
      /// </summary>
      private bool requestHeader = true;

      private Thread thread;

      /// <summary>
      /// Times of the first two SysFinAP samples, kept between Run calls; both start at 0 and a row
      /// needs the second to be above 0.
      /// </summary>
      private double timestampFirstSysSample, timestampSecondSysSample;

      /// <summary>
      /// The base is told the device is disabled when the port config is disabled. The configured
      /// port name is replaced by the first FTDI device whose description matches, or else by the
      /// port saved from the last device identification. A SerialPort is created only if the chosen
      /// name is among the ports the system reports.
      /// </summary>
      public OhmedaDriver(PortConfig configPort) : base(ESignalSourceIdentifier.Ohmeda, !configPort.IsEnabled, false)
      {
         if (configPort.IsEnabled)
         {
            Logger.Info(CultureInfo.InvariantCulture, "OhmedaDriver: Ohmeda port in config is: " + configPort.PortName);
            Logger.Info(CultureInfo.InvariantCulture, "OhmedaDriver: Finding Ohmeda port by description.");
            var usedDevicePort = configPort.PortName;
            var deviceList = ComPortInfo.GetComPortsInfo();
            bool foundFt232rlDevice = false;
            // The loop stops at the first match, so with several matching adapters the earliest in
            // the list wins.
            foreach (var device in deviceList)
            {
               var info = device.FtdiInfo;
               if (info != null)
                  if (info.Description == "External/uC")
                  {
                     Logger.Info(CultureInfo.InvariantCulture, "OhmedaDriver: Found Ohmeda port by description and type: " + device.Name);
                     usedDevicePort = device.Name;
                     foundFt232rlDevice = true;
                     break;
                  }
            }
            if (foundFt232rlDevice == false)
            {
               //Try to read from last time we started up
               var deviceIdentificationResults = SettingsManager.Instance.GetSetting<DeviceIdentificationResults>("DeviceIdentificationResult");
               // The saved port is used only when non-null; otherwise the configured name stays.
               var lastExternalComPortFoundDuringDeviceIdentification = deviceIdentificationResults.Setting.ExternalComPort;
               if (lastExternalComPortFoundDuringDeviceIdentification != null)
               {
                  usedDevicePort = lastExternalComPortFoundDuringDeviceIdentification;
               }
            }
            // If the name isn't present, serialPort stays null and the status becomes Unavailable
            // below.
            if (SerialPort.GetPortNames().Contains(usedDevicePort))
            {
               this.serialPort = new SerialPort(usedDevicePort, OhmedaBaudRate, OhmedaParity, OhmedaDataBits, OhmedaStopBits);
            }
            if (this.serialPort != null)
            {
               this.CommunicationStatus = EHwCommunicationStatus.Ok;
               Logger.Info(CultureInfo.InvariantCulture, "OhmedaDriver: Initialized, using '{0}' at {1} baud, parity {2}, {3} data bits, {4} stop bits.", usedDevicePort, this.serialPort.BaudRate, this.serialPort.Parity, this.serialPort.DataBits, this.serialPort.StopBits);
            }
            else
            {
               this.CommunicationStatus = EHwCommunicationStatus.Unavailable;
               Logger.Error(CultureInfo.InvariantCulture, "OhmedaDriver: '{0}' unavailable, disabled ohmeda.", usedDevicePort);
            }
         }
         else
         {
            this.CommunicationStatus = EHwCommunicationStatus.Unavailable;
            Logger.Info(CultureInfo.InvariantCulture, "OhmedaDriver: Ohmeda disabled.");
         }
      }

      #region Overrides of HwDeviceFunctionality

      /// <summary>
      /// Reports availability even when the port is missing or disabled; CommunicationStatus
      /// carries that state.
      /// </summary>
      public override bool IsAvailable => true;

      #endregion

      #region Implementation of IOhmeda

      /// <summary>
      /// Used by DataLoggerManager to fetch logging signals. Cached so that DataLoggerManager can check using 
      /// reference equals if it has the correct list.
      /// 
      /// Beware that we will check on each refresh from DataLoggerManager, making any state changes (e.g. export value changed)
      /// potentially lazy (up to a second before new value used). Register INotifyPropertyChanged and notify to avoid this.
      /// </summary>
      public ICollection<IOhmedaSignal> OhmedaOutputs
      {
         get
         {
            // Rebuilds the snapshot only after AddOhmedaSignal or ClearOhmedaOutputs set the flag,
            // so repeated reads return the same reference and callers can compare by reference.
            // The snapshot holds the same signal objects.
            if (ohmedaOutputsLocked == null || ohmedaOutputsChanged)
            {
               ohmedaOutputsLocked = new Collection<IOhmedaSignal>();
               lock (ohmedaOutputs)
               {
                  foreach (var oOutput in ohmedaOutputs)
                  {
                     ohmedaOutputsLocked.Add(oOutput);
                  }

                  ohmedaOutputsChanged = false;
               }
            }

            return ohmedaOutputsLocked;
         }
      }

      #endregion

      /// <summary>
      /// Each read wraps the shared list in a new read-only view, so later changes to the list show
      /// through.
      /// </summary>
      public override ReadOnlyCollection<IHwStreamSignals> DataStreamsFromHw => new ReadOnlyCollection<IHwStreamSignals>(dataStreamsFromHw);
      public override ReadOnlyCollection<IHwStreamSignals> DataStreamsToHw => new ReadOnlyCollection<IHwStreamSignals>(dataStreamsToHw);

      /// <summary>
      /// Interface function for starting the device
      /// </summary>
      public override void StartDevice()
      {
         // Without a port nothing is opened, and Run keeps discarding signal data instead of
         // sending it.
         if (serialPort == null)
         {
            this.isSerialPortConnected = false;
            return;
         }

         // If the lock isn't obtained within the timeout the failure is only logged; the port
         // stays closed and no thread starts.
         if (Monitor.TryEnter(serialPortLock, FactorySettings.LockTimeout))
         {
            try
            {
               //Open the port with driver
               //Connect serial port
               if (serialPort.IsOpen == false)
               {
                  // The port is opened only when closed, so repeat calls, such as the one in
                  // TestLoopBack, start no second thread. Stale bytes in both buffers are
                  // discarded before use.
                  serialPort.Open();
                  serialPort.DiscardInBuffer();
                  serialPort.DiscardOutBuffer();

                  // The flag is set before the thread starts, because the thread loop exits as
                  // soon as it reads false.
                  this.isSerialPortConnected = true;
                  Logger.Info(CultureInfo.InvariantCulture, "OhmedaDriver: {0} is successfully opened", serialPort.PortName);

                  thread = new System.Threading.Thread(DoOhmedaCommThread)
                  {
                     IsBackground = true,
                     Name = "OhmedaCommThread",
                  };

                  thread.Start();
               }
            }
            catch (Exception ex)
            {
               this.isSerialPortConnected = false;
               Logger.Error(ex, "OhmedaDriver: Error while opening the device port!");
               // The exception reaches the caller after the port is marked disconnected; the
               // finally block still releases the lock.
               throw;
            }
            finally
            {
               Monitor.Exit(this.serialPortLock);
            }
         }
         else
         {
            Logger.Error(CultureInfo.InvariantCulture, "OhmedaDriver: StartDevice() failed to obtain lock!");
         }
      }

      /// <summary>
      /// Interface function to stop the device
      /// </summary>
      public override void StopDevice()
      {
      }

      /// <summary>
      /// Records a state change at a time. Entries whose time is not later than the last stored one
      /// are ignored, so the list stays strictly ascending; e.g. after (5.0, true), a call with 5.0
      /// or 4.9 is dropped. Only the newest 2000 entries are kept.
      /// </summary>
      public void PhysiocalActive(double time, bool isActive)
      {
         lock (physiocalActiveLock)
         {
            if (physiocalActive.Count == 0 || time > physiocalActive.Last().Item1)
            {
               physiocalActive.Add(new Tuple<double, bool>(time, isActive));
               if (physiocalActive.Count > MaxNbrSamples)
               {
                  physiocalActive.RemoveRange(0, physiocalActive.Count - MaxNbrSamples);
               }
            }
         }
      }

      /// <summary>
      /// Removes all output signals and the state history; the changed flag makes the next
      /// OhmedaOutputs read build a new snapshot.
      /// </summary>
      public void ClearOhmedaOutputs()
      {
         lock (ohmedaOutputs)
         {
            ohmedaOutputs.Clear();
            ohmedaOutputsChanged = true;
         }
         lock (this.physiocalActiveLock)
         {
            physiocalActive.Clear();
         }
      }

      /// <summary>
      /// Returns the new signal so the caller can feed it; the same identifier may be added more
      /// than once, and each instance gets its own column.
      /// </summary>
      public IHwSignal AddOhmedaSignal(ESignalIdentifier signalIdentifier)
      {
         //Add to logoutput parameter and return reference to new object
         var newParam = new OhmedaSignal(signalIdentifier);
         lock (ohmedaOutputs)
         {
            ohmedaOutputs.Add(newParam);
            ohmedaOutputsChanged = true;
         }

         return newParam;
      }

      /// <summary>
      /// Only sets the flag; the next Run call builds the header and queues it ahead of any data
      /// row.
      /// </summary>
      public void PrintHeader()
      {
         requestHeader = true;
      }

      /// <summary>
      /// Writes "OK" plus the port's newline and returns the line read back within 500 ms,
      /// "Timeout", the exception text, or "NOT OK" when the port is not connected. The previous
      /// read timeout is restored afterwards.
      /// </summary>
      public string TestLoopBack()
      {
         StartDevice();
         var res = "NOT OK";
         if (isSerialPortConnected && (serialPort != null))
         {
            var timeout = serialPort.ReadTimeout;
            serialPort.ReadTimeout = 500;
            serialPort.WriteLine("OK");
            try
            {
               res = serialPort.ReadLine();
            }
            catch (TimeoutException)
            {
               res = "Timeout";
            }
            catch (Exception ex)
            {
               res = ex.Message;
            }

            serialPort.ReadTimeout = timeout;
         }

         return res;
      }

      public override bool Run()
      {
         // Converting sample times to clock time needs the concrete HwTimeConverter; without it
         // Run does nothing else and reports failure.
         if (!(HwTimeConverter is HwTimeConverter hwTimeConverter))
         {
            Logger.Error("OhmedaDriver.Run: HandleStatusData was not HwTimeConverter");
            return false;
         }

         if (!isSerialPortConnected)
         {
            // While disconnected, pending data is popped and discarded so it doesn't pile up in
            // the signals; this counts as success.
            foreach (var ohmedaSignal in OhmedaOutputs.Where(x => x is OhmedaSignal).Cast<OhmedaSignal>())
            {
               ohmedaSignal.PopAllSignalData();
            }
            return true;
         }


         // Each header row is preceded by CR LF, and its characters are cast directly to bytes.
         var dataToSend = new List<byte>();
         if (requestHeader)
         {
            CreateHeader();
            foreach (var row in header)
            {
               dataToSend.Add(0x0D);
               dataToSend.Add(0x0A);
               var chars = row.ToCharArray();
               dataToSend.AddRange(chars.Select(ch => (byte) ch));
            }
         }

         // Each signal's new samples are appended to its SampleData, capped at the newest 2000.
         foreach (var ohmedaSignal in OhmedaOutputs.Where(x => x is OhmedaSignal).Cast<OhmedaSignal>())
         {
            AddNewSampleData(ohmedaSignal);
         }

         // Set start time for SysSample and physiocal active
         var startTimestamp = true;
         // SysFinAP is the reference signal: its first two sample times decide which sample of
         // every other signal belongs in this row. With fewer than two samples, the times from an
         // earlier call stay in effect.
         var signalSys = OhmedaOutputs.FirstOrDefault(s => s.SignalIdentifier == ESignalIdentifier.SysFinAP) as OhmedaSignal; 
         while (startTimestamp)
         {
            if (signalSys == null || signalSys.SampleData.Count < 2)
            {
               startTimestamp = false;
            }
            else
            {
               timestampFirstSysSample = signalSys.SampleData[0].X;
               timestampSecondSysSample = signalSys.SampleData[1].X;

               startTimestamp = false;
               foreach (var ohmedaSignal in OhmedaOutputs.Where(x => x is OhmedaSignal).Cast<OhmedaSignal>())
               {
                  // A true result would drop the first SysFinAP sample and repeat the alignment;
                  // since FindBestMatch returns false, the loop body runs at most once.
                  startTimestamp |= FindBestMatch(ohmedaSignal);
               }
               if (startTimestamp == true)
               {
                  signalSys.SampleData.RemoveAt(0);
               }
            }
         }

         // Stays null while no state has been recorded, which blocks any data row.
         var lastPhysiocalActiveSample = default(bool?);

         //Now sync active state from Ohmeda
         lock (physiocalActiveLock)
         {
            // Discards calibration states superseded by a later state at or before the first systolic
            // timestamp but always keeps at least one. The row then uses the newest state at or before that sample, or the
            // oldest known one if all are later.
            while (physiocalActive.Count > 1 && physiocalActive[1].Item1 <= this.timestampFirstSysSample)
            {
               physiocalActive.RemoveAt(0);
            }
            if(physiocalActive.Count > 0)
            {
               lastPhysiocalActiveSample = physiocalActive[0].Item2;
            }
         }

         // A row needs the second reference time to have been set and a known state. Each signal
         // must then have its front sample nearer the first reference time than the second, but
         // having more than one SysFinAP sample sends the row anyway.
         var sendSample = this.timestampSecondSysSample > 0 && lastPhysiocalActiveSample != null;
         if (sendSample && signalSys != null)
         {
            foreach (var ohmedaSignal in OhmedaOutputs.Where(x => x is OhmedaSignal).Cast<OhmedaSignal>())
            {
               sendSample &= CheckDataValid(ohmedaSignal);
            }
            sendSample |= signalSys.SampleData.Count > 1;
         }
         else if (signalSys == null)
         {
            Logger.Error("OhmedaDriver.Run: signalSys was null");
         }

         // Row layout is CR LF, the first SysFinAP time as HH:mm:ss.fff, ';', then each signal's
         // fixed-width field followed by ';', e.g. "14:03:07.250;   72;  118;". Serializing
         // removes the front sample of every signal, including the reference, so the next call
         // moves on to the next SysFinAP sample.
         if (sendSample && signalSys != null && lastPhysiocalActiveSample != null)
         {
            dataToSend.Add(0x0D);
            dataToSend.Add(0x0A);

            var abs = hwTimeConverter.AbsoluteTimeToDateTime(signalSys.SampleData[0].X);
            var formattedText = abs.ToString("HH:mm:ss.fff");
            for (var p = 0; p < formattedText.Length; p++)
            {
               var ch = formattedText[p];
               dataToSend.Add(((byte)ch));
            }
            dataToSend.Add((byte)Delimiter);
            foreach (var ohmedaSignal in OhmedaOutputs.Where(x => x is OhmedaSignal).Cast<OhmedaSignal>())
            {
               dataToSend.AddRange(SerializeSample(ohmedaSignal, lastPhysiocalActiveSample.Value));
               dataToSend.Add((byte)Delimiter);
            }
         }
         else if (signalSys == null)
         {
            Logger.Error("OhmedaDriver.Run: signalSys was null");
         }
         else if (lastPhysiocalActiveSample == null)
         {
            Logger.Error("OhmedaDriver.Run: lastPhysiocalActiveSample was null");
         }

         //Handoff to communication thread
         if (requestHeader  || sendSample)
         {
            // Bytes are appended to the shared list rather than replacing it, so data queued
            // before the thread woke is kept.
            requestHeader = false;
            if (Monitor.TryEnter(this.bytesToSendLock, FactorySettings.LockTimeout))
            {
               try
               {
                  this.bytesToSend.AddRange(dataToSend);
                  // Several Sets before the thread runs count as one wake-up, which is enough
                  // because the thread takes all queued bytes at once.
                  waitHandle.Set();
               }
               finally
               {
                  Monitor.Exit(this.bytesToSendLock);
               }
            }
            else
            {
               Logger.Error(CultureInfo.InvariantCulture, "OhmedaDriver: Run() failed to obtain lock!");
            }
         }

         return true;
      }

      /// <summary>
      /// No startup work is needed; reports success.
      /// </summary>
      public override bool StartingUp()
      {
         return true;
      }

      /// <summary>
      /// No shutdown work is needed; reports success.
      /// </summary>
      public override bool ShuttingDown()
      {
         return true;
      }

      /// <summary>
      /// Nothing to initialize; reports success.
      /// </summary>
      public virtual EHwCommandResponse Init()
      {
         return EHwCommandResponse.Success;
      }

      /// <summary>
      /// Unmatched messages end up here
      /// </summary>
      /// <param name="message">Unmatched message</param>
      protected override void DispatchUnhandledMessageFromDevice(ExpansionBoard.Message message)
      {
      }

      /// <summary>
      /// Returns a read-only view over the outgoing message list.
      /// </summary>
      internal override ReadOnlyCollection<ExpansionBoard.Message> GetMessagesToBeSentToDevice()
      {
         return new ReadOnlyCollection<ExpansionBoard.Message>(messagesToSendToDevice);
      }

      /// <summary>
      /// Builds a vertical header in which each column name is written top to bottom, one character
      /// per row, right-aligned to its column. E.g. with "time" and a signal named "HR" of width 3,
      /// max is 4 and "HR" pads to "  HR", so rows 0 and 1 show blanks in that column and rows 2
      /// and 3 show H and R. The empty case is handled on its own because Max throws on an empty
      /// sequence.
      /// </summary>
      private void CreateHeader()
      {
         header.Clear();
         if (OhmedaOutputs.Count == 0)
         {
            header.Add("# No signals to output");
         }
         else
         {
            header.Clear();

            // Rows for name
            var max = Math.Max(OhmedaOutputs.Max(s => s.ShortName.Length), TimestampName.Length);
            // One row per character of the longest name, each starting with the comment character.
            for (var i = 0; i < max; i++) header.Add(CommentChar.ToString());
            var nameVal = TimestampName.PadLeft(max, ' ');
            // The '#' plus an 11-wide cell spans 12 columns, the length of an HH:mm:ss.fff
            // timestamp, so each name character sits over its last digit.
            for (var i = 0; i < max; i++) header[i] += nameVal[i].ToString().PadLeft(11, ' ');

            // Rows for shortname
            foreach (var signal in OhmedaOutputs.Where(x => x is OhmedaSignal).Cast<OhmedaSignal>())
            {
               var s = signal.ShortName.PadLeft(max, ' ');
               // Each signal cell is Width + 1 wide, covering the delimiter plus the field, so the
               // character lands over the field's last position, matching the right-aligned value.
               for (var i = 0; i < max; i++) header[i] += s[i].ToString().PadLeft(signal.Width + 1, ' ');
            }
         }

         // A border of '#' one longer than the first row goes above and below; e.g. the
         // 22-character no-signal row gives 23-character borders.
         var longestHeaderRow = new string(CommentChar, header[0].Length + 1);
         header.Add(longestHeaderRow);
         header.Insert(0, longestHeaderRow);
      }

      /// <summary>
      /// Signals with an Undefined identifier keep no data. Trimming drops the oldest samples, e.g.
      /// 2005 stored become the newest 2000.
      /// </summary>
      private static void AddNewSampleData(OhmedaSignal signal)
      {
         if (signal.SignalIdentifier == ESignalIdentifier.Undefined)
         {
            return;
         }

            //Fetch data and add it
            signal.SampleData.AddRange(signal.PopAllSignalData());
         if (signal.SampleData.Count > MaxNbrSamples)
         {
            signal.SampleData.RemoveRange(0, signal.SampleData.Count - MaxNbrSamples);
         }
      }

      private bool FindBestMatch(OhmedaSignal signal)
      {
         // Drops samples while the next one is still before the first reference time, leaving the
         // last sample before it at the front.
         while (signal.SampleData.Count > 1 && signal.SampleData[1].X < timestampFirstSysSample)
         {
            //Clear
            signal.SampleData.RemoveAt(0);
         }

         // Of the two samples around the reference time, the nearer one is kept at the front.
         if (signal.SampleData.Count > 1)
         {
            var dist1 = Math.Abs(signal.SampleData[0].X - timestampFirstSysSample);
            var dist2 = Math.Abs(signal.SampleData[1].X - timestampFirstSysSample);
            if (dist1 > dist2)
            {
               signal.SampleData.RemoveAt(0);
            }
         }

         // If the front sample is nearer the second reference time, it belongs to the next row, so
         // a NaN placeholder is inserted; SerializeSample prints blanks for it and removes it.
         // E.g. references 10.0 and 10.8 with samples 10.6 and 11.0: 0.6 > 0.2, so the placeholder
         // is added and 10.6 waits for the next row.
         if (signal.SampleData.Count > 1)
         {
            var dist1 = Math.Abs(signal.SampleData[0].X - timestampFirstSysSample);
            var dist2 = Math.Abs(signal.SampleData[0].X - timestampSecondSysSample);
            if (dist1 > dist2)
            {
               signal.SampleData.Insert(0, new System.Windows.Point(timestampFirstSysSample, Double.NaN));
            }
         }
         return false;
      }

      /// <summary>
      /// True only with at least two samples and the front one nearer the first reference time than
      /// the second; a single sample counts as not ready.
      /// </summary>
      private bool CheckDataValid(OhmedaSignal signal)
      {
         if (signal.SampleData.Count > 1)
         {
            var dist1 = Math.Abs(signal.SampleData[0].X - timestampFirstSysSample);
            var dist2 = Math.Abs(signal.SampleData[0].X - timestampSecondSysSample);
            if (dist1 < dist2)
            {
               return true;
            }
         }
         return false;
      }


      /// <summary>
      /// Serializes the first sample of the signal as a fixed-width ASCII field and removes it
      /// </summary>
      private static List<byte> SerializeSample(OhmedaSignal signal, bool isPhysiocalActive)
      {
         var res = new List<byte>();
         // An empty signal or the NaN placeholder yields Width spaces, keeping the columns
         // aligned.
         if (signal.SampleData.Count == 0 || double.IsNaN(signal.SampleData[0].Y))
         {
            for (var i = 0; i < signal.Width; i++)
            {
               res.Add(0x20);
            }
         }
         else
         {
            // Width comes from the format string's length, so longer text is cut to Width keeping
            // its left end; e.g. with Width 3, "1234" becomes "123" while "72" becomes " 72".
            var formattedValue = signal.SampleData[0].Y.ToString(signal.ExportValueFormat);
            // The mask replaces the value only for signals flagged to hide, and only while the
            // state passed from Run is active.
            if (signal.HideDuringPhysiocal & isPhysiocalActive)
            {
               formattedValue = new string('*', signal.Width);
            }

            formattedValue = formattedValue.PadLeft(signal.Width, ' ').Substring(0, signal.Width);
            // ASCII encoding turns any non-ASCII character into '?'.
            res.AddRange(Encoding.ASCII.GetBytes(formattedValue));
         }
         // The front sample is consumed in every case, so each call advances the signal by one.
         if (signal.SampleData.Count > 0)
         {
            signal.SampleData.RemoveAt(0);
         }

         return res;
      }

      /// <summary>
      /// Thread function for the Ohmeda communication thread.
      /// </summary>
      private void DoOhmedaCommThread()
      {
         if (serialPort == null)
         {
            Logger.Error("OhmedaDriver.DoOhmedaCommThread: serialPort was null");
            return;
         }

         // Bytes move here from the shared list and are cleared only after a successful write, so
         // if the port lock times out they go out on the next wake-up together with new data.
         var bytesToSendInThread = new List<byte>();

         // The flag is checked once per wake-up; between checks the thread sleeps on the
         // AutoResetEvent until Run queues bytes.
         while (this.isSerialPortConnected)
         {
            // Wait for someone to tell us to tie our shoelaces!
            this.waitHandle.WaitOne();

            //Empty data in memory
            if (Monitor.TryEnter(this.bytesToSendLock, FactorySettings.LockTimeout))
            {
               try
               {
                  // Taking all queued bytes and clearing the shared list keeps this lock short;
                  // the slower port write happens under the port lock instead.
                  bytesToSendInThread.AddRange(this.bytesToSend);
                  this.bytesToSend.Clear();
               }
               finally
               {
                  Monitor.Exit(this.bytesToSendLock);
               }
            }
            else
            {
               Logger.Error(CultureInfo.InvariantCulture, "OhmedaDriver.DoOhmedaCommThread() failed to obtain lock on data!");
            }

            // Send the data to the manager
            if (Monitor.TryEnter(this.serialPortLock, FactorySettings.LockTimeout))
            {
               try
               {
                  // Rechecked under the port lock because Dispose or an earlier failure may have
                  // cleared the flag while the thread waited.
                  if (this.isSerialPortConnected)
                  {
                     serialPort.Write(bytesToSendInThread.ToArray(), 0, bytesToSendInThread.Count);
                     bytesToSendInThread.Clear();
                  }
               }
               catch (Exception ex)
               {
                  this.isSerialPortConnected = false;
                  Logger.Error(ex, ex.Message);
                  // A write failure stops the loop, and the port is then closed below.
                  break;
               }
               finally
               {
                  Monitor.Exit(this.serialPortLock);
               }
            }
            else
            {
               Logger.Error(CultureInfo.InvariantCulture, "OhmedaDriver.DoOhmedaCommThread() failed to obtain lock on serial port!");
            }
         }

         //Close the port in thead
         if (Monitor.TryEnter(this.serialPortLock, FactorySettings.LockTimeout))
         {
            try
            {
               // The port is closed on this thread under the port lock; if the lock can't be had,
               // the close is skipped.
               serialPort.Close();
            }
            finally
            {
               Monitor.Exit(this.serialPortLock);
            }
         }
      }

      /// <summary>
      /// Clearing the flag lets the thread leave its loop at its next check; Dispose waits up to
      /// 500 ms for the thread before disposing the port. Without a port nothing is released.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if (serialPort != null)
            {
               this.isSerialPortConnected = false;
               thread?.Join(500);
               serialPort.Dispose();
            }
         }
      }
   }

   /// <summary>
   /// Ohmeda specific implementation node
   /// </summary>
   public class OhmedaSignal : HwSignal, IOhmedaSignal
   {
      /// <summary>
      /// Create new Ohmeda output signal
      /// </summary>
      /// <param name="signalIdentifier">Identifer of the signal</param>
      public OhmedaSignal(ESignalIdentifier signalIdentifier) : base(signalIdentifier)
      {
         // Width is the length of the longest ';'-separated section of the export format, e.g.
         // "0.0" gives 3 and "0;-0" gives 2.
         var split = this.ExportValueFormat.Split(';');
         this.Width = split.Max(s => s.Length);
         // Signals whose identifier value is at or above this threshold are masked with '*' in
         // SerializeSample while the state is active.
         this.HideDuringPhysiocal = (int)this.SignalIdentifier >= 0x10000000;
         this.SampleData = new List<System.Windows.Point>();
      }

      /// <summary>
      /// Points with X as the sample time and Y as the value; the driver appends, aligns and
      /// consumes them from the front.
      /// </summary>
      public List<System.Windows.Point> SampleData { get; }
      public int Width { get; }

      public bool HideDuringPhysiocal { get; }

      #region IOhmedaSignal

      /// <summary>
      /// The explicit interface members return the base class values.
      /// </summary>
      ESignalType IHwSignal.SignalType => this.SignalType;
      EBloodPressureLevel IHwSignal.BloodPressureType => this.BloodPressureType;
      string IHwSignal.Name => this.Name;
      string IHwSignal.Units => this.Units;
      double IHwSignal.MinValue => this.MinValue;
      double IHwSignal.MaxValue => this.MaxValue;
      int IHwSignal.Resolution => this.Resolution;
      string IHwSignal.ShortName => this.ShortName;
      int IHwSignal.SampleRate => this.SampleRate;

      #endregion
   }

   public class OhmedaStatus : HwStatus
   {
      #region IHwStatus

      /// <summary>
      /// The class adds no fields of its own, so the copy is a new instance.
      /// </summary>
      public override IHwStatus DeepCopy()
      {
         return new OhmedaStatus();
      }

      #endregion IHwStatus
   }
}
