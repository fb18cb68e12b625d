/*
 * Acts as the view model for one measurement as it moves through prepare, live recording, stop,
 * review, load and exit, and exposes its cursor, markers, averaging, signals and state to
 * bindings. Callers queue requests in two ways: Prepare, Load, StopLive and ExitReview are pushed
 * onto a synchronized queue, whose head is exposed as StateTransitionRequest, while restart,
 * initialize, start, save, export and crop only set flags that ExecuteCommands consumes in a fixed
 * order. The Do methods do the actual work, and ClearRequest dequeues the matching transition once
 * that work finishes. The active measurement is handed in through the ActiveMeasurement setter.
 * The view signals built from it sit behind viewSignalsLock, and their sorted snapshots are cached
 * until a flag marks them stale. Settings are held as SettingReference objects and re-read with
 * Update before each phase.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.AnalogIO;
using Jalmetor.NovaScope.HardwareInterface.ExpansionBoard;
using Jalmetor.NovaScope.HardwareInterface.Ohmeda;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Model.Exceptions;
using Jalmetor.NovaScope.Model.GAT;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel.Dialogs;
using Jalmetor.NovaScope.ViewModel.Graph;
using Jalmetor.NovaScope.ViewModel.StateMachine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Data;

namespace Jalmetor.NovaScope.ViewModel.Views
{
    public class ViewMeasurement : ViewBase
    {
        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check. The
        /// IsMeasurementPrepared setter raises it on every assignment, even when the value does not
        /// change.
        /// </summary>
        public event EventHandler MeasurementPreparedChanged = (_, _) => { };

        /// <summary>
        /// Relays the active measurement's IsCalibratedEvent with the original sender. The
        /// ActiveMeasurement setter moves the subscription whenever the measurement is replaced.
        /// </summary>
        public event EventHandler IsActiveMeasurementCalibratedEvent = (_, _) => { };

        /// <summary>
        /// Looks up each setting reference once. Most of them are refreshed later with Update()
        /// before use, so a value read here can be replaced before a measurement starts. Builds a
        /// first GraphContainerData from the live view screen layout and its maximum graph count.
        /// Wraps visibleNumericValues in a ListCollectionView, so any later change to that list
        /// shows in the UI only after the view is refreshed.
        /// </summary>
        public ViewMeasurement(ViewModelManager viewModelManager)
            : base(viewModelManager)
        {
            liveViewSettingsRef = SettingsManager.Instance.GetSetting<LiveViewSettings>("LiveViewSettings");
            analogIOSettingsRef = SettingsManager.Instance.GetSetting<AnalogIoSettings>("AnalogIOSettings");
            regionalSettingsRef = SettingsManager.Instance.GetSetting<RegionalSettings>("RegionalSettings");
            patientSettingsRef = SettingsManager.Instance.GetSetting<PatientSettings>("PatientSettings");

            waveformGraphSettingsRef = SettingsManager.Instance.GetSetting<WaveformGraphSettings>("WaveformGraphSettings");
            trendGraphSettingsRef = SettingsManager.Instance.GetSetting<TrendGraphSettings>("TrendGraphSettings");
            numericalValueSettingsRef = SettingsManager.Instance.GetSetting<NumericalValueSettings>("NumericalValueSettings");

            viewSignalDataSettingsRef = SettingsManager.Instance.GetSetting<ViewSignalDataSettings>("ViewSignalDataSettings");
            measurementSettingsRef = SettingsManager.Instance.GetSetting<MeasurementSettings>("MeasurementSettings");
            ecgMelrotorSettingsRef = SettingsManager.Instance.GetSetting<EcgMelrotorSettings>("EcgMelrotorSettings");
            applicationStateResults = SettingsManager.Instance.GetSetting<ApplicationStateResults>("ApplicationStateResults");

            userSettingsRef = SettingsManager.Instance.GetSetting<UserProfileSettings>("UserProfileSettings");
            hl7SettingRef = SettingsManager.Instance.GetSetting<Settings.His.Hl7ConnectionSettings>("HL7Settings");
            gatSettingsRef = SettingsManager.Instance.GetSetting<GATSettings>("GATSettings");

            // The device identification is held directly rather than through a SettingReference.
            // Only SetHeartRateAlarm reads it, and only for its hardware module flags.
            configurationSettings = SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>("DeviceIdentificationResult");

            outputSourceSignals = new Dictionary<ESignalIdentifier, Signal>();

            generalSystemSettingsRef = SettingsManager.Instance.GetSetting<GeneralSystemSettings>("GeneralSystemSettings");

            // Goes through the internal setter; because the backing field is still null at this
            // point, nothing is removed or disposed.
            GraphContainerData = new GraphContainerData(liveViewSettingsRef.Setting.Screen, liveViewSettingsRef.Setting.MaxNumberOfGraphs);

            visibleNumericValues = [];
            visibleNumericValuesLcv = new ListCollectionView(visibleNumericValues);
        }

        /// <summary>
        /// Called by ViewModelManager.StartManager once HwManager exists. The rollover marker is
        /// hooked only when hardware markers are enabled and the expansion board provides a time
        /// converter.
        /// </summary>
        internal void AttachHardware()
        {
            if (generalSystemSettingsRef.Setting.AddHardwareMarkers)
            {
                if (ViewModelManager == null)
                {
                    throw new NullReferenceException("ViewModelManager");
                }

                // Only the converter is allowed to be absent here. Without one the handler is not
                // attached, and no time roll-over markers are added.
                IHwTimeConverter hwTimeConverter = ViewModelManager.HwManager.Instrument.ExpansionBoard.HwTimeConverter;
                if (hwTimeConverter != null)
                {
                    hwTimeConverter.TimeRollover += HwTimeConverterTimeRollover;
                }
            }
        }

        private ViewModelManager ViewModelManager
        {
            get { return base.ViewModelManager; }
        }

        /// <summary>
        /// Minimum Average Filter range
        /// </summary>
        public const double MinAverage = 1.0;

        /// <summary>
        /// Maximum Average Filter range
        /// </summary>
        public const double MaxAverage = 16.0;

        /// <summary>
        /// Names of the token files placed in a measurement directory. CreateRemoteLocationToken
        /// writes them and MoveMeasurementsToRemoteLocation reads them. A copy token keeps the
        /// local directory after the transfer; a move token deletes it once the archive is
        /// confirmed at the destination.
        /// </summary>
        public const string MoveToRemoteLocationFileName = "MoveToRemoteLocation.txt";

        public const string CopyToRemoteLocationFileName = "CopyToRemoteLocation.txt";

        private readonly SettingReference<AnalogIoSettings> analogIOSettingsRef;
        private readonly SettingReference<ApplicationStateResults> applicationStateResults;
        private readonly DeviceIdentificationResults configurationSettings;
        private readonly SettingReference<EcgMelrotorSettings> ecgMelrotorSettingsRef;
        private readonly SettingReference<GATSettings> gatSettingsRef;
        private readonly SettingReference<GeneralSystemSettings> generalSystemSettingsRef;
        private readonly SettingReference<Settings.His.Hl7ConnectionSettings> hl7SettingRef;
        private readonly SettingReference<LiveViewSettings> liveViewSettingsRef;
        private readonly SettingReference<MeasurementSettings> measurementSettingsRef;
        private readonly SettingReference<NumericalValueSettings> numericalValueSettingsRef;
        /// <summary>
        /// Maps each analog output identifier to the measurement signal last wired to it.
        /// ApplyAnalogOutputSettings uses it to detach that signal before it wires the output
        /// again.
        /// </summary>
        private readonly Dictionary<ESignalIdentifier, Signal> outputSourceSignals;
        private readonly SettingReference<PatientSettings> patientSettingsRef;
        private readonly SettingReference<RegionalSettings> regionalSettingsRef;
        private readonly SettingReference<TrendGraphSettings> trendGraphSettingsRef;
        private readonly SettingReference<UserProfileSettings> userSettingsRef;
        private readonly SettingReference<ViewSignalDataSettings> viewSignalDataSettingsRef;
        /// <summary>
        /// Rebuilt by UpdateSelectedViewSignals in the order of the numerical value settings.
        /// AlarmOnly uses positions in this list to decide whether the heart rate value is already
        /// on screen.
        /// </summary>
        private readonly List<ViewSignal> visibleNumericValues;
        private readonly ListCollectionView visibleNumericValuesLcv;
        private readonly SettingReference<WaveformGraphSettings> waveformGraphSettingsRef;
        /// <summary>
        /// Created on first read of AlarmOnly. The getter adds at most one entry and only while the
        /// collection is empty, so it never holds more than one view signal.
        /// </summary>
        private ObservableCollection<ViewSignal> alarmOnly;
        /// <summary>
        /// These Boolean request flags are set by the matching Request methods. ExecuteCommands
        /// clears each one only after its Do method has returned.
        /// </summary>
        private bool cropRequest;
        private bool deleteAfterStop;
        private bool exportRequest;
        private GATSettings gatSettings;
        private GraphContainerData graphContainerData;
        private bool initializeRequest;
        private bool isMeasurementPrepared;
        private bool loadMeasurementDone;
        /// <summary>
        /// The file to review. RequestLoad sets it, and DoStopMeasurement replaces it with the file
        /// just saved. DoLoadMeasurement, DoExitMeasurement and MeasurementVideoPath read it.
        /// </summary>
        private MeasurementFile loadMeasurementFile;
        private Measurement measurement;
        private bool restartRequest;
        private bool restartStartMeasurement;
        private bool saveRequest;
        private bool startRequest;
        /// <summary>
        /// Lets only one thread at a time run ExecuteCommands; a caller that cannot take it within
        /// LockTimeout logs an error and skips that round.
        /// </summary>
        private readonly object commandLock = new object();
        /// <summary>
        /// Queue.Synchronized makes each Enqueue, Dequeue and Peek thread-safe on its own. The head
        /// is the transition being worked on, and an empty queue means IsIdle.
        /// </summary>
        private readonly Queue stateTransitionRequest = Queue.Synchronized(new Queue());
        private readonly List<ViewSignal> viewSignals = [];
        /// <summary>
        /// Guards viewSignals and the two cached snapshots. Monitor locks are re-entrant, so
        /// GetAvailableViewSignals can call ClearViewSignals while it already holds this lock.
        /// </summary>
        private readonly object viewSignalsLock = new object();
        /// <summary>
        /// Holds the identifier the user typed even when there is no measurement, or when the
        /// measurement rejected it. The ActiveMeasurement setter overwrites it from the
        /// measurement.
        /// </summary>
        private string measurementIdentifier = string.Empty;

        /// <summary>
        /// Error string. Used for notificiations.
        /// </summary>
        public string MeasurementIdentifierError { get; private set; } = string.Empty;

        /// <summary>
        /// When true, the next read of ViewSignals rebuilds viewSignalsBackupLive and
        /// viewSignalsBackupReview. Every change to viewSignals or to their ViewSignalData sets it
        /// again.
        /// </summary>
        private bool needRecalcViewSignalsBackup = true;
        /// <summary>
        /// Stored by RequestRestart for DoRestartMeasurement, which puts them back to empty and
        /// false once the restart has finished.
        /// </summary>
        private string restartIdentifier = string.Empty;
        private string restartLocation = string.Empty;
        private ViewSignal[] viewSignalsBackupLive = [];
        private ViewSignal[] viewSignalsBackupReview = [];

        public bool HasActiveMeasurement
        {
            get { return measurement != null; }
        }

        public Measurement ActiveMeasurement
        {
            get
            {
                return measurement;
            }

            /* internal set accessor SHOULD be used exclusively in ViewModelManager.AddActiveMeasurement() and
             * ViewModelManager.RemoveActiveMeasurement() and NOWHERE ELSE */
            internal set
            {
                // Unsubscribing from the old measurement first means a replaced measurement stops
                // forwarding calibration events through this view.
                if (measurement != null)
                {
                    measurement.IsCalibratedEvent -= Measurement_IsCalibratedEvent;
                }

                measurement = value;

                if (measurement != null)
                {
                    measurement.IsCalibratedEvent += Measurement_IsCalibratedEvent;
                }

                // Keeps the bound identifier in step with the new measurement, or empties it. The
                // selected marker is dropped because it belonged to the previous measurement.
                measurementIdentifier = (measurement != null) ? measurement.MeasurementIdentifier : string.Empty;
                SelectedMarker = null;
                OnPropertyChanged("MeasurementIdentifier");
                UpdateUi();
            }
        }

        /// <summary>
        /// Empty for the NovaScope application and when no file has been loaded. Otherwise it is
        /// the loaded file's directory plus the identifier plus ".mov". For example, SourcePath
        /// C:\data\a.nsc with identifier M1 gives C:\data\M1.mov.
        /// </summary>
        public string MeasurementVideoPath
        {
            get
            {
                string retVal = string.Empty;
                if (!FactorySettings.Instance.IsNovaScopeApplication)
                {
                    if (loadMeasurementFile != null)
                    {
                        string? fileDir = Path.GetDirectoryName(loadMeasurementFile.SourcePath);
                        if (fileDir != null && measurement != null)
                        {
                            retVal = Path.Combine(fileDir, measurement.MeasurementIdentifier) + ".mov";
                        }
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Elapsed time is shown only while running and after MeasurementBegin has been set above
        /// zero. A screen time earlier than the begin is clamped to zero, so the value never goes
        /// negative.
        /// </summary>
        public TimeSpan CurrentTime
        {
            get
            {
                if (IsRunning)
                {
                    if (measurement?.MeasurementBegin > 0)
                    {
                        return TimeConverter.RelativeTimeToTimeSpan(
                            Math.Max(0, measurement.TimeBase.ScreenTime - measurement.MeasurementBegin));
                    }
                }

                return new TimeSpan();
            }
        }

        public DateTime MeasurementBegin
        {
            get
            {
                if (measurement != null)
                {
                    return TimeConverter.AbsoluteTimeToDateTime(measurement.MeasurementBegin);
                }
                else
                {
                    return new DateTime();
                }
            }
        }

        /// <summary>
        /// Truncated to whole seconds by the int cast rather than rounded, so a length of 125.9 s
        /// reads as 00:02:05.
        /// </summary>
        public TimeSpan MeasurementLength
        {
            get
            {
                if (measurement != null)
                {
                    TimeSpan length = TimeConverter.RelativeTimeToTimeSpan(measurement.MeasurementEnd - measurement.MeasurementBegin);
                    return TimeSpan.FromSeconds((int)length.TotalSeconds);
                }
                else
                {
                    return new TimeSpan();
                }
            }
        }

        /// <summary>
        /// Preparing needs both an empty transition queue and a connected device. Loading needs
        /// only the empty queue.
        /// </summary>
        public bool CanPrepare
        {
            get { return IsIdle && ViewModelManager.ViewHardware.DeviceConnected; }
        }

        public bool CanLoad
        {
            get { return IsIdle; }
        }

        public bool IsIdle
        {
            get { return stateTransitionRequest.Count == 0; }
        }

        public bool IsLiveMode
        {
            get { return measurement != null && measurement.IsLive; }
        }

        public bool IsJustLiveMode
        {
            get { return measurement != null && measurement.IsJustLive; }
        }

        public bool IsOpen { get; set; }

        /// <summary>
        /// The status is shown unless a review measurement is open. The identifier takes its place
        /// only after the review load has completed.
        /// </summary>
        public bool ShowStatus
        {
            get { return measurement == null || !measurement.IsReview; }
        }

        public bool ShowIdentifier
        {
            get { return !ShowStatus && measurement != null && loadMeasurementDone; }
        }

        public bool IsRunning
        {
            get { return measurement != null && measurement.IsRunning; }
        }

        /// <summary>
        /// Each marker flag is read from the first graph only, and reads false when there are no
        /// graphs. Writing a flag pushes it to every graph.
        /// </summary>
        public bool ShowMarkers
        {
            get { return GraphContainerData.ReadOnlyGraphDataObjects.Count > 0 && GraphContainerData.ReadOnlyGraphDataObjects[0].Markers.Show; }
            set {
                foreach (var graphDataObject in GraphContainerData.ReadOnlyGraphDataObjects)
                {
                    graphDataObject.Markers.Show = value;
                }
            }
        }

        public bool ShowMarkerProtocol
        {
            get { return GraphContainerData.ReadOnlyGraphDataObjects.Count > 0 && GraphContainerData.ReadOnlyGraphDataObjects[0].Markers.ShowProtocol; }
            set {
                // Only graphs whose flag differs are written, so graphs already in the requested
                // state are left untouched.
                foreach (var graphDataObject in GraphContainerData.ReadOnlyGraphDataObjects.Where(x => x.Markers.ShowProtocol != value))
                {
                    graphDataObject.Markers.ShowProtocol = value;
                }
            }
        }

        public bool ShowMarkerOperator
        {
            get { return GraphContainerData.ReadOnlyGraphDataObjects.Count > 0 && GraphContainerData.ReadOnlyGraphDataObjects[0].Markers.ShowOperator; }
            set
            {
                foreach (var graphDataObject in GraphContainerData.ReadOnlyGraphDataObjects.Where(x => x.Markers.ShowOperator != value))
                {
                    graphDataObject.Markers.ShowOperator = value;
                }
            }
        }

        public bool ShowMarkerAutogenerated
        {
            get { return GraphContainerData.ReadOnlyGraphDataObjects.Count > 0 && GraphContainerData.ReadOnlyGraphDataObjects[0].Markers.ShowAutogenerated; }
            set {
                foreach(var graphDataObject in GraphContainerData.ReadOnlyGraphDataObjects.Where(x => x.Markers.ShowAutogenerated != value))
                {
                    graphDataObject.Markers.ShowAutogenerated = value;
                }
            }
        }

        public bool ShowMarkerPhysician
        {
            get { return GraphContainerData.ReadOnlyGraphDataObjects.Count > 0 && GraphContainerData.ReadOnlyGraphDataObjects[0].Markers.ShowPhysician; }
            set {
                foreach (var graphDataObject in GraphContainerData.ReadOnlyGraphDataObjects.Where(x => x.Markers.ShowPhysician != value))
                {
                    graphDataObject.Markers.ShowPhysician = value;
                }
            }
        }

        public GraphContainerData GraphContainerData
        {
            get { return graphContainerData; }

            /* internal set accessor SHOULD be used exclusively in ViewMeasurement.DoPrepareViewSignals() and
             * ViewMeasurement.ClearViewSignals() and NOWHERE ELSE */
            internal set
            {
                if (graphContainerData != null)
                {
                    graphContainerData.RemoveMeasurement();
                    graphContainerData.Dispose();
                }

                graphContainerData = value;
                OnPropertyChanged("GraphContainerData");
            }
        }

        public GraphStrategy RollGraphStrategy { get; private set; }

        /// <summary>
        /// MoveCurrentToFirst followed by MoveCurrentToPrevious leaves the position before the
        /// first item, so the bound list shows no current or selected entry each time the getter is
        /// read.
        /// </summary>
        public ListCollectionView VisibleNumericValues
        {
            get
            {
                visibleNumericValuesLcv.MoveCurrentToFirst();
                visibleNumericValuesLcv.MoveCurrentToPrevious();
                return visibleNumericValuesLcv;
            }
        }

        /// <summary>
        /// Takes the first marker that passes the same type filter as Markers; recording markers
        /// always pass. It reports true only if that marker is a MarkerUser whose label is exactly
        /// "1". A first marker of any other class turns into null and gives false.
        /// </summary>
        public bool IsGraphUsedForGatReport()
        {
            if (measurement != null)
            {
                MarkerUser? marker = measurement.UserMarkersNoLock.FirstOrDefault(x =>
                                        (x.MarkerType == EMarkerType.Operator && ShowMarkerOperator)
                                        || (x.MarkerType == EMarkerType.Autogenerated && ShowMarkerAutogenerated)
                                        || (x.MarkerType == EMarkerType.Physician && ShowMarkerPhysician)
                                        || (x.MarkerType == EMarkerType.Protocol && ShowMarkerProtocol)
                                        || (x.MarkerType == EMarkerType.Recording)) as MarkerUser;

                return marker != null && marker.Label == "1";
            }

            return false;
        }

        /// <summary>
        /// Each read can change the collection. When empty, it adds the heart rate view signal if
        /// that signal has an alarm and is not shown in the numeric panel. When filled, it removes
        /// the entry once the alarm has cleared or the signal has been disposed, which stops the
        /// flashing.
        /// </summary>
        public IEnumerable<ViewSignal> AlarmOnly
        {
            get
            {
                const int numVisibleNumericValuesBeforeAlarmPanel = 7;
                if (alarmOnly == null)
                {
                    alarmOnly = [];
                }

                if (alarmOnly.Count == 0)
                {
                    ViewSignal? alarmSignal = viewSignals.FirstOrDefault(vs => vs.Signal.SignalIdentifier == ESignalIdentifier.Hr
                                                                          && vs.AlarmPriority != EAlarmPriority.None);
                    if (alarmSignal != null)
                    {
                        //check if signal is in visible numvalues panel
                        int index = visibleNumericValues.IndexOf(alarmSignal);
                        // Indexes 0 to 7 count as shown, so the signal is added when it is missing
                        // from the list or sits at index 8 or later.
                        bool fallsOut = index < 0 || index > numVisibleNumericValuesBeforeAlarmPanel;
                        if (fallsOut)
                        {
                            alarmOnly.Add(alarmSignal);
                        }
                    }
                }
                else
                {
                    if (alarmOnly[0].AlarmPriority == EAlarmPriority.None || alarmOnly[0].Disposed)
                    {
                        /* no alarm, remove from list to stop flashing */
                        alarmOnly.RemoveAt(0);
                    }
                }

                return alarmOnly;
            }
        }
        /// <summary>
        /// Rebuilds both snapshots only when they are flagged stale. Each is filtered by its
        /// visibility flag and sorted by group id, then by signal identifier. If the lock cannot be
        /// taken within LockTimeout, the older snapshots are returned and the flag stays set, so
        /// the next read tries again.
        /// </summary>
        public ReadOnlyCollection<ViewSignal> ViewSignals
        {
            get
            {
                if (needRecalcViewSignalsBackup)
                {
                    if (Monitor.TryEnter(viewSignalsLock, FactorySettings.LockTimeout))
                    {
                        try
                        {
                            IEnumerable<ViewSignal> vs = viewSignals
                              .Where(vs => vs.Signal.Visibility.HasFlag(ESignalVisibility.Live))
                              .OrderBy(vs => vs.ViewSignalData.GroupId)
                              .ThenBy(vs => vs.Signal.SignalIdentifier);
                            viewSignalsBackupLive = vs.ToArray();

                            vs = viewSignals
                              .Where(vs => vs.Signal.Visibility.HasFlag(ESignalVisibility.Review))
                              .OrderBy(vs => vs.ViewSignalData.GroupId)
                              .ThenBy(vs => vs.Signal.SignalIdentifier);
                            viewSignalsBackupReview = vs.ToArray();

                            needRecalcViewSignalsBackup = false;
                        }
                        finally
                        {
                            Monitor.Exit(viewSignalsLock);
                        }
                    }
                    else
                    {
                        Logger.Error(CultureInfo.InvariantCulture, "ViewMeasurement: ViewSignals_get failed to obtain lock!");
                    }
                }

                // Just-live measurements show the Live snapshot; every other state, including no
                // measurement, shows the Review snapshot. Each read wraps the array in a new
                // ReadOnlyCollection.
                return new ReadOnlyCollection<ViewSignal>(IsJustLiveMode ? viewSignalsBackupLive : viewSignalsBackupReview);
            }
        }

        public ReadOnlyCollection<Marker> Markers
        {
            get
            {
                if (measurement != null)
                {
                    return new ReadOnlyCollection<Marker>(measurement.UserMarkers.Where(x =>
                        (x.MarkerType == EMarkerType.Operator && ShowMarkerOperator)
                        || (x.MarkerType == EMarkerType.Autogenerated && ShowMarkerAutogenerated)
                        || (x.MarkerType == EMarkerType.Physician && ShowMarkerPhysician)
                        || (x.MarkerType == EMarkerType.Protocol && ShowMarkerProtocol)
                        || (x.MarkerType == EMarkerType.Recording)).ToList());
                }
                else
                {
                    return new ReadOnlyCollection<Marker>(new List<Marker>());
                }
            }
        }

        public IList<MarkerRecording> RecordingMarkers
        {
            get
            {
                if (measurement != null)
                {
                    return measurement.RecordingMarkers;
                }
                else
                {
                    return new List<MarkerRecording>();
                }
            }
        }

        public Marker? SelectedMarker { get; set; }

        public string LastMarkerText
        {
            get
            {
                if (measurement != null && measurement.LastUserMarker != null)
                {
                    return measurement.LastUserMarker.Label;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                // Null or whitespace-only text is ignored, so an existing label can never be
                // cleared from here. Text that is kept is trimmed before it is stored.
                if (value == null)
                {
                    return;
                }

                string markerText = value.Trim();
                if (string.IsNullOrEmpty(markerText))
                {
                    return;
                }

                if (measurement != null && measurement.UserMarkers.Count > 0 && measurement.LastUserMarker != null)
                {
                    measurement.LastUserMarker.Label = markerText;
                    // Metadata is saved only with a cursor after zero. A missing cursor gives NaN,
                    // and NaN > 0 is false, so the change then stays in memory only.
                    if (CursorPosition > 0)
                    {
                        measurement.SaveMetadata();
                    }
                }
            }
        }

        public EMarkerType LastMarkerType
        {
            get
            {
                // With no marker this reports Recording. The setter ignores Recording, so that
                // default cannot be written back.
                if (measurement != null && measurement.LastUserMarker != null)
                {
                    return measurement.LastUserMarker.MarkerType;
                }
                else
                {
                    return EMarkerType.Recording;
                }
            }
            set
            {
                // Setting the Recording type is ignored, so Recording cannot be assigned from here.
                if (value == EMarkerType.Recording)
                {
                    // Recording marker types are not changeable.
                    return;
                }

                if (measurement != null && measurement.UserMarkers.Count > 0 && measurement.LastUserMarker != null)
                {
                    measurement.LastUserMarker.MarkerType = value;
                    if (CursorPosition > 0)
                    {
                        measurement.SaveMetadata();
                    }
                }
            }
        }

        public bool LastMarkerAddToComments
        {
            get
            {
                return measurement != null && measurement.LastUserMarker != null && measurement.LastUserMarker.AddToComments;
            }
            set
            {
                if (measurement != null && measurement.UserMarkers.Count > 0 && measurement.LastUserMarker != null)
                {
                    measurement.LastUserMarker.AddToComments = value;
                    if (CursorPosition > 0)
                    {
                        measurement.SaveMetadata();
                    }
                }
            }
        }

        public bool HasCursor
        {
            get { return CursorPosition > 0; }
        }

        /// <summary>
        /// With the SelectRange tool the position is the start of the range; otherwise it is the
        /// cursor's X. A missing cursor or range gives NaN, and no measurement gives 0; both make
        /// HasCursor false. The setter moves only the cursor, never the range start.
        /// </summary>
        public double CursorPosition
        {
            get
            {
                if (measurement != null)
                {
                    if (GraphContainerData.Tool == EGraphTool.SelectRange)
                    {
                        return measurement.RangeSelection?.Start ?? double.NaN;
                    }
                    else
                    {
                        return measurement.Cursor?.X ?? double.NaN;
                    }
                }
                else
                {
                    return 0;
                }
            }

            set
            {
                if (measurement?.Cursor != null)
                {
                    measurement.Cursor.X = value;
                }
            }
        }

        public string CursorTime
        {
            get
            {
                TimeSpan time = new TimeSpan();
                // Time counts from MeasurementBegin. A cursor at or before the begin, or a NaN
                // cursor, shows 00:00:00.
                if (measurement != null && CursorPosition > measurement.MeasurementBegin)
                {
                    time = TimeConverter.RelativeTimeToTimeSpan(CursorPosition - measurement.MeasurementBegin);
                }

                // Rounded to whole seconds before formatting, so 59.6 s carries over to "00:01:00";
                // whole days count as hours.
                time = TimeSpan.FromSeconds(Math.Round(time.TotalSeconds));
                return string.Format(CultureInfo.CurrentCulture, "{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
            }
        }

        /// <summary>
        /// A selection counts only when its width is positive, so an empty or zero-width range
        /// gives false.
        /// </summary>
        public bool HasSelection
        {
            get
            {
                if (measurement != null)
                {
                    Range? r = measurement.RangeSelection;
                    return r != null && r.Width > 0;
                }

                return false;
            }
        }

        /// <summary>
        /// Has a value only with the SelectRange tool and a range of positive width; otherwise it
        /// formats zero. Spans over one hour use hh:mm:ss, shorter ones use mm:ss.fff; for example,
        /// 75.25 s gives 01:15.250.
        /// </summary>
        public string RangeLength
        {
            get
            {
                TimeSpan time = new TimeSpan();
                if (GraphContainerData.Tool == EGraphTool.SelectRange)
                {
                    if (measurement != null)
                    {
                        Range? r = measurement.RangeSelection;
                        if (r != null && r.Width > 0)
                        {
                            time = TimeConverter.RelativeTimeToTimeSpan(measurement.RangeSelection.Width);
                        }
                    }
                }

                if (time.TotalHours > 1.0)
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0:hh\\:mm\\:ss}", time);
                }
                else
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0:00}:{1:00}.{2:000}", time.Minutes, time.Seconds, time.Milliseconds);
                }
            }
        }

        /// <summary>
        /// The getter reports the filter range of the first signal used for averaging, or 1 when
        /// there is none. The setter writes the range to every such signal, marks all graphs dirty
        /// so they redraw, and raises the notifications for the value and both limit flags.
        /// </summary>
        public int Average
        {
            get
            {
                if (measurement != null)
                {
                    List<Signal> signals = ActiveSignalsForAveraging.ToList();
                    if (signals.Any() && signals.First().AsILargeListDouble != null)
                    {
                        return signals.First().AsILargeListDouble?.AverageFilterRange ?? 1;
                    }
                }

                return 1;
            }

            set
            {
                if (measurement != null)
                {
                    foreach (Signal signal in ActiveSignalsForAveraging)
                    {
                        if (signal.AsILargeListDouble != null)
                        {
                            signal.AsILargeListDouble.AverageFilterRange = value;
                        }
                    }

                    GraphContainerData.MarkAllDirty();
                }

                OnPropertyChanged("Average");
                OnPropertyChanged("CanDecreaseAverage");
                OnPropertyChanged("CanIncreaseAverage");
            }
        }

        /// <summary>
        /// Compares the integer Average with the double limits, so steps run from 1 up to 16 and
        /// DecreaseAverage and IncreaseAverage stop at these ends.
        /// </summary>
        public bool CanDecreaseAverage
        {
            get { return Average > MinAverage; }
        }

        /// <summary>
        /// The limits are MinAverage (1) and MaxAverage (16).
        /// </summary>
        public bool CanIncreaseAverage
        {
            get { return Average < MaxAverage; }
        }

        /// <summary>
        /// Each of these properties is true only while its transition is at the head of the queue.
        /// Transitions queued behind the head do not make any of them true.
        /// </summary>
        public bool PrepareMeasurement
        {
            get { return StateTransitionRequest == EStateTransition.Prepare; }
        }

        public bool StopMeasurement
        {
            get { return StateTransitionRequest == EStateTransition.StopLive; }
        }

        public bool ExitReview
        {
            get { return StateTransitionRequest == EStateTransition.ExitReview; }
        }

        public bool LoadMeasurement
        {
            get { return StateTransitionRequest == EStateTransition.Load; }
        }

        public EStateTransition StateTransitionRequest
        {
            get
            {
                if (stateTransitionRequest.Count > 0)
                {
                    return (EStateTransition) stateTransitionRequest.Peek();
                }

                return EStateTransition.None;
            }
        }

        /// <summary>
        /// The setter raises MeasurementPreparedChanged on every assignment, so stopping or exiting
        /// always notifies, even when the measurement was never prepared.
        /// </summary>
        public bool IsMeasurementPrepared
        {
            get
            {
                return isMeasurementPrepared;
            }
            private set
            {
                isMeasurementPrepared = value;
                OnMeasurementPreparedChanged();
            }
        }

        public bool IsGATMeasurement
        {
            get
            {
                return measurement?.ActiveApplication?.AppType == EApplication.GAT;
            }
        }

        public bool PrintingModeActive { get; set; }

        public string MeasurementIdentifier
        {
            get { return measurementIdentifier; }
            set
            {
                try
                {
                    // The local field is written first, so it keeps the typed value even when the
                    // measurement throws a ModelException. The error text then explains why the
                    // value was not taken over.
                    measurementIdentifier = value;
                    if (measurement != null)
                    {
                        measurement.MeasurementIdentifier = value;
                        MeasurementIdentifierError = string.Empty;
                    }
                    else
                    {
                        MeasurementIdentifierError = LanguageStore.Instance.GetString("MeasurementIdentifier.NoMeasurement");
                    }
                }
                catch (ModelException m)
                {
                    // A ModelException message that is a language store key is shown translated;
                    // any other message falls back to the generic invalid identifier text.
                    string msg = LanguageStore.Instance.ContainsKey(m.Message) ? LanguageStore.Instance.GetString(m.Message)
                                                                               : LanguageStore.Instance.GetString("MeasurementIdentifier.InvalidIdentifier");
                    MeasurementIdentifierError = msg;
                }

                OnPropertyChanged("MeasurementIdentifier");
                OnPropertyChanged("MeasurementIdentifierError");
                OnPropertyChanged("IsMeasurementIdentifierValid");
            }
        }

        public bool IsMeasurementIdentifierValid
        {
            get { return string.IsNullOrEmpty(MeasurementIdentifierError); }
        }

        public bool IsMeasurementRestarted { get; set; }

        public bool HasPreviousMarker
        {
            get { return measurement != null && PreviousUserMarker != null; }
        }

        /// <summary>
        /// Walks the filtered markers and stops at the first one at or after the cursor. With
        /// markers in time order, the result is the nearest earlier marker.
        /// </summary>
        public Marker? PreviousUserMarker
        {
            get
            {
                Marker? result = null;
                if (measurement == null)
                {
                    return null;
                }

                if (measurement.UserMarkers.Count > 0)
                {
                    foreach (Marker m in measurement.UserMarkers.Where(x =>
                        (x.MarkerType == EMarkerType.Operator && ShowMarkerOperator)
                        || (x.MarkerType == EMarkerType.Autogenerated && ShowMarkerAutogenerated)
                        || (x.MarkerType == EMarkerType.Physician && ShowMarkerPhysician)
                        || (x.MarkerType == EMarkerType.Protocol && ShowMarkerProtocol)
                        || (x.MarkerType == EMarkerType.Recording)))
                    {
                        // With no cursor the lifted comparison is always false, so the walk never
                        // stops early and returns the last filtered marker.
                        if (m.MarkerTime >= measurement.Cursor?.X)
                        {
                            break;
                        }

                        result = m;
                    }
                }

                return result;
            }
        }

        public bool HasNextMarker
        {
            get { return measurement != null && NextUserMarker != null; }
        }

        /// <summary>
        /// Returns the first filtered marker strictly after the cursor; a marker exactly at the
        /// cursor is skipped. With no cursor every comparison is false and the result is null.
        /// </summary>
        public Marker? NextUserMarker
        {
            get
            {
                if (measurement == null)
                {
                    return null;
                }

                foreach (Marker m in measurement.UserMarkers.Where(x =>
                        (x.MarkerType == EMarkerType.Operator && ShowMarkerOperator)
                        || (x.MarkerType == EMarkerType.Autogenerated && ShowMarkerAutogenerated)
                        || (x.MarkerType == EMarkerType.Physician && ShowMarkerPhysician)
                        || (x.MarkerType == EMarkerType.Protocol && ShowMarkerProtocol)
                        || (x.MarkerType == EMarkerType.Recording)))
                {
                    if (m.MarkerTime > measurement.Cursor?.X)
                    {
                        return m;
                    }
                }

                return null;
            }
        }

        public bool HasPreviousRecordingMarker
        {
            get { return measurement != null && measurement.PreviousRecordingMarker != null; }
        }

        public bool HasNextRecordingMarker
        {
            get { return measurement != null && measurement.NextRecordingMarker != null; }
        }

        public bool LoadMeasurementDone
        {
            get
            {
                return loadMeasurementDone;
            }
            // Only a change to true is announced. Clearing the flag is silent, so bindings keep
            // their last state until the next load completes.
            private set
            {
                loadMeasurementDone = value;
                if (loadMeasurementDone)
                {
                    OnPropertyChanged("LoadMeasurementDone");
                }
            }
        }

        public bool KeepLocalCopyWhenStoringExternally
        {
            // Re-reads the measurement settings on every access, so the copy or move decision uses
            // the value current at that moment.
            get
            {
                measurementSettingsRef.Update();
                return measurementSettingsRef.Setting.KeepLocalCopy;
            }
        }

        public bool MustVideoRecordMeasurement
        {
            get
            {
                // With no measurement the null-conditional yields null and the comparison with
                // true is false. Video is required only for a running GAT measurement whose
                // patient data does not disable it.
                return IsGATMeasurement && IsRunning && !measurement?.PatientData.DisableVideo == true;
            }
        }

        private IEnumerable<Signal> ActiveSignalsForAveraging
        {
            get
            {
                // Only waveform signals are averaged, except Flow, AnaIn1 and AnaIn2. With no
                // measurement this is an empty sequence.
                return measurement?.Signals.Where(ch =>
                     ch.SignalType == ESignalType.Waveform &&
                    !ch.SignalIdentifier.Equals(ESignalIdentifier.Flow) &&
                    !ch.SignalIdentifier.Equals(ESignalIdentifier.AnaIn1) &&
                    !ch.SignalIdentifier.Equals(ESignalIdentifier.AnaIn2)
                ) ?? [];
            }
        }

        /// <summary>
        /// True while a screenshot is being taken.
        /// </summary>
        public bool BlinkScreen { get; private set; }

        /// <summary>
        /// Screenshots go to a Screenshots folder inside the measurement directory, named from the
        /// current date and time plus ".jpg". BlinkScreen is raised and lowered around the
        /// synchronous capture call; if that call throws, BlinkScreen stays true.
        /// </summary>
        public void TakeScreenshot()
        {
            if (measurement != null)
            {
                string screenshotPath = Path.Combine(measurement.MeasurementStorageDirectory, "Screenshots");
                string filename = LanguageStore.Instance.FormattedDateTimeNowFileNamePart + ".jpg";
                BlinkScreen = true;
                OnPropertyChanged(nameof(BlinkScreen));
                ViewModelManager.ViewManager.TakeScreenShot(screenshotPath, filename);
                BlinkScreen = false;
                OnPropertyChanged(nameof(BlinkScreen));
            }
        }

        /// <summary>
        /// Stores the chosen file for DoLoadMeasurement to pick up, then queues the Load
        /// transition.
        /// </summary>
        public void RequestLoad(MeasurementFile measurementFile)
        {
            /*User has selected a measurement file. Need to do the following:
             * 1. Stop live
             * 2. Load measurement
             */

            loadMeasurementFile = measurementFile;
            RequestLoad();
        }

        public void AddUserMarker()
        {
            if (measurement != null)
            {
                measurement.AddUserMarker();
            }
        }

        /// <summary>
        /// Passes double.NaN as the marker time argument along with the caller's label, read-only
        /// flag and type.
        /// </summary>
        public void AddUserMarker(string label, bool readOnly, EMarkerType markerType)
        {
            if (measurement != null)
            {
                measurement.AddUserMarker(label, readOnly, markerType, double.NaN);
            }
        }

        public void ToggleUserMarkerAddToComments(MarkerUser marker, bool addToComments)
        {
            // Nothing happens when the flag already has the requested value, which avoids a
            // needless Markers notification.
            if (measurement != null && marker != null && marker.AddToComments != addToComments)
            {
                marker.AddToComments = addToComments;
                OnPropertyChanged("Markers");
            }
        }

        public void ToggleRegionMarkerHide(MarkerRecording marker, bool visible)
        {
            if (measurement != null && marker != null && marker.Visible != visible)
            {
                marker.Visible = visible;

                // Toggle the maneuver too
                var maneuver = measurement.AllExecutedManeuvers?.ExecutedManeuvers.FirstOrDefault(x => Math.Abs(x.BeginTime - marker.MarkerTime) < 100);
                if (maneuver != null)
                {
                    maneuver.HideManeuver = !visible;
                    measurement.ReCalculateResults();
                }

                OnPropertyChanged("RecordingMarkers");
            }
        }

        public void RemoveUserMarker(MarkerUser marker)
        {
            if (measurement != null)
            {
                // The unlocked marker list is changed only while holding the measurement's
                // MarkersLock, which keeps other users of that lock from seeing a half-finished
                // removal.
                lock (measurement.MarkersLock)
                {
                    measurement.UserMarkersNoLock.Remove(marker);
                    OnPropertyChanged("Markers");
                }
            }
        }

        public void RemoveRegionMarker(MarkerRecording marker)
        {
            if (measurement != null)
            {
                measurement.RecordingMarkers.Remove(marker);
                OnPropertyChanged("RecordingMarkers");

                // Once the last recording marker is gone, the view recentres on the cursor rather
                // than staying on the removed span.
                if (measurement.RecordingMarkers.Count == 0)
                {
                    CenterOnCursor();
                }
            }
        }

        public void RemoveLastUserMarker()
        {
            if (measurement?.LastUserMarker != null)
            {
                lock (measurement.MarkersLock)
                {
                    measurement.UserMarkersNoLock.Remove(measurement.LastUserMarker);
                    OnPropertyChanged("Markers");
                }
            }
        }

        /// <summary>
        /// These four methods pick the target marker and hand it to CursorToMarker. With no marker
        /// in that direction, null is passed, which clears the selection and leaves the cursor
        /// where it is.
        /// </summary>
        public void CursorToNextMarker()
        {
            if (measurement != null)
            {
                CursorToMarker(NextUserMarker);
            }
        }

        public void CursorToPreviousMarker()
        {
            if (measurement != null)
            {
                CursorToMarker(PreviousUserMarker);
            }
        }


        public void CursorToNextRecordingMarker()
        {
            if (measurement != null)
            {
                CursorToMarker(measurement.NextRecordingMarker);
            }
        }

        public void CursorToPreviousRecordingMarker()
        {
            if (measurement != null)
            {
                CursorToMarker(measurement.PreviousRecordingMarker);
            }
        }

        public void CursorToMarker(Marker? marker)
        {
            //Toggle Selection off on the old marker, but use the new markers as the selected markers
            if (SelectedMarker is MarkerRecording oldMarker)
            {
                // The old selection is matched by time inside RecordingMarkers rather than by
                // reference, so whichever entry in that list has the same time is the one marked
                // unselected.
                MarkerRecording? selectedMarker = RecordingMarkers.FirstOrDefault(x => x.MarkerTime == oldMarker.MarkerTime);
                if (selectedMarker != null)
                {
                    selectedMarker.Selected = false;
                }
            }

            SelectedMarker = marker;

            if (SelectedMarker is MarkerRecording newMarker)
            {
                MarkerRecording? selectedMarker = RecordingMarkers.FirstOrDefault(x => x.MarkerTime == newMarker.MarkerTime);
                if (selectedMarker != null)
                {
                    selectedMarker.Selected = true;
                }
            }

            CursorToSelectedMarker();
        }

        /// <summary>
        /// Does nothing without a range selection or a selected marker. A recording marker sets the
        /// range to its start and end, switches to ZoomRegion and aligns the view to the left of
        /// the cursor. Any other marker switches to SetCursor and centres the view on the cursor.
        /// </summary>
        public void CursorToSelectedMarker()
        {
            if (measurement?.RangeSelection != null && SelectedMarker != null)
            {
                CursorPosition = SelectedMarker.MarkerTime;

                if (SelectedMarker is MarkerRecording markerRecording)
                {
                    CursorPosition = SelectedMarker.MarkerTime;

                    measurement.RangeSelection.Start = markerRecording.MarkerTime;
                    measurement.RangeSelection.End = markerRecording.EndTime;
                    GraphContainerData.Tool = EGraphTool.ZoomRegion;

                    LeftOnCursor();
                }
                else
                {
                    GraphContainerData.Tool = EGraphTool.SetCursor;

                    CenterOnCursor();
                }
            }
        }

        public void CenterOnCursor()
        {
            if (measurement?.Cursor != null)
            {
                double position = measurement.Cursor.X;
                GraphContainerData.SetCenter(position);
            }
        }

        public void LeftOnCursor()
        {
            if (measurement?.Cursor != null)
            {
                double position = measurement.Cursor.X;

                // Places the cursor near the left edge of the view rather than in the centre,
                // passing 10 as the second argument.
                GraphContainerData.SetLeft(position, 10);
            }
        }

        public void AddRecordingMarker()
        {
            if (measurement != null)
            {
                measurement.AddRecordingMarker("", 0);
            }
        }

        /// <summary>
        /// Unlike AddRecordingMarker, this also refreshes the graphs' recording markers, so the new
        /// marker appears immediately.
        /// </summary>
        public void AddUserRecordingMarker()
        {
            if (measurement != null)
            {
                measurement.AddRecordingMarker("", 0);

                GraphContainerData.UpdateRecordingMarkers();
            }
        }

        /// <summary>
        /// Swaps in each view signal's current settings by signal id and marks the snapshots stale.
        /// It then rebuilds the numeric list in settings order and prepares the graphs from the
        /// freshly sorted ViewSignals. It also re-applies graph settings for the current mode and
        /// picks up a scrolling plot strategy before notifying the bindings.
        /// </summary>
        public void UpdateSelectedViewSignals()
        {
            foreach (ViewSignal viewSignal in viewSignals)
            {
                ViewSignalData? setting = viewSignalDataSettingsRef.Setting.ViewSignalDatas
                    .FirstOrDefault(vs => vs.SignalId == viewSignal.ViewSignalData.SignalId);

                if (setting != null)
                {
                    viewSignal.ViewSignalData = setting;
                    needRecalcViewSignalsBackup = true;
                }
            }

            // re-generate the value list to adhere to proper order which is dependent on visibility only
            visibleNumericValues.Clear();
            foreach (var v in numericalValueSettingsRef.Setting.NumericalValues)
            {
                ViewSignal? x = viewSignals.FirstOrDefault(vs => vs.ViewSignalData.Equals(v));
                if (x != null)
                {
                    visibleNumericValues.Add(x);
                }
            }

            // Refresh runs through the view manager's dispatcher, because the collection view is
            // bound to the UI while this method may run on another thread.
            ViewModelManager.ViewManager.Dispatch(() =>
                            visibleNumericValuesLcv.Refresh());

            GraphContainerData.Prepare(ViewSignals, this);
            ApplySettings(IsLiveMode);

            // Only a graph using the Scroll strategy replaces RollGraphStrategy. With no such
            // graph, the previous value is kept.
            GraphData? s = GraphContainerData.ReadOnlyGraphDataObjects.FirstOrDefault(graph => graph.ScaleX.PlotStrategy?.Strategy == EGraphPlotStrategy.Scroll);
            if (s != null)
            {
                RollGraphStrategy = s.ScaleX.PlotStrategy;
            }

            OnPropertyChanged("ViewSignals");
            OnPropertyChanged("ViewSignalsGrouped");
            OnPropertyChanged("VisibleNumericValues");
            OnPropertyChanged("RollGraphStrategy");
        }

        public void ApplySettings(bool isLiveMode)
        {
            GraphContainerData.ApplySettings(waveformGraphSettingsRef.Setting, trendGraphSettingsRef.Setting, isLiveMode);
        }

        /// <summary>
        /// Disposes each view signal before emptying the list, empties both snapshots and flags
        /// them stale. If the lock times out, nothing is cleared and only an error is logged.
        /// </summary>
        private void ClearViewSignals()
        {
            if (Monitor.TryEnter(viewSignalsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    visibleNumericValues.Clear();
                    foreach (var vs in viewSignals)
                    {
                        vs.Dispose();
                    }

                    viewSignals.Clear();

                    viewSignalsBackupLive = [];
                    viewSignalsBackupReview = [];
                    needRecalcViewSignalsBackup = true;
                }
                finally
                {
                    Monitor.Exit(viewSignalsLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "ViewMeasurement: ClearViewSignals() failed to obtain lock!");
            }
        }

        /// <summary>
        /// Rebuilds viewSignals from the measurement's signals. Signals with visibility None are
        /// skipped, and a signal with no matching ViewSignalData in the settings is logged and left
        /// out. Holding the lock across ClearViewSignals and the rebuild means no reader sees the
        /// list half filled.
        /// </summary>
        private void GetAvailableViewSignals()
        {
            if (Monitor.TryEnter(viewSignalsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    ClearViewSignals();

                    //Fill the GraphContainer
                    foreach (Signal signal in measurement?.Signals ?? new ReadOnlyCollection<Signal>([]))
                    {
                        if (signal.Visibility != ESignalVisibility.None)
                        {
                            //The signal should be displayed in the tables -> find the view signal data for this signal
                            ViewSignalData? signalData = viewSignalDataSettingsRef.Setting.ViewSignalDatas
                                .FirstOrDefault(vsd => vsd.SignalId == signal.SignalIdentifier);

                            if (signalData != null)
                            {
                                viewSignals.Add(new ViewSignal(this, signal, signalData));
                            }
                            else
                            {
                                Logger.Error(CultureInfo.InvariantCulture, $"ViewMeasurement.DoPrepareViewSignals: no viewSignalData for {signal.ShortName}");
                            }
                        }
                    }

                    needRecalcViewSignalsBackup = true;
                }
                finally
                {
                    Monitor.Exit(viewSignalsLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "ViewMeasurement: DoPrepareViewSignals() failed to obtain lock!");
            }
        }

        /// <summary>
        /// Clears the measurement's data, then has each graph's plot strategy set up its horizontal
        /// range again, so the axes start over with the empty data.
        /// </summary>
        private void ClearMeasurement()
        {
            measurement?.Clear();

            foreach (var g in GraphContainerData.ReadOnlyGraphDataObjects)
            {
                g.ScaleX.PlotStrategy?.SetupHorizontalRange();
            }
        }

        /// <summary>
        /// Updates every view signal's display and alarm priority under the lock. It runs from
        /// UpdateUi and whenever the cursor or range selection raises PropertyChanged.
        /// </summary>
        private void UpdateViewSignalValues()
        {
            if (Monitor.TryEnter(viewSignalsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    foreach (ViewSignal vs in viewSignals)
                    {
                        vs.UpdateUI();
                        vs.UpdateAlarmPriority();
                    }
                }
                finally
                {
                    Monitor.Exit(viewSignalsLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "ViewMeasurement: UpdateViewSignalValues failed to obtain lock!");
            }
        }

        private void ActiveMeasurementCursorChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateViewSignalValues();
        }

        /// <summary>
        /// The marker is added on a thread-pool task, so the hardware event's thread never waits on
        /// the measurement.
        /// </summary>
        private void HwTimeConverterTimeRollover(object? sender, EventArgs e)
        {
            _ = System.Threading.Tasks.Task.Factory.StartNew(AddTimeRolloverMarker);
        }

        private void AddTimeRolloverMarker()
        {
            if (measurement != null)
            {
                measurement.AddUserMarker("time roll-over", true, EMarkerType.Operator, double.NaN);
            }
        }

        private void Measurement_IsCalibratedEvent(object? sender, EventArgs e)
        {
            IsActiveMeasurementCalibratedEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Hands the active measurement to the file view for export. ExecuteCommands calls it for a
        /// pending export request.
        /// </summary>
        public void DoExportMeasurement()
        {
            ViewModelManager.ViewFiles.Export(measurement);
        }

        public void DecreaseAverage()
        {
            // Guarded by the limit checks, so repeated presses stop at 1 and 16 instead of passing
            // those values on to the signals.
            if (CanDecreaseAverage)
            {
                Average--;
            }
        }

        public void IncreaseAverage()
        {
            if (CanIncreaseAverage)
            {
                Average++;
            }
        }

        /// <summary>
        /// These request methods only set flags; nothing runs until the next ExecuteCommands call
        /// with a measurement present.
        /// </summary>
        public void RequestInitialize()
        {
            initializeRequest = true;
        }

        public void RequestStart()
        {
            // Without an instrument, neither the Starting status nor the request is recorded, so
            // ExecuteCommands has nothing to start.
            if (measurement?.Instrument != null)
            {
                measurement.Instrument.ExpansionBoard.NotifyMeasurementStatus(EMeasurementStatus.Starting);

                startRequest = true;
            }
        }

        public void RequestRestart()
        {
            // Refreshes the settings first, so the restart uses the current measurement directory.
            // Live recording resumes afterwards only if the measurement was running when the
            // restart was requested.
            UpdateSettings();

            RequestRestart(
                          measurementSettingsRef.Setting.MeasurementDirectory,
                          MeasurementIdentifier,
                          IsRunning
            );
        }

        public void RequestRestart(string restartLocation, string restartIdentifier, bool restartStartMeasurement)
        {
            // An empty location or identifier drops the request without notifying the expansion
            // board.
            if (string.IsNullOrEmpty(restartLocation) || string.IsNullOrEmpty(restartIdentifier))
            {
                return;
            }

            measurement?.Instrument?.ExpansionBoard?.NotifyMeasurementStatus(EMeasurementStatus.ReStarting);

            this.restartLocation = restartLocation;
            this.restartIdentifier = restartIdentifier;
            this.restartStartMeasurement = restartStartMeasurement;

            restartRequest = true;
        }

        public void RequestCrop()
        {
            cropRequest = true;
        }

        public void RequestExport()
        {
            exportRequest = true;
        }

        public void RequestSave()
        {
            saveRequest = true;
        }

        public void RequestLoad()
        {
            // Clears DrawComplete before queuing Load, so the graphs are treated as not yet drawn
            // until the load has rendered.
            GraphContainerData.DrawComplete = false;
            RequestStateTransition(EStateTransition.Load);
        }

        public void RequestStop()
        {
            // The Stopping status and the StopLive request both depend on an instrument. Without
            // one, RequestStop() queues nothing.
            if (measurement?.Instrument != null)
            {
                measurement?.Instrument.ExpansionBoard.NotifyMeasurementStatus(EMeasurementStatus.Stopping);

                RequestStop(false);
            }
        }

        /// <summary>
        /// Unlike RequestStop, this queues no transition. It reports Pause, sets IsStopWait and
        /// stops the blood pressure device directly.
        /// </summary>
        public void RequestStopWait()
        {
            if (measurement?.Instrument != null)
            {
                measurement?.Instrument.ExpansionBoard.NotifyMeasurementStatus(EMeasurementStatus.Pause);
                IsStopWait = true;
                measurement?.Instrument.Nibpm.StopDevice();
            }
        }

        public bool IsStopWait { get; set; }

        /// <summary>
        /// Stores whether the recorded data should be deleted. DoStopMeasurement reads the flag and
        /// resets it after deleting.
        /// </summary>
        public void RequestStop(bool deleteAfterStop)
        {
            /* device stopped, save and process data, and set graph view focus on complete measurement */
            this.deleteAfterStop = deleteAfterStop;
            RequestStateTransition(EStateTransition.StopLive);
        }

        public void RequestExit()
        {
            RequestStateTransition(EStateTransition.ExitReview);
        }

        public void RequestPrepare()
        {
            RequestStateTransition(EStateTransition.Prepare);
        }

        /// <summary>
        /// Copies name, units, gain, offset and sample frequency from each configured input onto
        /// the matching hardware input. Inputs with no hardware counterpart are skipped without a
        /// log entry. A sample frequency of 0 is logged as a disabled input.
        /// </summary>
        public void ApplyAnalogInputSettings()
        {
            IAnalogIo? analogIo = ViewModelManager.ViewHardware.AnalogIODevice;
            if (analogIo != null)
            {
                foreach (AnalogInputSettings anaInSettings in analogIOSettingsRef.Setting.AvailableInputs)
                {
                    IAnalogInput? hwSignal = analogIo.AnalogInputs.FirstOrDefault(io => io.SignalIdentifier.Equals(anaInSettings.SignalIdentifier));
                    if (hwSignal != null)
                    {
                        hwSignal.ShortName = anaInSettings.ShortDisplayName;
                        hwSignal.Units = anaInSettings.Units;
                        hwSignal.UserScaling.Gain = anaInSettings.Gain;
                        // The configured offset is stored negated, so a setting of 2.5 becomes a
                        // hardware offset of -2.5.
                        hwSignal.UserScaling.Offset = -1 * anaInSettings.Offset;
                        hwSignal.SampleFrequency = anaInSettings.SampleFrequency;

                        if (hwSignal.SampleFrequency == 0)
                        {
                            Logger.Info(CultureInfo.InvariantCulture, "ViewMeasurement: input '{0}' disabled", hwSignal.Name);
                        }
                        else
                        {
                            Logger.Info(CultureInfo.InvariantCulture, "ViewMeasurement: input '{0}' setup as '{1}' expressed in '{2}' ({3}; freq: {4}Hz)",
                                                                       hwSignal.Name, hwSignal.ShortName, hwSignal.Units, hwSignal.UserScaling, hwSignal.SampleFrequency);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets each configured output's gain, offset and delay, then rewires its source. First any
        /// link from the markers or from the previously wired signal is removed. Then a new link is
        /// made to the markers, to a named signal, or to nothing.
        /// </summary>
        public void ApplyAnalogOutputSettings()
        {
            ICollection<AnalogOutputSettings> outputs = analogIOSettingsRef.Setting.AvailableOutputs;

            IAnalogIo? analogIo = ViewModelManager.ViewHardware.AnalogIODevice;
            if (analogIo == null)
            {
                Logger.Error(CultureInfo.InvariantCulture, "ViewMeasurement: ApplyOutputSettings() called without AnalogIO device available, ignoring!");
                return;
            }

            Measurement? m = measurement;

            foreach (AnalogOutputSettings anaOutSettings in outputs)
            {
                IAnalogOutput? hwSignal = analogIo.AnalogOutputs.FirstOrDefault(io => io.SignalIdentifier.Equals(anaOutSettings.AnalogSignalId));
                if (hwSignal != null)
                {
                    hwSignal.UserScaling.Gain = anaOutSettings.Gain;
                    hwSignal.UserScaling.Offset = anaOutSettings.Offset;
                    hwSignal.Delay = TimeSpan.FromSeconds(anaOutSettings.Delay);

                    Signal? sourceSignal = null;
                    if (m != null && m.Signals != null)
                    {
                        sourceSignal = m.Signals.FirstOrDefault(s => s.SignalIdentifier.Equals(anaOutSettings.SourceSignalId));
                    }

                    // Remove previous signal -> output connection, whether the markers or a
                    // signal fed the output.
                    if (m != null)
                    {
                        m.UserMarkersOutputHwSignals.Remove(hwSignal);
                    }

                    // The previous source comes from outputSourceSignals rather than from the
                    // current measurement, so a signal from an earlier measurement is detached
                    // too.
                    if (outputSourceSignals.ContainsKey(anaOutSettings.AnalogSignalId))
                    {
                        Signal? oldSignal = outputSourceSignals[anaOutSettings.AnalogSignalId];
                        if (oldSignal != null)
                        {
                            oldSignal.RemoveOutput(hwSignal);
                        }
                    }

                    // Marker outputs can be wired only while a measurement exists. Otherwise the
                    // output keeps its scaling but gets no source until the next call.
                    if (anaOutSettings.SourceSignalId == ESignalIdentifier.Marker)
                    {
                        //The measurement is not initialized at the moment
                        if (m != null)
                        {
                            m.UserMarkersOutputHwSignals.Add(hwSignal);

                            Logger.Info(CultureInfo.InvariantCulture, "ViewMeasurement: output '{0}' setup with source signal 0x{1:x2} '{2}' ({3}; delay: {4:0.0##}s)",
                                                                       hwSignal.Name, (int)ESignalIdentifier.Marker, "Markers", hwSignal.UserScaling, hwSignal.Delay.TotalSeconds);
                        }
                    }
                    else if (anaOutSettings.SourceSignalId != ESignalIdentifier.Undefined)
                    {
                        if (sourceSignal != null)
                        {
                            hwSignal.SourceSignal = sourceSignal.HwSignal;

                            // The masked test keeps the high four bits of the identifier, so 0xC3
                            // & 0xF0 gives 0xC0 and matches, while 0xB3 gives 0xB0 and does not.
                            // Such signals, and signals without a hardware signal, also push their
                            // values to the output themselves.
                            if (sourceSignal.HwSignal == null || (((int)sourceSignal.SignalIdentifier) & 0xF0) == 0xC0)
                            {
                                // Add a special case to be able to send chart time
                                sourceSignal.AddOutput(hwSignal);
                            }

                            // Records the new source even when it is the same signal, so the next
                            // call can detach it.
                            outputSourceSignals[anaOutSettings.AnalogSignalId] = sourceSignal;

                            Logger.Info(CultureInfo.InvariantCulture, "ViewMeasurement: output '{0}' setup with source signal 0x{1:x2} '{2}' ({3}; delay: {4:0.0##}s)",
                                                                       hwSignal.Name, (int)sourceSignal.SignalIdentifier, sourceSignal.ShortName, hwSignal.UserScaling, hwSignal.Delay.TotalSeconds);
                        }
                        else
                        {
                            Logger.Error(CultureInfo.InvariantCulture, "ViewMeasurement: cannot configure analog output, source signal 0x{0:x2} ('{1}') unavailable!",
                                                                        (int)anaOutSettings.SourceSignalId, anaOutSettings.SourceSignalName);

                            hwSignal.SourceSignal = null;
                        }
                    }
                    else
                    {
                        hwSignal.SourceSignal = null;
                        Logger.Info(CultureInfo.InvariantCulture, "ViewMeasurement: output '{0}' disabled", hwSignal.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Clears all Ohmeda outputs, then adds one for each exportable waveform signal, plus
        /// FinAPLvl. Each must pass the license and hardware check, and its values are forwarded to
        /// the new Ohmeda signal.
        /// </summary>
        public void ActivateOhmedaSignals()
        {
            IOhmeda? ohmeda = ViewModelManager.ViewHardware.OhmedaDevice;
            if (ohmeda == null)
            {
                Logger.Error(CultureInfo.InvariantCulture, "ViewMeasurement: ActivateOhmedaSignals() called without Ohmeda device available, ignoring!");
                return;
            }

            ohmeda.ClearOhmedaOutputs();

            foreach (Signal? signal in measurement?.Signals ?? new ReadOnlyCollection<Signal>([]))
            {
                if (signal != null && signal.IncludeInExport)
                {
                    /* waveforms and these 'non waveforms' are supported by Ohmeda */
                    if (signal.SignalType == ESignalType.Waveform
                        || signal.SignalIdentifier.Equals(ESignalIdentifier.FinAPLvl))
                    {
                        /* check if signal isn't filtered out based on license or selected hardware */
                        if (SignalChecker.CheckLicenseAndHardware(signal.SignalIdentifier))
                        {
                            IHwSignal ohmedaSignal = ohmeda.AddOhmedaSignal(signal.SignalIdentifier);
                            signal.AddOutput(ohmedaSignal);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prepares in the configured measurement directory with the identifier currently entered.
        /// The empty original identifier means the identifier is not assigned again after
        /// preparing.
        /// </summary>
        public void DoPrepareMeasurement()
        {
            measurementSettingsRef.Update();
            DoPrepareMeasurement(measurementSettingsRef.Setting.MeasurementDirectory, MeasurementIdentifier, string.Empty);
        }

        /// <summary>
        /// Only settings whose IsChanged flag is set are re-read. The four display groups are
        /// updated together and then rebuild the view signals. An ECG change re-applies the heart
        /// rate alarms, and a GAT change takes a fresh copy of the GAT settings. The graph
        /// container is updated on every call.
        /// </summary>
        public void Update()
        {
            /* Check for updated settings */
            if (waveformGraphSettingsRef.IsChanged
                || trendGraphSettingsRef.IsChanged
                || numericalValueSettingsRef.IsChanged
                || viewSignalDataSettingsRef.IsChanged)

            {
                waveformGraphSettingsRef.Update();
                trendGraphSettingsRef.Update();
                numericalValueSettingsRef.Update();
                viewSignalDataSettingsRef.Update();

                UpdateSelectedViewSignals();
                GraphContainerData.MarkAllDirty();
            }

            /* Check for updated settings */
            if (ecgMelrotorSettingsRef.IsChanged)
            {
                ecgMelrotorSettingsRef.Update();
                SetHeartRateAlarm(ecgMelrotorSettingsRef.Setting.EcgAlarmLevel);
            }

            /* Check for updated settings */
            if (gatSettingsRef.IsChanged)
            {
                gatSettingsRef.Update();
                gatSettings = new GATSettings(gatSettingsRef.Setting);
            }

            GraphContainerData.Update();
        }

        /// <summary>
        /// Falls back to the current identifier when none is given. It then asks
        /// Measurement.AnonymizePath to rewrite it using the patient's full name and
        /// identification; an empty result is returned unchanged.
        /// </summary>
        public string AnonymizeIdentifier(string identifier = "")
        {
            string result = identifier;
            if (string.IsNullOrWhiteSpace(result))
            {
                result = this.measurementIdentifier;
            }

            PatientSettings patientSettings = patientSettingsRef.Setting;
            if (!string.IsNullOrWhiteSpace(result) && patientSettings != null)
            {
                result = Measurement.AnonymizePath(result, patientSettings.FullName, patientSettings.Identification);
            }

            return result;
        }

        internal void SetHeartRateAlarm(AlarmLevel alarmLevel)
        {
            // Alarms are set only when the hardware includes the ECG module.
            if (viewSignals != null && configurationSettings.HardwareConfiguration.HasFlag(EHardwareModule.ECG))
            {
                foreach (ViewSignal vs in viewSignals)
                {
                    // The four heart rate signals get the alarm level as given.
                    if (vs.Signal.SignalIdentifier == ESignalIdentifier.Hr
                      || vs.Signal.SignalIdentifier == ESignalIdentifier.HrAP
                      || vs.Signal.SignalIdentifier == ESignalIdentifier.SpO2HR
                      || vs.Signal.SignalIdentifier == ESignalIdentifier.HrArmCuff)
                    {
                        vs.Signal.SetAlarm(alarmLevel);
                    }
                    else if (vs.Signal.SignalIdentifier == ESignalIdentifier.EcgRR)
                    {
                        // The RR interval gets bounds derived from the beats per minute limits:
                        // 60000 / 50 = 1200 and 60000 / 120 = 500. Since the inversion swaps the
                        // order, the value from UpperBound is passed before the one from
                        // LowerBound. A zero bound throws DivideByZeroException.
                        int lower = 60000 / alarmLevel.LowerBound;
                        int upper = 60000 / alarmLevel.UpperBound;
                        vs.Signal.SetAlarm(new AlarmLevel(alarmLevel.Priority, upper, lower));
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on a just-live measurement that has both a cursor and a range selection.
        /// Otherwise it only clears IsMeasurementPrepared and logs, and the StopLive request stays
        /// queued. The restart path passes stopHardware false so the hardware keeps running.
        /// </summary>
        internal void DoStopMeasurement(bool stopHardware = true)
        {
            IsMeasurementPrepared = false;
            Logger.Info("NanoCoreDriver: DoStopMeasurement stopHardware='{0}' IsRunning='{1}' IsJustLive='{2}'", stopHardware, measurement?.IsRunning.ToString() ?? string.Empty, measurement?.IsJustLive.ToString() ?? string.Empty);

            if (measurement != null && measurement.IsJustLive && measurement.Cursor != null && measurement.RangeSelection != null)
            {
                // The directory is captured now, because the measurement is removed from this view
                // before the deletion runs.
                string directory = deleteAfterStop ? measurement.MeasurementStorageDirectory : string.Empty;

                if (stopHardware)
                {
                    ViewModelManager.ViewHardware.StopHardware();
                }

                // A running measurement is stopped and disconnected from storage before it is
                // saved. Results are calculated from the saved data, and loadMeasurementFile then
                // points at the new file so a following review can open it.
                if (measurement.IsRunning)
                {
                    /* finalize measurement */
                    measurement.StopLive();
                    measurement.DisconnectFromStorage();

                    string measurementPath = DoSaveMeasurement();

                    measurement.CalculateResults();

                    loadMeasurementFile = MeasurementFile.CreateFrom(measurementPath);

                    ViewModelManager.ViewFiles.UpdateSources();

                    // Adds the recording length, rounded to whole minutes, to the system counter.
                    SystemCounters.Instance.Get("Measurement.RecordingTimeMinutes")?.Add((long)Math.Round(MeasurementLength.TotalMinutes));
                }

                // Cursor handlers are detached before the view signals are cleared, so a late
                // cursor change cannot update signals that have been disposed. Profile settings
                // are copied into the measurement directory before the measurement is removed.
                measurement.Cursor.PropertyChanged -= ActiveMeasurementCursorChanged;
                measurement.RangeSelection.PropertyChanged -= ActiveMeasurementCursorChanged;
                measurement.ActiveApplication.Stop();
                GraphContainerData.RemoveMeasurement();
                ClearViewSignals();
                SettingsManager.Instance.CopyProfileSettingsTo(measurement.MeasurementStorageDirectory);
                ViewModelManager.ModelManager.RemoveActiveMeasurement();

                if (deleteAfterStop)
                {
                    deleteAfterStop = false;
                    Logger.Info(CultureInfo.InvariantCulture, "Live recording stopped, deleting measurement data: " + Measurement.AnonymizePath(directory));

                    string measurementFilePath = Path.Combine(directory, "Measurement.xml");

                    // A measurement with a Measurement.xml is deleted through MeasurementFile.
                    // Otherwise only an existing directory is removed, and because that delete is
                    // not recursive, a non-empty directory raises an IOException that is logged.
                    if (File.Exists(measurementFilePath))
                    {
                        MeasurementFile.CreateFrom(measurementFilePath)?.Delete();
                    }
                    else if (Directory.Exists(directory))
                    {
                        Logger.Error("ViewMeasurement.DoStopMeasurement: measurement does not contain valid measurement file. trying to delete empty dir {0}", Measurement.AnonymizePath(directory));

                        try
                        {
                            Directory.Delete(directory);
                        }
                        catch (IOException e)
                        {
                            Logger.Error("ViewMeasurement.DoStopMeasurement: unable to delete dir {0}, IOException: {1}", Measurement.AnonymizePath(directory), e.ToString());
                        }
                    }
                }

                ClearRequest(EStateTransition.StopLive);
            }
        }

        /// <summary>
        /// Throws when the measurement is still live or running, so review can only be left after a
        /// stop. It saves and disconnects the measurement, detaches it from the view and runs any
        /// pending remote transfers. For a loaded archive it writes the archive back and deletes
        /// the unpacked temporary directory.
        /// </summary>
        internal void DoExitMeasurement()
        {
            IsMeasurementPrepared = false;
            if (measurement != null && measurement.Cursor != null && measurement.RangeSelection != null)
            {
                if (measurement.IsJustLive || measurement.IsRunning)
                {
                    throw new ViewModelException("Exit review called while measurement still running!!!");
                }

                /* exit review */
                measurement.DisconnectFromStorage();
                DoSaveMeasurement();

                measurement.Cursor.PropertyChanged -= ActiveMeasurementCursorChanged;
                measurement.RangeSelection.PropertyChanged -= ActiveMeasurementCursorChanged;

                ClearViewSignals();
                GraphContainerData.RemoveMeasurement();
                string directory = measurement.MeasurementStorageDirectory;

                ViewModelManager.ModelManager.RemoveActiveMeasurement();

                MoveMeasurementsToRemoteLocation();

                // A measurement loaded from an archive is zipped back into the archive's source
                // directory. Then the folder holding the unpacked Measurement.xml is deleted
                // recursively, and any exception here is logged.
                if (loadMeasurementFile?.IsCompressedArchive == true)
                {
                    /*when loading a zipped file a compressed file must be written on exit! */
                    bool written = false;
                    try
                    {
                        string? srcDirectory = Path.GetDirectoryName(loadMeasurementFile.SourcePath);
                        written = srcDirectory != null && loadMeasurementFile.Zip(srcDirectory, false);
                        /* delete unzipped directory from temp! */

                        string? unzipBaseDirectory = Path.GetDirectoryName(loadMeasurementFile.MeasurementXmlPath);
                        if (unzipBaseDirectory != null)
                        {
                            Directory.Delete(unzipBaseDirectory, true);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(CultureInfo.InvariantCulture, "ViewMeasurement.DoExitMeasurement.Zip: {0}", e.ToString());
                    }

                    // The write failure is shown only after a load that completed, so an archive
                    // that failed to open gives no second message.
                    if (!written && loadMeasurementDone)
                    {
                        ViewModelManager.ViewManager.ShowInformationWindow(string.Empty,  LanguageStore.Instance.GetString("ViewMeasurement.WriteFailed"));
                    }
                }
            }

            // The ExitReview request is dequeued and the previous profile selected even when there
            // was no measurement, so the queue keeps moving.
            ClearRequest(EStateTransition.ExitReview);

            SettingsManager.Instance.SelectProfile(userSettingsRef.Setting.PreviousProfileName);

            // A GAT settings snapshot taken during the session is written back while the GAT
            // application is selected. The snapshot is then dropped and NovaScope is selected
            // again.
            if (gatSettings != null)
            {
                SettingsManager.Instance.SelectApplication(EApplication.GAT);
                UpdateSettings();
                gatSettings = new GATSettings(gatSettingsRef.Setting);
                gatSettingsRef.Setting = gatSettings;
                gatSettings = null;
                SettingsManager.Instance.SelectApplication(EApplication.NovaScope);
            }
        }

        /// <summary>
        /// The patient settings are read before the stop, then put back on the new measurement once
        /// it is prepared. The old measurement is stopped with the hardware left running, pending
        /// remote transfers are carried out, and a new measurement is prepared under the
        /// incremented identifier.
        /// </summary>
        internal void DoRestartMeasurement()
        {
            patientSettingsRef.Update();
            PatientSettings patientSettings = patientSettingsRef.Setting;

            string orgIdentifier = restartIdentifier;
            restartIdentifier = IncrementIdentifier(restartLocation, restartIdentifier);

            Logger.Info(CultureInfo.InvariantCulture, "ViewMeasurement: restarting measurement '{0}' as '{1}'", AnonymizeIdentifier(orgIdentifier), AnonymizeIdentifier(restartIdentifier));

            /* lost livemode & completely reset measurement */
            DoStopMeasurement(false);
            MoveMeasurementsToRemoteLocation();
            DoPrepareMeasurement(restartLocation, restartIdentifier, orgIdentifier);

            // If preparing produced no measurement, the restart fields are not reset, so
            // ExecuteCommands can try again with the same identifier.
            if (measurement == null)
            {
                Logger.Error("ViewMeasurement.DoPrepareMeasurement: measurement was null");
                return;
            }

            measurement.PatientData = patientSettings;

            /* restart live */
            if (restartStartMeasurement)
            {
                // The restart starts recording without resetting cuff switching, unlike a normal
                // start.
                DoStartMeasurement(false);
            }

            restartLocation = string.Empty;
            restartIdentifier = string.Empty;
            restartStartMeasurement = false;
        }

        /// <summary>
        /// The flag is cleared first because its setter announces only true, so bindings see
        /// completion only after the new load. The Load request is dequeued even when the load
        /// failed.
        /// </summary>
        internal void DoLoadMeasurement()
        {
            LoadMeasurementDone = false;
            DoLoadMeasurement(loadMeasurementFile);

            OnPropertyChanged("MeasurementIdentifier");
            ClearRequest(EStateTransition.Load);
        }

        /// <summary>
        /// Empties the transition queue and drops every pending command flag. Stored restart
        /// parameters and deleteAfterStop are left as they are.
        /// </summary>
        internal void ResetState()
        {
            stateTransitionRequest.Clear();

            initializeRequest = false;
            restartRequest = false;
            startRequest = false;
            saveRequest = false;
            exportRequest = false;
            cropRequest = false;
        }

        /// <summary>
        /// Refreshes the view signal values, then raises change notifications for every derived
        /// state the bindings read, since none of these getters raise their own.
        /// </summary>
        protected internal override void UpdateUi()
        {
            UpdateViewSignalValues();
            OnPropertyChanged("IsIdle");
            OnPropertyChanged("CanPrepare");
            OnPropertyChanged("CanLoad");
            OnPropertyChanged("IsLiveMode");
            OnPropertyChanged("IsRunning");
            OnPropertyChanged("IsMeasurementPrepared");
            OnPropertyChanged("ShowIdentifier");
            OnPropertyChanged("ShowStatus");
            OnPropertyChanged("ShowMarkers");
            OnPropertyChanged("HasCursor");
            OnPropertyChanged("CursorTime");
            OnPropertyChanged("HasSelection");
            OnPropertyChanged("RangeLength");
            OnPropertyChanged("HasPreviousMarker");
            OnPropertyChanged("HasNextMarker");
            OnPropertyChanged("HasPreviousRecordingMarker");
            OnPropertyChanged("HasNextRecordingMarker");
            OnPropertyChanged("CurrentTime");
            OnPropertyChanged("AlarmOnly");
        }

        /// <summary>
        /// Runs pending requests in a fixed order: restart, initialize, start, save, export, crop,
        /// so a restart and a start asked for together start the new measurement. Each flag is
        /// cleared only after its Do method returns, so an exception leaves it set and it runs
        /// again on the next call. Without a measurement, only a restart with a stored identifier
        /// is carried out.
        /// </summary>
        protected internal override void ExecuteCommands()
        {
            if (Monitor.TryEnter(commandLock, FactorySettings.LockTimeout))
            {
                try
                {
                    /* check requests in correct order! */

                    if (measurement != null)
                    {
                        if (restartRequest)
                        {
                            DoRestartMeasurement();
                            restartRequest = false;
                        }

                        if (initializeRequest)
                        {
                            DoInitializeMeasurement();
                            initializeRequest = false;
                        }

                        if (startRequest)
                        {
                            DoStartMeasurement(true);
                            startRequest = false;
                        }

                        if (saveRequest)
                        {
                            DoSaveMeasurement();
                            saveRequest = false;
                        }

                        if (exportRequest)
                        {
                            DoExportMeasurement();
                            exportRequest = false;
                        }

                        if (cropRequest)
                        {
                            DoCropMeasurement();
                            cropRequest = false;
                        }
                    }
                    else if (restartRequest && !string.IsNullOrEmpty(restartIdentifier))
                    {
                        DoRestartMeasurement();
                        restartRequest = false;
                    }
                }
                finally
                {
                    Monitor.Exit(commandLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "ViewMeasurement: ExecuteCommands() failed to obtain lock!");
            }
        }

        /// <summary>
        /// Builds the next identifier. Before the first restart the suffix is always 1, so M_3
        /// becomes M_3_1. After that a numeric suffix is raised, so M_3_1 becomes M_3_2. If that
        /// directory already exists, an underscore and a new GUID are appended. The restarted flag
        /// is set last.
        /// </summary>
        private string IncrementIdentifier(string location, string identifier)
        {
            int i = 1;
            int pos = identifier.LastIndexOf('_');
            if (pos > 0 && IsMeasurementRestarted)
            {
                // Only a numeric suffix is parsed and raised; otherwise i stays 1.
                if (int.TryParse(identifier.Substring(pos + 1), NumberStyles.Number, CultureInfo.InvariantCulture, out int suffix))
                {
                    identifier = identifier.Substring(0, pos);
                    i = suffix + 1;
                }
            }

            identifier = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", identifier, i);
            if (Directory.Exists(Path.Combine(location, identifier)))
            {
                identifier = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", identifier, Guid.NewGuid());
            }

            IsMeasurementRestarted = true;

            return identifier;
        }

        private void OnMeasurementPreparedChanged()
        {
            MeasurementPreparedChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Refreshes settings and configures the analog inputs before the live measurement is
        /// connected. It then connects algorithms and the application, builds and sorts the view
        /// signals, sets alarms, wires analog and Ohmeda outputs, and hooks cursor changes. An
        /// early return leaves IsMeasurementPrepared unchanged and the Prepare request queued.
        /// </summary>
        private void DoPrepareMeasurement(string location, string identifier, string originalIdentifier)
        {
            UpdateSettings();
            analogIOSettingsRef.Update();
            generalSystemSettingsRef.Update();
            ApplyAnalogInputSettings();

            ViewModelManager.ModelManager.ConnectLiveMeasurement(location, SettingsManager.Instance.ActiveApplication,
                generalSystemSettingsRef.Setting.ModelFlowInputSignal, liveViewSettingsRef.Setting.LiveDelaySec);

            if (measurement == null)
            {
                Logger.Error("ViewMeasurement.DoPrepareMeasurement: measurement was null");
                return;
            }

            measurement.ConnectAlgorithms();
            measurement.ConnectApplication();

            ClearMeasurement();
            GetAvailableViewSignals();

            UpdateSelectedViewSignals();

            ecgMelrotorSettingsRef.Update();
            SetHeartRateAlarm(ecgMelrotorSettingsRef.Setting.EcgAlarmLevel);

            ApplyAnalogOutputSettings();
            ActivateOhmedaSignals();

            if (measurement.Cursor == null)
            {
                Logger.Error("ViewMeasurement.DoPrepareMeasurement: measurement.Cursor was null");
                return;
            }

            if (measurement.RangeSelection == null)
            {
                Logger.Error("ViewMeasurement.DoPrepareMeasurement: measurement.RangeSelection was null");
                return;
            }

            measurement.Cursor.PropertyChanged += ActiveMeasurementCursorChanged;
            measurement.RangeSelection.PropertyChanged += ActiveMeasurementCursorChanged;

            // The prepared flag and its event come before the Prepare request is dequeued.
            IsMeasurementPrepared = true;
            ClearRequest(EStateTransition.Prepare);

            // Only a restart passes an original identifier, and the setter then hands the new
            // identifier to the measurement.
            if (!string.IsNullOrEmpty(originalIdentifier))
            {
                MeasurementIdentifier = identifier;
            }

            OnPropertyChanged("MeasurementIdentifier");
        }

        /// <summary>
        /// Re-reads every setting reference except general system settings, device identification
        /// and application state.
        /// </summary>
        private void UpdateSettings()
        {
            liveViewSettingsRef.Update();
            analogIOSettingsRef.Update();
            regionalSettingsRef.Update();

            waveformGraphSettingsRef.Update();
            trendGraphSettingsRef.Update();
            numericalValueSettingsRef.Update();

            viewSignalDataSettingsRef.Update();
            measurementSettingsRef.Update();
            ecgMelrotorSettingsRef.Update();

            userSettingsRef.Update();
            gatSettingsRef.Update();
            patientSettingsRef.Update();
        }

        /// <summary>
        /// When the active profile fails its check, an error window is shown and the profile
        /// management dialog opens.
        /// </summary>
        private void CheckProfile()
        {
            if (!UserProfileManager.Instance.CheckActiveProfile())
            {
                /* Profile corrupt... :( */
                ViewModelManager.ViewManager.ShowExceptionWindow(LanguageStore.Instance.GetString("ManageUserProfiles.ProfileCorrupt"),
                                                                 LanguageStore.Instance.GetString("ManageUserProfiles.ProfileCorruptMessage"));
                ViewModelManager.ViewManager.ShowDialog(DialogNames.ManageUserProfiles, null);
            }
        }

        /// <summary>
        /// Transitions queue up behind each other, and each one is dequeued by the Do method that
        /// completes it.
        /// </summary>
        private void RequestStateTransition(EStateTransition transition)
        {
            EStateTransition activeTransition = StateTransitionRequest;
            stateTransitionRequest.Enqueue(transition);
        }

        /// <summary>
        /// Dequeues the head whatever it is. If it matches the expected transition, the matching
        /// counter, such as Measurement.Load, is incremented and written. A different head is
        /// logged, and an empty queue is ignored.
        /// </summary>
        private void ClearRequest(EStateTransition expected)
        {
            EStateTransition? cleared = EStateTransition.None;
            if (stateTransitionRequest.Count > 0)
            {
                cleared = (EStateTransition)stateTransitionRequest.Dequeue();
            }

            if (cleared != expected)
            {
                if (cleared != EStateTransition.None)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "ViewMeasurement: invalid state transition request cleared, expected '{0}' was '{1}'", expected, cleared.HasValue ? cleared.Value.ToString() : string.Empty);
                }
            }
            else
            {
                SystemCounters.Instance.Get("Measurement." + cleared.ToString())?.Increment();
                SystemCounters.Instance.Write();
            }
        }

        /// <summary>
        /// Nothing is done while running. Otherwise the restart flag is reset, so the next restart
        /// appends suffix 1 again; then the hardware and the active application are initialized.
        /// </summary>
        private void DoInitializeMeasurement()
        {
            if (IsRunning)
            {
                return;
            }

            IsMeasurementRestarted = false;

            /* initialize hardware */
            ViewModelManager.ViewHardware.InitializeHardware();
            measurement?.ActiveApplication.Init();
        }

        /// <summary>
        /// Nothing is done while running. It clears old data, takes a GAT settings snapshot for
        /// DoExitMeasurement, and optionally resets cuff switching before starting the hardware. It
        /// then starts live recording and the application, stores the Live state, and saves
        /// metadata. It finishes by copying profile settings and writing the remote storage token
        /// into the measurement directory.
        /// </summary>
        private void DoStartMeasurement(bool resetCuffSwitching)
        {
            if (IsRunning)
            {
                return;
            }

            ClearMeasurement();

            gatSettingsRef.Update();
            gatSettings = new GATSettings(gatSettingsRef.Setting);

            if (resetCuffSwitching)
            {
                ViewModelManager.ViewHardware.NIBPMDevice.ResetCuffSwitching();
            }
            ViewModelManager.ViewHardware.StartHardware();

            if (measurement == null)
            {
                Logger.Error("ViewMeasurement.DoPrepareMeasurement: measurement was null");
                return;
            }

            measurement.StartLive();
            measurement.ActiveApplication.Start();

            applicationStateResults.Update();
            // The state is replaced with a copy set to Live instead of changing the shared
            // instance, so assigning Setting registers the change.
            ApplicationStateResults settings = new ApplicationStateResults(applicationStateResults.Setting)
            {
                State = EApplicationState.Live
            };
            applicationStateResults.Setting = settings;
            measurement.SaveMetadata();

            CheckProfile();

            if (!SettingsManager.Instance.CopyProfileSettingsTo(measurement.MeasurementStorageDirectory))
            {
                Logger.Error(CultureInfo.InvariantCulture, "Measurement: storage directory ({0}) doesn't exist, cannot copy settings data!",
                             measurement.MeasurementStorageDirectory);
            }

            CreateRemoteLocationToken(measurement.MeasurementStorageDirectory);
        }

        /// <summary>
        /// Writes the remote storage root into a copy or move token, chosen by
        /// KeepLocalCopyWhenStoringExternally. Without a remote root, no token is written. A write
        /// failure is logged, and that measurement is then not transferred automatically.
        /// </summary>
        private void CreateRemoteLocationToken(string localStoragePath)
        {
            if (measurement == null)
            {
                Logger.Error("ViewMeasurement.DoPrepareMeasurement: measurement was null");
                return;
            }

            //Create a file where store the remote directory to move the data to
            if (!string.IsNullOrWhiteSpace(measurement.RemoteStorageRoot))
            {
                StreamWriter? tokenWriter = null;
                try
                {
                    string tokenFile;
                    if (KeepLocalCopyWhenStoringExternally)
                    {
                        //The data need to be copied to the remote root once it is finished.
                        tokenFile = CopyToRemoteLocationFileName;
                    }
                    else
                    {
                        tokenFile = MoveToRemoteLocationFileName;
                    }

                    tokenWriter = File.CreateText(Path.Combine(localStoragePath, tokenFile));
                    tokenWriter.Write(measurement.RemoteStorageRoot);
                    tokenWriter.Flush();
                }
                catch (Exception e)
                {
                    Logger.Error("ViewMeasurement.DoStartMeasurement: cannot save the SaveToRemoteLocation token file. The measurement will not be moved automatically. " + e.Message);
                }
                finally
                {
                    if (tokenWriter != null)
                    {
                        tokenWriter.Close();
                        tokenWriter.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Crops to the X range visible in the first graph, then reloads the graphs from the
        /// cropped data. At least one graph must exist.
        /// </summary>
        private void DoCropMeasurement()
        {
            if (measurement == null)
            {
                Logger.Error("ViewMeasurement.DoPrepareMeasurement: measurement was null");
                return;
            }

            double startCutValue = GraphContainerData.ReadOnlyGraphDataObjects[0].ScaleXLinked.UnitRange.Min;
            double endCutValue = GraphContainerData.ReadOnlyGraphDataObjects[0].ScaleXLinked.UnitRange.Max;

            measurement.Crop(startCutValue, endCutValue);
            GraphContainerData.LoadMeasurement(this);
        }

        /// <summary>
        /// Returns the path of Measurement.xml in the saved directory, or an empty string when the
        /// save reported no directory.
        /// </summary>
        private string DoSaveMeasurement()
        {
            string? directory = ViewModelManager.ModelManager.SaveMeasurement();

            if (directory == null)
            {
                return string.Empty;
            }

            return Path.Combine(directory, "Measurement.xml");
        }

        /// <summary>
        /// Scans each subdirectory of the remote save directory for a token, preferring the copy
        /// token. The token is deleted before the transfer, so a failed transfer is not retried.
        /// The measurement is zipped to remoteRoot\&lt;identifier&gt;.nsc, and the local directory
        /// is removed only for a move that is confirmed. An exception stops the scan for the
        /// remaining directories.
        /// </summary>
        private void MoveMeasurementsToRemoteLocation()
        {
            bool errorOccurred = false;

            try
            {
                string[] localDirs = Directory.GetDirectories(FactorySettings.Instance.SaveToRemoteDirectory);
                for (int measurementDir = 0; measurementDir < localDirs.Length; measurementDir++)
                {
                    string tokenFile;
                    bool removeDir = false;
                    //if there is a copy token then keep the local copy
                    tokenFile = Path.Combine(localDirs[measurementDir], CopyToRemoteLocationFileName);
                    if (!File.Exists(tokenFile))
                    {
                        tokenFile = Path.Combine(localDirs[measurementDir], MoveToRemoteLocationFileName);
                        removeDir = true;
                    }

                    if (File.Exists(tokenFile))
                    {
                        // Set when a token is found and cleared only after the archive is
                        // confirmed at the destination; an exception leaves it as it was.
                        errorOccurred = true;   //we assume that an error occured, until we know for sure that everything went well.
                        string remoteRoot = File.ReadAllText(tokenFile);
                        File.Delete(tokenFile);

                        if (!string.IsNullOrWhiteSpace(remoteRoot))
                        {
                            MeasurementFile? m = MeasurementFile.CreateFrom(Path.Combine(localDirs[measurementDir], "Measurement.xml"));
                            if (m == null)
                            {
                                throw new FileNotFoundException();
                            }

                            if (!remoteRoot.EndsWith("\\"))
                            {
                                remoteRoot += "\\";
                            }

                            // An existing archive is deleted first, so finding the file after Zip
                            // shows that this run wrote it.
                            string destinationFile = Path.Combine(remoteRoot, $"{m.Identifier}.nsc").Replace("/", "\\");
                            if (File.Exists(destinationFile))
                            {
                                File.Delete(destinationFile);
                            }

                            if (m.Zip(remoteRoot, false) && File.Exists(destinationFile))
                            {
                                errorOccurred = false;
                                if (removeDir)
                                {
                                    //only delete local files if we are not keeping a copy
                                    Directory.Delete(localDirs[measurementDir], true);
                                    ViewModelManager.ViewFiles.UpdateSources();
                                }
                            }
                            else
                            {
                                Logger.Error("ViewMeasurement.MoveMeasurementToRemoteLocation failed; local copy is kept.");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("ViewMeasurement.MoveMeasurementToRemoteLocation cannot load the SaveToRemoteLocation token file. The measurement will not be moved automatically. " + e.Message);
            }

            if (errorOccurred)
            {
                ViewModelManager.ViewManager.ShowExceptionWindow(LanguageStore.Instance.GetString("SaveToRemote.Header"),
                                                                 string.Format(LanguageStore.Instance.GetString("SaveToRemote.Failed"), "local data storage\\SaveToRemote"));
            }
        }

        /// <summary>
        /// Rejects invalid files and unpacks archives into the temporary directory; a failed unpack
        /// shows a message, returns to the main menu and queues ExitReview. Any active measurement
        /// is stopped before the file is loaded. After loading, it switches to the measurement's
        /// application and stored settings and puts the measurement's patient data into the patient
        /// settings. It then builds view signals and hooks cursor changes.
        /// </summary>
        private void DoLoadMeasurement(MeasurementFile? measurementFile)
        {
            GraphContainerData.DrawComplete = false;

            string pathMeasurementXml = measurementFile?.MeasurementXmlPath ?? string.Empty;
            if (measurementFile == null || !measurementFile.IsValidMeasurement)
            {
                Logger.Error(CultureInfo.CurrentCulture, "ViewMeasurement.DoLoadMeasurement: Cannot load measurement from '{0}'", Measurement.AnonymizePath(pathMeasurementXml));
                return;
            }
            else if (measurementFile.IsCompressedArchive)
            {
                if (!measurementFile.Unzip(FactorySettings.Instance.TempDirectory))
                {
                    ViewModelManager.ViewManager.ShowInformationWindow(string.Empty, LanguageStore.Instance.GetString("ViewMeasurement.ReadFailed"));
                    ViewModelManager.ViewManager.NavigateTo(PageNames.MainMenu);
                    RequestExit();
                    return;
                }
            }

            if (measurement != null)
            {
                Logger.Error(CultureInfo.CurrentCulture, "ViewMeasurement.DoLoadMeasurement: Load measurement called withhout stopping active measurement, stopping active measurement now!");
                DoStopMeasurement();
            }

            ViewModelManager.ModelManager.LoadMeasurement(pathMeasurementXml);
            if (measurement == null)
            {
                Logger.Error(CultureInfo.CurrentCulture, "ViewMeasurement.DoLoadMeasurement: Failed to load measurement from '{0}'", Measurement.AnonymizePath(pathMeasurementXml));
                return;
            }

            userSettingsRef.Update();
            // The currently active profile is stored as the previous one, so DoExitMeasurement can
            // switch back to it after the measurement's own settings were selected.
            UserProfileSettings tempSettings = new(userSettingsRef.Setting);
            tempSettings.PreviousProfileName = tempSettings.ActiveProfileName;
            userSettingsRef.Setting = tempSettings;

            SettingsManager.Instance.SelectApplication(measurement.ActiveApplication.AppType);

            string? dir = Path.GetDirectoryName(pathMeasurementXml);
            if (dir == null)
            {
                Logger.Error("ViewMeasurement.DoLoadMeasurement: directory could not be found");
                return;
            }
            // Selecting the measurement's directory before UpdateSettings lets the following reads
            // pick up the settings stored with the measurement.
            SettingsManager.Instance.SelectMeasurement(dir);

            UpdateSettings();
            patientSettingsRef.Setting = measurement.PatientData;

            measurement.ConnectAlgorithms();
            GetAvailableViewSignals();

            UpdateSelectedViewSignals();

            if (measurement.Cursor == null)
            {
                Logger.Error("ViewMeasurement.DoLoadMeasurement: measurement.Cursor is null");
                return;
            }

            if (measurement.RangeSelection == null)
            {
                Logger.Error("ViewMeasurement.DoLoadMeasurement: measurement.RangeSelection is null");
                return;
            }

            measurement.Cursor.PropertyChanged += ActiveMeasurementCursorChanged;
            measurement.RangeSelection.PropertyChanged += ActiveMeasurementCursorChanged;

            // Set only when the cursor and range exist, so early returns leave ShowIdentifier
            // false.
            LoadMeasurementDone = true;
            OnPropertyChanged("MeasurementIdentifier");
        }
    }
}
