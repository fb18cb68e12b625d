/*
 * Drives the ECG module by queuing literal command messages for the lower layers and parsing the
 * literal replies that come back, which are status and identification. The constructor sets up
 * four outgoing stream groups and applies the stored settings through the property setters. Each
 * setter queues a command only when its value actually changes. During startup, StartingUp
 * compares each fresh status with the requested configuration and resends whatever differs, until
 * they match or the attempts run out; after that, Run repeats the check every five seconds. Queued
 * commands leave only when the lower layer calls GetMessagesToBeSentToDevice, and PreviewSample
 * splits pacing pulses out of the status signal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using Jalmetor.NovaScope.Hardware.ExpansionBoard;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.Ecg;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Hardware.Ecg
{
   /// <summary>
   /// Keeps the requested configuration in private fields, while the device's actual configuration
   /// arrives only as EcgStatus objects pushed to StatusList; UpdateDeviceParameters compares the
   /// two and resends commands where they differ.
   /// </summary>
   internal sealed class EcgDriver : HwDeviceFunctionality, IEcg
   {
      #region constants

         /// <summary>
         /// Parameter byte sent with SetPacemakerDetection when PacemakerDetectionEnable is false.
         /// </summary>
         private const byte PacemakerDetectionOff = 48;

         /// <summary>
         /// Parameter byte sent with SetPacemakerDetection when PacemakerDetectionEnable is true.
         /// </summary>
         private const byte PacemakerDetectionInRespiration = 51;

      #endregion

      public EcgDriver(bool useStub, SettingReference<EcgMelrotorSettings> ecgMelrotorSettings)
         : base(ESignalSourceIdentifier.Ecg, useStub, false)
      {
         // These assignments go through the property setters, so a value that differs from its
         // field's default queues a command already here; for example, PacemakerDetectionEnable =
         // true differs from the default false and queues SetPacemakerDetection.
         BasicBandwidthMode      = EBasicBandwidthMode.Monitoring;
         PacemakerDetectionEnable = true;
         PacemakerDetected        = false;
         ConnectedCable          = EEcgCable.FiveLeads;
         LineFrequencyFilter     = EEcgLineFrequencyFilter.FilterOff;
         EmgFilterEnable         = false;
         AmplificationStage      = EEcgAmplificationStage.Stage1;
         ChannelSelection        = EEcgChannels.FiveLeads;

         // While this stays empty, StartingUp requests identification again on every fresh status.
         Identification = string.Empty;

         // Four groups: lead waveforms plus the status and pacing signals, the HR and respiration
         // waves, and two single-signal streams for the heart-rate value and the respiration rate.
         HwDataSignals highFrequentStream   = new("HighFrequent");
         HwDataSignals lowFrequentStream    = new("LowFrequent");
         HwDataSignals hrStream             = new("HRValue");
         HwDataSignals respirationRateStream = new("RespirationRate");

         highFrequentSignals.Add(new HwSignal(ESignalIdentifier.EcgI));
         highFrequentSignals.Add(new HwSignal(ESignalIdentifier.EcgII));
         highFrequentSignals.Add(new HwSignal(ESignalIdentifier.EcgIII));
         highFrequentSignals.Add(new HwSignal(ESignalIdentifier.EcgAvr));
         highFrequentSignals.Add(new HwSignal(ESignalIdentifier.EcgAvl));
         highFrequentSignals.Add(new HwSignal(ESignalIdentifier.EcgAvf));
         highFrequentSignals.Add(new HwSignal(ESignalIdentifier.EcgC1));
         // The status signal is the only one flagged for preview; PreviewSample derives
         // pacingWaveSignal from its samples.
         HwSignal ecgStatusSignal = new(ESignalIdentifier.EcgStatus) { NeedPreviewSample = true };
         // Kept in a field because PreviewSample pushes into it directly.
         pacingWaveSignal = new HwSignal(ESignalIdentifier.EcgPacingDetection);

         lowFrequentSignals.Add(new HwSignal(ESignalIdentifier.EcgHR));
         lowFrequentSignals.Add(new HwSignal(ESignalIdentifier.EcgRespWave));
         HwSignal hrEcgSignal = new(ESignalIdentifier.EcgHRValue);
         HwSignal respirationRate = new(ESignalIdentifier.EcgRespRate);

         // Only the seven lead signals are in highFrequentSignals, so AdjustScaling rescales those
         // and leaves the status and pacing signals, which are added to the stream separately,
         // untouched.
         foreach(HwSignal signal in highFrequentSignals)
         {
            highFrequentStream.AddSignal(signal);
            ReceivingHwSignals.Add(signal);
         }

         highFrequentStream.AddSignal(ecgStatusSignal); ReceivingHwSignals.Add(ecgStatusSignal);
         highFrequentStream.AddSignal(pacingWaveSignal); ReceivingHwSignals.Add(pacingWaveSignal);

         foreach (HwSignal signal in lowFrequentSignals)
         {
            lowFrequentStream.AddSignal(signal);
            ReceivingHwSignals.Add(signal);
         }

         hrStream.AddSignal(hrEcgSignal); ReceivingHwSignals.Add(hrEcgSignal);
         respirationRateStream.AddSignal(respirationRate); ReceivingHwSignals.Add(respirationRate);

         dataStreamsFromHw.Add(highFrequentStream);
         dataStreamsFromHw.Add(lowFrequentStream);
         dataStreamsFromHw.Add(hrStream);
         dataStreamsFromHw.Add(respirationRateStream);

         // Must be stored before UpdateSettings runs, because that method reads the channel choice
         // from hwEcgMelrotorSettings.Setting rather than from its parameter.
         hwEcgMelrotorSettings = ecgMelrotorSettings;
         UpdateSettings(hwEcgMelrotorSettings.Setting);
      }

      #region properties

         /// <summary>
         /// Filled from a literal message with id 0xFD and reported to FactorySettings.
         /// </summary>
         private string Identification { get; set; }

         /// <summary>
         /// Like the other configurable setters, this sends only on a real change; if the device
         /// drifts from the requested value, UpdateDeviceParameters resends it.
         /// </summary>
         private bool EmgFilterEnable
         {
             get => emgFilterEnable;
             set
             {
                 if (value != emgFilterEnable)
                 {
                     emgFilterEnable = value;
                     SendEmgFilter();
                 }
             }
         }

         /// <summary>
         /// Gets or sets the basic bandwidth mode.
         /// </summary>
         public EBasicBandwidthMode BasicBandwidthMode
         {
            get => basicBandwidthMode;
            set
            {
               if (value != basicBandwidthMode)
               {
                  basicBandwidthMode = value;
                  SendBasicBandwidthMode();
               }
            }
         }

         /// <summary>
         /// Switches the automatic pacemaker detection on or off.
         /// </summary>
         public bool PacemakerDetectionEnable
         {
            get => pacemakerDetectionEnable;
            set
            {
               if (value != pacemakerDetectionEnable)
               {
                  pacemakerDetectionEnable = value;
                  SendPacemakerDetection();
               }
            }
         }

         /// <summary>
         /// Updated by HandleStatus: a masked device status of 0 clears it, 1 sets it, and any
         /// other value leaves it as it was.
         /// </summary>
         public bool PacemakerDetected { get; private set; }

         /// <summary>
         /// Unlike the other properties this sends no command; it only stores and logs the cable.
         /// It decides how ChannelSelection restricts channels, so UpdateSettings assigns it first.
         /// </summary>
         public EEcgCable ConnectedCable
         {
             get => cable;
             private set
             {
                 cable = value;
                 if (cable == EEcgCable.ThreeLeads)
                 {
                     Logger.Info(CultureInfo.InvariantCulture, "ECGDriver: 3-lead cable selected.");
                 }
                 else if (cable == EEcgCable.FiveLeads)
                 {
                     Logger.Info(CultureInfo.InvariantCulture, "ECGDriver: 5-lead cable selected.");
                 }
                 else
                 {
                     Logger.Info(CultureInfo.InvariantCulture, "ECGDriver: no cable selected");
                 }
             }
         }

         public EEcgLineFrequencyFilter LineFrequencyFilter
         {
            get => lineFrequencyFilter;
            set
            {
               if (value != lineFrequencyFilter)
               {
                  lineFrequencyFilter = value;
                  SendLineFrequencyFilter();
               }
            }
         }

         /// <summary>
         /// Gets or sets the amplification stage.
         /// </summary>
         public EEcgAmplificationStage AmplificationStage
         {
            get => amplificationStage;
            set
            {
               if (value != amplificationStage)
               {
                  amplificationStage = value;
                  SendAmplificationStage();
               }
            }
         }

         /// <summary>
         /// Gets or sets the selection of channels which are sent to the host.
         /// </summary>
         public EEcgChannels ChannelSelection
         {
            get => channels;
            private set
            {
               if (value != channels || cable != EEcgCable.FiveLeads)
               {
                  if (cable == EEcgCable.FiveLeads)
                  {
                     channels = value;
                  }
                  else
                  {
                     if (value.HasFlag(EEcgChannels.I))
                     {
                        channels = EEcgChannels.I;
                     }
                     else if (value.HasFlag(EEcgChannels.II))
                     {
                        channels = EEcgChannels.II;
                     }
                     else if (value.HasFlag(EEcgChannels.III))
                     {
                        channels = EEcgChannels.III;
                     }
                     else
                     {
                        channels = EEcgChannels.None;
                     }
                     // The heart-rate (Respiratory) channel survives the restriction whenever it was requested.
                     if (value.HasFlag(EEcgChannels.Respiratory))
                     {
                        channels |= EEcgChannels.Respiratory;
                     }
                     // Example: FiveLeads on a 3-lead cable becomes I plus Respiratory,
                     // and the override is logged.
                     if (channels != value)
                     {
                         Logger.Error(CultureInfo.InvariantCulture, "ECGDriver: 3-lead cable selected, only allowing ECG channel I, II or III, requested '" + value.ToString() + "' overridden with '" + channels.ToString() + "'.");
                     }
                   }

                   Logger.Info(CultureInfo.InvariantCulture, "ECGDriver: channel selection:" + channels.ToString());
                   SendChannelSelection();
               }
            }
         }

      #endregion

      #region IEcg methods

         /// <summary>
         /// Each call returns a new read-only wrapper over the same list.
         /// </summary>
         public override ReadOnlyCollection<IHwStreamSignals> DataStreamsFromHw => new(dataStreamsFromHw);

         public override ReadOnlyCollection<IHwStreamSignals> DataStreamsToHw => new(Array.Empty<IHwStreamSignals>());

         /// <summary>
         /// Reads the device identification result on every call and is true only when the ECG
         /// module flag is set.
         /// </summary>
         public override bool IsAvailable =>
            SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>("DeviceIdentificationResult")
               .HardwareConfiguration.HasFlag(EHardwareModule.ECG);

         /// <summary>
         /// Standard dispose pattern; the finalizer calls Dispose(false) instead.
         /// </summary>
         public void Dispose()
         {
            Dispose(true);
            GC.SuppressFinalize(this);
         }

         public override void InitializeDevice()
         {
         }

         public override void StartDevice()
         {
         }

         /// <summary>
         /// Reapplies the settings only when the reference reports a change, calling Update before
         /// reading Setting; the setters then queue commands only for values that actually differ.
         /// </summary>
         public override void UpdateSettings()
         {
            if (hwEcgMelrotorSettings.IsChanged)
            {
               hwEcgMelrotorSettings.Update();
               UpdateSettings(hwEcgMelrotorSettings.Setting);
            }
         }

         public override void StopDevice()
         {
         }

         /// <summary>
         /// Only queues the UpdateElectrodes command; any answer arrives later as a status message.
         /// </summary>
         public void ScanElectrodes()
         {
            UpdateElectrodes();
         }

      #endregion

      #region IHwDeviceFunctionality methods

         /// <summary>
         /// Returning true ends startup for this driver. With a stub or a previous driver error,
         /// startup ends at once without checking any status.
         /// </summary>
         public override bool StartingUp()
         {
            if (DriverError || UseStub)
            {
               return true;
            }

            if (startupReady)
            {
               return true;
            }

            // Post-increment means the first call compares 0. Calls with counts 0 to 80 go on, and
            // the 82nd call that reaches this line gives up. Calls that return false while waiting
            // for a new status count as well.
            if (startupIteration++ > 80)
            {
               DriverError = true;
               Logger.Error(CultureInfo.InvariantCulture, "ECGDriver StartingUp() failed, continuing without ECG...");
               return true;
            }

            // A status with the same AbsoluteTime as the last one handled has already been
            // evaluated, so the method returns false and waits for a newer one.
            EcgStatus status = StatusList.LastStatus as EcgStatus;
            if (status == null ||
                status.AbsoluteTime == startupStatusTime)
            {
               return false;
            }

            startupStatusTime = status.AbsoluteTime;
            // Identification and an electrode scan are requested with each fresh status until an
            // identification reply has filled Identification.
            if (string.IsNullOrEmpty(Identification))
            {
              RequestIdentification();
              UpdateElectrodes();
            }

            // Startup succeeds only when amplification, channels and line filter match. Only then
            // does the timer for Run's periodic check start.
            startupReady = UpdateDeviceParameters(status);
            if (startupReady)
            {
               deviceParamUpdateTimer.Start();
            }
            return startupReady;
         }

         public override bool Run()
         {
            // Re-checks the latest status once more than five seconds have passed. Any mismatches
            // are resent, but the result is ignored and Run always returns true.
            if (deviceParamUpdateTimer.Elapsed > TimeSpan.FromSeconds(5))
            {
               deviceParamUpdateTimer.Restart();
               EcgStatus status = StatusList.LastStatus as EcgStatus;
               if (status != null)
               {
                  UpdateDeviceParameters(status);
               }
               else
               {
                  Logger.Error("EcgDriver.Run: status was null");
               }
            }
            return true;
         }

         /// <summary>
         /// Stopping the timer makes Run's elapsed check stay below five seconds until the timer
         /// restarts.
         /// </summary>
         public override bool ShuttingDown()
         {
            deviceParamUpdateTimer.Stop();
            return true;
         }

      #endregion

      #region destructor

      ~EcgDriver()
      {
         Dispose(false);
      }

      #endregion

      #region private methods

         /// <summary>
         /// Messages for other devices are ignored. ReceiveDeviceParameter is accepted with no
         /// action, other commands are not handled at all, and only literal data is parsed.
         /// </summary>
         protected override void DispatchUnhandledMessageFromDevice(Message message)
         {
            if (message.Device != ESignalSourceIdentifier.Ecg)
            {
               return;
            }

            if (message.MessageData == null)
            {
                Logger.Error("ECGDriver.DispatchUnhandledMessageFromDevice: message.MessageData was null");
                return;
            }

            switch (message.HwCommand)
            {
               case EHwCommand.ReceiveDeviceParameter:
               {
                  break;
               }
               case EHwCommand.ReceiveLiteralCommand:
               {
                  HandleLiteralData(message.MessageData);
                  break;
               }
            }
         }

         /// <summary>
         /// Hands over the current queue and replaces it with an empty one, so commands queued
         /// afterwards go out on the next call and not in this snapshot.
         /// </summary>
         internal override ReadOnlyCollection<Message> GetMessagesToBeSentToDevice()
         {
            ReadOnlyCollection<Message> messages = new(messagesToSend);
            messagesToSend = [];
            return messages;
         }

         /// <summary>
         /// StopDevice is empty, so this only forwards to the base class.
         /// </summary>
         protected override void Dispose(bool disposing)
         {
            StopDevice();
            base.Dispose(disposing);
         }

      #endregion

      #region HwStreamSignals/HwSignal handling methods

         /// <summary>
         /// For each non-null status sample, a value of 247 pushes 1 to the pacing signal and drops
         /// that status sample by returning null. Any other value pushes 0 and passes through
         /// unchanged, and samples of all other signals also pass through unchanged.
         /// </summary>
         protected override short? PreviewSample(HwSignal hwSignal, double absoluteTime, short? sampleValueRaw)
         {
            if (hwSignal.SignalIdentifier == ESignalIdentifier.EcgStatus &&
                sampleValueRaw != null)
            {
               if (sampleValueRaw == 247)
               {
                  // pacing pulse
                  pacingWaveSignal.PushUnscaledSignalData(absoluteTime, 1);
                  return null;
               }
               else
               {
                  pacingWaveSignal.PushUnscaledSignalData(absoluteTime, 0);
               }
            }
            return sampleValueRaw;
         }

      #endregion

      #region ECG methods

         /// <summary>
         /// The cable is assigned first so that the ChannelSelection setter restricts channels
         /// against the new cable. Both callers pass hwEcgMelrotorSettings.Setting, so the
         /// parameter and the reference agree.
         /// </summary>
         private void UpdateSettings(EcgMelrotorSettings ecgSettings)
         {
            ConnectedCable        = ecgSettings.EcgCable;

            //channel
            switch (hwEcgMelrotorSettings.Setting.EcgChannel)
            {
               case EEcgChannel.All :
               {
                  ChannelSelection = EEcgChannels.FiveLeads;
                  break;
               }
               case EEcgChannel.Ecg1:
               {
                  ChannelSelection = EEcgChannels.I;
                  break;
               }
               case EEcgChannel.Ecg2:
               {
                  ChannelSelection = EEcgChannels.II | EEcgChannels.Respiratory;
                  break;
               }
               case EEcgChannel.Ecg3:
               {
                  ChannelSelection = EEcgChannels.III;
                  break;
               }
               // Channel values not listed keep the current selection.
               default:
               {
                  // do not change setting for all other
                  break;
               }
            }

            // Each of these setters queues its command only if the new value differs from the
            // current one.
            AmplificationStage    = ecgSettings.EcgAmplificationStage;
            LineFrequencyFilter   = ecgSettings.EcgLineFrequencyFilter;
            BasicBandwidthMode      = ecgSettings.EcgBasicBandwidthMode;
            EmgFilterEnable         = ecgSettings.EcgEmgFilterEnable;
            PacemakerDetectionEnable = ecgSettings.EcgPacemakerDetectionEnable;
         }

         /// <summary>
         /// Maps the requested stage to a gain, with Stage1 giving 32, Stage3 128, Stage4 256, and
         /// any other stage 64; for example, Stage3 sets gain 128 and the fixed offset 123.5 on all
         /// seven lead signals.
         /// </summary>
         private void AdjustScaling()
         {
            double gain;
            switch (AmplificationStage)
            {
               case EEcgAmplificationStage.Stage1:
               {
                  gain = 32;
                  break;
               }
               case EEcgAmplificationStage.Stage3:
               {
                  gain = 128;
                  break;
               }
               case EEcgAmplificationStage.Stage4:
               {
                  gain = 256;
                  break;
               }
               default:
               {
                  gain = 64;
                  break;
               }
            }
            Logger.Info(CultureInfo.InvariantCulture, "ECGDriver: adjusting signal scaling for amplification {0} -> new gain = {1}", AmplificationStage, gain);
            foreach (HwSignal highFrequentSignal in highFrequentSignals)
            {
               highFrequentSignal.SignalScaling.Offset = 123.5;
               highFrequentSignal.SignalScaling.Gain = gain;
            }
         }

         /// <summary>
         /// The first byte is the message id, and anything of two bytes or fewer is ignored. A
         /// status message needs at least six bytes and uses bytes 2 to 5, skipping byte 1.
         /// </summary>
         private void HandleLiteralData(Collection<byte> data)
         {
            if (data.Count > 2)
            {
               int messageId = data[0];

               switch (messageId)
               {
                  case 0xFC:
                  {
                     if (data.Count > 5)
                     {
                        HandleStatus(data[2], data[3], data[4], data[5]);
                     }
                     break;
                  }
                  case 0xFD:
                  {
                     // The text runs from byte 1 up to the first zero byte, or to the end when
                     // there is none. For example, [0xFD, 'A', 'B', 0] gives terminatorPos 3 and
                     // the text "AB".
                     List<byte> bytes = new(data);
                     int terminatorPos = bytes.IndexOf(0);
                     int numChars = terminatorPos > 0 ? terminatorPos : bytes.Count;

                     Identification = Encoding.ASCII.GetString(bytes.ToArray(), 1, numChars - 1);
                     FactorySettings.Instance.AddVersionInformation("ECG", Identification);
                     Logger.Info(CultureInfo.InvariantCulture, "ECGDriver received device identification: '" + Identification + "'");
                     break;
                  }
               }
            }
         }

         /// <summary>
         /// Only the low four bits of devStatus are kept, and that masked value is what EcgStatus
         /// receives; for example, 0x31 masks to 1 and sets PacemakerDetected.
         /// </summary>
         private void HandleStatus(byte electrodeMask, byte channelMask, byte ekgStatus, byte devStatus)
         {
            devStatus &= 0x0F;
            int pacingPulsesPerMinute = devStatus <= 1 ? 0 : devStatus;
            int transmissionFrequency = devStatus == 0x0A ? 10 : 0;

            if (devStatus == 0)
            {
                PacemakerDetected = false;
            }
            else if (devStatus == 0x01)
            {
                PacemakerDetected = true;
            }

            if (ConnectedCable == EEcgCable.None)
            {
               transmissionFrequency = 0; // 0 Hz indicates an absent ECG cable, so when the cable is not connected, set Tx frequency to 0.
               pacingPulsesPerMinute = 0;
            }

            // Without a time converter no status can be timestamped, so the message is dropped
            // after logging.
            if (HwTimeConverter == null)
            {
                Logger.Error("ECGDriver.HandleStatus: HwTimeConverter was null");
                return;
            }

            // The device reports no warning or error id in this message.
            EcgStatus status = new EcgStatus(this, HwTimeConverter.CurrentAbsoluteTime(), CommunicationStatus == EHwCommunicationStatus.Ok,
                                             0, 0, CommunicationStatus, cable,
                                             (EEcgElectrodes)electrodeMask, channelMask, ekgStatus, devStatus);
            // StartingUp and Run both read StatusList.LastStatus to compare the device state with
            // the requested settings.
            StatusList.PushStatusData(status);
         }

         /// <summary>
         /// Before startup succeeds, or whenever the device is not at 300 Hz, it resends four base
         /// parameters unconditionally without affecting the result. A mismatch in amplification,
         /// channels or line filter resends that value and makes the result false. An EMG mismatch
         /// is resent but still leaves the result true.
         /// </summary>
         private bool UpdateDeviceParameters(EcgStatus status)
         {
            if (status == null)
            {
               return false;
            }

            bool paramsOk = true;

            if (!startupReady ||
                status.TransmissionFrequency != EEcgTransmissionFrequency.Freq300Hz)
            {
               Logger.Info(CultureInfo.CurrentCulture, "ECGDriver: UpdateDeviceParameters(), status = '{0}'", status);

               SendTransmissionFrequency();
               SendBasicBandwidthMode();
               SendBlockQRSDetectionOnInterference();
               SendPacemakerDetection();
            }

            if (status.AmplificationStage != AmplificationStage)
            {
               Logger.Info(CultureInfo.InvariantCulture, "ECGDriver: requesting amplification stage '" + AmplificationStage.ToString() + "', current = '" + status.AmplificationStage.ToString() + "'.");
               paramsOk = false;
               SendAmplificationStage();
            }

            if (status.TransmittedChannels != ChannelSelection)
            {
               Logger.Info(CultureInfo.InvariantCulture, "ECGDriver: requesting channels '" + ChannelSelection.ToString() + "', current = '" + status.TransmittedChannels.ToString() + "'.");
               paramsOk = false;
               SendChannelSelection();
            }

            if (status.LineFrequencyFilter != LineFrequencyFilter)
            {
               Logger.Info(CultureInfo.InvariantCulture, "ECGDriver: requesting line frequency filter '" + LineFrequencyFilter.ToString() + "', current = '" + status.LineFrequencyFilter.ToString() + "'.");
               paramsOk = false;
               SendLineFrequencyFilter();
            }

            if (status.EmgFilter != EmgFilterEnable)
            {
                SendEmgFilter();
            }

            return paramsOk;
         }

         private void SendBasicBandwidthMode()
         {
            SendParameter(EEcgCommand.SetBandwidth, (byte)BasicBandwidthMode);
         }

         private void SendTransmissionFrequency()
         {
            SendParameter(EEcgCommand.SetTransmissionFrequency, (byte)EEcgTransmissionFrequency.Freq300Hz);
         }

         /// <summary>
         /// Scaling follows the requested stage at once, before any status confirms that the device
         /// switched.
         /// </summary>
         private void SendAmplificationStage()
         {
            SendParameter(EEcgCommand.SetWaveformAmplification, (byte)AmplificationStage);
            AdjustScaling();
         }

         private void SendBlockQRSDetectionOnInterference()
         {
            SendParameter(EEcgCommand.BlockQrsDetectionOnInterference, 0x30);
         }

         private void SendChannelSelection()
         {
            SendParameter(EEcgCommand.SetChannelSelection, (byte)ChannelSelection);
         }

         private void SendLineFrequencyFilter()
         {
            SendParameter(EEcgCommand.SetFilterLineFreq, (byte)LineFrequencyFilter);
         }

         private void SendEmgFilter()
         {
            // The flag goes out as the ASCII character '1' or '0' rather than as the byte value 1
            // or 0.
            SendParameter(EEcgCommand.SetFilterEmg, Encoding.ASCII.GetBytes(EmgFilterEnable ? "1" : "0")[0]);
         }

         private void UpdateElectrodes()
         {
            SendParameter(EEcgCommand.UpdateElectrodes, 0x30);
         }

         private void SendPacemakerDetection()
         {
            SendParameter(EEcgCommand.SetPacemakerDetection, PacemakerDetectionEnable ? PacemakerDetectionInRespiration : PacemakerDetectionOff);
         }

         /// <summary>
         /// A single-byte message carrying only the command code, unlike SendParameter's two bytes.
         /// </summary>
         private void RequestIdentification()
         {
            Collection<byte> bytes = new(new List<byte>() { (byte)EEcgCommand.RequestIdentification });
            Message msgToBeSent = new(ESignalSourceIdentifier.Ecg, (byte)EHwCommand.SendLiteralCommand, bytes);
            messagesToSend.Add(msgToBeSent);
         }

         /// <summary>
         /// Every command is only queued here; nothing reaches the device until the lower layer
         /// calls GetMessagesToBeSentToDevice.
         /// </summary>
         private void SendParameter(EEcgCommand command, byte parameterValue)
         {
            Collection<byte> bytes = new(new List<byte>() { (byte)command, parameterValue });
            Message msgToBeSent = new(ESignalSourceIdentifier.Ecg, (byte)EHwCommand.SendLiteralCommand, bytes);
            messagesToSend.Add(msgToBeSent);
         }

      #endregion

      #region private plain/simple/primitives types fields

         private EEcgAmplificationStage amplificationStage;

         private EBasicBandwidthMode basicBandwidthMode;

         private EEcgCable cable;

         private EEcgChannels channels;

         private bool emgFilterEnable;

         private EEcgLineFrequencyFilter lineFrequencyFilter;

         private bool pacemakerDetectionEnable;

         /// <summary>
         /// Counts StartingUp calls that get past the early returns, for the give-up limit.
         /// </summary>
         private int startupIteration;

         private bool startupReady;

         /// <summary>
         /// AbsoluteTime of the last status that StartingUp evaluated; starts at 0.
         /// </summary>
         private double startupStatusTime;

      #endregion

      #region private not-plain/not-simple/no-primitive types fields

         // to application
         private readonly List<IHwStreamSignals> dataStreamsFromHw = new();

         /// <summary>
         /// Started when startup succeeds, restarted by Run at each check, and stopped in
         /// ShuttingDown.
         /// </summary>
         private readonly Stopwatch deviceParamUpdateTimer = new();

         private readonly Collection<HwSignal> highFrequentSignals = new();

         private readonly Collection<HwSignal> lowFrequentSignals = new();

         private readonly HwSignal pacingWaveSignal;

         private readonly SettingReference<EcgMelrotorSettings> hwEcgMelrotorSettings;

         // to lower layers
         private Collection<Message> messagesToSend = new();
      #endregion
   }
}
