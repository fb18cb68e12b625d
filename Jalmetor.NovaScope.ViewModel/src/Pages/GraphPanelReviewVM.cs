/*
 * Backs the graph review page: it exposes commands for cursor, marker, recording, zoom, export and
 * navigation actions, and keeps their enabled state current. Every command's can-execute test
 * includes IsReady, which depends on ViewMeasurement having loaded and on the GraphContainerData
 * having finished drawing. Property changes from both of those objects are routed through two
 * handlers that re-query only the affected commands, or all of them through IsReadyChanged.
 * Playback is started by DoPlayMeasurement, which starts a one-second timer that raises
 * SyncVideoEvent until the measurement ends or is paused. After loading in the NovaScope
 * application, the process working set decides whether the print window opens on its own.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.ViewModel.Dialogs;
using Jalmetor.NovaScope.ViewModel.Graph;
using Jalmetor.NovaScope.ViewModel.Views;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;

namespace Jalmetor.NovaScope.ViewModel.Pages
{
    public sealed class GraphPanelReviewVM : ViewModelBase
    {
        private readonly SettingReference<PatientSettings> patientSettingsRef;
        private readonly DispatcherTimer videoSyncTimer;
        private GraphContainerData graphContainerData;
        /// <summary>
        /// Threshold in megabytes, compared with GetNovaMemory. For example, a working set of
        /// 1,048,576,000 bytes reads as 1000 MB, which is not below 900, so the print window is not
        /// opened automatically.
        /// </summary>
        private const int MemoryLowerLimit = 900;

        public event EventHandler<EventArgs<string>> PlayMeasurementEvent = delegate { };
        public event EventHandler PauseMeasurementEvent = delegate { };
        public event EventHandler SyncVideoEvent = delegate { };

        public GraphPanelReviewVM(IViewManager viewManager, SettingReference<MeasurementSettings> measurementSettingsRef, ViewMeasurement viewMeasurement)
            : base(PageNames.GraphPanelReview, viewManager)
        {
            ViewMeasurement = viewMeasurement;
            patientSettingsRef = SettingsManager.Instance.GetSetting<PatientSettings>("PatientSettings");

            // Assigning through the property, not the field, also subscribes to the container's
            // PropertyChanged. A null ViewMeasurement or a null container both end in the throw.
            GraphContainerData = ViewMeasurement?.GraphContainerData ?? throw new NullReferenceException(nameof(ViewMeasurement.GraphContainerData));
            // The patient name, ID and age properties read Setting on each get, so refreshing the
            // reference here keeps them current.
            patientSettingsRef.SettingChanged += (_, _) => patientSettingsRef.Update();

            // The command's can-execute test is read again only when OnCanExecuteChanged is
            // raised, so each condition used here must have a matching refresh in IsReadyChanged
            // or one of the property-changed handlers.
            ToggleCursorTool = new RelayCommand(_ => IsReady, _ => ToggleTool(EGraphTool.SetCursor));
            AddPredefinedMarker = new RelayCommand(_ => IsReady && ViewMeasurement.HasCursor && IsToolActive(EGraphTool.SetCursor), _ => DoAddPredefinedMarker());
            PreviousMarker = new RelayCommand(_ => IsReady && ViewMeasurement.HasPreviousMarker, _ => ViewMeasurement.CursorToPreviousMarker());
            MarkerList = new RelayCommand(_ => IsReady, _ => ViewManager.ShowDialog(DialogNames.MarkerList, null));
            NextMarker = new RelayCommand(_ => IsReady && ViewMeasurement.HasNextMarker, _ => ViewMeasurement.CursorToNextMarker());

            ExportData = new RelayCommand(_ => IsReady, _ => ViewManager.ShowDialog(DialogNames.ExportData, null));
            Print = new RelayCommand(_ => IsReady, _ => ViewManager.ShowPrintWindow(false));
            TakeScreenshot = new RelayCommand(_ => IsReady, _ => ViewMeasurement.TakeScreenshot());
            MeasurementInfo = new RelayCommand(_ => IsReady, _ => ViewManager.ShowDialog(DialogNames.MeasurementData, null));

            IncrementAveraging = new RelayCommand(_ => IsReady && ViewMeasurement.CanIncreaseAverage, _ => ViewMeasurement.IncreaseAverage());
            DecrementAveraging = new RelayCommand(_ => IsReady && ViewMeasurement.CanDecreaseAverage, _ => ViewMeasurement.DecreaseAverage());

            ToggleSelectionTool = new RelayCommand(_ => IsReady, _ => ToggleTool(EGraphTool.SelectRange));
            AddRecordingMarker = new RelayCommand(_ => IsReady && ViewMeasurement.HasSelection && IsToolActive(EGraphTool.SelectRange), _ => DoAddRecordingMarker());
            PreviousRecordingMarker = new RelayCommand(_ => IsReady && ViewMeasurement.HasPreviousRecordingMarker, _ => ViewMeasurement.CursorToPreviousRecordingMarker());
            RecordingList = new RelayCommand(_ => IsReady, _ => ViewManager.ShowDialog(DialogNames.RecordingList, null));
            NextRecordingMarker = new RelayCommand(_ => IsReady && ViewMeasurement.HasNextRecordingMarker, _ => ViewMeasurement.CursorToNextRecordingMarker());

            // Pan, ZoomOut and ZoomToFull are only offered while the graph is zoomed, so they are
            // refreshed when HasZoomedGraphData changes.
            TogglePanTool = new RelayCommand(_ => IsReady && GraphContainerData.HasZoomedGraphData, _ => ToggleTool(EGraphTool.Pan));
            ToggleZoomInTool = new RelayCommand(_ => IsReady, _ => ToggleTool(EGraphTool.ZoomRange));
            ZoomOut = new RelayCommand(_ => IsReady && GraphContainerData.HasZoomedGraphData, _ => ToggleTool(EGraphTool.ZoomOut));
            ZoomToTraceSpeed = new RelayCommand(_ => IsReady, _ => ToggleTool(EGraphTool.ZoomTrace));
            ZoomToFull = new RelayCommand(_ => IsReady && GraphContainerData.HasZoomedGraphData, _ => ToggleTool(EGraphTool.ZoomFull));

            ReviewMeasurement = new RelayCommand(_ => IsReady, _ => DoReviewOtherMeasurement());
            NumericValueSettings = new RelayCommand(_ => IsReady, _ => DoNumericValueSettings());
            MeasurementSettings = new RelayCommand(_ => IsReady, _ => ViewManager.ShowDialog(DialogNames.MeasurementSettings, null));
            MainMenu = new RelayCommand(_ => IsReady, _ => DoMainMenu());
            PauseMeasurement = new RelayCommand(_ => IsReady, _ => DoPauseMeasurement());

            ViewMeasurement.PropertyChanged += ViewMeasurementPropertyChanged;

            // The tick runs on the dispatcher thread. DoPlayMeasurement starts the timer and
            // DoPauseMeasurement stops it, so ticks only arrive during playback.
            videoSyncTimer = new DispatcherTimer();
            videoSyncTimer.Interval = TimeSpan.FromSeconds(1);
            videoSyncTimer.Tick += VideoSyncTimer_Tick;

            try
            {
                memCounterNova = new PerformanceCounter("Process", "Working Set", Process.GetCurrentProcess().ProcessName);
            }
            catch (InvalidOperationException ioe)
            {
                Logger.Error(CultureInfo.InvariantCulture, $"PrintWindow: Error while initializing performance Memory counter in PrintWindow: {ioe.Message}");
            }
        }

        public GraphContainerData GraphContainerData
        {
            get { return graphContainerData; }
            // The old container is unsubscribed before the new one is subscribed, so only the
            // current container drives updates. Assigning the same instance again leaves exactly
            // one subscription, and null simply detaches.
            set
            {
                if (graphContainerData != null)
                    graphContainerData.PropertyChanged -= GraphContainerDataPropertyChanged;
                graphContainerData = value;
                if (graphContainerData != null)
                    graphContainerData.PropertyChanged += GraphContainerDataPropertyChanged;
            }
        }

        public ViewMeasurement ViewMeasurement { get; }

        /// <summary>
        /// True once loading is done and drawing is complete. It is also true whenever there is no
        /// active measurement, so commands stay enabled with nothing loaded.
        /// </summary>
        public bool IsReady => (ViewMeasurement.LoadMeasurementDone && (GraphContainerData?.DrawComplete ?? false)) || ViewMeasurement.ActiveMeasurement == null;

        public int Average
        {
            get { return ViewMeasurement.Average; }
            set
            {
                ViewMeasurement.Average = value;
            }
        }

        /// <summary>
        /// Empty unless zoomed to trace speed. Otherwise the first graph's trace speed is formatted
        /// with two decimals in the invariant culture, for example 25 becomes "25.00", and inserted
        /// into the localized text. This property is refreshed when DrawComplete changes.
        /// </summary>
        public string TraceSpeed => (GraphContainerData?.IsZoomedToTraceSpeed ?? false)
            ? Jalmetor.NovaScope.Settings.LanguageStore.LanguageStore.Instance.GetFormattedString("GraphPanelReview.TraceSpeedValue", string.Format(CultureInfo.InvariantCulture, "{0:0.00}", graphContainerData?.ReadOnlyGraphDataObjects[0].ScaleX.PlotStrategy?.TraceSpeed)) : string.Empty;

        private string selectedTabPage = string.Empty;
        public string SelectedTabPage
        {
            get => selectedTabPage;
            set
            {
                // The comparison ignores case, so setting "numericvalues" while "NumericValues" is
                // stored changes nothing and raises no notification.
                if (!string.Equals(selectedTabPage, value, StringComparison.OrdinalIgnoreCase))
                {
                    selectedTabPage = value;
                    OnPropertyChanged(nameof(SelectedTabPage));
                }
            }
        }

        /// <summary>
        /// Always empty in the NovaScope application, whatever the measurement holds.
        /// </summary>
        public string MeasurementVideoPath =>
        FactorySettings.Instance.IsNovaScopeApplication ? string.Empty : ViewMeasurement.MeasurementVideoPath;

        public System.TimeSpan RunTime
        {
            get
            {
                var activeMeasurement = ViewMeasurement.ActiveMeasurement;
                // The duration is the measurement's end minus its begin, converted to a TimeSpan.
                // With no active measurement it is zero.
                return activeMeasurement != null
                    ? Model.TimeConverter.RelativeTimeToTimeSpan(activeMeasurement.MeasurementEnd - activeMeasurement.MeasurementBegin)
                    : new TimeSpan();
            }
        }

        public string PatientFullName => patientSettingsRef.Setting.FullName;

        public string PatientIdentificationNumber => patientSettingsRef.Setting.Identification;

        public string PatientAgeInYears => patientSettingsRef.Setting.Age.ToString();

        public RelayCommand ToggleCursorTool { get; }

        public RelayCommand AddPredefinedMarker { get; }

        public RelayCommand PreviousMarker { get; }

        public RelayCommand MarkerList { get; }

        public RelayCommand NextMarker { get; }

        public RelayCommand ExportData { get; }

        public RelayCommand Print { get; }

        public RelayCommand TakeScreenshot { get; }

        public RelayCommand MeasurementInfo { get; }

        public RelayCommand IncrementAveraging { get; }

        public RelayCommand DecrementAveraging { get; }

        public RelayCommand ToggleSelectionTool { get; }

        public RelayCommand AddRecordingMarker { get; private set; }

        public RelayCommand PreviousRecordingMarker { get; }

        public RelayCommand RecordingList { get; }

        public RelayCommand NextRecordingMarker { get; }

        public RelayCommand TogglePanTool { get; }

        public RelayCommand ToggleZoomInTool { get; }

        public RelayCommand ZoomOut { get; }

        public RelayCommand ZoomToTraceSpeed { get; }

        public RelayCommand ZoomToFull { get; }

        public RelayCommand ReviewMeasurement { get; }

        public RelayCommand NumericValueSettings { get; private set; }

        public RelayCommand MeasurementSettings { get; }

        public RelayCommand MainMenu { get; }

        public RelayCommand PauseMeasurement { get; }

        /// <summary>
        /// The steps run in order: start the measurement, apply the playing settings, hand the
        /// movie path to listeners, then start the sync timer. The commands are refreshed last so
        /// the UI sees the new state.
        /// </summary>
        public void DoPlayMeasurement(string movieFilePathName)
        {
            ViewMeasurement.ActiveMeasurement?.Play();
            ViewMeasurement.ApplySettings(true);
            PlayMeasurementEvent(this, new EventArgs<string>(movieFilePathName));
            videoSyncTimer.Start();
            IsReadyChanged();
        }

        private void DoAddRecordingMarker()
        {
            ViewMeasurement.AddUserRecordingMarker();
        }

        private void DoReviewOtherMeasurement()
        {
            // navigate to page SelectMeasurement
            ViewManager.NavigateTo(PageNames.SelectMeasurement);
            // exit graph panel review
            ViewMeasurement.RequestExit();
        }

        private void DoMainMenu()
        {
            // navigate to page MainMenu
            ViewManager.NavigateTo(PageNames.MainMenu);
            // exit graph panel review
            ViewMeasurement.RequestExit();
        }

        private void DoNumericValueSettings()
        {
            // The tab goes to the dialog as its argument, so it opens on the numeric values tab.
            ViewManager.ShowDialog(DialogNames.MeasurementSettings, EMeasurementSettingsTabPage.NumericalValues);
        }

        /// <summary>
        /// The marker is created before the text dialog opens, so the dialog already has a marker
        /// to label.
        /// </summary>
        private void DoAddPredefinedMarker()
        {
            ViewMeasurement.AddUserMarker();
            ViewManager.ShowDialog(DialogNames.SelectMarkerText, null);
        }

        private void DoPauseMeasurement()
        {
            // The timer is stopped first, so no sync tick fires after the pause. This method is
            // also called from the tick handler itself.
            videoSyncTimer.Stop();
            ViewMeasurement.ActiveMeasurement?.Pause();
            ViewMeasurement.ApplySettings(false);

            PauseMeasurementEvent(this, EventArgs.Empty);
        }

        private bool IsToolActive(EGraphTool tool)
        {
            // With no container the comparison is against null and gives false, so no tool counts
            // as active.
            return GraphContainerData?.Tool == tool;
        }

        /// <summary>
        /// Choosing the active tool again switches to None, and choosing another tool replaces it.
        /// For example, with Pan active, ToggleTool(ZoomRange) selects ZoomRange, and a second call
        /// returns to None. ZoomOut, ZoomTrace and ZoomFull go through the same toggle.
        /// </summary>
        private void ToggleTool(EGraphTool tool)
        {
            if (GraphContainerData != null)
                GraphContainerData.Tool = IsToolActive(tool) ? EGraphTool.None : tool;
        }

        private readonly PerformanceCounter memCounterNova;

        /// <summary>
        /// DrawComplete affects IsReady and TraceSpeed. Zoom state and tool changes affect the zoom
        /// commands and the two marker commands, whose can-execute tests read Tool or
        /// HasZoomedGraphData.
        /// </summary>
        private void GraphContainerDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(GraphContainerData.DrawComplete):
                    IsReadyChanged();
                    OnPropertyChanged(nameof(TraceSpeed));
                    break;
                case nameof(GraphContainerData.HasZoomedGraphData):
                case nameof(GraphContainerData.Tool):
                    Dispatch(() => TogglePanTool.OnCanExecuteChanged());
                    Dispatch(() => ToggleZoomInTool.OnCanExecuteChanged());
                    Dispatch(() => ZoomOut.OnCanExecuteChanged());
                    Dispatch(() => ZoomToTraceSpeed.OnCanExecuteChanged());
                    Dispatch(() => ZoomToFull.OnCanExecuteChanged());
                    Dispatch(() => AddPredefinedMarker.OnCanExecuteChanged());
                    Dispatch(() => AddRecordingMarker.OnCanExecuteChanged());
                    break;
            }
        }

        /// <summary>
        /// Each ViewMeasurement flag is mapped to the command whose can-execute test reads it.
        /// Unlisted properties are ignored.
        /// </summary>
        private void ViewMeasurementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewMeasurement.LoadMeasurementDone):
                    // Loading completion changes IsReady, so every command is refreshed. In the
                    // NovaScope application it then decides whether to open the print window
                    // automatically.
                    IsReadyChanged();
                    if (FactorySettings.Instance.IsNovaScopeApplication)
                    {
                        // If the counter could not be created, GetNovaMemory returns NaN. NaN <
                        // 900 is false, so the else branch logs instead of printing.
                        if (GetNovaMemory() < MemoryLowerLimit)
                        {
                            ViewManager.ShowPrintWindow(true);
                        }
                        else
                        {
                            // Memory is read a second time for the log, so the logged value can
                            // differ from the one compared.
                            Logger.Info($"performance: PDF not autogenerated, memory used = {GetNovaMemory()}Mb");
                        }
                    }
                    break;
                case nameof(ViewMeasurement.HasCursor):
                    Dispatch(() => AddPredefinedMarker.OnCanExecuteChanged());
                    break;
                case nameof(ViewMeasurement.HasPreviousMarker):
                    Dispatch(() => PreviousMarker.OnCanExecuteChanged());
                    break;
                case nameof(ViewMeasurement.HasNextMarker):
                    Dispatch(() => NextMarker.OnCanExecuteChanged());
                    break;
                case nameof(ViewMeasurement.BlinkScreen):
                    Dispatch(() => Print.OnCanExecuteChanged());
                    Dispatch(() => TakeScreenshot.OnCanExecuteChanged());
                    break;
                case nameof(ViewMeasurement.CanIncreaseAverage):
                    Dispatch(() => IncrementAveraging.OnCanExecuteChanged());
                    break;
                case nameof(ViewMeasurement.CanDecreaseAverage):
                    Dispatch(() => DecrementAveraging.OnCanExecuteChanged());
                    break;
                case nameof(ViewMeasurement.HasSelection):
                    Dispatch(() => AddRecordingMarker.OnCanExecuteChanged());
                    break;
                case nameof(ViewMeasurement.HasPreviousRecordingMarker):
                    Dispatch(() => PreviousRecordingMarker.OnCanExecuteChanged());
                    break;
                case nameof(ViewMeasurement.HasNextRecordingMarker):
                    Dispatch(() => NextRecordingMarker.OnCanExecuteChanged());
                    break;
            }
        }

        /// <summary>
        /// Playback pauses once the measurement's span exceeds MeasurementLength, or when no
        /// measurement is active. Otherwise listeners are told to resynchronize the video, once per
        /// second.
        /// </summary>
        private void VideoSyncTimer_Tick(object sender, EventArgs e)
        {
            var activeMeasurement = ViewMeasurement.ActiveMeasurement;
            if (activeMeasurement != null)
            {
                var measurementLength = activeMeasurement.MeasurementLength;
                if (Model.TimeConverter.RelativeTimeToTimeSpan(activeMeasurement.MeasurementEnd - activeMeasurement.MeasurementBegin) > measurementLength)
                {
                    DoPauseMeasurement();
                }
                else
                {
                    SyncVideoEvent(this, EventArgs.Empty);
                }
            }
            else
            {
                DoPauseMeasurement();
            }
        }

        /// <summary>
        /// Every command is re-queried because each of them depends on IsReady.
        /// </summary>
        private void IsReadyChanged()
        {
            Dispatch(() => ToggleCursorTool.OnCanExecuteChanged());
            Dispatch(() => AddPredefinedMarker.OnCanExecuteChanged());
            Dispatch(() => PreviousMarker.OnCanExecuteChanged());
            Dispatch(() => MarkerList.OnCanExecuteChanged());
            Dispatch(() => NextMarker.OnCanExecuteChanged());
            Dispatch(() => ExportData.OnCanExecuteChanged());
            Dispatch(() => Print.OnCanExecuteChanged());
            Dispatch(() => TakeScreenshot.OnCanExecuteChanged());
            Dispatch(() => MeasurementInfo.OnCanExecuteChanged());

            Dispatch(() => IncrementAveraging.OnCanExecuteChanged());
            Dispatch(() => DecrementAveraging.OnCanExecuteChanged());

            Dispatch(() => ToggleSelectionTool.OnCanExecuteChanged());
            Dispatch(() => AddRecordingMarker.OnCanExecuteChanged());
            Dispatch(() => PreviousRecordingMarker.OnCanExecuteChanged());
            Dispatch(() => RecordingList.OnCanExecuteChanged());
            Dispatch(() => NextRecordingMarker.OnCanExecuteChanged());

            Dispatch(() => TogglePanTool.OnCanExecuteChanged());
            Dispatch(() => ToggleZoomInTool.OnCanExecuteChanged());
            Dispatch(() => ZoomOut.OnCanExecuteChanged());
            Dispatch(() => ZoomToTraceSpeed.OnCanExecuteChanged());
            Dispatch(() => ZoomToFull.OnCanExecuteChanged());

            Dispatch(() => ReviewMeasurement.OnCanExecuteChanged());
            Dispatch(() => NumericValueSettings.OnCanExecuteChanged());
            Dispatch(() => MeasurementSettings.OnCanExecuteChanged());
            Dispatch(() => MainMenu.OnCanExecuteChanged());
            Dispatch(() => PauseMeasurement.OnCanExecuteChanged());

            // An empty property name tells WPF bindings that all properties changed, so
            // TraceSpeed, RunTime and the patient fields are read again.
            OnPropertyChanged(string.Empty);
        }
        public float GetNovaMemory()
        {
            // The working set in bytes is divided twice by 1024 to give megabytes. Without a
            // counter the null falls through to NaN.
            return memCounterNova?.NextValue() / 1024 / 1024 ?? float.NaN;
        }
    }
}
