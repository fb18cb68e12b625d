/*
 * Represents one recording session. It wires an instrument's hardware signals into disk-backed
 * large lists under a per-measurement directory, and it keeps time-sorted user markers, recording
 * regions, reports and calibration state. The first constructor starts a live session from the
 * instrument's devices. The second rebuilds a stored session in Review mode and, when
 * GATResults.xml is present, recomputes maneuver results and the markers derived from them. The
 * private Mode decides whether times come from the wall clock (Live), the playback time base or
 * the stored end value. In live use the caller runs StartLive, then Update on each tick, then
 * StopLive; Dispose detaches instrument handlers and releases storage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.Algorithms;
using Jalmetor.NovaScope.Model.Exceptions;
using Jalmetor.NovaScope.Model.GAT;
using Jalmetor.NovaScope.Model.GAT.Calculations;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.ArmCuff;
using Jalmetor.NovaScope.HardwareInterface.ExpansionBoard;
using Jalmetor.NovaScope.HardwareInterface.NIBPM;
using Jalmetor.NovaScope.Debug;
using Jalmetor.NovaScope.HardwareInterface.AnalogIO;
using Jalmetor.NovaScope.Model.CRT;

namespace Jalmetor.NovaScope.Model
{
    public class Measurement : IDisposable
    {
        /// <summary>
        /// Labels that contain this text mark markers produced by maneuver calculations.
        /// RemoveAutoGeneratedMarkers blanks and hides them before a recalculation, and
        /// AddAutoGeneratedMarkers never appends a new label to a marker that already carries it.
        /// </summary>
        public const string MarkerPhase = "M Phase";
        /// <summary>
        /// Replaces the patient name, physician and identification wherever anonymising finds them,
        /// in labels, comments, paths and the patient fields themselves.
        /// </summary>
        private const string AnonymousReplacementString = "*****";

        private readonly GeneralSystemSettings generalSystemSettings;
        private readonly string id;
        private readonly InstrumentStatus instrumentStatus;
        private readonly List<Marker> markers = new List<Marker>();
        /// <summary>
        /// Guards the markers list. UserMarkers copies the list under this lock, and AddMarker and
        /// Update add under it. Callers of UserMarkersNoLock get the live list and must hold this
        /// lock themselves while they use it.
        /// </summary>
        public readonly object MarkersLock = new object();
        /// <summary>
        /// Recording regions. A region without an end time is still open, and AddRecordingMarker
        /// opens and closes regions by matching their labels.
        /// </summary>
        private readonly List<MarkerRecording> recordingMarkers = new List<MarkerRecording>();
        private readonly List<Report> reports = new List<Report>();
        private readonly object reportsLock = new object();
        /// <summary>
        /// Serialises SaveMetadata, so two threads never write the metadata file at the same time.
        /// </summary>
        private readonly object saveMetadataLock = new object();
        private readonly List<SignalContainer> signalContainers = new List<SignalContainer>();
        private readonly List<Signal> signals = new List<Signal>();
        private readonly List<IHwSignal> userMarkersOutputHwSignals = new List<IHwSignal>();

        private readonly SettingReference<MeasurementSettings> measurementSettingsRef;
        private readonly SettingReference<RegionalSettings> regionalSettingsRef;

        private Signal airwayPressureSignal;
        private bool disposed;
        private FlowCalibration flowCalibration;
        private Signal gripForceSignal;
        /// <summary>
        /// Numbers the "Hardware marker N" labels that Update creates. It starts at 1 and is
        /// post-incremented for each hardware marker added.
        /// </summary>
        private int hwMarkers = 1;
        private Signal heightSignal;
        private IInstrument instrument;
        /// <summary>
        /// Set only by the static Anonymize. While it is true, the MeasurementIdentifier setter
        /// appends a GUID on a name clash instead of throwing, and it does not move the storage
        /// directory.
        /// </summary>
        private bool isAnonymising;
        private bool isPressureCalibrationActive;
        private bool isRecordingMarkerActive;

        private bool isRunning;
        /// <summary>
        /// Source index in the SysFinAPModelFlow large list at the moment Physiocal was last
        /// switched on. GetBeatsSinceLastPhysiocalEnable subtracts it from the current index.
        /// </summary>
        private int lastTimeIndexAfterPhysiocalEnable = 1;
        /// <summary>
        /// Start and stop screen times of the last pressure calibration. The stop time is 0 while a
        /// calibration is still running, and CheckPressureCalibrationActive reads that as still
        /// active.
        /// </summary>
        private double lastPressureCalibrationStartTime;
        private double lastPressureCalibrationStopTime;
        /// <summary>
        /// Stored end time, returned by MeasurementEnd in Review mode and used by
        /// MeasurementLength. StopLive freezes the live end into it.
        /// </summary>
        private double measurementEnd;
        private string measurementIdentifier = string.Empty;
        private string measurementStorageDirectory = string.Empty;
        private string measurementStorageRoot = string.Empty;
        private PressureCalibration pressureCalibration;
        private Signal respiratorySignal;
        /// <summary>
        /// Numbers the markers made by the parameterless AddUserMarker, starting at 1.
        /// </summary>
        private int usersMarkers = 1;

        /// <summary>
        /// The order of steps matters here. The settings references must be set before
        /// MeasurementIdentifier can build a name from its template. The storage root and
        /// Instrument must be set before InitialiseSignals creates one data file per hardware
        /// signal inside MeasurementStorageDirectory. Mode becomes Live only after the signals
        /// exist.
        /// </summary>
        internal Measurement(SettingReference<RegionalSettings> regionalSettingsRef, IInstrument instrument, InstrumentStatus instrumentStatus,
                             string measurementStorageRoot, EApplication applicationType,
                             ESignalIdentifier modelFlowInputSignalId, double liveDelaySec)
        {
            id = ObjectIdMap.GetId(this);


            this.regionalSettingsRef = regionalSettingsRef;
            generalSystemSettings = SettingsManager.Instance.GetSettingOnly<GeneralSystemSettings>("GeneralSystemSettings");
            measurementSettingsRef = SettingsManager.Instance.GetSetting<MeasurementSettings>("MeasurementSettings");

            // Starts with empty patient settings that are tied to no application; the patient data
            // is filled in later through PatientData.
            PatientData = new PatientSettings(string.Empty, ESettingsType.Instrument, false, new Collection<EApplication>());

            switch (applicationType)
            {
                case EApplication.NovaScope:
                default:
                    ActiveApplication = new AppNovaScope();
                    // For NovaScope the model flow input is always FinAP, whatever value the
                    // caller passed in.
                    modelFlowInputSignalId = ESignalIdentifier.FinAP;
                    break;
                case EApplication.CRT:
                    ActiveApplication = new AppCrtProtocol();
                    break;
                case EApplication.GAT:
                    ActiveApplication = new GAT.AppGAT();

                    break;
            }

            // For CRT and GAT the caller's identifier is kept; only the NovaScope branch overrides
            // it.
            ModelFlowInputSignalId = modelFlowInputSignalId;

            Properties = new MeasurementProp();

            // start with default
            WriteToDiskDelay = 5;
            Cursor = new Cursor();
            RangeSelection = new Range();

            LastUserMarker = null;
            // Assigning through the property applies the IsNovaScopeApplication redirection, so
            // the stored root may differ from the argument.
            MeasurementStorageRoot = measurementStorageRoot;
            Instrument = instrument;
            this.instrumentStatus = instrumentStatus;

            TimeConverter = new TimeConverter();

            // Instrument must be set before this call. With no instrument, the device loop runs
            // over an empty collection and no signals or containers are created.
            InitialiseSignals();

            Mode = ETimeBaseMode.Live;
            // A new measurement always starts in Live mode; liveDelaySec is passed to the time
            // base for that mode.
            TimeBase.UpdateMode(Mode, liveDelaySec);

            IsFlowCalibrated = false;
            IsPressureCalibrated = false;
            IsCalibrateEnabled = true;
            // Reading MeasurementIdentifier here builds the identifier from the template on first
            // use and caches it. The patient fields are still empty at this point, so
            // AnonymizePath returns it unchanged.
            Logger.Info("Measurement: storing {0} first in {1}, then move to {2}", AnonymizePath(MeasurementIdentifier, PatientData), MeasurementStorageRoot, measurementStorageRoot);
        }

        /// <summary>
        ///     Restore Measurement after storage or playback
        /// </summary>
        internal Measurement(string identifier, string storageDirectory, IAppModel application,
                             SettingReference<RegionalSettings> regionalSettingsRef,
                             DateTime measurementBegin, DateTime measurementEnd,
                             IList<SignalContainer> signalContainers, IList<DeviceStatus> deviceStatuses,
                             IList<Marker> markers, IList<Report> reports, IList<MarkerRecording> recordingMarkers, PatientSettings patientSettings)
        {
            // Rebuilds a stored measurement from lists loaded from disk. measurementSettingsRef is
            // never set on this path, so the MeasurementIdentifier getter never regenerates a name
            // and the stored identifier is kept. The storage root becomes the parent of the given
            // directory, so any later identifier change renames the folder within that parent.
            ActiveApplication = application;

            measurementIdentifier = identifier;
            measurementStorageDirectory = new DirectoryInfo(storageDirectory).FullName;
            MeasurementStorageRoot = new DirectoryInfo(storageDirectory).Parent?.FullName ?? string.Empty;
            measurementIdentifier.Equals(measurementStorageDirectory);
            PatientData = patientSettings;

            id = ObjectIdMap.GetId(this);

            this.regionalSettingsRef = regionalSettingsRef;
            generalSystemSettings = SettingsManager.Instance.GetSettingOnly<GeneralSystemSettings>("GeneralSystemSettings");

            Properties = new MeasurementProp();
            TimeConverter = new TimeConverter();
            // A fresh InstrumentStatus is filled further down with the stored device statuses
            // rather than with a live instrument's.
            instrumentStatus = new InstrumentStatus();
            // InitReviewMode switches Mode to Review before begin and end are assigned. The
            // MeasurementEnd assignment below therefore also passes the end time to TimeBase.
            InitReviewMode();

            MeasurementBegin = TimeConverter.DateTimeToAbsoluteTime(measurementBegin);
            MeasurementEnd = TimeConverter.DateTimeToAbsoluteTime(measurementEnd);

            // A passed list that is already a List<T> is used directly, so the caller and this
            // object share it. Any other collection type is copied.
            this.signalContainers = signalContainers as List<SignalContainer> ?? signalContainers.ToList();

            this.markers = markers as List<Marker> ?? markers.ToList();

            this.recordingMarkers = recordingMarkers as List<MarkerRecording> ?? recordingMarkers.ToList();

            this.reports = reports as List<Report> ?? reports.ToList();

            // Each container gets this measurement's TimeConverter. A signal is added only when no
            // earlier container already supplied that identifier, so for a duplicate identifier
            // the first container wins.
            foreach (SignalContainer container in signalContainers)
            {
                container.LargeListContainer.TimeConverter = TimeConverter;
                IEnumerable<Signal> newSignals = container.ModelSignals.Where(s1 => !signals.Exists(s2 => s2.SignalIdentifier == s1.SignalIdentifier));
                signals.AddRange(newSignals);
            }

            foreach (DeviceStatus deviceStatus in deviceStatuses)
            {
                deviceStatus.Data.Container.TimeConverter = TimeConverter;
                instrumentStatus.AddDeviceStatus(deviceStatus);
            }

            // AllExecutedManeuvers is still null at this point in construction, so maneuver data
            // is restored only when GATResults.xml exists in the storage directory. A file without
            // the expected root element throws.
            if (AllExecutedManeuvers == null && File.Exists(Path.Combine(MeasurementStorageDirectory, "GATResults.xml")))
            {
                AllExecutedManeuvers = new AllExecutedManeuvers();
                XElement executedManeuversNode = XDocument.Load(Path.Combine(MeasurementStorageDirectory, "GATResults.xml"))
                                                          .Element(GATSettings.XmlNames.AllExecutedManeuvers.ToString());
                if (executedManeuversNode == null)
                {
                    Logger.Error("Measurement.ctor: element for AllExecutedManeuvers not found");
                    throw new NullReferenceException("Measurement.ctor: element for AllExecutedManeuvers not found");
                }

                AllExecutedManeuvers.ParseSettingsNode(executedManeuversNode);

                // First throws when no SysReBAP signal was restored. Each visible maneuver's
                // periodogram is computed over its own span, EndTime minus BeginTime starting at
                // BeginTime, with a one-minute TimeSpan argument.
                Signal sysSignal = signals.First(s => s.SignalIdentifier == ESignalIdentifier.SysReBAP);
                foreach (ExecutedManeuver em in AllExecutedManeuvers.ExecutedManeuvers.Where(x => !x.HideManeuver))
                {
                    em.Periodogram = CalculateManeuverResults.CalculatePeriodogram(sysSignal, TimeConverter, em.BeginTime, em.EndTime - em.BeginTime,
                                                                                   new TimeSpan(0, 1, 0));
                }

                //remove old ManeuverResults, they will be calculated in the next step
                AllExecutedManeuvers.ExecutedManeuvers.ToList().ForEach(c => c.ManeuverResults = null);

                // The maneuvers are copied into a separate list before removal, so the collection
                // being changed is not the one being enumerated. Maneuvers with no steps are
                // dropped before the results are recalculated.
                foreach (ExecutedManeuver em in AllExecutedManeuvers.ExecutedManeuvers.ToList().ToList().FindAll(x => x.ExecutedManeuverSteps.ToList().Count == 0))
                {
                    AllExecutedManeuvers.ExecutedManeuvers.Remove(em);
                }

                CalculateResults();
            }

            // TimeUp reads this rate to check whether ten minutes of recording still fit on disk.
            BytesPerMinute = CalculateBytesPerTimeSpan(new TimeSpan(0, 1, 0));
        }

        public TimeBase TimeBase { get; } = new TimeBase();

        public PatientSettings PatientData { get; set; }

        public IAppModel ActiveApplication { get; }

        public TimeConverter TimeConverter { get; }

        /// <summary>
        ///     bool IsNibpmDeviceLiveData =>IsNibpmDevice? isNibpmDeviceLiveData updated every live sample:false otherwise true
        /// </summary>
        public bool IsNibpmDeviceLiveData { get; private set; } = true;

        public bool ManualPhysiocalStatus { get; set; } = true;

        /// <summary>
        ///     Get the measurement cursor
        /// </summary>
        public Cursor Cursor { get; private set; }

        /// <summary>
        ///     Get the measurement range
        /// </summary>
        public Range RangeSelection { get; private set; }

        /// <summary>
        ///     Create a list of MarkerUser
        /// </summary>
        public IList<Marker> UserMarkers
        {
            get
            {
                // Returns a copy taken under MarkersLock, so callers can enumerate it while other
                // threads add markers. Changes to the returned list do not reach the measurement,
                // but the Marker objects are the same instances.
                lock (MarkersLock)
                {
                    return markers.ToList();
                }
            }
        }

        /// <summary>
        ///     This function is used if you stopped the lock yourself
        /// </summary>
        public IList<Marker> UserMarkersNoLock => markers;

        public List<Report> UserReports
        {
            get
            {
                // Same copy-under-lock pattern as UserMarkers, for reports.
                lock (reportsLock)
                {
                    return reports.ToList();
                }
            }
        }

        public AllExecutedManeuvers AllExecutedManeuvers { get; set; }

        public IList<IHwSignal> UserMarkersOutputHwSignals => userMarkersOutputHwSignals;

        public IList<MarkerRecording> RecordingMarkers => recordingMarkers;

        public Marker PreviousUserMarker
        {
            get
            {
                // Relies on the markers being in time order, which AddMarker keeps by sorting.
                // Returns the last marker strictly before Cursor.X, and a marker exactly at the
                // cursor counts as neither previous nor next. Example: with markers at 10, 20 and
                // 30 and the cursor at 20, this returns 10 and NextUserMarker returns 30.
                Marker previousLabeledMarker = null;

                if (UserMarkers.Count > 0 && Cursor != null)
                {
                    foreach (Marker marker in UserMarkers)
                    {
                        if (marker.MarkerTime >= Cursor.X)
                        {
                            break;
                        }

                        previousLabeledMarker = marker;
                    }
                }

                return previousLabeledMarker;
            }
        }

        public Marker NextUserMarker
        {
            get
            {
                // Returns the first marker strictly after Cursor.X. It returns null when there is
                // no cursor or no later marker.
                if (Cursor != null)
                {
                    foreach (Marker marker in UserMarkers)
                    {
                        if (marker.MarkerTime > Cursor.X)
                        {
                            return marker;
                        }
                    }
                }

                return null;
            }
        }

        public MarkerRecording PreviousRecordingMarker
        {
            get
            {
                // Same search as PreviousUserMarker, but over visible recording regions only,
                // compared by their start times. Hidden regions are skipped, so navigation moves
                // only between regions that are shown.
                MarkerRecording previousLabeledMarker = null;

                if (RecordingMarkers.Count > 0 && Cursor != null)
                {
                    foreach (MarkerRecording marker in RecordingMarkers.Where(x => x.Visible))
                    {
                        if (marker.MarkerTime >= Cursor.X)
                        {
                            break;
                        }

                        previousLabeledMarker = marker;
                    }
                }

                return previousLabeledMarker;
            }
        }

        public MarkerRecording NextRecordingMarker
        {
            get
            {
                if (Cursor != null)
                {
                    foreach (MarkerRecording marker in RecordingMarkers.Where(x => x.Visible))
                    {
                        if (marker.MarkerTime > Cursor.X)
                        {
                            return marker;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        ///     Get the last user marker
        /// </summary>
        public MarkerUser LastUserMarker { get; private set; }

        public ICollection<SignalContainer> SignalContainers => signalContainers;

        /// <summary>
        ///     Get the measurement signals
        /// </summary>
        public ReadOnlyCollection<Signal> Signals => new ReadOnlyCollection<Signal>(signals);

        /// <summary>
        ///     Get the measurement device statuses
        /// </summary>
        public ReadOnlyCollection<DeviceStatus> DeviceStatuses => instrumentStatus.DeviceStatuses;

        /// <summary>
        ///     Get the measurement properties
        /// </summary>
        public MeasurementProp Properties { get; }

        /// <summary>
        ///     Get the instrument (cannot be set directly)
        /// </summary>
        public IInstrument Instrument
        {
            get => instrument;

            private set
            {
                // Handlers are removed from the old instrument before the new one is stored.
                // Replacing the instrument, or clearing it as Dispose does, therefore leaves no
                // subscription behind. All three handlers, including the arm cuff one, are
                // attached only when the instrument has an Nibpm.
                if (instrument?.Nibpm != null)
                {
                    instrument.Nibpm.CuffSwitched -= NIBPMCuffSwitched;
                    instrument.Nibpm.OnlineChanged -= OnlineChanged;
                    instrument.ArmCuff.MeasurementFinished -= OnArmCuffMeasurementFinished;
                }


                instrument = value;
                if (instrument?.Nibpm != null)
                {
                    instrument.Nibpm.CuffSwitched += NIBPMCuffSwitched;
                    instrument.Nibpm.OnlineChanged += OnlineChanged;
                    instrument.ArmCuff.MeasurementFinished += OnArmCuffMeasurementFinished;
                }
            }
        }

        /// <summary>
        ///     Get or set the measurement begin
        /// </summary>
        public double MeasurementBegin
        {
            // The begin time is the TimeConverter's relative time base, so changing it shifts
            // every relative time converted afterwards.
            get => TimeConverter.RelativeTimeBase;
            set => TimeConverter.RelativeTimeBase = value;
        }

        /// <summary>
        ///     Get or set the measurement end
        /// </summary>
        public double MeasurementEnd
        {
            get
            {
                // The source depends on the mode. Playback follows the time base's screen time,
                // Live returns the current regional time on each read, and Review returns the
                // stored field. During Live the end keeps moving, so two reads give different
                // values.
                if (IsPlayback)
                {
                    return TimeBase.ScreenTime;
                }

                if (IsJustLive)
                {
                    return TimeConverter.DateTimeToAbsoluteTime(SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow);
                }

                return measurementEnd;
            }

            set
            {
                measurementEnd = value;

                // In Review the new end is also passed to TimeBase so the time base follows it. In
                // other modes only the field changes.
                if (IsReview)
                {
                    TimeBase.UpdateMode(Mode, value);
                }
            }
        }

        /// <summary>
        ///     Get the measurement length
        /// </summary>
        public TimeSpan MeasurementLength => TimeConverter.RelativeTimeToTimeSpan(measurementEnd - TimeConverter.RelativeTimeBase);

        public int WriteToDiskDelay { get; set; }

        public bool TimeUp
        {
            get
            {
                // TimeUp is checked only while the measurement is running. Recording time is up
                // when the elapsed length exceeds MaxRecordingTime, or when free space on the
                // storage drive drops below ten minutes at BytesPerMinute. For example, at
                // 6,000,000 bytes per minute the limit is reached below 60,000,000 free bytes.
                if (IsRunning)
                {
                    TimeSpan length = TimeConverter.RelativeTimeToTimeSpan(MeasurementEnd - MeasurementBegin);

                    // max recording time over?
                    if (length.Ticks > generalSystemSettings.MaxRecordingTime.Ticks)
                    {
                        Logger.Info(CultureInfo.InvariantCulture, "Measurement: maximum recording time '{0}' reached!", generalSystemSettings.MaxRecordingTime);
                        return true;
                    }

                    double freeDiskSpace = new LogicalDisk(MeasurementStorageDirectory).FreeSpaceBytes;

                    // enough disk space for at least 10 minutes recording?
                    double requiredDiskSpace = BytesPerMinute * 10;


                    if (freeDiskSpace < requiredDiskSpace)
                    {
                        Logger.Info(CultureInfo.InvariantCulture, "Measurement: insufficient free disk space to continue recording!");
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        ///     Get the run-time data storage directory
        /// </summary>
        public string MeasurementStorageDirectory
        {
            get
            {
                // The path is rebuilt from the root and the identifier whenever it is unset or the
                // directory no longer exists, and the rebuild also redirects every container's
                // data files. The getter does not create the directory, which is why
                // ConnectDataStorage checks for it separately.
                if (string.IsNullOrEmpty(measurementStorageDirectory) ||
                    !Directory.Exists(measurementStorageDirectory))

                {
                    ResetMeasurementStorageDirectory();
                }

                return measurementStorageDirectory;
            }
        }

        /// <summary>
        ///     Get or set if the measurement is cropped
        /// </summary>
        public bool IsCropped { get; set; }

        /// <summary>
        ///     Get if the measurement is in running state
        /// </summary>
        public bool IsRunning
        {
            get => isRunning;

            private set
            {
                // Every assignment raises IsRunningChangedEvent, even when the value is unchanged.
                // The event starts with an empty handler, so Invoke needs no null check.
                isRunning = value;
                IsRunningChangedEvent.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     NIBPM offline
        /// </summary>
        public bool IsNibpmDeviceOffLine { get; private set; }

        /// <summary>
        ///     Is measurement running 'just live'?
        /// </summary>
        public bool IsJustLive => Mode == ETimeBaseMode.Live;

        /// <summary>
        ///     Is measure (running) live?
        /// </summary>
        public bool IsLive => Mode is ETimeBaseMode.Live;

        /// <summary>
        ///     Is measurement in playback mode?
        /// </summary>
        public bool IsPlayback => Mode == ETimeBaseMode.Playback;

        /// <summary>
        ///     Is measurement in review mode?
        /// </summary>
        public bool IsReview => Mode == ETimeBaseMode.Review;

        /// <summary>
        ///     Get or set the measurement storage root
        /// </summary>
        public string MeasurementStorageRoot
        {
            get => measurementStorageRoot;

            set
            {
                // When IsNovaScopeApplication is set, only roots under the factory
                // MeasurementRootDirectory are used directly. Any other value, including an empty
                // one, is kept as RemoteStorageRoot while the data goes to SaveToRemoteDirectory.
                // Other applications accept any value and clear RemoteStorageRoot.
                if (!FactorySettings.Instance.IsNovaScopeApplication ||
                    !string.IsNullOrWhiteSpace(value) && value.StartsWith(FactorySettings.Instance.MeasurementRootDirectory))
                {
                    measurementStorageRoot = value;
                    RemoteStorageRoot = string.Empty;
                }
                else
                {
                    measurementStorageRoot = FactorySettings.Instance.SaveToRemoteDirectory;
                    RemoteStorageRoot = value;
                }
            }
        }

        public string RemoteStorageRoot { get; private set; } = string.Empty;

        /// <summary>
        ///     Get or set the measurement identifier
        /// </summary>
        public string MeasurementIdentifier
        {
            get
            {
                // A name is generated only when none is cached and measurementSettingsRef exists,
                // which happens only with the live constructor. The date comes from
                // MeasurementBegin when that is set, otherwise from the current regional time.
                // [REF] and [PROC] are removed, [DATE] and [TIME] are formatted with the invariant
                // culture, and the text is sanitised after each step.
                if (string.IsNullOrEmpty(measurementIdentifier) && measurementSettingsRef != null)
                {
                    DateTime dateTime = MeasurementBegin > 0 ? TimeConverter.AbsoluteTimeToDateTime(MeasurementBegin) : regionalSettingsRef.Setting.CurrentTimeZoneNow;

                    measurementSettingsRef.Update();

                    string newIdentifier = measurementSettingsRef.Setting.IdentifierTemplate;

                    newIdentifier = newIdentifier.Replace("[REF]", string.Empty);
                    newIdentifier = FileSystemHelper.SanitizeFilename(newIdentifier);

                    newIdentifier = newIdentifier.Replace("[PROC]", string.Empty);
                    newIdentifier = FileSystemHelper.SanitizeFilename(newIdentifier);

                    newIdentifier = newIdentifier.Replace("[DATE]", dateTime.ToString(regionalSettingsRef.Setting.MeasurementIdentifierDateFormat, CultureInfo.InvariantCulture));
                    // This replacement runs over the whole string, so no colon from the date
                    // survives. Colons produced by the time format are then turned into dots at
                    // the next step, for example 14:05:30 becomes 14.05.30.
                    newIdentifier = newIdentifier.Replace(':', '-');
                    newIdentifier = FileSystemHelper.SanitizeFilename(newIdentifier);

                    newIdentifier = newIdentifier.Replace("[TIME]", dateTime.ToString(regionalSettingsRef.Setting.MeasurementIdentifierTimeFormat, CultureInfo.InvariantCulture));
                    newIdentifier = newIdentifier.Replace(':', '.');
                    newIdentifier = FileSystemHelper.SanitizeFilename(newIdentifier);

                    // Trimming removes separators left at either end by removed tokens. For
                    // example, "[REF]_[DATE]" first becomes "_" followed by the date, and then
                    // just the date.
                    newIdentifier = newIdentifier.Trim('_');


                    measurementIdentifier = newIdentifier;
                }

                return measurementIdentifier;
            }

            set
            {
                // Blank values, and values equal to the current identifier ignoring case, are
                // ignored. ModelException is thrown when the root is missing, when the name is not
                // a valid directory name, or when a matching folder already exists; while
                // anonymising, "_" and a GUID are appended instead. If the target path is free,
                // the identifier is stored and, outside anonymising, an existing storage directory
                // is moved to the new name.
                if (!string.IsNullOrWhiteSpace(value) && !value.Equals(measurementIdentifier, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(MeasurementStorageRoot) || !Directory.Exists(MeasurementStorageRoot))
                    {
                        throw new ModelException("MeasurementIdentifier.InvalidRootFolder!");
                    }

                    if (!FileSystemHelper.IsValidDirectoryName(value))
                    {
                        throw new ModelException("MeasurementIdentifier.InvalidCharacters!");
                    }

                    // GetDirectories treats value as a search pattern inside the root folder.
                    if (new DirectoryInfo(MeasurementStorageRoot).GetDirectories(value).Length > 0)
                    {
                        if (isAnonymising)
                        {
                            value = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", value, Guid.NewGuid());
                        }
                        else
                        {
                            throw new ModelException("MeasurementIdentifier.IdentifierAlreadyUsedInFolder!");
                        }
                    }

                    // If the combined target directory already exists, neither the identifier nor
                    // the storage location changes.
                    string tempDir = Path.Combine(MeasurementStorageRoot, value);

                    if (!Directory.Exists(tempDir))
                    {
                        measurementIdentifier = value;

                        if (!tempDir.Equals(measurementStorageDirectory, StringComparison.CurrentCultureIgnoreCase) && !isAnonymising)
                        {
                            if (Directory.Exists(measurementStorageDirectory))
                            {
                                Logger.Info(CultureInfo.InvariantCulture, "Measurement: moving/renaming storage to '{0}'", tempDir);
                                Directory.Move(measurementStorageDirectory, tempDir);
                            }

                            // Points the data containers at the renamed or newly computed
                            // directory.
                            ResetMeasurementStorageDirectory();
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Get the height signal (if exists)
        /// </summary>
        public Signal HeightSignal
        {
            get
            {
                // The lookup is cached, and the loop does not stop at a match, so the last signal
                // with that identifier wins. InitReviewMode clears this cache and the caches for
                // airway pressure and grip force.
                if (heightSignal == null)
                {
                    foreach (Signal signal in Signals)
                    {
                        if (signal.SignalIdentifier == ESignalIdentifier.Height)
                        {
                            heightSignal = signal;
                        }
                    }
                }

                return heightSignal;
            }
        }

        /// <summary>
        ///     Get the Airway pressure (if exists)
        /// </summary>
        public Signal AirwayPressureSignal
        {
            get
            {
                if (airwayPressureSignal == null)
                {
                    foreach (Signal signal in Signals)
                    {
                        if (signal.SignalIdentifier == ESignalIdentifier.PAirway)
                        {
                            airwayPressureSignal = signal;
                        }
                    }
                }

                return airwayPressureSignal;
            }
        }

        /// <summary>
        ///     Get the Baro pressure (if exists)
        /// </summary>
        public Signal GripForceSignal
        {
            get
            {
                if (gripForceSignal == null)
                {
                    foreach (Signal signal in Signals)
                    {
                        if (signal.SignalIdentifier == ESignalIdentifier.PAirway)
                        {
                            gripForceSignal = signal;
                        }
                    }
                }

                return gripForceSignal;
            }
        }

        /// <summary>
        ///     Get the Respiretory signal (if exists)
        /// </summary>
        public Signal RespiratorySignal
        {
            get
            {
                // Same cached lookup for the EcgRespWave signal; InitReviewMode does not reset
                // this cache.
                if (respiratorySignal == null)
                {
                    foreach (Signal signal in Signals)
                    {
                        if (signal.SignalIdentifier == ESignalIdentifier.EcgRespWave)
                        {
                            respiratorySignal = signal;
                        }
                    }
                }

                return respiratorySignal;
            }
        }

        /// <summary>
        ///     Get or set flow calibration factor application signal identifier
        /// </summary>
        public ESignalIdentifier ModelFlowInputSignalId { get; set; }

        /// <summary>
        ///     Get the PressureCalibrationControl
        /// </summary>
        public PressureCalibration PressureCalibration
        {
            get
            {
                // The calibration object is created on first access only in Live mode. Outside
                // Live mode it stays null unless it was created earlier, which is why callers
                // reach it through the ?. operator.
                if (pressureCalibration == null && IsJustLive)
                {
                    pressureCalibration = new PressureCalibration(this);
                }

                return pressureCalibration;
            }
        }

        /// <summary>
        ///     Get/set whether pressure calibration is active in a player mode (or was active in live mode)
        /// </summary>
        public bool IsPressureCalibrationActive
        {
            get => isPressureCalibrationActive;

            set
            {
                // Setting true records the current screen time as the start and zeroes the stop.
                // Setting false records the stop only when it is still 0, so repeated false
                // assignments keep the first stop time.
                isPressureCalibrationActive = value;
                if (value)
                {
                    lastPressureCalibrationStartTime = TimeBase.ScreenTime;
                    lastPressureCalibrationStopTime = 0;
                }
                else
                {
                    if (lastPressureCalibrationStopTime == 0)
                    {
                        lastPressureCalibrationStopTime = TimeBase.ScreenTime;
                    }
                }
            }
        }

        /// <summary>
        ///     Get the FlowCalibrationControl
        /// </summary>
        public FlowCalibration FlowCalibration
        {
            get
            {
                // Created lazily and only in Live mode, like PressureCalibration.
                if (flowCalibration == null && IsJustLive)
                {
                    flowCalibration = new FlowCalibration(this);
                }

                return flowCalibration;
            }
        }

        public long BytesPerMinute { get; private set; }

        /// <summary>
        ///     Get whether flow calibration is applied
        /// </summary>
        public bool IsFlowCalibrated { get; private set; }

        /// <summary>
        ///     Get whether pressure calibration is applied
        /// </summary>
        public bool IsPressureCalibrated { get; private set; }

        /// <summary>
        ///     Get or set if is possible to calibrate
        /// </summary>
        public bool IsCalibrateEnabled { get; set; }

        /// <summary>
        ///     Get the flow calibration factor (only valid when IsFlowCalibrated is true)
        /// </summary>
        public int? FlowCalibrationFactor
        {
            get
            {
                if (IsFlowCalibrated)
                {
                    return PatientData.FlowCalibrationFactor;
                }

                return null;
            }
        }

        /// <summary>
        ///     Get the comments from the patient data
        /// </summary>
        public string PatientComments => PatientData.Comments;

        /// <summary>
        ///     Get all markers with "Add to comment" enabled
        /// </summary>
        public string PatientMarkers => PatientDataMarkers();

        /// <summary>
        ///     Return new version, without increasing the version
        /// </summary>
        public string ReportVersion => NextReportVersion();

        /// <summary>
        ///     Are there any markers with "Add to comment" enabled?
        /// </summary>
        public bool PatientMarkersAny => !string.IsNullOrEmpty(PatientDataMarkers(false));

        /// <summary>
        ///     Optional hide markers in label
        /// </summary>
        public string HidePatientMarkers => PatientDataMarkers();

        internal AlgorithmManager AlgorithmManager { get; private set; }

        private ETimeBaseMode Mode { get; set; }

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// </summary>
        public event EventHandler IsCalibratedEvent = (_, _) => { return; };

        public event EventHandler IsRunningChangedEvent = (_, _) => { return; };

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The order of release: algorithms stop first, and the large lists are disconnected
            // from storage before their containers are disposed. After that the instrument
            // handlers are detached and the settings references released. Dispose(false), reached
            // from the finalizer, touches no managed objects and only logs; the disposed flag
            // makes later calls do nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    if (AlgorithmManager != null)
                    {
                        AlgorithmManager.Dispose();
                        AlgorithmManager = null;
                    }

                    DisconnectFromStorage();

                    foreach (SignalContainer signalContainer in signalContainers)
                    {
                        signalContainer.LargeListContainer.Dispose();
                    }

                    foreach (DeviceStatus deviceStatus in instrumentStatus.DeviceStatuses)
                    {
                        deviceStatus.Data.Container.Dispose();
                    }

                    pressureCalibration?.Dispose();

                    Instrument = null;

                    regionalSettingsRef.RemoveSettingObject();

                    measurementSettingsRef?.RemoveSettingObject();

                    ActiveApplication?.Dispose();
                }
                else
                {
                    Logger.Error(CultureInfo.InvariantCulture, "Measurement: Dispose(false) was called, please call IDisposable.Dispose()!");
                }

                disposed = true;
            }
        }

        ~Measurement()
        {
            Dispose(false);
        }

        public static string Anonymize(string targetDirectory)
        {
            // Loads Measurement.xml from the directory, masks the patient data and writes the file
            // back. It then strips PatientSettings from InstrumentSettings.xml, deletes the PDF
            // and Screenshots folders, and renames the directory when the identifier changed. It
            // returns the new directory, or an empty string when the directory holds no
            // Measurement.xml.
            string newDirectory = string.Empty;
            string originalFile = Path.Combine(targetDirectory, "Measurement.xml");

            if (File.Exists(originalFile))
            {
                FileIOXml fileIO = new FileIOXml();
                Measurement measurement = fileIO.LoadFile(originalFile);

                if (measurement != null)
                {
                    // This flag must be set before DoAnonymize, so that the identifier setter
                    // appends a GUID on a name clash and leaves the directory in place. The
                    // directory is moved only at the end, after every file has been written.
                    measurement.isAnonymising = true;

                    newDirectory = measurement.DoAnonymize(targetDirectory);
                    fileIO.StoreFile(measurement, targetDirectory);

                    // Dispose disconnects the large lists from their files before the directory is
                    // deleted from or moved.
                    measurement.Dispose();

                    // also remove patient data from InstrumentSettings.xml
                    string instrSettingsFile = Path.Combine(targetDirectory, "InstrumentSettings.xml");
                    string subDir;
                    if (File.Exists(instrSettingsFile))
                    {
                        string instrSettings = File.ReadAllText(instrSettingsFile);
                        // The first pattern removes a self-closing PatientSettings element, and
                        // the second removes one with separate opening and closing tags. Without
                        // RegexOptions.Singleline, '.' does not match line breaks, so each match
                        // must lie within one line.
                        instrSettings = Regex.Replace(instrSettings, "< *PatientSettings.*/ *>", string.Empty);
                        instrSettings = Regex.Replace(instrSettings, "< *PatientSettings.*< */ *PatientSettings *>", string.Empty);
                        File.WriteAllText(instrSettingsFile, instrSettings);
                    }

                    // remove PDFs, these can contain patient data
                    subDir = Path.Combine(targetDirectory, "PDF");
                    if (Directory.Exists(subDir))
                    {
                        Directory.Delete(subDir, true);
                    }

                    // remove screenshots, these can contain patient data
                    subDir = Path.Combine(targetDirectory, "Screenshots");
                    if (Directory.Exists(subDir))
                    {
                        Directory.Delete(subDir, true);
                    }

                    if (targetDirectory != newDirectory)
                    {
                        // MakeUnique picks a free name if the target folder already exists.
                        Directory.Move(targetDirectory, MakeUnique(newDirectory));
                    }
                }
                else
                {
                    //When directory has no data extra clean up has to be done if not no databases can be created
                    string instrSettingsFile = Path.Combine(targetDirectory, "InstrumentSettings.xml");
                    // When Measurement.xml cannot be loaded into a measurement, the metadata files
                    // are deleted only if InstrumentSettings.xml exists. The return value stays
                    // empty in this case.
                    if (File.Exists(instrSettingsFile))
                    {
                        //First remove Measurement.xml
                        File.Delete(originalFile);
                        //2nd remove InstrumentSettings.xml
                        File.Delete(instrSettingsFile);
                        //3rd remove is_measurement
                        instrSettingsFile = Path.Combine(targetDirectory, "is_measurement");
                        if (File.Exists(instrSettingsFile))
                        {
                            File.Delete(instrSettingsFile);
                        }
                    }
                }
            }

            return newDirectory;
        }

        private static string MakeUnique(string path)
        {
            // Appends "_1" until the path is unused. For example, if both "X" and "X_1" exist, the
            // result is "X_1_1".
            string newPath = path;

            while (Directory.Exists(newPath))
            {
                newPath += "_1";
            }

            return newPath;
        }


        public static string AnonymizePath(string path)
        {
            // A path that does not end in XML (compared case-insensitively) is treated as a
            // directory, and Measurement.xml is appended. Patient data is read from that file, and
            // its name and identification are masked in the file path, which then includes the
            // appended file name. A missing file returns the input unchanged, and a null path
            // throws.
            string newPath = path;
            string originalFile = path;
            if (path == null)
            {
                throw new NullReferenceException("path");
            }

            FileIOXml fileIO = new FileIOXml();

            if (!originalFile.ToUpperInvariant().EndsWith("XML"))
            {
                originalFile = Path.Combine(originalFile, "Measurement.xml");
            }

            if (File.Exists(originalFile))
            {
                PatientSettings patientSettings = fileIO.ReadPatientData(originalFile);

                newPath = AnonymizePath(originalFile, patientSettings);
            }

            return newPath;
        }

        public static string AnonymizePath(string path, PatientSettings patientSettings)
        {
            // A blank path or missing patient settings returns the path unchanged.
            string newPath = path;
            if (!string.IsNullOrWhiteSpace(newPath) && patientSettings != null)
            {
                newPath = AnonymizePath(newPath, patientSettings.FullName, patientSettings.Identification);
            }

            return newPath;
        }

        public static string AnonymizePath(string path, string name, string identifier)
        {
            // Each non-blank value is replaced everywhere it occurs. For example, "C:\M\Smith_123"
            // with name "Smith" and identifier "123" becomes "C:\M\*****_*****".
            string newPath = path;
            if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(path))
            {
                newPath = newPath.Replace(name, AnonymousReplacementString);
            }

            if (!string.IsNullOrWhiteSpace(identifier) && !string.IsNullOrWhiteSpace(path))
            {
                newPath = newPath.Replace(identifier, AnonymousReplacementString);
            }

            return newPath;
        }

        public void HardwareSignalEvent(object sender, EventArgs<InstrumentEvent> e)
        {
            // Only AddMarker events are handled, and only in Live mode. Markers and regions are
            // placed at the event's own time, not the current time. The pause and resume events
            // call AddRecordingMarker with the same label, which toggles: the first call opens the
            // region and the next one closes it.
            InstrumentEvent instrumentEvent = e?.Value;

            if (IsLive)
            {
                if (instrumentEvent?.EventType == EInstrumentEventType.AddMarker)
                {
                    double eventTime = instrumentEvent.EventTime;
                    double currentDateTime = TimeBase.ActualTime;
                    double diffMinutes = currentDateTime - eventTime;

                    EInstrumentEventAddMarker typeData = (EInstrumentEventAddMarker)instrumentEvent.EventTypeData;

                    switch (typeData)
                    {
                        case EInstrumentEventAddMarker.UserMarker:
                            AddMarker(new MarkerUser(eventTime, LanguageStore.Instance.GetFormattedString("MarkerText.InstrumentEventPortapres"), false, false, true,
                                                     EMarkerType.Protocol));
                            break;
                        case EInstrumentEventAddMarker.PanicButtonPressed:
                            AddMarker(new MarkerUser(eventTime, "Portapres panic button", false, false, true, EMarkerType.Protocol));
                            break;
                        case EInstrumentEventAddMarker.FastMidSlot:
                        case EInstrumentEventAddMarker.FastBottomSlot:

                            // These event will only be send to PPMD when the message is send more than once and closely together
                            // Fast mid slot doesn't happen when the device is chronic since this slot is inaccessible
                            AddMarker(new MarkerUser(eventTime, LanguageStore.Instance.GetFormattedString("MarkerText.InstrumentEventPulsehold"), false, false, true,
                                                     EMarkerType.Protocol));
                            break;
                        case EInstrumentEventAddMarker.PowerReconnect:
                            AddMarker(new MarkerUser(eventTime, LanguageStore.Instance.GetFormattedString("MarkerText.InstrumentEventPowerReconnect"), false, false, true,
                                                     EMarkerType.Protocol));
                            break;
                        case EInstrumentEventAddMarker.AutomaticDownload:
                            AddMarker(new MarkerUser(eventTime, LanguageStore.Instance.GetFormattedString("MarkerText.InstrumentEventStartAutoDownload"), false, false, true,
                                                     EMarkerType.Protocol));
                            break;
                        case EInstrumentEventAddMarker.InstrumentRunning:

                            //instrument running every minute again with signals again same timestamps
                            break;
                        case EInstrumentEventAddMarker.PauseMeasurement:
                        case EInstrumentEventAddMarker.ResumeMeasurement:
                            AddRecordingMarker("Portapres pause measurement", eventTime);
                            break;
                        case EInstrumentEventAddMarker.PortapresDeviceTimestampsMissingNanoCoreNoPower:
                            {
                                AddRecordingMarker("Portapres NanoCore no power", eventTime);
                                break;
                            }
                        case EInstrumentEventAddMarker.PortapresDeviceTimestampsMissingNanoCorePortapresNoPower:
                            {
                                AddRecordingMarker("Portapres no power", eventTime);
                                break;
                            }
                        case EInstrumentEventAddMarker.PortapresDeviceTimestampsMissingNanoCore:
                            {
                                AddRecordingMarker("Portapres NanoCore missing samples", eventTime);
                                break;
                            }
                        case EInstrumentEventAddMarker.PortapresDeviceDataLost:
                            {
                                AddRecordingMarker("Portapres missing samples", eventTime);
                                break;
                            }
                        case EInstrumentEventAddMarker.PortapresDeviceNoLiveData:
                            {
                                // Logs only on the transition from live data to no live data;
                                // repeated events just keep the flag false.
                                if (IsNibpmDeviceLiveData)
                                {
                                    Logger.Info(CultureInfo.InvariantCulture, $"{nameof(Measurement)}:Event Portapres No Live Data");
                                }

                                IsNibpmDeviceLiveData = false;
                                break;
                            }
                        case EInstrumentEventAddMarker.PortapresDeviceLiveData:
                            {
                                // Live data is back, so the open "out of range" region is closed,
                                // hidden and removed. Passing time 0 makes AddRecordingMarker use
                                // the current time.
                                AddRecordingMarker("Portapres device out of range", 0, true);
                                IsNibpmDeviceLiveData = true;
                                break;
                            }
                        default:
                            // Any other marker event type becomes a protocol marker labelled with
                            // the enum value's name.
                            AddMarker(new MarkerUser(eventTime, $"Portapres {typeData}", false, false, true, EMarkerType.Protocol));
                            break;
                    }
                }
            }
        }




        // Add user report and return the version number
        public string AddReport(string reportPDF, bool major = true, bool isPublished = false, bool isAutomaticGenerated = false)
        {
            DateTime now = DateTime.Now;

            // The Report is built from the current list before it is added, and the version it
            // reports is returned. Both happen under reportsLock, so concurrent calls do not build
            // from the same list state.
            lock (reportsLock)
            {
                Report newReport = new Report(reports, TimeConverter.DateTimeToAbsoluteTime(now), reportPDF, major, isPublished, isAutomaticGenerated);
                reports.Add(newReport);
                return newReport.Version;
            }
        }

        public void InitReviewMode()
        {
            // Resets the view state for review: cursor, range, last marker and three of the cached
            // signal lookups. It then connects data storage for whatever containers are held at
            // that moment.
            Mode = ETimeBaseMode.Review;

            TimeBase.UpdateMode(Mode, measurementEnd);

            WriteToDiskDelay = 5;

            Cursor = new Cursor();
            RangeSelection = new Range();

            LastUserMarker = null;

            heightSignal = null;
            airwayPressureSignal = null;
            gripForceSignal = null;

            ConnectDataStorage();
        }

        public void ConnectAlgorithms()
        {
            // No algorithm manager is created in Review mode; Update and StartLive then skip
            // algorithm work.
            if (!IsReview)
            {
                AlgorithmManager = new AlgorithmManager(this);
            }
        }

        public void ConnectApplication()
        {
            ActiveApplication.ConnectLiveMeasurement(this);
        }

        public void AddAlgorithmSignals(LargeListContainer llc, params Signal[] algorithmSignals)
        {
            // Returns without change for a null container, an empty signal array, or a container
            // whose Id is already present (compared ignoring case). Signals whose identifier
            // already exists are dropped, but the container is still added even if none remain;
            // ConnectDataStorage skips such empty containers. BytesPerMinute is recomputed, and
            // outside Live the storage is connected right away.
            if (llc == null || algorithmSignals.Length == 0)
            {
                return;
            }

            if (signalContainers.Exists(sc => sc.LargeListContainer.Id.Equals(llc.Id, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            llc.TimeConverter = TimeConverter;

            List<Signal> newSignals = algorithmSignals.Where(s1 => !signals.Exists(s2 => s2.SignalIdentifier == s1.SignalIdentifier)).ToList();

            SignalContainer container = new SignalContainer(llc, new ReadOnlyCollection<Signal>(newSignals));
            signalContainers.Add(container);
            signals.AddRange(container.ModelSignals);

            BytesPerMinute = CalculateBytesPerTimeSpan(TimeSpan.FromMinutes(1));

            if (!IsLive)
            {
                llc.ConnectDataStorages();
            }
        }

        public void StartLive()
        {
            // The metadata is written and the data files connected before anything else.
            // Algorithms are then reset and the calibration stability timeouts restarted. The
            // expansion board is told the measurement is running, and IsRunning is set last so its
            // event fires after everything is ready.
            SaveMetadata();
            ConnectDataStorage();
            if (AlgorithmManager != null)
            {
                AlgorithmManager.Reset();
            }

            // No calibration -> no retry
            PressureCalibration?.RestartStablePressureTimeout();

            // No calibration -> no retry
            FlowCalibration?.RestartStablePressureTimeout();

            if (Instrument != null)
            {
                Instrument.ExpansionBoard.NotifyMeasurementStatus(EMeasurementStatus.Running);
            }

            IsRunning = true;
        }

        public void StopLive()
        {
            // Update(true) pulls the final samples and waits for the algorithms. If the last step
            // of the last GAT maneuver is neither "User abort" nor "Protocol done", a "Protocol
            // done" step is appended and the maneuver's end time is set.
            Update(true);

            if (AllExecutedManeuvers != null && AllExecutedManeuvers.ExecutedManeuvers.Any() && AllExecutedManeuvers.ExecutedManeuvers.ToList().Last().ExecutedManeuverSteps.Any())
            {
                ExecutedManeuverStep lastStep = AllExecutedManeuvers.ExecutedManeuvers.ToList().Last().ExecutedManeuverSteps.Last();

                // Abort messages generated by user are logged seperatly
                if (!lastStep.Description.Contains("User abort") && !lastStep.Description.Contains("Protocol done"))
                {
                    AllExecutedManeuvers.ExecutedManeuvers.ToList().Last().EndTime = (long)TimeBase.ScreenTime;
                    AllExecutedManeuvers.ExecutedManeuvers.ToList().Last().ExecutedManeuverSteps.Add(new ExecutedManeuverStep
                    {
                    Description = "Protocol done",
                    TimeInTicks = (long)MeasurementEnd,
                    StepType = EGATManeuverStepType.UserControlled
                    });
                }
            }

            if (isRecordingMarkerActive)
            {
                // Open recording regions are closed at MeasurementEnd. Mode is still Live here, so
                // that value is the current time.
                foreach (MarkerRecording recordingMarker in RecordingMarkers.Where(x => !x.HasEndTime))
                {
                    recordingMarker.EndTime = MeasurementEnd;
                }
            }

            if (Instrument != null)
            {
                Instrument.ExpansionBoard.NotifyMeasurementStatus(EMeasurementStatus.Idle);
            }

            IsRunning = false;
            isRecordingMarkerActive = false;

            // Mode is still Live, so this reads the current time and stores it in the field that
            // MeasurementLength and Review-mode reads use.
            measurementEnd = MeasurementEnd;
        }

        /// <summary>
        /// Checks if the AllExecutedManeuvers contain ManeuverResults, if so this is easly done,
        /// when medata is loaded this will not be available.
        /// So the CalculateResults is called.
        /// </summary>
        public void ReCalculateResults()
        {
            // Removes maneuvers whose steps are null or empty, then passes only the visible ones
            // to the calculation. A null AllExecutedManeuvers gives an empty list. Unlike
            // CalculateResults, this adds no markers, discards the returned markers and writes no
            // file.
            var emsToRemove = AllExecutedManeuvers?.ExecutedManeuvers.ToList().FindAll(x => x.ExecutedManeuverSteps == null || x.ExecutedManeuverSteps.ToList().Count == 0) ?? new List<ExecutedManeuver>();

            foreach (ExecutedManeuver em in emsToRemove)
            {
                AllExecutedManeuvers?.ExecutedManeuvers.Remove(em);
            }

            CalculateManeuverResults.CalculateResults(AllExecutedManeuvers?.ExecutedManeuvers.ToList().Where(x => !x.HideManeuver).ToList() ?? new List<ExecutedManeuver>(), signals,
                                                      AllExecutedManeuvers, TimeConverter, markers, RecordingMarkers);
        }

        /// <summary>
        ///     For each ExecutedManeuver calculate the Periodograms
        /// </summary>
        public void CalculateResults()
        {
            // Runs only when at least one maneuver is visible. Auto regions are added, markers
            // from an earlier run are blanked, and markers are calculated over every maneuver,
            // hidden ones included. They are then merged into the existing markers, and
            // GATResults.xml is overwritten with the new results.
            if (AllExecutedManeuvers != null)
            {
                // Don't show data when no maneuvers are done. This is usefull when measurement was made with a newer version
                // and you switch back to an older version measurement, showing more data will then just not be possible.
                if (AllExecutedManeuvers.ExecutedManeuvers.ToList().Where(x => !x.HideManeuver).ToList().Any())
                {
                    List<MarkerUser> calculatedMarkers = new List<MarkerUser>();
                    MarkerRecording.AddAutoGeneratedRegions(recordingMarkers, markers);

                    // remove markers generated by a previous calculation
                    RemoveAutoGeneratedMarkers();

                    calculatedMarkers.AddRange(CalculateManeuverResults.CalculateResults(AllExecutedManeuvers.ExecutedManeuvers.ToList(), signals, AllExecutedManeuvers, TimeConverter,
                                                                                         markers, RecordingMarkers));

                    AddAutoGeneratedMarkers(calculatedMarkers);

                    using (StreamWriter fs = new StreamWriter(Path.Combine(MeasurementStorageDirectory, "GATResults.xml")))
                    {
                        AllExecutedManeuvers.CreateSettingsNode().Save(fs);
                    }
                }
            }
        }

        /// <summary>
        ///     Clear all data
        /// </summary>
        public void Clear()
        {
            // Update(true) flushes pending data before it is discarded. Begin and end are both set
            // to the current time, giving a zero length. All data is cleared, the storage
            // directory is recomputed, and algorithms, markers and reports are reset.
            Update(true);

            MeasurementBegin = MeasurementEnd = TimeConverter.DateTimeToAbsoluteTime(SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow);

            foreach (SignalContainer signalContainer in signalContainers)
            {
                signalContainer.LargeListContainer.Clear();
            }

            foreach (DeviceStatus deviceStatus in instrumentStatus.DeviceStatuses)
            {
                deviceStatus.Data.Container.Clear();
            }

            ResetMeasurementStorageDirectory();
            AlgorithmManager?.Reset();

            lock (MarkersLock)
            {
                markers.Clear();
            }

            lock (reportsLock)
            {
                reports.Clear();
            }

            // remove recording markers that have an end time
            foreach (MarkerRecording recordingMarker in recordingMarkers.ToList())
            {
                if (recordingMarker.HasEndTime)
                {
                    recordingMarkers.Remove(recordingMarker);
                }
            }
        }

        public string DoAnonymize(string targetDirectory)
        {
            // The identification is removed from the identifier and doubled separators are
            // collapsed. For example, "Rec_12345_Day" becomes "Rec__Day" and then "Rec_Day". Each
            // assignment goes through the identifier setter, so the storage root must exist. The
            // returned path is a sibling folder named after the new identifier; moving it is left
            // to the caller.
            string newDirectory = targetDirectory;

            if (!string.IsNullOrWhiteSpace(PatientData.Identification))
            {
                MeasurementIdentifier = MeasurementIdentifier.Replace(PatientData.Identification, string.Empty);

                MeasurementIdentifier = MeasurementIdentifier.Replace("___", "_");
                MeasurementIdentifier = MeasurementIdentifier.Replace("__", "_");

                DirectoryInfo dirInfo = new DirectoryInfo(targetDirectory);
                DirectoryInfo parent = dirInfo.Parent;
                if (parent == null)
                {
                    Logger.Error("Measurement.DoAnonymize: dirInfo.Parent was not found");
                }
                else
                {
                    newDirectory = Path.Combine(parent.FullName, MeasurementIdentifier);
                }
            }

            bool modified = false;

            // patient data in user markers?
            foreach (MarkerUser marker in UserMarkers.OfType<MarkerUser>())
            {
                if (!marker.ReadOnly)
                {
                    if (!string.IsNullOrEmpty(PatientData.FullName) && marker.Label.Contains(PatientData.FullName))
                    {
                        marker.Label = marker.Label.Replace(PatientData.FullName, AnonymousReplacementString);
                        modified = true;
                    }

                    if (!string.IsNullOrEmpty(PatientData.Physician) && marker.Label.Contains(PatientData.Physician))
                    {
                        marker.Label = marker.Label.Replace(PatientData.Physician, AnonymousReplacementString);
                        modified = true;
                    }

                    if (!string.IsNullOrEmpty(PatientData.Identification) && marker.Label.Contains(PatientData.Identification))
                    {
                        marker.Label = marker.Label.Replace(PatientData.Identification, AnonymousReplacementString);
                        modified = true;
                    }
                }
            }

            if (!string.IsNullOrEmpty(PatientData.FullName))
            {
                PatientData.Comments = PatientData.Comments.Replace(PatientData.FullName, AnonymousReplacementString);
            }

            if (!string.IsNullOrEmpty(PatientData.Physician))
            {
                PatientData.Comments = PatientData.Comments.Replace(PatientData.Physician, AnonymousReplacementString);
            }

            if (!string.IsNullOrEmpty(PatientData.Identification))
            {
                PatientData.Comments = PatientData.Comments.Replace(PatientData.Identification, AnonymousReplacementString);
            }

            // The patient fields are overwritten only after the labels and comments are masked,
            // because that masking needs the original values.
            PatientData.FullName = AnonymousReplacementString;
            PatientData.Physician = AnonymousReplacementString;
            PatientData.Identification = AnonymousReplacementString;

            if (modified)
            {
                SaveMetadata();
            }

            return newDirectory;
        }

        public void Crop(double newMeasurementBegin, double newMeasurementEnd)
        {
            // Both new bounds must lie within the current begin and end. For example, with begin
            // 1000 and end 5000, a crop of 2000 to 4000 is accepted, while 900 or 5100 throws.
            // Update(true) runs first so pending samples are in the lists, and then only the X
            // axes are cropped.
            if (newMeasurementBegin < MeasurementBegin || newMeasurementBegin > MeasurementEnd)
            {
                throw new ModelException("Invalid measurement begin time");
            }

            if (newMeasurementEnd < MeasurementBegin || newMeasurementEnd > MeasurementEnd)
            {
                throw new ModelException("Invalid measurement end time");
            }

            Update(true);

            MeasurementBegin = newMeasurementBegin;
            MeasurementEnd = newMeasurementEnd;

            foreach (SignalContainer signalContainer in signalContainers)
            {
                signalContainer.LargeListContainer.XData.Crop(MeasurementBegin, MeasurementEnd);
            }

            foreach (DeviceStatus deviceStatus in instrumentStatus.DeviceStatuses)
            {
                deviceStatus.Data.Container.XData.Crop(MeasurementBegin, MeasurementEnd);
            }

            IsCropped = true;
        }

        /// <summary>
        ///     Add a numbered user marker
        /// </summary>
        public void AddUserMarker()
        {
            // Post-increment, so the first marker gets number 1 and the next one gets 2.
            AddUserMarker(LanguageStore.Instance.GetFormattedString("MarkerText.UserMarker", usersMarkers++), false);
        }

        public void AddPressureCalibrationMarker(double calibrationSys, double calibrationDia, double deltaSys)
        {
            // The delta shows an explicit sign, and zero shows as "0". For example, 120, 80 and 5
            // give "BraCal: 120/80, Δ+5".
            string label = string.Format(CultureInfo.CurrentCulture, "BraCal: {0}/{1}, Δ{2:+##0;-##0;0}", calibrationSys, calibrationDia, deltaSys);
            AddUserMarker(label, true, EMarkerType.Autogenerated);
        }

        public void AddArmCuffMarker(bool start)
        {
            // The label argument is the localised Start or Abort text, depending on start.
            AddUserMarker(LanguageStore.Instance.GetFormattedString("GAT.ArmCuffMarkerLabel", start
                                                                                                  ? LanguageStore.Instance.GetFormattedString("GAT.Button.Start")
                                                                                                  : LanguageStore.Instance.GetFormattedString("GAT.Button.Abort")), true,
                          EMarkerType.Autogenerated);
        }

        public void AddArmCuffResultMarker(double armCuffSys, double armCuffDia)
        {
            string label = LanguageStore.Instance.GetFormattedString("GAT.ArmCuffMarkerResultLabel", armCuffSys, armCuffDia);
            AddUserMarker(label, true, EMarkerType.Autogenerated);
        }

        public void AddFlowCalibrationMarker(int factor, double externalFlow)
        {
            string label = LanguageStore.Instance.GetFormattedString("CalibrateFlow.FloCalFormatPrefix", factor);

            // The external-flow postfix is added only for a positive flow, so 0 or a negative
            // value leaves just the factor text.
            if (externalFlow > 0)
            {
                label += LanguageStore.Instance.GetFormattedString("CalibrateFlow.FloCalFormatPostfix", externalFlow);
            }

            AddUserMarker(label, true);
        }

        public void AddPhysiocalSwitchMarker(bool physiocal)
        {
            // A marker is always added. Only when Physiocal is switched on are the calibration
            // timeouts restarted and the current beat index stored. A missing SysFinAPModelFlow
            // signal is logged, and the method returns after the marker is added.
            string onOff = physiocal ? LanguageStore.Instance.GetFormattedString("MarkerText.On") : LanguageStore.Instance.GetFormattedString("MarkerText.Off");

            string label = LanguageStore.Instance.GetFormattedString("MarkerText.PhysiocalSwitchMarker", onOff);

            AddUserMarker(label, true, EMarkerType.Autogenerated);

            if (physiocal)
            {
                PressureCalibration?.RestartStablePressureTimeout();

                FlowCalibration?.RestartStablePressureTimeout();

                Signal reSignal = Signals.FirstOrDefault(s => s.SignalIdentifier == ESignalIdentifier.SysFinAPModelFlow);

                if (reSignal == null)
                {
                    Logger.Error("Measurement.GetBeatsSinceLastPhysiocalEnable: reSys not found");
                    return;
                }

                //Get index of current timebase i.e. index of last beat
                lastTimeIndexAfterPhysiocalEnable = reSignal.LargeList.XAxis.FindSourceIndex(TimeBase.ActualTime);
            }
        }

        public int GetBeatsSinceLastPhysiocalEnable()
        {
            // Returns the difference in source indices between the current screen time and the
            // stored index. For example, 500 now and 420 stored give 80. Returns -1 when the
            // signal is missing.
            Signal reSignal = Signals.FirstOrDefault(s => s.SignalIdentifier == ESignalIdentifier.SysFinAPModelFlow);

            if (reSignal == null)
            {
                Logger.Error("Measurement.GetBeatsSinceLastPhysiocalEnable: reSys not found");
                return -1;
            }

            return reSignal.LargeList.XAxis.FindSourceIndex(TimeBase.ScreenTime) - lastTimeIndexAfterPhysiocalEnable;
        }

        public double AddUserMarker(string label, bool readOnly, EMarkerType markerType = EMarkerType.Protocol, double markerTime = double.NaN)
        {
            // There are three paths. In Live mode the marker is placed at the actual time and
            // drives the user-marker hardware outputs. Otherwise an explicit markerTime is used,
            // or failing that a positive Cursor.X. If none applies, nothing is added. The return
            // value is the time used only for the live and cursor paths; in every other case it is
            // NaN.
            double newMarkerTimeInTicks = double.NaN;
            if (IsJustLive)
            {
                newMarkerTimeInTicks = TimeBase.ActualTime;

                LastUserMarker = new MarkerUser(newMarkerTimeInTicks, label, false, readOnly, true, markerType) { OutputHwSignals = UserMarkersOutputHwSignals };

                AddMarker(LastUserMarker);

                SaveMetadata();
            }
            else if (!double.IsNaN(markerTime))
            {
                LastUserMarker = new MarkerUser(markerTime, label, false, readOnly, true, markerType);

                AddMarker(LastUserMarker);

                SaveMetadata();
            }
            else if (Cursor?.X > 0)
            {
                newMarkerTimeInTicks = Cursor.X;

                LastUserMarker = new MarkerUser(newMarkerTimeInTicks, label, false, readOnly, true, markerType);

                AddMarker(LastUserMarker);

                SaveMetadata();
            }

            return newMarkerTimeInTicks;
        }

        public void AddRecordingMarker(string regionMarkerText = "", double time = 0.0, bool deleteMarker = false)
        {
            // In Live mode a time of 0 means the current time. Regions are toggled by label: an
            // open region with a matching label is closed, and otherwise a new one is opened.
            // Outside Live mode, a closed region is built from RangeSelection instead.
            if (IsJustLive)
            {
                double now = time == 0 ? TimeBase.ActualTime : time;

                // default Recording empty
                if (string.IsNullOrWhiteSpace(regionMarkerText))
                {
                    // Formatting with an empty argument gives the shared prefix of default region
                    // labels. New default regions are numbered by the count of existing regions
                    // plus one.
                    string emptyDefaultMarker = LanguageStore.Instance.GetFormattedString("MarkerText.RecordingMarker", string.Empty);

                    // if last default marker was started in previous call
                    isRecordingMarkerActive = recordingMarkers.Any(x => x.Label.StartsWith(emptyDefaultMarker) && !x.HasEndTime);

                    if (isRecordingMarkerActive == false)
                    {
                        //start new
                        MarkerRecording recordingMarker = new MarkerRecording(now, false, LanguageStore.Instance.GetFormattedString("MarkerText.RecordingMarker", recordingMarkers.Count + 1))
                        { 
                            ReadOnly = false
                        };

                        recordingMarkers.Add(recordingMarker);
                    }
                    else
                    {
                        //Finish current
                        recordingMarkers.Last(x => x.Label.StartsWith(emptyDefaultMarker)).EndTime = now;
                    }
                }
                else
                {
                    isRecordingMarkerActive = recordingMarkers.Any(x => x.Label.Contains(regionMarkerText) && !x.HasEndTime);

                    // With deleteMarker set, an open matching region is closed, hidden, found
                    // again by label and end time, and removed. If no matching region is open,
                    // nothing happens.
                    if (deleteMarker)
                    {
                        if (isRecordingMarkerActive)
                        {
                            //Finish current
                            recordingMarkers.Last(x => x.Label.Contains(regionMarkerText)).EndTime = now;
                            // hide the recordinmarker 
                            recordingMarkers.Last(x => x.Label.Contains(regionMarkerText)).Visible = false;
                            //Remove from rec markers
                            MarkerRecording markerToRemove = recordingMarkers.Find(x => x.Label.Contains(regionMarkerText) && x.EndTime == now);
                            if (markerToRemove != null)
                            {
                                recordingMarkers.Remove(markerToRemove);
                            }
                            else
                            {
                                Logger.Error($"{nameof(Measurement)}.{nameof(AddRecordingMarker)}: marker not found while removing");
                            }
                        }
                    }
                    else
                    {
                        if (isRecordingMarkerActive == false)
                        {
                            MarkerRecording recordingMarker = new MarkerRecording(now, false, regionMarkerText)
                            { 
                                ReadOnly = false
                            };

                            recordingMarkers.Add(recordingMarker);
                        }
                        else
                        {
                            //Finish current
                            recordingMarkers.Last(x => x.Label.Contains(regionMarkerText)).EndTime = now;
                        }
                    }
                }
            }
            else if (RangeSelection != null)
            {
                // The region covers the selected range. It is inserted at its place in start-time
                // order, assuming the list is already sorted.
                MarkerRecording recordingMarker = new MarkerRecording(RangeSelection.Start, false, LanguageStore.Instance.GetFormattedString("MarkerText.RecordingMarker", recordingMarkers.Count + 1))
                {
                    EndTime = RangeSelection.End,
                    ReadOnly = false
                };

                // Insert the new marker at its position in time order
                List<MarkerRecording> newRecordingMarkers = RecordingMarkers.ToList();
                newRecordingMarkers.Add(recordingMarker);

                // The new region's index in a time-sorted copy becomes its insert position. For
                // example, with regions starting at 10 and 30, a new one at 20 gets index 1 and
                // lands between them.
                int insertIndex = newRecordingMarkers.OrderBy(x => x.MarkerTime).ToList().FindIndex(x => x.MarkerTime == recordingMarker.MarkerTime && x.EndTime == recordingMarker.EndTime);

                recordingMarkers.Insert(insertIndex, recordingMarker);
            }
            else
            {
                Logger.Error("Measurement.AddRecordingMarker: RangeSelection was null");
            }

            // The flag is recomputed from the whole list, so it is true while any region is open;
            // StopLive uses it to close those regions.
            isRecordingMarkerActive = recordingMarkers.Any(x => !x.HasEndTime);
        }

        /// <summary>
        ///     Add Marker at current time
        /// </summary>
        public void AddMarkerAtCurrentPosition(Marker marker)
        {
            // Only in Live mode, where the marker's own time is overwritten with the actual time.
            // Otherwise the call does nothing.
            if (IsLive && marker != null)
            {
                marker.MarkerTime = TimeBase.ActualTime;

                AddMarker(marker);
            }
        }

        /// <summary>
        ///     Add marker to list of markers
        /// </summary>
        /// <param name="marker">Marker to add</param>
        public void AddMarker(Marker marker)
        {
            // The list is re-sorted after every add, which keeps the time order that the
            // previous/next marker properties rely on.
            lock (MarkersLock)
            {
                markers.Add(marker);

                //Sorting list by time asc
                markers.Sort(Marker.CompareByTime);
            }
        }

        public void AddNaN()
        {
            // Appends a NaN sample at the current regional time to every signal that has a large
            // list; signals without one are skipped.
            double now = TimeConverter.DateTimeToAbsoluteTime(SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow);

            foreach (Signal signal in Signals.Where(s => s.LargeList != null))
            {
                signal.LargeList.AddSourceSample(now, double.NaN);
            }
        }

        /// <summary>
        ///     Save measurement without large lists
        /// </summary>
        /// <returns>File name</returns>
        public string SaveMetadata()
        {
            FileIOBase fileIO = new FileIOXml();
            string fname = string.Empty;

            lock (saveMetadataLock)
            {
                // Reading MeasurementStorageDirectory may rebuild the path. The returned name is
                // the one StoreFile reports.
                fname = fileIO.StoreFile(this, MeasurementStorageDirectory);
            }

            return fname;
        }

        /// <summary>
        ///     Connect large list to storage
        /// </summary>
        public void ConnectDataStorage()
        {
            // If the directory is missing, the method logs and returns without connecting
            // anything. Containers with no model signals are skipped, but every device status
            // container is connected.
            if (!Directory.Exists(MeasurementStorageDirectory))
            {
                Logger.Error(CultureInfo.InvariantCulture, "Measurement: storage directory doesn't exist, cannot open/create data files!");
                return;
            }

            foreach (SignalContainer signalContainer in signalContainers.Where(sc => sc.ModelSignals.Count > 0))
            {
                signalContainer.LargeListContainer.ConnectDataStorages();
            }

            foreach (DeviceStatus deviceStatus in instrumentStatus.DeviceStatuses)
            {
                deviceStatus.Data.Container.ConnectDataStorages();
            }
        }

        /// <summary>
        ///     Disconnect large lists from storage
        /// </summary>
        public void DisconnectFromStorage()
        {
            // For each container, every Y list is disconnected before the X list it belongs with.
            foreach (SignalContainer signalContainer in signalContainers)
            {
                foreach (ILargeListRandom largeListRandom in signalContainer.LargeListContainer.YData)
                {
                    largeListRandom.DisconnectFromStorage();
                }

                signalContainer.LargeListContainer.XData.DisconnectFromStorage();
            }

            foreach (DeviceStatus deviceStatus in instrumentStatus.DeviceStatuses)
            {
                foreach (ILargeListRandom largeListRandom in deviceStatus.Data.Container.YData)
                {
                    largeListRandom.DisconnectFromStorage();
                }

                deviceStatus.Data.Container.XData.DisconnectFromStorage();
            }
        }

        /// <summary>
        ///     Do all actions that are required during a 'tick'
        /// </summary>
        /// <param name="waitForTaskCompletion">
        ///     If true, wait for the algorithm (e.g. CL-model) to complete. On a slow PC this may
        ///     affect the drawing (which is on a separate task)
        /// </param>
        public void Update(bool waitForTaskCompletion)
        {
            // The signals and markers are snapshotted so other threads can change the lists during
            // the tick. Every signal reads from hardware before any signal writes to hardware, and
            // the markers push their outputs last.
            if (IsJustLive)
            {
                // Fetch data from all signals
                ReadOnlyCollection<Signal> signalsLocal = new ReadOnlyCollection<Signal>(Signals); // sync list avoiding 'changed collection' exception
                List<Marker> markersSnapshot = new List<Marker>(UserMarkers);

                foreach (Signal signal in signalsLocal)
                {
                    signal.UpdateDataFromHardware();
                }

                foreach (Signal signal in signalsLocal)
                {
                    signal.UpdateDataToHardware();
                }

                foreach (Marker marker in markersSnapshot)
                {
                    marker.UpdateDataToHardware();
                }
            }

            if (Instrument != null && IsRunning)
            {
                if (generalSystemSettings.AddHardwareMarkers)
                {
                    ICollection<double> hwMarkersTime = Instrument.Nibpm.Markers;
                    foreach (double hwMarker in hwMarkersTime)
                    {
                        if (hwMarker >= MeasurementBegin)
                        {
                            lock (MarkersLock)
                            {
                                markers.Add(new MarkerUser(hwMarker, $"Hardware marker {hwMarkers++}", false, true, true, EMarkerType.Autogenerated));
                            }
                        }
                    }

                    if (hwMarkersTime.Count > 0)
                    {
                        SaveMetadata();
                    }
                }
            }

            if (IsLive)
            {
                // Algorithms run only when the debug flag UpdateCalcAlgorithms is set. The
                // application is updated on every Live tick.
                if (AlgorithmManager != null && DebugData.Instance.CodeEnable.UpdateCalcAlgorithms)
                {
                    AlgorithmManager.Update(waitForTaskCompletion);
                }

                // Update application (e.g. to control flow during calibration)
                ActiveApplication.Update();
            }
        }

        public void FlushSignals(bool writeToDisk)
        {
            foreach (SignalContainer signalContainer in signalContainers)
            {
                signalContainer.Flush(writeToDisk);
            }
        }

        /// <summary>
        ///     Apply flow calibration
        /// </summary>
        /// <param name="value">Calibration factor</param>
        /// <param name="externalFlow"> External flow value (l/min)</param>
        public void ApplyFlowCalibration(int value, double externalFlow)
        {
            // The factor is stored in the validated patient value and a marker is added. Setting
            // IsFlowCalibrated makes FlowCalibrationFactor return a value instead of null.
            PatientData.ValidatedFlowCalibrationFactor.Value = value;
            AddFlowCalibrationMarker(value, externalFlow);

            IsFlowCalibrated = true;
        }

        /// <summary>
        ///     Just set the flag for "inclination correct applied" for this measurement
        /// </summary>
        public void ApplyPressureCalibration()
        {
            // Accepts the stored pressure calibration result, sets the flag and raises
            // IsCalibratedEvent.
            Properties.PressureCalibrationResult.Accept();
            IsPressureCalibrated = true;
            IsCalibratedEvent?.Invoke(this, EventArgs.Empty);
        }

        public bool CheckPressureCalibrationActive(double time)
        {
            // With start 100 and stop 0 (still running), a time of 150 is active. With start 100
            // and stop 200, 150 is active and 250 is not. A start of 0 means no calibration has
            // happened, so nothing is active.
            double prLastBpStart = lastPressureCalibrationStartTime;
            double prLastBpOff = lastPressureCalibrationStopTime;

            bool afterLastStart = prLastBpStart > 0 && time > prLastBpStart;
            bool beforeLastStopOrRunning = prLastBpStart > prLastBpOff || time < prLastBpOff;

            return afterLastStart && beforeLastStopOrRunning;
        }

        /// <summary>
        ///     Whether a sample at the given time is to be suppressed because of an active pressure calibration
        /// </summary>
        public bool SuppressSampleDueToPressureCalibration(double time)
        {
            // Samples are never suppressed while the calibration runs on the contralateral arm.
            bool isWrongCycle = pressureCalibration != null && pressureCalibration.OnContraLateralArm;
            if (isWrongCycle)
            {
                return false;
            }

            return CheckPressureCalibrationActive(time);
        }

        /// <summary>
        ///     Start/resume playing a measurement
        /// </summary>
        public void Play()
        {
            // A cursor at or before the begin is clamped. For example, a cursor at 500 with a
            // begin of 1000 plays from 1000.
            if (Cursor == null)
            {
                throw new NullReferenceException("Cursor");
            }

            double cursorTime = Cursor.X;

            if (Cursor.X <= MeasurementBegin)
            {
                cursorTime = MeasurementBegin;
            }

            Mode = ETimeBaseMode.Playback;

            TimeBase.UpdateMode(Mode, cursorTime);
        }

        /// <summary>
        ///     Pause playback of a measurement
        /// </summary>
        public void Pause()
        {
            if (Cursor == null)
            {
                throw new NullReferenceException("Cursor");
            }

            // The screen time is captured before the mode changes, because switching to Review
            // moves the time base to MeasurementEnd. The cursor is then placed where playback
            // stopped.
            double cursorTime = TimeBase.ScreenTime;

            Mode = ETimeBaseMode.Review;

            TimeBase.UpdateMode(Mode, MeasurementEnd);

            Cursor.X = cursorTime;
        }

        public string NextReportVersion()
        {
            // Formats the two out values with two digits each; for example, major 1 and minor 0
            // give "01.00". No report is added.
            byte major;
            byte minor;

            Report.IncrementVersion(reports, true, out major, out minor);

            return $"{major:00}.{minor:00}";
        }

        private static ILargeListRandom CreateLargeListRandom(string largeListPath, IHwSignal hwSignal, LargeListContainer llc,
                                                              Scaling userScaling)
        {
            // Signals with up to 16 bits of resolution use a 16-bit list, and wider ones a 32-bit
            // list. The value range comes from converting the hardware minimum and maximum through
            // the user scaling.
            if (hwSignal.Resolution <= 16)
            {
                return new LargeListRandDouble16(llc, userScaling.VoltsToUnits(hwSignal.MinValue), userScaling.VoltsToUnits(hwSignal.MaxValue), largeListPath);
            }

            return new LargeListRandDouble32(llc, userScaling.VoltsToUnits(hwSignal.MinValue), userScaling.VoltsToUnits(hwSignal.MaxValue), largeListPath);
        }

        private string PatientDataMarkers(bool generate = true)
        {
            // Lists the markers flagged AddToComments with their offset from the begin, treating
            // time / 10 as milliseconds and showing the first digit of the milliseconds. For
            // example, an offset of 1,234,567 gives "At 00:02:03.4 label." When generate is false,
            // the loop stops after the first marker, which is enough for PatientMarkersAny.
            string patientDataMarkers = string.Empty;

            foreach (Marker globalMarker in markers)
            {
                MarkerUser markerUser = globalMarker as MarkerUser;
                if (markerUser != null && markerUser.AddToComments)
                {
                    double time = globalMarker.MarkerTime - MeasurementBegin;

                    TimeSpan span = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(time / 10.0));

                    if (!string.IsNullOrEmpty(patientDataMarkers))
                    {
                        patientDataMarkers += $"{'.'}{'\n'}";
                    }

                    patientDataMarkers += $"{"At "}{span.Hours:00}:{span.Minutes:00}:{span.Seconds:00}.{span.Milliseconds.ToString().PadLeft(3, '0').Substring(0, 1)} {markerUser.Label}";

                    if (!generate)
                    {
                        break;
                    }
                }
            }

            if (!string.IsNullOrEmpty(patientDataMarkers))
            {
                patientDataMarkers += ".";
            }

            return patientDataMarkers;
        }

        private void AddAutoGeneratedMarkers(List<MarkerUser> calculatedMarkers)
        {
            // remove this marker if already there
            foreach (MarkerUser calculatedMarker in calculatedMarkers)
            {
                // A calculated marker merges into an existing user marker less than 10 time units
                // away, unless that marker's label contains MarkerPhase. For example, existing
                // label "X" plus calculated "Y" becomes "X, Y". ReadOnly is cleared around the
                // edit and then restored. With no nearby marker, AddUserMarker is called, and in
                // Live mode it uses the actual time rather than the calculated one.
                MarkerUser existingMarker = markers.OfType<MarkerUser>().FirstOrDefault(x => Math.Abs(x.MarkerTime - calculatedMarker.MarkerTime) < 10);
                if (existingMarker != null)
                {
                    MarkerUser markerUser = existingMarker;

                    if (!markerUser.Label.Contains(MarkerPhase))
                    {
                        bool previousReadOnly = markerUser.ReadOnly;
                        markerUser.ReadOnly = false;
                        if (markerUser.Label.Length > 0)
                        {
                            markerUser.Label = markerUser.Label + ", " + calculatedMarker.Label;
                        }
                        else
                        {
                            markerUser.Label = calculatedMarker.Label;
                        }

                        markerUser.Visible = calculatedMarker.Visible;
                        markerUser.MarkerType = calculatedMarker.MarkerType;
                        markerUser.ReadOnly = previousReadOnly;
                        SaveMetadata();
                    }
                }
                else
                {
                    AddUserMarker(calculatedMarker.Label, calculatedMarker.ReadOnly, calculatedMarker.MarkerType, calculatedMarker.MarkerTime);
                }
            }
        }

        private void RemoveAutoGeneratedMarkers()
        {
            // remove this marker if already there
            foreach (MarkerUser markerUser in markers.OfType<MarkerUser>())
            {
                // Markers whose label contains MarkerPhase, or is empty, are blanked and hidden
                // rather than removed, with ReadOnly lifted around the edit. Metadata is saved
                // once per marker changed.
                if (markerUser.Label.Contains(MarkerPhase) || markerUser.Label.Length == 0)
                {
                    bool previousReadOnly = markerUser.ReadOnly;
                    markerUser.ReadOnly = false;
                    markerUser.Label = string.Empty;
                    markerUser.Visible = false;
                    markerUser.ReadOnly = previousReadOnly;
                    SaveMetadata();
                }
            }
        }

        private void OnlineChanged(object sender, EventArgs<bool> e)
        {
            // For IsPortapresNano devices, going offline opens the "out of range" region and
            // clears the live-data flag, and coming back online closes and removes that region.
            // Only real transitions act, so repeated events are ignored.
            if (instrument?.Nibpm.IsPortapresNano ?? false)
            {
                if (IsNibpmDeviceOffLine && e.Value)
                {
                    IsNibpmDeviceOffLine = false;
                    Logger.Info(CultureInfo.InvariantCulture, $"{nameof(Measurement)}:Region End Portapres Device off line");

                    // Device online -> remove the offline marker
                    AddRecordingMarker("Portapres device out of range", 0, true);
                }
                else if (!IsNibpmDeviceOffLine && !e.Value)
                {
                    IsNibpmDeviceOffLine = true;
                    IsNibpmDeviceLiveData = false;
                    Logger.Info(CultureInfo.InvariantCulture, $"{nameof(Measurement)}:Region Start Portapres Device off line");

                    // Device offline -> overruling out of range
                    AddRecordingMarker("Portapres device out of range", 0, false);
                }
            }

            string label = string.Empty;

            if (!(instrument?.Nibpm.IsPortapresNano ?? false))
            {
                label = string.Format(CultureInfo.CurrentCulture, e.Value ? "NIBPM connected" : "NIBPM disconnected");
            }

            AddUserMarker(label, false, EMarkerType.Autogenerated);
        }

        private void NIBPMCuffSwitched(object sender, CuffSwitchEventArgs e)
        {
            // Besides the marker, a cuff switch restarts both calibration stability timeouts and
            // tells the algorithms the cuff changed.
            string label = string.Format(CultureInfo.CurrentCulture, "Cuff = {0}", e.CurrentCuff);
            AddUserMarker(label, true, EMarkerType.Autogenerated);

            PressureCalibration?.RestartStablePressureTimeout();

            FlowCalibration?.RestartStablePressureTimeout();

            if (AlgorithmManager != null)
            {
                AlgorithmManager.HasNibpmCuffSwitched = true;
            }
        }

        private void OnArmCuffMeasurementFinished(object sender, EventArgs<ArmCuffPressure> e)
        {
            // A null result adds no marker.
            ArmCuffPressure pressure = e.Value;

            if (pressure != null)
            {
                AddArmCuffResultMarker(pressure.SysInMmHg, pressure.DiaInMmHg);
            }
        }

        private void ResetMeasurementStorageDirectory()
        {
            // The path is split on backslashes, and every part after the first is sanitised, which
            // leaves the drive part as it is. The data files of all containers and device statuses
            // are then pointed at the new directory.
            measurementStorageDirectory = Path.Combine(MeasurementStorageRoot, MeasurementIdentifier);

            string[] tmp = measurementStorageDirectory.Split('\\');
            measurementStorageDirectory = tmp[0];

            for (int i = 1; i < tmp.Length; i++)
            {
                measurementStorageDirectory += "\\" + FileSystemHelper.SanitizeFilename(tmp[i]);
            }

            foreach (SignalContainer container in SignalContainers)
            {
                container.LargeListContainer.ChangeDataStorageDirectory(measurementStorageDirectory);
            }

            foreach (DeviceStatus deviceStatus in DeviceStatuses)
            {
                deviceStatus.Data.Container.ChangeDataStorageDirectory(measurementStorageDirectory);
            }
        }

        private void InitialiseSignals()
        {
            // Only devices with functionality and an Ok communication status contribute. Each
            // stream group gets one container with its own X-axis file, and each signal gets a
            // Y-axis file. Analog inputs use their user scaling, and every other signal uses a
            // default Scaling.
            foreach (IHwDevice hwDevice in Instrument?.Devices ?? new ReadOnlyCollection<IHwDevice>(new List<IHwDevice>()))
            {
                if (hwDevice.IDeviceFunctionality != null && hwDevice.IDeviceFunctionality.CommunicationStatus == EHwCommunicationStatus.Ok)
                {
                    foreach (IHwStreamSignals hwStreamSignalGroup in hwDevice.DataStreamsFromHw)
                    {
                        LargeListContainer container = new LargeListContainer(DataFileName.Create(MeasurementStorageDirectory, EDataType.Signal, EAxis.AxisX, hwDevice.IDeviceFunctionality.DeviceType,
                                                                                                  hwStreamSignalGroup.Name))
                        {
                        TimeConverter = TimeConverter
                        };

                        List<Signal> containerSignals = new List<Signal>();

                        foreach (IHwSignal hwSignal in hwStreamSignalGroup.Signals)
                        {
                            string largeListPath = DataFileName.Create(MeasurementStorageDirectory, EDataType.Signal, EAxis.AxisY, hwSignal.ShortName, hwSignal.SignalIdentifier);


                            Scaling userScaling = hwSignal is IAnalogInput analogInput ? analogInput.UserScaling : new Scaling();


                            using (ILargeListRandom largeListRandom = CreateLargeListRandom(largeListPath, hwSignal, container, userScaling))
                            {
                                Signal signal = new Signal(hwSignal, largeListRandom);
                                signals.Add(signal);
                                containerSignals.Add(signal);
                            }
                        }

                        SignalContainer signalContainer = new SignalContainer(container, new ReadOnlyCollection<Signal>(containerSignals));
                        signalContainers.Add(signalContainer);
                    }
                }
            }
        }

        private long CalculateBytesPerTimeSpan(TimeSpan timeSpan)
        {
            // Sums each signal's own estimate, so the result grows as algorithm signals are added
            // through AddAlgorithmSignals.
            long totalBytes = 0;
            foreach (Signal signal in Signals)
            {
                totalBytes += signal.BytesPerTimeSpan(timeSpan);
            }

            return totalBytes;
        }
    }
}
