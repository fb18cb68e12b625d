/*
 * Owns the hardware manager and the one active measurement, and drives both through a regular
 * Update call. A live measurement is built over the shared instrument and device statuses, or a
 * stored one is loaded from XML; either way it replaces the previous one through the
 * ActiveMeasurement setter, which disposes the old measurement and raises
 * ActiveMeasurementChanged. Update pushes changed patient settings into a live or running
 * measurement, lets it process data, refreshes device statuses and flushes data at most every five
 * seconds. Saving a cropped measurement first copies its data files into a new "_cropped"
 * directory.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.ArmCuff;
using Jalmetor.NovaScope.HardwareInterface.NIBPM;
using Jalmetor.NovaScope.HardwareInterface.Ohmeda;
using Jalmetor.NovaScope.Hardware;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.Model
{
    /// <summary>
    /// A class that holds a model of an NovaScope system.
    /// </summary>
    public class ModelManager
    {
        private const string CroppedPostfix = "_cropped";
        /// <summary>
        /// Matches a path ending in "_cropped (n)", with optional whitespace before the
        /// parenthesis, and captures the digits n; the match is case-sensitive.
        /// </summary>
        private static readonly Regex CroppedFileRegex = new Regex(@"_cropped\s*\((\d+)\)$");

        private readonly InstrumentStatus instrumentStatus = new();
        private readonly SettingReference<PatientSettings> patientSettingsRef;
        private readonly SettingsManager settingsManager;
        private Measurement? activeMeasurement;
        /// <summary>
        /// Ticks of the last flush, read from the regional time zone clock; starting at zero makes
        /// the first Update flush.
        /// </summary>
        private long lastWriteToDiskTime;



        public ModelManager(SettingsManager settingsManager)
        {
            this.settingsManager = settingsManager;

            patientSettingsRef = this.settingsManager.GetSetting<PatientSettings>("PatientSettings");

            HwManager = new HwManager();
            // Instrument events (Portapres) become markers of the active measurement
            HwManager.HardwareSignalEvent += (sender, e) => ActiveMeasurement?.HardwareSignalEvent(sender, e);
        }

        /// <summary>
        /// Event is fired when the active measurement changes. E.g. because a new live measurement is started or a stored measurement is loaded.
        /// </summary>
        public event EventHandler<ActiveMeasurementChangedEventArgs> ActiveMeasurementChanged = (_, _) => { };

        public ReadOnlyCollection<DeviceStatus> DeviceStatuses
        {
            get { return instrumentStatus.DeviceStatuses; }
        }

        public Measurement? ActiveMeasurement
        {
            get
            {
                return activeMeasurement;
            }

            // Replacing a measurement notifies subscribers with null before the old one is
            // disposed, then again with the new value; e.g. setting null while a measurement is
            // active raises two null notifications, while setting a measurement when none is
            // active raises one.
            private set
            {
                if (activeMeasurement != null)
                {
                    OnActiveMeasurementChanged(null);
                    activeMeasurement.Dispose();
                    activeMeasurement = null;
                }

                activeMeasurement = value;

                OnActiveMeasurementChanged(activeMeasurement);
            }
        }

        public IHardware HwManager { get; }


        /// <summary>
        /// Registers the status list of each device whose functionality exists and reports
        /// IsAvailable; other devices contribute no status.
        /// </summary>
        public void ConnectInstrument()
        {
            foreach (IHwDevice device in HwManager.Instrument.Devices)
            {
                IHwDeviceFunctionality? functionality = device.IDeviceFunctionality;

                if (functionality is not null && functionality.IsAvailable)
                {
                    instrumentStatus.AddHwStatus(functionality.DeviceType, device.IDeviceFunctionality.StatusList);
                }
            }
        }

        public void ConnectLiveMeasurement(string location, EApplication application, ESignalIdentifier modelFlowInputSignalId, double liveDelaySec)
        {
            var measurement = new Measurement(settingsManager.GetSetting<RegionalSettings>("RegionalSettings"), HwManager.Instrument, instrumentStatus, location, application, modelFlowInputSignalId, liveDelaySec);
            // Ohmeda outputs are attached before the assignment below, so ActiveMeasurementChanged
            // subscribers receive an already wired measurement.
            ConnectOhmedaSignals(measurement);

            ActiveMeasurement = measurement;
        }

        public void PauseLiveMeasurement()
        {
            // Acts only in the IsJustLive state; with no active measurement the null-coalescing
            // yields false and nothing happens.
            if (ActiveMeasurement?.IsJustLive ?? false)
            {
                ActiveMeasurement?.AddNaN();
            }
        }

        public void LoadMeasurement(string fileName)
        {
            FileIOXml fileIO = new();
            Measurement? measurement = fileIO.LoadFile(fileName);

            // A null result or a MeasurementBegin of zero or less is rejected, and the current
            // active measurement stays in place.
            if (measurement != null && measurement.MeasurementBegin > 0)
            {

                measurement.ConnectDataStorage();

                //Fix for existing PN-signals
                TimeSpan measurementLength = TimeConverter.AbsoluteTimeToDateTime(measurement.MeasurementEnd) - TimeConverter.AbsoluteTimeToDateTime(measurement.MeasurementBegin);
                // If the first waveform signal is longer than the recorded span, the end is stretched to cover
                // it; e.g. 60000 samples at 100 Hz give 600000 ms.
                Signal? pn = measurement.Signals.FirstOrDefault(signal => signal.SignalType == ESignalType.Waveform);
                if(pn is not null)
                {
                    // Length is sample count over sample rate, and only the first waveform signal
                    // is considered; the value is truncated to whole milliseconds below.
                    double pnLengthInMs = 1000 * pn.LargeList.SourceDataCount / pn.SampleRate;
                    TimeSpan pnLength = new TimeSpan(0, 0, 0, 0, (int) pnLengthInMs);
                    if (pnLength>measurementLength)
                    {
                        // This only lengthens the measurement; a shorter waveform leaves
                        // MeasurementEnd unchanged.
                        measurement.MeasurementEnd = TimeConverter.DateTimeToAbsoluteTime(TimeConverter.AbsoluteTimeToDateTime(measurement.MeasurementBegin) + pnLength);
                    }
                }

                ActiveMeasurement = measurement;
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "ModelManager: Invalid measurement loaded, meta-data file: " + Measurement.AnonymizePath(fileName));
            }
        }

        /// <summary>
        /// Saves into the active measurement's own storage directory; a cropped measurement is
        /// redirected by the overload below.
        /// </summary>
        public string SaveMeasurement()
        {
            if (ActiveMeasurement == null)
            {
                Logger.Error("ModelManager.SaveMeasurement: ActiveMeasurement was null ");
                throw new NullReferenceException("ActiveMeasurement was null");
            }

            string saveString = ActiveMeasurement.MeasurementStorageDirectory;
            saveString = SaveMeasurement(saveString);

            return saveString;
        }

       

        public string SaveMeasurement(string storagePath)
        {
            if (ActiveMeasurement == null)
            {
                Logger.Error("ModelManager.SaveMeasurement: ActiveMeasurement was null ");
                throw new NullReferenceException("ActiveMeasurement was null");
            }

            FileIOXml fileIO = new();

            // A cropped measurement is not written over its source: a fresh "_cropped" directory
            // is chosen, the flag is cleared and the data files are copied there before the XML is
            // stored.
            if (ActiveMeasurement.IsCropped)
            {
                storagePath = CreateCroppedStoragePath(storagePath);
                // Cleared before copying, so a later save through this overload does not create
                // another cropped directory unless the measurement is cropped again.
                ActiveMeasurement.IsCropped = false;
                CopyDataStorage(ActiveMeasurement, storagePath);
            }

            return Path.GetDirectoryName(fileIO.StoreFile(ActiveMeasurement, storagePath))!;
        }

        public void RemoveActiveMeasurement()
        {
            ActiveMeasurement = null;
        }

        /// <summary>
        /// Updates the model from signal and various device updates. Must be called regularly for the model to do something.
        /// </summary>
        public void Update(bool waitForTaskCompletion)
        {
            Measurement? currentMeasurement = ActiveMeasurement;

            if (currentMeasurement != null && (currentMeasurement.IsLive || currentMeasurement.IsRunning))
            {
                // Patient settings reach only a live or running measurement, and only when changed
                // since the last Update.
                if (patientSettingsRef.IsChanged)
                {
                    patientSettingsRef.Update();
                    currentMeasurement.PatientData = patientSettingsRef.Setting;
                }
            }

            if (!(currentMeasurement?.IsJustLive ?? false))
            {
                // Hardware signal data is cleared whenever there is no active measurement or it is
                // not in the IsJustLive state.
                ClearHwSignals();
            }




            if (currentMeasurement is not null && (currentMeasurement.IsLive || currentMeasurement.IsRunning))
            {
                currentMeasurement.Update(waitForTaskCompletion);
            }

            foreach (DeviceStatus deviceStatus in instrumentStatus.DeviceStatuses)
            {
                // The flag is true when there is no measurement or it is not in the IsJustLive
                // state.
                deviceStatus.UpdateDataFromHardware(!(currentMeasurement?.IsJustLive ?? false));
            }

            DateTime time = SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow;
            // Throttles flushing to once per five seconds: after a flush at 12:00:00, an Update at
            // 12:00:04 gives 11:59:59 and skips, one at 12:00:06 gives 12:00:01 and flushes;
            // waitForTaskCompletion bypasses the wait.
            time = time.AddSeconds(-5);
            if (time.Ticks > lastWriteToDiskTime || waitForTaskCompletion)
            {
                // Measurement data is flushed only while running or when waitForTaskCompletion is
                // set, though both flush calls run on every five-second tick.
                bool flushMeasurementData = (currentMeasurement is not null && currentMeasurement.IsRunning) || waitForTaskCompletion;
                currentMeasurement?.FlushSignals(flushMeasurementData);
                instrumentStatus?.FlushData(flushMeasurementData);

                lastWriteToDiskTime = SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow.Ticks;
            }

            // Each Update forwards the time of the last NIBPM status, or NaN, together with the
            // NIBPM PhysiocalActive flag to the Ohmeda interface.
            if(HwManager.Instrument?.Nibpm is not null && HwManager.Instrument.Nibpm?.StatusList?.LastStatus is not null)
            {
                HwManager.Instrument.Ohmeda.PhysiocalActive(HwManager.Instrument.Nibpm.StatusList.LastStatus?.AbsoluteTime ?? double.NaN, HwManager.Instrument.Nibpm.PhysiocalActive);
            }
        }

        /// <summary>
        /// Copies the (cropped) data files into the new directory and points the data lists at the copies
        /// </summary>
        private static void CopyDataStorage(Measurement measurement, string directory)
        {
            // Storage is disconnected before copying and reconnected only after every container
            // points at the new directory.
            measurement.DisconnectFromStorage();
            MeasurementDirectory.CreateDirectory(directory);

            foreach (LargeListContainer container in measurement.SignalContainers.Select(sc => sc.LargeListContainer)
                         .Concat(measurement.DeviceStatuses.Select(ds => ds.Data.Container)))
            {
                // Every Y data file plus the X data file is copied, overwriting files of the same
                // name; paths that do not exist on disk are skipped.
                foreach (string dataFile in container.YData.Select(y => y.DataStoragePath).Append(container.XData.DataStoragePath).Where(File.Exists))
                {
                    File.Copy(dataFile, Path.Combine(directory, Path.GetFileName(dataFile)), true);
                }

                container.ChangeDataStorageDirectory(directory);
            }

            measurement.ConnectDataStorage();
        }

        /// <summary>
        /// Creates a "_cropped" storage path.
        /// </summary>
        /// <param name="storagePath">Path to base the new path on.</param>
        /// <returns>New storage path for cropped measurement.</returns>
        private static string CreateCroppedStoragePath(string storagePath)
        {
            // Examples: ".../m1" becomes ".../m1_cropped", or ".../m1_cropped (1)" and upward if
            // that exists; ".../m1_cropped (3)", if it exists, becomes ".../m1_cropped (4)" or the
            // next free number; a path the regex matches that does not exist is returned
            // unchanged.
            int counter = 1;
            Match match = CroppedFileRegex.Match(storagePath);

            if (match.Success)
            {
                counter = Convert.ToInt32(match.Groups[1].Value, CultureInfo.InvariantCulture) + 1;
            }
            else
            {
                if (!storagePath.EndsWith(CroppedPostfix, StringComparison.OrdinalIgnoreCase))
                {
                    storagePath += CroppedPostfix;
                }

                if (Directory.Exists(storagePath))
                {
                    storagePath += " (1)";
                }
            }

            while (Directory.Exists(storagePath))
            {
                // Each pass writes counter into the trailing number and then increments it; from
                // the " (1)" start the first pass writes (1) again, so the search effectively
                // continues at (2).
                storagePath = CroppedFileRegex.Replace(storagePath, $"_cropped ({counter++})");
            }

            return storagePath;
        }

        private void ConnectOhmedaSignals(Measurement measurement)
        {
            IOhmeda ohmeda = HwManager.Instrument.Ohmeda;

            ohmeda.PrintHeader();

            foreach (IOhmedaSignal ohmedaOutputSignal in ohmeda.OhmedaOutputs)
            {
                // Each Ohmeda output is attached to the first signal whose hardware identifier
                // equals its own; outputs without such a signal stay unconnected.
                measurement.Signals.FirstOrDefault(signal => signal.HwSignal?.SignalIdentifier == ohmedaOutputSignal.SignalIdentifier)?.AddOutput(ohmedaOutputSignal);
            }
        }

        private void ClearHwSignals()
        {
            foreach (IHwSignal signal in HwManager.Instrument.Devices.SelectMany(device => device.DataStreamsFromHw.SelectMany(dataStream => dataStream.Signals)))
            {
                signal.ClearSignalData();
            }
        }

        private void OnActiveMeasurementChanged(Measurement? measurement)
        {
            // The event starts with an empty handler, so it can be raised without a null check.
            ActiveMeasurementChanged(this, new ActiveMeasurementChangedEventArgs(measurement));
        }

    }
}
