/*
 * Keeps the ordered list of GraphData panes shown together in one view and applies container-wide
 * state (tool, measurement, signals, print scale, horizontal range, links) to every pane. Callers
 * first use Prepare to supply the available signals and measurement, then ApplySettings or
 * AddGraphData to create panes; InsertGraphData refuses to add a pane until both are set. Most
 * operations take graphDataObjectsLock with a timeout and only log when it cannot be obtained.
 * After structural changes the panes are re-linked so that scaling follows a leading pane, and
 * only the last pane gets a scrollbar. PropertyChanged notifications can be held back between
 * SuppressNotifications and NotifyChanges during bulk rebuilds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Jalmetor.NovaScope.Debug;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.ViewModel.Views;

namespace Jalmetor.NovaScope.ViewModel.Graph
{
    /// <summary>
    /// This abstraction exists to add multiple graphs to the UI
    /// some settings are global. This helps to manage the settings
    /// </summary>
    public sealed class GraphContainerData : INotifyPropertyChanged, IDisposable
    {
        #region fields

        /// <summary>
        /// Per-instance identifier from ObjectIdMap; it is used only as the prefix of log messages.
        /// </summary>
        private readonly string id;
        private readonly Screen screen;

        /// <summary>
        /// Pane order matters: InsertGraphData keeps trend panes in a block at the front and all
        /// other signal types after them, and the move, link and scrollbar logic all rely on that
        /// order.
        /// </summary>
        private readonly System.Collections.ObjectModel.Collection<GraphData> graphDataObjects =
            new();

        /// <summary>
        /// Guards graphDataObjects. Monitor locks are reentrant, so methods that already hold it
        /// (ApplySettings, RemoveAllGraphData) can call AddGraphData or RemoveGraphData, which take
        /// it again.
        /// </summary>
        private readonly object graphDataObjectsLock = new();
        private bool disposed;
        private bool drawComplete;
        /// <summary>
        /// Set by Prepare and cleared by RemoveAllGraphData; while it is null, InsertGraphData logs
        /// and adds nothing.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<ViewSignal>? availableViewSignals;
        /// <summary>
        /// When true, the ReadOnlyGraphDataObjects and Tool notifications are skipped; the
        /// HasZoomedGraphData and DrawComplete notifications are raised regardless.
        /// </summary>
        private bool suppressNotifications;

        /// <summary>
        /// Current measurement shared by all panes; its IsLiveMode flag selects the linking,
        /// Y-scale grouping and scrollbar rules below.
        /// </summary>
        private ViewMeasurement? viewMeasurement;

        #endregion

        #region public events

        /// <summary>
        /// Starts with an empty handler, so the event is never null while nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = static (_, _) => { };

        #endregion

        /// <summary>
        /// The maxGraphs argument only counts when the application flag is set and the value is
        /// positive; in every other case the limit is 100 (e.g. maxGraphs 0 gives 100, maxGraphs 4
        /// gives 4 only in the NovaScope application).
        /// </summary>
        public GraphContainerData(Screen screen, int maxGraphs)
        {
            id = ObjectIdMap.GetId(this);
            this.screen = screen;

            if (FactorySettings.Instance.IsNovaScopeApplication)
            {
                MaxGraphs = maxGraphs > 0
                    ? maxGraphs
                    : 100;
            }
            else
            {
                MaxGraphs = 100;
            }
        }

        #region properties

        /// <summary>
        /// Scale factor most recently passed to SetPrintMode; it stays 0 until that method is
        /// called.
        /// </summary>
        public double GraphScaleFactor { get; private set; }

        public bool IsPrintMode { get; private set; }

        /// <summary>
        /// True as soon as any pane's linked X scale shows a visible range different from its total
        /// range on either end. False for an empty container.
        /// </summary>
        public bool HasZoomedGraphData
        {
            get
            {
                foreach (var graphData in graphDataObjects)
                {
                    var scaleX = graphData.ScaleXLinked;

                    if (scaleX.UnitRange.Min != scaleX.TotalUnitRange.Min
                        || scaleX.UnitRange.Max != scaleX.TotalUnitRange.Max)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Only the first pane without a Link, which is the lead pane after linking, is consulted;
        /// panes after it are ignored, and the result is false when every pane is linked or the
        /// list is empty.
        /// </summary>
        public bool IsZoomedToTraceSpeed
        {
            get
            {
                foreach (var graphData in graphDataObjects)
                {
                    if (graphData.Link is null)
                    {
                        return graphData.IsZoomedToTraceSpeed;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Each read wraps the live list in a new read-only view, so binders see later changes but
        /// cannot modify the list.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<GraphData> ReadOnlyGraphDataObjects =>
            new(graphDataObjects);

        /// <summary>
        /// The getter reflects only the first pane's tool. The setter pushes the tool to every pane
        /// and then notifies; one-shot zoom tools run and restore the previous tool, so the getter
        /// can return the old value afterwards.
        /// </summary>
        public EGraphTool Tool
        {
            get => graphDataObjects.Count > 0 && graphDataObjects[0].Tool != null
                ? graphDataObjects[0].Tool?.ToolType ?? EGraphTool.None
                : EGraphTool.None;
            set
            {
                foreach (var graphData in graphDataObjects)
                {
                    SetTool(graphData, value);
                }

                NotifyTool();
            }
        }

        public int MaxGraphs { get; set; }

        /// <summary>
        /// Compares against the current MaxGraphs; InsertGraphData applies the same limit again
        /// under the lock.
        /// </summary>
        public bool CanAddGraph => graphDataObjects.Count < MaxGraphs;

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value does not
        /// change, so the UI is re-notified each time Update sets it.
        /// </summary>
        public bool DrawComplete
        {
            get => drawComplete;
            set
            {
                if (value != drawComplete)
                {
                    drawComplete = value;
                }

                OnPropertyChanged(nameof(DrawComplete));
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposing removes and disposes every pane; the finalizer path skips that and only marks
        /// the instance disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizer runs Dispose(false), so panes are not touched from the finalizer thread.
        /// </summary>
        ~GraphContainerData()
        {
            Dispose(false);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Must run before panes are inserted, because InsertGraphData needs both values. Both
        /// fields are stored even when the lock fails; only the push to existing panes is skipped
        /// then.
        /// </summary>
        public void Prepare(System.Collections.ObjectModel.ReadOnlyCollection<ViewSignal> availableViewSignals, ViewMeasurement? viewMeasurement)
        {
            this.availableViewSignals = availableViewSignals;
            this.viewMeasurement = viewMeasurement;

            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    foreach (var graphData in graphDataObjects)
                    {
                        graphData.ViewMeasurement = this.viewMeasurement;
                        graphData.SetModelSignals(this.availableViewSignals);
                    }
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: Prepare() failed to obtain lock!", id);
            }
        }

        /// <summary>
        /// Rebuilds the pane list from waveform and trend settings. The count is clamped to between
        /// 1 and MaxGraphs. Panes are removed from the end or appended, waveform settings are
        /// applied from index 0, and trend settings continue after them. Example with MaxGraphs 4,
        /// three waveform and two trend settings: four panes, waveform settings on 0 to 2, first
        /// trend setting on 3, second trend setting dropped.
        /// </summary>
        public void ApplySettings(WaveformGraphSettings waveformGraphSettings, TrendGraphSettings trendGraphSettings, bool isLive)
        {
            // Only logged; processing continues, and without signals InsertGraphData will add no
            // new panes.
            if (availableViewSignals == null)
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: CreateFromSettings() no available signals set yet (Prepare not called)", id);
            }

            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    // Holds back list and tool notifications while panes are removed and added one
                    // by one; NotifyChanges at the end clears the flag and raises them once.
                    SuppressNotifications();

                    // A single pane is kept even with no settings at all, so the view never
                    // becomes empty through this path.
                    var nrGraphs = waveformGraphSettings.WaveformGraphs.Count + trendGraphSettings.TrendGraphs.Count;
                    if (nrGraphs > MaxGraphs)
                    {
                        // Scale down numbers of graphs
                        nrGraphs = MaxGraphs;
                    }

                    if (nrGraphs < 1)
                    {
                        // graphs count should be at least 1
                        nrGraphs = 1;
                    }

                    // Trims from the end, so the panes that are kept retain their position and get
                    // settings by index below.
                    while (graphDataObjects.Count > nrGraphs)
                    {
                        // remove graph
                        RemoveGraphData(graphDataObjects[graphDataObjects.Count - 1]);
                    }

                    // New panes start as Unknown signal type; AddGraphData appends them after the
                    // trend block and gives them the container's current tool.
                    while (graphDataObjects.Count < nrGraphs)
                    {
                        // add Graph
                        AddGraphData(new GraphData(screen, ESignalType.Unknown));
                    }

                    // Shared cursor through both settings loops, so trend settings pick up where
                    // the waveform settings stopped.
                    var index = 0;

                    // update existing
                    foreach (var waveformGraphSettings2 in waveformGraphSettings.WaveformGraphs)
                    {
                        if (index >= nrGraphs || index >= graphDataObjects.Count)
                        {
                            break;
                        }

                        var graphData = graphDataObjects[index++];
                        // Writes the current marker visibility into the caller's settings object
                        // before applying it, so the shown markers follow the measurement and not
                        // the stored settings.
                        waveformGraphSettings2.Markers.Show = viewMeasurement?.ShowMarkers ?? false;

                        graphData.ApplySettings(waveformGraphSettings2, isLive);
                    }

                    // apply settings on all graph data
                    foreach (var graphData in graphDataObjects)
                    {
                        // The horizontal range mode is container-wide and is applied to every
                        // pane, trend panes included: a fixed window in seconds uses RollTime, any
                        // other mode uses TraceSpeed.
                        if (waveformGraphSettings.HorizontalRangeConfigType == EHorRangeConfigType.TimeInSeconds)
                        {
                            graphData.ScaleX.PlotStrategy.SetScreenSizeSeconds(waveformGraphSettings.RollTime);
                        }
                        else
                        {
                            graphData.ScaleX.PlotStrategy.SetTraceSpeed(waveformGraphSettings.TraceSpeed);
                        }
                    }

                    // No separate range step follows this loop; the horizontal settings for these
                    // panes come from the waveform block above.
                    foreach (var trendGraphSettings2 in trendGraphSettings.TrendGraphs)
                    {
                        if (index >= nrGraphs || index >= graphDataObjects.Count)
                        {
                            break;
                        }

                        var graphData = graphDataObjects[index++];
                        trendGraphSettings2.Markers.Show = viewMeasurement?.ShowMarkers ?? false;
                        graphData.ApplySettings(trendGraphSettings2, isLive);
                    }
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: ApplySettings() failed to obtain lock!", id);
            }

            Logger.Info(
                CultureInfo.InvariantCulture,
                "{0}: parsed new settings; initialized {1} GraphData objects.", id, graphDataObjects.Count);


            // Reset to false whenever panes exist, so Update has to see every pane finish drawing
            // before the UI is released again.
            DrawComplete = graphDataObjects.Count == 0;

            // Re-linking and scrollbar placement run after the lock is released, and only after
            // the final pane set is known.
            UpdateGraphLinks();

            // Ends the suppression begun inside the lock. It runs even when the lock could not be
            // obtained, which clears a flag that was never set.
            NotifyChanges();
        }

        /// <summary>
        /// Report variant: the same resize-and-fill steps driven by a single list of waveform
        /// settings, without the container-wide horizontal range step.
        /// </summary>
        public void ApplySettings(FourGraphsForReportSettings fourGraphsForReportSettings, bool isLive)
        {
            if (availableViewSignals == null)
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: CreateFromSettings() no available signals set yet (Prepare not called)", id);
            }

            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    SuppressNotifications();

                    // Clamped in the same way to between 1 and MaxGraphs; surplus settings entries
                    // are ignored by the loop below.
                    var nrGraphs = fourGraphsForReportSettings.FourGraphsForReport.Count;
                    if (nrGraphs > MaxGraphs)
                    {
                        // Scale down numbers of graphs
                        nrGraphs = MaxGraphs;
                    }

                    if (nrGraphs < 1)
                    {
                        // graphs count should be at least 1
                        nrGraphs = 1;
                    }

                    while (graphDataObjects.Count > nrGraphs)
                    {
                        // remove graph
                        RemoveGraphData(graphDataObjects[graphDataObjects.Count - 1]);
                    }

                    while (graphDataObjects.Count < nrGraphs)
                    {
                        // add Graph
                        AddGraphData(new GraphData(screen, ESignalType.Unknown));
                    }

                    var index = 0;

                    // update existing
                    foreach (var waveformGraphSettings2 in fourGraphsForReportSettings.FourGraphsForReport)
                    {
                        if (index >= nrGraphs || index >= graphDataObjects.Count)
                        {
                            break;
                        }

                        var graphData = graphDataObjects[index++];
                        waveformGraphSettings2.Markers.Show = viewMeasurement?.ShowMarkers ?? false;
                        graphData.ApplySettings(waveformGraphSettings2, isLive);

                    }
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: ApplySettings() failed to obtain lock!", id);
            }

            Logger.Info(
                CultureInfo.InvariantCulture,
                "{0}: parsed new settings; initialized {1} GraphData objects.", id, graphDataObjects.Count);


            DrawComplete = graphDataObjects.Count == 0;

            UpdateGraphLinks();

            NotifyChanges();
        }


        /// <summary>
        /// Swaps a pane with the nearest earlier pane of the same signal type, without leaving its
        /// own block. For a waveform pane the barrier is the number of non-waveform panes; for any
        /// other type it is 0. Example: five panes with three waveforms gives barrier 2, so a
        /// waveform at index 3 can move to 2 but a waveform at index 2 stays.
        /// </summary>
        public void MoveGraphDataUp(GraphData? graphData)
        {
            if (graphData == null)
            {
                return;
            }

            var graphDataIndex = graphDataObjects.IndexOf(graphData);
            // The type count and the pane index are read before the lock is taken.
            var waveformGraphs = graphDataObjects.Where(graphDataLookup => graphDataLookup.SignalType == ESignalType.Waveform).Count();
            var topBarrier = graphData.SignalType == ESignalType.Waveform
                ? Math.Abs(graphDataObjects.Count - waveformGraphs)
                : 0;

            if (graphDataIndex >= topBarrier)
            {
                // Walks upward and stops at the first pane of the same type; panes of other types
                // in between are skipped.
                for (var i = graphDataIndex - 1; i >= topBarrier; i--)
                {
                    if (graphDataObjects[i].SignalType == graphData.SignalType)
                    {
                        if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
                        {
                            try
                            {
                                // Removing an element after position i does not shift position i,
                                // so Insert at i places the pane directly before the pane it
                                // passed.
                                graphDataObjects.Remove(graphData);
                                graphDataObjects.Insert(i, graphData);
                            }
                            finally
                            {
                                Monitor.Exit(graphDataObjectsLock);
                            }

                            break;
                        }
                        // Reached only when a matching pane was found but the lock timed out;
                        // nothing is moved in that case.
                        Logger.Error(CultureInfo.InvariantCulture, "{0}: MoveGraphDataUp() failed to obtain lock!", id);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of MoveGraphDataUp. Waveform panes can move down to the end of the list; other
        /// types stop at the first waveform. Example: two trend and three waveform panes give a
        /// trend pane the barrier 2, so the trend at 0 can move to 1 but not into the waveform
        /// block.
        /// </summary>
        public void MoveGraphDataDown(GraphData? graphData)
        {
            if (graphData == null)
            {
                return;
            }

            var graphDataIndex = graphDataObjects.IndexOf(graphData);
            var waveformGraphs = graphDataObjects.Where(graphDataLookup => graphDataLookup.SignalType == ESignalType.Waveform).Count();
            var bottomBarrier = graphData.SignalType == ESignalType.Waveform
                ? graphDataObjects.Count
                : Math.Abs(graphDataObjects.Count - waveformGraphs);

            if (graphDataIndex < bottomBarrier)
            {
                // Finds the nearest later pane of the same type within the barrier.
                for (var i = graphDataIndex + 1; i < bottomBarrier; i++)
                {
                    if (graphDataObjects[i].SignalType == graphData.SignalType)
                    {
                        if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
                        {
                            try
                            {
                                // Removing the pane first shifts later items left by one, so
                                // Insert at i places it directly after the pane it passed.
                                graphDataObjects.Remove(graphData);
                                graphDataObjects.Insert(i, graphData);
                            }
                            finally
                            {
                                Monitor.Exit(graphDataObjectsLock);
                            }

                            break;
                        }
                        Logger.Error(CultureInfo.InvariantCulture, "{0}: MoveGraphDataDown() failed to obtain lock!", id);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The mode flag and factor are stored before the lock, so they are kept even if pushing
        /// them to the panes fails. Panes added later are not given print mode here.
        /// </summary>
        public void SetPrintMode(double graphScaleFactor)
        {
            IsPrintMode = true;
            GraphScaleFactor = graphScaleFactor;

            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    foreach (var graphData in graphDataObjects)
                    {
                        graphData.SetPrintMode(graphScaleFactor);
                    }
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: SetPrintMode() failed to obtain lock!", id);
            }
        }

        /// <summary>
        /// Must be paired with NotifyChanges, which is the only public way to clear the flag.
        /// </summary>
        public void SuppressNotifications()
        {
            suppressNotifications = true;
        }

        /// <summary>
        /// Clears suppression first, so the two gated notifications below are actually raised, then
        /// refreshes Y scales and the zoom and draw state.
        /// </summary>
        public void NotifyChanges()
        {
            suppressNotifications = false;
            NotifyReadonlyGraphDataObjects();
            NotifyTool();
            UpdateUI();
        }

        /// <summary>
        /// A null measurement removes all panes through RemoveMeasurement. Otherwise each pane gets
        /// the new measurement and that measurement's own signal list; markers are cleared and the
        /// plot strategy is reset, so no zoom or markers carry over from the previous measurement.
        /// </summary>
        public void LoadMeasurement(ViewMeasurement? newMeasurement)
        {
            if (newMeasurement == null)
            {
                RemoveMeasurement();
                return;
            }

            // Only the measurement field changes here; availableViewSignals keeps the value from
            // Prepare, so panes inserted later get that list and not this measurement's signals.
            viewMeasurement = newMeasurement;
            NotifyTool();

            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    foreach (var graphData in graphDataObjects)
                    {
                        graphData.ViewMeasurement = viewMeasurement;

                        graphData.SetModelSignals(newMeasurement.ViewSignals);
                        graphData.Markers.ClearMarkers();
                        graphData.RecordingMarkers.ClearMarkers();
                        graphData.ScaleX.InitializePlotStrategy();
                    }
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: LoadMeasurement() failed to obtain lock!",
                    Measurement.AnonymizePath(id, newMeasurement.ActiveMeasurement?.PatientData));
            }
        }

        /// <summary>
        /// Does nothing when no measurement is loaded. Otherwise the field is cleared before the
        /// lock, so even a timed-out removal leaves the container without a measurement.
        /// </summary>
        public void RemoveMeasurement()
        {
            if (viewMeasurement != null)
            {
                // Captured before the field is cleared so that its patient data can still be
                // passed through Measurement.AnonymizePath for the log message.
                var activeMeasurement = viewMeasurement.ActiveMeasurement;
                viewMeasurement = null;

                if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
                {
                    try
                    {
                        // Also clears availableViewSignals, so Prepare has to run again before new
                        // panes can be inserted.
                        RemoveAllGraphData();
                    }
                    finally
                    {
                        Monitor.Exit(graphDataObjectsLock);
                    }
                }
                else
                {
                    Logger.Error(
                        CultureInfo.InvariantCulture,
                        "{0}: RemoveMeasurement() failed to obtain lock!",
                        Measurement.AnonymizePath(id, activeMeasurement?.PatientData));
                }
            }
        }

        /// <summary>
        /// Returns the new pane in every case, but it may not be in the collection, for example
        /// when MaxGraphs is already reached or Prepare has not run.
        /// </summary>
        public GraphData AddNewGraphData(ESignalType signalType)
        {
            var result = new GraphData(screen, signalType);
            AddGraphData(result);
            return result;
        }

        /// <summary>
        /// Picks the insertion point by type: a trend pane goes to the end of the trend block and
        /// any other type goes to the end of the list. Example: with two trend panes and five panes
        /// in total, a trend pane goes to index 2 and a waveform pane to index 5.
        /// </summary>
        public void AddGraphData(GraphData graphData)
        {
            if (graphData == null)
            {
                throw new ArgumentNullException(nameof(graphData));
            }

            // Set to the current tool of the GraphContainer (e.g. view contains only graphs
            // of same type, so tools should be same)
            SetTool(graphData, Tool);
            // SetMeasurementDefaults reads the container's measurement and does nothing when that
            // is also null.
            if (graphData.ViewMeasurement == null)
            {
                // if viewMeasurement is null at GraphData level. set defaults (this is the case in an empty session or in screen mode to make a new graph).
                SetMeasurementDefaults(graphData);
            }

            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    // Counted under the lock so that the index matches the list InsertGraphData
                    // sees; Monitor reentrancy lets InsertGraphData take the same lock again.
                    var numberOfTrendsGraphs =
                        graphDataObjects.Count(graphDataLookup => graphDataLookup.SignalType == ESignalType.Trend);
                    var index = graphData.SignalType == ESignalType.Trend
                   ? numberOfTrendsGraphs
                   : graphDataObjects.Count;
                    InsertGraphData(index, graphData);
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: AddGraphData() failed to obtain lock!", id);
            }
        }

        /// <summary>
        /// Gives the pane the shared signals and measurement, then inserts it with the index
        /// clamped so trend panes stay in front. A null pane returns silently. A missing signal
        /// list or measurement is logged and the pane is left out, and a full container only logs.
        /// Linking and notifications run even when nothing was inserted.
        /// </summary>
        public void InsertGraphData(int index, GraphData graphData)
        {
            if (graphData == null)
            {
                return;
            }

            if (availableViewSignals == null)
            {
                Logger.Error("GraphContainerData.InsertGraphData: availableViewSignals was null");
                return;
            }

            if (viewMeasurement == null)
            {
                Logger.Error("GraphContainerData.InsertGraphData: viewMeasurement was null");
                return;
            }

            // Signals and measurement are assigned before the capacity check, so a pane rejected
            // for MaxGraphs has still been configured.
            graphData.SetModelSignals(availableViewSignals);
            graphData.ViewMeasurement = viewMeasurement;

            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    if (graphDataObjects.Count < MaxGraphs)
                    {
                        var amountOfTrendGraphs = graphDataObjects.Count(graphDataLookup => graphDataLookup.SignalType == ESignalType.Trend);
                        if (graphData.SignalType == ESignalType.Trend)
                        {
                            // Example with two trend panes: a requested index of 5 for a trend
                            // pane becomes 2, the end of the trend block, and -1 becomes 0.
                            index = Math.Min(Math.Max(0, index), amountOfTrendGraphs);  // Between 0 and amountOfTrendGraphs
                        }
                        else
                        {
                            // Example with two trend panes among five: a requested index of 0 for
                            // a waveform pane becomes 2, the first slot after the trends.
                            index = Math.Min(Math.Max(amountOfTrendGraphs, index), graphDataObjects.Count);  // Between amountOfTrendGraphs and graphDataObjects.Count
                        }

                        graphDataObjects.Insert(index, graphData);
                    }
                    else
                    {
                        Logger.Error(
                            CultureInfo.InvariantCulture,
                            "{0}: InsertGraphData() maximum number of graphs already reached, ignored insert!", id);
                    }
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: InsertGraphData() failed to obtain lock!", id);
            }

            // Runs outside the lock; UpdateGraphLinks reorganises the links across the whole list,
            // while UpdateScrollbarVisibility takes the lock itself.
            UpdateGraphLinks();

            NotifyReadonlyGraphDataObjects();
            NotifyTool();
        }

        /// <summary>
        /// Clears the pane's signals with an empty list, removes it from the collection and
        /// disposes it. Afterwards the remaining panes are re-linked, because the removed pane may
        /// have been the lead pane the others linked to.
        /// </summary>
        public void RemoveGraphData(GraphData? graphData)
        {
            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    // Signals are detached before Dispose so the pane releases its signal
                    // references while it is still intact.
                    graphData.SetModelSignals(new System.Collections.ObjectModel.ReadOnlyCollection<ViewSignal>(new List<ViewSignal>()));
                    graphDataObjects.Remove(graphData);
                    graphData?.Dispose();
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: RemoveGraphData() failed to obtain lock!", id);
            }

            UpdateGraphLinks();

            NotifyReadonlyGraphDataObjects();
            NotifyTool();
        }

        /// <summary>
        /// Works on a copy because RemoveGraphData changes graphDataObjects, and a foreach over the
        /// live collection would fail once it is modified.
        /// </summary>
        public void RemoveAllGraphData()
        {
            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    SuppressNotifications();

                    // Each RemoveGraphData call re-enters the lock already held here and re-links
                    // the shrinking list; its notifications stay suppressed.
                    var graphDatas = new List<GraphData>(graphDataObjects);
                    foreach (var graphData in graphDatas)
                    {
                        RemoveGraphData(graphData);
                    }

                    // Forgetting the signal list means panes can only be inserted again after a
                    // new Prepare call.
                    if (availableViewSignals != null)
                    {
                        availableViewSignals = null;
                    }

                    // Notifications are raised again only if something was removed. With an empty
                    // list they are re-enabled without raising anything.
                    if (graphDatas.Count > 0)
                    {
                        NotifyChanges();
                    }
                    else
                    {
                        suppressNotifications = false;
                    }
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: RemoveAllGraphData() failed to obtain lock!", id);
            }
        }

        /// <summary>
        /// Marks every pane for a full redraw; drawing happens on the next Update.
        /// </summary>
        public void MarkAllDirty()
        {
            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    foreach (var graphData in graphDataObjects)
                    {
                        graphData.MarkAllDirty();
                    }
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: MarkAllDirty() failed to obtain lock!", id);
            }
        }

        /// <summary>
        /// Lets each pane refresh its recording markers; the timeout message reuses the
        /// MarkAllDirty wording.
        /// </summary>
        public void UpdateRecordingMarkers()
        {
            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    foreach (var graphData in graphDataObjects)
                    {
                        graphData.UpdateRecordingMarkers();
                    }
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: MarkAllDirty() failed to obtain lock!", id);
            }
        }

        /// <summary>
        /// Incremental counterpart of MarkAllDirty: only newly arrived samples are marked for
        /// drawing.
        /// </summary>
        public void MarkNewSamplesDirty()
        {
            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    foreach (var graphData in graphDataObjects)
                    {
                        graphData.MarkNewSamplesDirty();
                    }
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: MarkNewSamplesDirty() failed to obtain lock!", id);
            }
        }

        /// <summary>
        /// Recenters each pane's visible X range on centerTime and keeps its width. Example: a 20 s
        /// wide range with centerTime 100 becomes 90 to 110 before LimitScreenTime clamps it. In
        /// live mode it does nothing.
        /// </summary>
        public void SetCenter(double centerTime)
        {
            if (viewMeasurement == null)
            {
                Logger.Error("GraphContainerData.InsertGraphData: viewMeasurement was null");

                return;
            }

            if (viewMeasurement.IsLiveMode == false)
            {
                if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
                {
                    try
                    {
                        foreach (var graphData in graphDataObjects)
                        {
                            // Width is taken per pane, so panes with different widths each keep
                            // their own width around the same center.
                            double halfRange = graphData.ScaleXLinked.UnitRange.Range / 2;
                            graphData.ScaleXLinked.UnitRange.Min = centerTime - halfRange;
                            graphData.ScaleXLinked.UnitRange.Max = centerTime + halfRange;
                            // Clamping runs before the ticks and the plot strategy are computed,
                            // so both use the final range.
                            graphData.ScaleXLinked.LimitScreenTime();

                            // Calculate X ticks, based on unitRange (which actual fills width)
                            graphData.ScaleXLinked.CalcTicks(1);

                            graphData.ScaleXLinked.PlotStrategy.UpdateUnitRange();
                            graphData.MarkAllDirty();
                        }
                    }
                    finally
                    {
                        Monitor.Exit(graphDataObjectsLock);
                    }
                }
                else
                {
                    Logger.Error(
                        CultureInfo.InvariantCulture,
                        "{0}: SetCenter() failed to obtain lock!", id);
                }
            }
        }

        /// <summary>
        /// Moves each pane's visible range so it starts marge seconds before leftTime and keeps its
        /// width. Example: range 30, leftTime 50, marge 10 gives 40 to 70 before clamping. In live
        /// mode it does nothing.
        /// </summary>
        public void SetLeft(double leftTime, int marge = 10)
        {
            if (viewMeasurement == null)
            {
                Logger.Error("GraphContainerData.InsertGraphData: viewMeasurement was null");

                return;
            }

            if (viewMeasurement.IsLiveMode == false)
            {
                if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
                {
                    try
                    {
                        foreach (var graphData in graphDataObjects)
                        {
                            // Width is captured before Min changes, because UnitRange.Range would
                            // reflect the partially updated bounds.
                            double range = graphData.ScaleXLinked.UnitRange.Range;
                            graphData.ScaleXLinked.UnitRange.Min = leftTime - marge;
                            graphData.ScaleXLinked.UnitRange.Max = graphData.ScaleXLinked.UnitRange.Min + range;
                            graphData.ScaleXLinked.LimitScreenTime();

                            // Calculate X ticks, based on unitRange (which actual fills width)
                            graphData.ScaleXLinked.CalcTicks(1);

                            graphData.ScaleXLinked.PlotStrategy.UpdateUnitRange();
                            graphData.MarkAllDirty();
                        }
                    }
                    finally
                    {
                        Monitor.Exit(graphDataObjectsLock);
                    }
                }
                else
                {
                    Logger.Error(
                        CultureInfo.InvariantCulture,
                        "{0}: SetCenter() failed to obtain lock!", id);
                }
            }
        }

        /// <summary>
        /// Aligns the Y scales under the lock, then always raises the zoom and draw-complete
        /// notifications, which suppressNotifications does not hold back.
        /// </summary>
        public void UpdateUI()
        {
            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    UpdateYScales();
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphContainerData: UpdateUI() failed to obtain lock!",
                    id);
            }

            OnPropertyChanged(nameof(HasZoomedGraphData));
            OnPropertyChanged(nameof(DrawComplete));
        }

        /// <summary>
        /// Per-frame refresh: updates time, markers and dirty state for each pane, draws all panes,
        /// and then sets DrawComplete once every pane has finished. It returns at once without a
        /// measurement or an active measurement.
        /// </summary>
        public void Update()
        {
            if (viewMeasurement == null || viewMeasurement.ActiveMeasurement == null)
            {
                return;
            }

            // Local copies are used from here on, so a measurement swapped by another call
            // part-way through does not mix two measurements in one pass.
            var measurementTemp = viewMeasurement;
            var activeMeasurement = viewMeasurement.ActiveMeasurement;
            // Starts as an empty list, so if the lock times out the loops below do nothing and no
            // pane is drawn.
            List<GraphData>? graphDatas = new List<GraphData>();

            // Copy the list that we can loop through it and therefore not freeze the UI
            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    var collection = graphDataObjects;
                    var count = collection.Count;
                    var list = new List<GraphData>(count);
                    // SetCount sizes the list to count and AsSpan then fills its backing array
                    // directly, giving a snapshot that is drawn after the lock is released.
                    CollectionsMarshal.SetCount(list, count);
                    var span = CollectionsMarshal.AsSpan(list);
                    var index = 0;
                    foreach (var element in collection)
                    {
                        span[index] = element;
                        index++;
                    }
                    graphDatas = list;
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "{0}: Update() failed to obtain lock!", id);
            }

            if (graphDatas != null)
            {
                foreach (var graphData in graphDatas)
                {
                    // Each pane's X scale is updated with the measurement's begin, end and screen
                    // time before any marker check.
                    graphData.ScaleX.UpdateTime(activeMeasurement.MeasurementBegin,
                        activeMeasurement.MeasurementEnd, activeMeasurement.TimeBase.ScreenTime);

                    // In live mode new samples are always drawn; in review mode only marker
                    // changes cause a redraw.
                    if (measurementTemp.IsLiveMode)
                    {
                        graphData.MarkNewSamplesDirty();
                    }

                    if (graphData.Markers.UpdateMarkers(measurementTemp.Markers))
                    {
                        graphData.MarkNewSamplesDirty();
                    }

                    if (graphData.RecordingMarkers.UpdateMarkers(activeMeasurement.RecordingMarkers))
                    {
                        graphData.MarkNewSamplesDirty();
                    }
                }

                // Drawing starts only after every pane has been updated, so panes linked to a lead
                // pane see its final scale.
                foreach (var graphData in graphDatas)
                {
                    graphData.DoDraw();
                }

                /*
                 * Check if all graph data objects are done drawing, and then unlock the UI so they can all redraw their visual parts.
                 * If any instance falsely returns 'false' all graphs will remain locked.
                 */
                if (measurementTemp != null && !measurementTemp.IsJustLiveMode)
                {
                    // An empty snapshot counts as complete, which includes the case where the lock
                    // timed out. DrawComplete is never set back to false here; ApplySettings does
                    // that.
                    if (graphDatas.Count > 0)
                    {
                        foreach (var graphData in graphDatas)
                        {
                            if (graphData.DrawComplete == false)
                            {
                                return;
                            }
                        }

                        DrawComplete = true;
                    }
                    else
                    {
                        DrawComplete = true;
                    }
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// return the first link (graph to link to)
        /// </summary>
        /// <param name="graphData"></param>
        /// <returns></returns>
        private static GraphData GetGraphDataTopLink(GraphData graphData)
        {
            // Follows Link until a pane without a Link is reached. With the linking done here that
            // is at most one step, because linked panes point straight at the lead pane.
            var link = graphData;
            while (link.Link != null)
            {
                link = link.Link;
            }

            return link;
        }

        /// <summary>
        /// Either installs a persistent tool or runs a one-shot zoom tool. None, Zoom and ZoomIn
        /// remove the tool; an unlisted value throws ArgumentException.
        /// </summary>
        private static void SetTool(GraphData graphData, EGraphTool tool)
        {
            // The previous tool is kept so that one-shot zoom actions can put it back after
            // running.
            var tempStore = graphData.Tool;

            switch (tool)
            {
                case EGraphTool.None:
                    graphData.Tool = null;
                    break;
                case EGraphTool.Zoom:
                case EGraphTool.ZoomIn:
                    graphData.Tool = null;
                    break;
                case EGraphTool.ZoomRange:
                    var zoomRange = new GraphToolDataZoom(graphData, tool);
                    graphData.Tool = zoomRange;
                    break;
                // A region zoom runs at once and the previous tool is restored, so the active tool
                // and the Tool getter are unchanged afterwards.
                case EGraphTool.ZoomRegion:
                    var zoomRegion = new GraphToolDataZoom(graphData, tool);
                    graphData.Tool = zoomRegion;
                    graphData.Tool.Execute(); // apply tool
                    graphData.Tool = tempStore;
                    break;
                // The button-style zooms follow the same pattern: install, execute and restore the
                // earlier tool.
                case EGraphTool.ZoomOut:
                case EGraphTool.ZoomFull:
                case EGraphTool.ZoomTrace:
                    var zoomButton = new GraphToolDataZoom(graphData, tool);
                    graphData.Tool = zoomButton; //save the tool throught graphdata
                    graphData.Tool.Execute(); // apply tool
                    graphData.Tool = tempStore;
                    break;
                case EGraphTool.Pan:
                    var pan = new GraphToolDataPan(graphData);
                    graphData.Tool = pan;
                    break;
                case EGraphTool.SelectMarker:
                    var selectMarker = new GraphToolDataSelectMarker(graphData);
                    graphData.Tool = selectMarker;
                    break;
                case EGraphTool.SelectRegion:
                    var selectRegion = new GraphToolDataSelectRegion(graphData);
                    graphData.Tool = selectRegion;
                    break;
                case EGraphTool.SetCursor:
                    var selectCursor = new GraphToolDataSetCursor(graphData);
                    graphData.Tool = selectCursor;
                    break;
                case EGraphTool.SelectRange:
                    var selectHorizRange = new GraphToolDataSelectRange(graphData);
                    graphData.Tool = selectHorizRange;
                    break;
                default:
                    throw new ArgumentException("invalid tool '" + tool + "'");
            }
        }

        /// <summary>
        /// Returns the largest number of Y scales that carry at least one active signal in any
        /// pane, or 0 for none. Example: panes with 1, 3 and 2 such scales give 3.
        /// </summary>
        private static int MaxActiveScaleCount(IEnumerable<GraphData> graphDatas)
        {
            var result = 0;
            foreach (var graphData in graphDatas)
            {
                var count = graphData.ScalesY.Where(scaleY => scaleY.Signals.Any(graphSignal => graphSignal.Active)).Count();

                result = Math.Max(count, result);
            }

            return result;
        }

        /// <summary>
        /// Does nothing without a measurement. In live mode trend and waveform panes are aligned as
        /// separate groups; otherwise all signal types form one group, Unknown included.
        /// </summary>
        private void UpdateYScales()
        {
            if (viewMeasurement == null)
            {
                return;
            }

            if (viewMeasurement.IsLiveMode)
            {
                UpdateYScales(ESignalType.Trend);
                UpdateYScales(ESignalType.Waveform);
            }
            else
            {
                // Passing every defined ESignalType makes the filter match every pane.
                UpdateYScales((ESignalType[])Enum.GetValues(typeof(ESignalType)));
            }
        }

        /// <summary>
        /// Gives each pane in the filtered group the same maximum scale count, so the Y-axis space
        /// matches across that group.
        /// </summary>
        private void UpdateYScales(params ESignalType[] filter)
        {
            if (filter is null)
            {
                return;
            }

            // Deferred LINQ query: it is evaluated once for the maximum and again for the update
            // loop, which works because the caller holds the lock and the list does not change in
            // between.
            var subSet = graphDataObjects.Where(gd => filter.Contains(gd.SignalType));
            var maxScalesOnScreen = MaxActiveScaleCount(subSet);

            foreach (var graphData in subSet)
            {
                graphData.UpdateYScales(maxScalesOnScreen);
            }
        }

        /// <summary>
        /// In live mode panes are linked only to panes of their own type; otherwise every pane is
        /// linked to the first one. Scrollbar placement is recomputed after each re-link.
        /// </summary>
        private void UpdateGraphLinks()
        {
            var measurementTemp = viewMeasurement;

            // Panes of types other than Waveform and Trend are not touched in live mode and keep
            // whatever Link they already had.
            if (measurementTemp != null && measurementTemp.IsLiveMode)
            {
                LinkGraphsOnSignalTypes(ESignalType.Waveform, ESignalType.Trend);
            }
            else
            {
                LinkGraphs();
            }

            UpdateScrollbarVisibility();
        }

        /// <summary>
        /// The first pane gets Link null and becomes the lead pane; every other pane links straight
        /// to it. An empty list does nothing.
        /// </summary>
        private void LinkGraphs()
        {
            foreach (var graphData in graphDataObjects)
            {
                var linkTo = graphDataObjects.FirstOrDefault();
                if (graphData != linkTo && linkTo != null)
                {
                    graphData.Link = linkTo;
                }
                else
                {
                    graphData.Link = null;
                }
            }
        }

        /// <summary>
        /// This method links the graphData instances on the same type, 
        /// for example a general linkage would link all numeric graph objects together, and none
        /// would be linked to the waveform graph objects.
        /// </summary>
        /// <param name="signalTypesToLinkOn"></param>
        private void LinkGraphsOnSignalTypes(params ESignalType[] signalTypesToLinkOn)
        {
            // Maps each requested type to its first pane; null means no pane of that type has been
            // seen yet. Passing the same type twice makes Add throw.
            Dictionary<ESignalType, GraphData?> signalTypeFirstGraph = new();

            foreach (var signalType in signalTypesToLinkOn)
            {
                signalTypeFirstGraph.Add(signalType, null);
            }

            // Example: with T1, T2, W1 and W2 in order, T1 and W1 get Link null and become lead
            // panes, T2 links to T1 and W2 links to W1.
            foreach (var graphData in graphDataObjects)
            {
                if (signalTypeFirstGraph.ContainsKey(graphData.SignalType))
                {
                    graphData.Link = null;
                    if (signalTypeFirstGraph[graphData.SignalType] == null)
                    {
                        signalTypeFirstGraph[graphData.SignalType] = graphData;
                    }
                    else
                    {
                        graphData.Link = signalTypeFirstGraph[graphData.SignalType];
                    }
                }
            }
        }

        /// <summary>
        /// Called for panes without their own measurement. In live mode the scrollbar is hidden; in
        /// review mode the plot strategy switches to Scroll. Both cases make the pane
        /// interruptible, and nothing happens without a container measurement.
        /// </summary>
        private void SetMeasurementDefaults(GraphData graphData)
        {
            if (viewMeasurement != null)
            {
                if (viewMeasurement.IsLiveMode)
                {
                    graphData.Scroll.Show = false;
                    graphData.Interruptible = true;
                }
                else
                {
                    graphData.ScaleX.UpdatePlotStrategy(EGraphPlotStrategy.Scroll);
                    graphData.Interruptible = true;
                }
            }
        }

        private void UpdateScrollbarVisibility()
        {
            if (Monitor.TryEnter(graphDataObjectsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    // The pattern match is false when there is no measurement, so with no
                    // measurement every scrollbar is hidden.
                    var measurementIsNotLive = viewMeasurement is { IsLiveMode: false };

                    if (graphDataObjects != null && graphDataObjects.Count != 0)
                    {
                        var lastGraphData = graphDataObjects.Last();
                        foreach (var graphData in graphDataObjects)
                        {
                            // Only the last pane shows a scrollbar, and only in review mode, so a
                            // single scrollbar serves the whole view.
                            graphData.Scroll.Show = measurementIsNotLive && graphData == lastGraphData;
                        }

                        // Leaving from inside the try still runs the finally block, so the lock is
                        // released.
                        return;
                    }
                }
                finally
                {
                    Monitor.Exit(graphDataObjectsLock);
                }
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: UpdateScrollbarVisibility() failed to obtain lock!", id);
            }
        }

        /// <summary>
        /// Gated by suppressNotifications, so bulk rebuilds raise the collection change once
        /// through NotifyChanges.
        /// </summary>
        private void NotifyReadonlyGraphDataObjects()
        {
            if (!suppressNotifications)
            {
                OnPropertyChanged(nameof(ReadOnlyGraphDataObjects));
            }
        }

        private void NotifyTool()
        {
            if (!suppressNotifications)
            {
                OnPropertyChanged(nameof(Tool));
            }
        }

        /// <summary>
        /// Raises the event without any suppression check; the gating is done by the callers above.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region dispose

        /// <summary>
        /// Only the first call does any work; managed cleanup removes all panes and only runs for
        /// an explicit Dispose. Any later call is logged instead of repeating the cleanup.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed == false)
            {
                if (disposing)
                {
                    RemoveAllGraphData();
                }

                disposed = true;
            }
            else
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "{0}: Dispose(false) was called, please call IDisposable.Dispose()!", id);
            }
        }

        #endregion
    }
}
