/*
 * Holds the drawing state of one graph: the GraphSignal wrappers around the model's view signals,
 * the Y scales those signals share, and the sub-objects for background, X scale, grids, markers,
 * cursor and range selection. SetModelSignals creates and removes GraphSignals and puts signals
 * with a matching range on one GraphScaleY, while ApplySettings reorders and reactivates them from
 * saved settings. Changes to scales or to active state lead to UpdateScalesYVisibility, which
 * sorts the scales, decides which are shown and gives the first one to GridY. Most changes end by
 * incrementing a counter on Dirty, and a linked graph sends Dirty and ScaleXLinked on to its link.
 * Two locks guard the signal list and the scale list, and a lock that can't be taken within
 * FactorySettings.LockTimeout is logged and that step is skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Jalmetor.NovaScope.ViewModel.Views;
using Jalmetor.NovaScope.Debug;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Helpers;

namespace Jalmetor.NovaScope.ViewModel.Graph
{
    public class GraphData : INotifyPropertyChanged, IDisposable
    {
        #region private fields

        /// <summary>
        /// This graph's own dirty counters, used only while no link is set, because Dirty returns
        /// the linked graph's counters otherwise.
        /// </summary>
        private readonly GraphDirty graphDirty;
        private readonly string id;

        /// <summary>
        /// Holds every signal, active or not and of any signal type, guarded by signalsLock. Its
        /// order is the order of ActiveSignals and AvailableSignals, and SwapSignals and
        /// ApplySettings rearrange it.
        /// </summary>
        private readonly List<GraphSignal> allSignals = new List<GraphSignal>();
        /// <summary>
        /// Guarded by scalesYLock. SortScalesY keeps its order, and after sorting its first entry
        /// drives the Y grid lines.
        /// </summary>
        private readonly List<GraphScaleY> scalesY = new List<GraphScaleY>();

        /// <summary>
        /// The entry selected in the active list. Move, activate and deactivate act on it.
        /// </summary>
        private GraphSignal activeActiveSignal;
        /// <summary>
        /// The entry selected in the available list, used by ActivateSignal.
        /// </summary>
        private GraphSignal activeAvailableSignal;
        private bool disposed;
        /// <summary>
        /// Never this object, because the Link setter stores null when a graph is linked to itself.
        /// </summary>
        private GraphData graphDataLinked;
        /// <summary>
        /// Monitor is reentrant, so a method that holds this lock can still call ScalesY or
        /// AddScaleY on the same thread.
        /// </summary>
        private readonly object scalesYLock = new object();
        /// <summary>
        /// Taken with TryEnter and a timeout, as scalesYLock is, so a busy lock gives a logged
        /// error instead of an open-ended wait.
        /// </summary>
        private readonly object signalsLock = new object();
        private GraphToolData tool;
        private ViewMeasurement viewMeasurement;

        #endregion

        #region events

        public event PropertyChangedEventHandler PropertyChanged = delegate { }; // avoid null checks by initializing with empty delegate

        /// <summary>
        /// DoDraw raises this event, and Dispose removes any handlers still attached.
        /// </summary>
        public event EventHandler<EventArgs> Draw = delegate { }; // avoid null checks by initializing with empty delegate

        #endregion

        #region constructor

        public GraphData(Screen screen, ESignalType signalType)
        {
            // The id only labels the log messages written by Dispose.
            id = ObjectIdMap.GetId(this);

            Screen = screen;
            SignalType = signalType;

            // sub-objects
            graphDirty = new GraphDirty();

            // Each sub-object gets this graph as its owner.
            BackgroundBorder = new GraphBackground(this, Colors.Black, true);
            BackgroundScale = new GraphBackground(this, Colors.Black);
            BackgroundGraph = new GraphBackground(this, Colors.Black);
            ScaleX = new GraphScaleX(this);
            Scroll = new GraphScroll(this);
            // The X grid is tied to the X scale from the start. The Y grid starts without a scale
            // until UpdateScalesYVisibility gives it the first Y scale.
            GridX = new GraphGridX(this, ScaleX);
            GridY = new GraphGridY(this, null);
            Markers = new GraphMarkers(this);
            RecordingMarkers = new GraphRecordingMarkers(this);
            Cursor = new GraphCursor(this);
            RangeSelection = new GraphRangeSelection(this);
        }

        #endregion

        #region public properties

        public Screen Screen { get; private set; }

        public GraphBackground BackgroundBorder { get; }
        public GraphBackground BackgroundScale { get; }
        public GraphBackground BackgroundGraph { get; }
        public GraphScaleX ScaleX { get; }

        /// <summary>
        /// Returns a copy made under scalesYLock, so callers can loop over it after the lock is
        /// released. After a lock timeout the copy is empty.
        /// </summary>
        public ReadOnlyCollection<GraphScaleY> ScalesY
        {
            get
            {
                var list = new List<GraphScaleY>();

                if (Monitor.TryEnter(scalesYLock, FactorySettings.LockTimeout))
                {
                    try
                    {
                        list.AddRange(scalesY);
                    }
                    finally
                    {
                        Monitor.Exit(scalesYLock);
                    }
                }
                else
                {
                    Logger.Error(CultureInfo.InvariantCulture, "GraphData: ScalesY_get failed to obtain lock!");
                }

                return new ReadOnlyCollection<GraphScaleY>(list);
            }
        }

        public GraphScroll Scroll { get; }
        public GraphGridX GridX { get; private set; }
        public GraphGridY GridY { get; }
        public GraphMarkers Markers { get; }
        public GraphRecordingMarkers RecordingMarkers { get; set; }
        public GraphCursor Cursor { get; }
        public GraphRangeSelection RangeSelection { get; }

        public ESignalType SignalType { get; private set; }

        /// <summary>
        /// Follows the link chain to the last graph that has no link and returns its X scale. For
        /// example, if A links to B and B has no link, A.ScaleXLinked is B.ScaleX.
        /// </summary>
        public GraphScaleX ScaleXLinked
        {
            get
            {
                if (graphDataLinked != null)
                {
                    return graphDataLinked.ScaleXLinked;
                }

                return ScaleX;
            }
        }

        /// <summary>
        /// Resolved through the link chain like ScaleXLinked, so marking a linked graph dirty
        /// increments the counters of the graph at the end of the chain.
        /// </summary>
        public GraphDirty Dirty
        {
            get
            {
                if (graphDataLinked != null)
                {
                    return graphDataLinked.Dirty;
                }

                return graphDirty;
            }
        }

        public GraphToolData Tool
        {
            get => tool;
            // With the SelectRange tool the range selection is shown and the cursor hidden. Any
            // other tool does the reverse. A null tool leaves both flags as they are but still
            // increments ChangeTool.
            set
            {
                tool = value;

                if (tool != null)
                {
                    RangeSelection.Show = tool.ToolType == EGraphTool.SelectRange;
                    Cursor.Show = tool.ToolType != EGraphTool.SelectRange;
                }

                Dirty.ChangeTool++; // always redraw this graph's data
            }
        }

        public GraphData Link
        {
            get => graphDataLinked;
            // The comparison happens before the self check. Assigning this graph while no link is
            // set stores null and still updates scale visibility.
            internal set
            {
                if (graphDataLinked != value)
                {
                    graphDataLinked = ReferenceEquals(value, this) ? null : value;
                    UpdateScalesYVisibility();
                }
            }
        }

        /// <summary>
        /// Keeps the order of allSignals. MoveActiveSignalUp and MoveActiveSignalDown index into
        /// this filtered copy, not into allSignals. After a lock timeout the result is empty.
        /// </summary>
        public Collection<GraphSignal> ActiveSignals
        {
            get
            {
                Collection<GraphSignal> result;

                if (Monitor.TryEnter(signalsLock, FactorySettings.LockTimeout))
                {
                    try
                    {
                        // Only active signals with a live view signal whose type is this
                        // graph's type are listed; the result is a new copy each call.
                        result = new Collection<GraphSignal>(allSignals.Where(signal => (signal?.Active == true &&
                                                                                        signal.ViewSignal?.Disposed == false &&
                                                                                        signal.ViewSignal.Signal.SignalType == SignalType))
                                                                       .ToList());
                    }
                    finally
                    {
                        Monitor.Exit(signalsLock);
                    }
                }
                else
                {
                    Logger.Error(CultureInfo.InvariantCulture, "GraphData: ActiveSignals_get failed to obtain lock!");
                    result = new Collection<GraphSignal>();
                }

                return result;
            }
        }

        /// <summary>
        /// Lists inactive signals whose signal type equals this graph's type, in allSignals order,
        /// as a new copy on each call. After a lock timeout the result is empty.
        /// </summary>
        public Collection<GraphSignal> AvailableSignals
        {
            get
            {
                Collection<GraphSignal> result;

                if (Monitor.TryEnter(signalsLock, FactorySettings.LockTimeout))
                {
                    try
                    {
                        result = new Collection<GraphSignal>(allSignals.Where(signal => signal.Active == false &&
                                                                                        signal.ViewSignal.Signal.SignalType == SignalType)
                                                                       .ToList());
                    }
                    finally
                    {
                        Monitor.Exit(signalsLock);
                    }
                }
                else
                {
                    Logger.Error(CultureInfo.InvariantCulture, "GraphData: AvailableSignals_get failed to obtain lock!");
                    result = new Collection<GraphSignal>();
                }

                return result;
            }
        }

        /// <summary>
        /// Counts every signal of any type or state and reads the list without taking signalsLock.
        /// </summary>
        public bool HasSignals => allSignals.Count > 0;

        /// <summary>
        /// Checks only scales whose Active flag is true, walking a ScalesY copy, and stops at the
        /// first one that reports an ECG signal.
        /// </summary>
        public bool HasEcgSignal
        {
            get
            {
                bool result = false;
                foreach (GraphScaleY graphScaleY in ScalesY)
                {
                    if (graphScaleY?.Active == true)
                    {
                        if (graphScaleY.HasEcgSignal)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                return result;
            }
        }

        public bool Interruptible { get; set; }

        /// <summary>
        /// Set only by SetPrintMode, so it stays 0 until print mode is set.
        /// </summary>
        public double GraphScaleFactor { get; private set; }

        /// <summary>
        /// Set to true by SetPrintMode. Nothing in this class sets it back to false.
        /// </summary>
        public bool IsPrintMode { get; private set; }

        public bool IsZoomedToTraceSpeed { get; set; }

        public GraphSignal ActiveActiveSignal
        {
            get => activeActiveSignal;
            // Raises PropertyChanged on every assignment, even when the value is the same.
            set
            {
                activeActiveSignal = value;
                OnPropertyChanged(nameof(ActiveActiveSignal));
            }
        }

        public GraphSignal ActiveAvailableSignal
        {
            get => activeAvailableSignal;
            set
            {
                activeAvailableSignal = value;
                OnPropertyChanged(nameof(ActiveAvailableSignal));
            }
        }

        public bool DrawComplete { get; set; }

        public ViewMeasurement ViewMeasurement
        {
            get => viewMeasurement;
            // Binds the cursor and the range selection to the measurement's active measurement. A
            // null measurement, or one without an active measurement, detaches both, so their
            // redraw handlers are removed.
            set
            {
                viewMeasurement = value;
                if (viewMeasurement != null)
                {
                    SetCursor(viewMeasurement.ActiveMeasurement?.Cursor);
                    SetRangeSelection(viewMeasurement.ActiveMeasurement?.RangeSelection);
                }
                else
                {
                    SetCursor(null);
                    SetRangeSelection(null);
                }
            }
        }

        #endregion

        #region dispose pattern

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization. This object is disposed - no need to finalize
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This path only logs, because Dispose(false) touches no managed objects.
        /// </summary>
        ~GraphData()
        {
            // Do not re-create Dispose clean-up code here.
            Dispose(false);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Sets the print mode
        /// </summary>
        /// <param name="graphScaleFactor"></param>
        public void SetPrintMode(double graphScaleFactor)
        {
            // Each lock section stands alone. A timeout skips only that section's work, and the
            // colours, scroll and marker changes below still apply.
            if (Monitor.TryEnter(signalsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    foreach (GraphSignal graphSignal in allSignals)
                    {
                        graphSignal.SetPrintMode(graphScaleFactor);
                    }
                }
                finally
                {
                    Monitor.Exit(signalsLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphData: SetPrintMode failed to obtain signalsLock!");
            }

            ScaleX.Color = Colors.Black;

            if (Monitor.TryEnter(scalesYLock, FactorySettings.LockTimeout))
            {
                try
                {
                    // ScalesY takes scalesYLock again, which the reentrant Monitor allows, and the
                    // loop walks a copy.
                    foreach (GraphScaleY graphScaleY in ScalesY)
                    {
                        graphScaleY.Color = Colors.Black;
                    }
                }
                finally
                {
                    Monitor.Exit(scalesYLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphData: SetPrintMode failed to obtain scalesYLock!");
            }

            BackgroundBorder.Color = Colors.Black;
            BackgroundScale.Color = Colors.White;
            BackgroundGraph.Color = Colors.White;

            Scroll.ScrollType = EScrollType.Hide;

            ScaleX.Show = true;

            // PrintColor comes from the settings given to ApplySettings.
            Markers.Color = Markers.PrintColor;
            RecordingMarkers.Color = RecordingMarkers.PrintColor;

            IsPrintMode = true;
            GraphScaleFactor = graphScaleFactor;
        }

        public void MarkAllDirty()
        {
            // Goes through Dirty, so with a link set it is the linked graph's counter that is
            // incremented.
            Dirty.All++;
        }

        public void MarkNewSamplesDirty()
        {
            Dirty.NewSamples++;
        }

        public void DoDraw()
        {
            // Handlers run at once on the calling thread.
            Draw?.Invoke(this, EventArgs.Empty);
        }

        public void UpdateSignals()
        {
            OnPropertyChanged(nameof(ActiveSignals));
            OnPropertyChanged(nameof(AvailableSignals));
            // Raises the same three notifications as the other list-changing methods, then asks
            // for a full redraw.
            OnPropertyChanged("AvailableSignalsGrouped");

            MarkAllDirty();
        }

        public void UpdateRecordingMarkers()
        {
            // Builds a new instance from this graph. Code that still holds the old
            // RecordingMarkers object keeps that object.
            RecordingMarkers = new GraphRecordingMarkers(this);
            MarkAllDirty();
        }

        /// <summary>
        /// Throws ArgumentNullException when the signal or its ScaleY is null. The signal leaves
        /// its scale first, and the scale is dropped when it has no signals left. The scale steps
        /// run outside signalsLock, so they take effect even when that lock later times out.
        /// </summary>
        public void RemoveSignal(GraphSignal graphSignal)
        {
            if (graphSignal == null)
            {
                throw new ArgumentNullException(nameof(graphSignal));
            }

            if (graphSignal.ScaleY == null)
            {
                throw new ArgumentNullException(nameof(graphSignal.ScaleY));
            }

            graphSignal.ScaleY.RemoveSignal(graphSignal);

            GraphScaleY graphScaleY = graphSignal.ScaleY;
            if (graphScaleY.Signals.Count == 0)
            {
                RemoveScaleY(graphScaleY);
            }

            if (Monitor.TryEnter(signalsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    // After this the graph no longer reacts to the signal's Active changes. The
                    // signal is disposed only after it has left the list.
                    graphSignal.PropertyChanged -= OnGraphSignalPropertyChanged;

                    allSignals.Remove(graphSignal);

                    graphSignal.Dispose();
                }
                finally
                {
                    Monitor.Exit(signalsLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphData: CreateGraphSignal() failed to obtain lock!");
            }

            OnPropertyChanged(nameof(HasSignals));
            OnPropertyChanged(nameof(ActiveSignals));
            OnPropertyChanged(nameof(AvailableSignals));
            OnPropertyChanged("AvailableSignalsGrouped");
        }

        /// <summary>
        /// Swaps the two entries in allSignals, so both list properties and the next SortScalesY
        /// follow the new order. For example, [A, B, C] with A and C gives [C, B, A]. A null
        /// argument returns with no notifications. A signal not in the list returns through the
        /// finally block, also with no notifications.
        /// </summary>
        public void SwapSignals(GraphSignal graphSignal1, GraphSignal graphSignal2)
        {
            if (graphSignal1 == null || graphSignal2 == null)
            {
                return;
            }

            if (Monitor.TryEnter(signalsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    int indexFirst = allSignals.IndexOf(graphSignal1);
                    int indexSecond = allSignals.IndexOf(graphSignal2);

                    if (indexFirst < 0 || indexSecond < 0)
                    {
                        return;
                    }

                    allSignals[indexFirst] = graphSignal2;
                    allSignals[indexSecond] = graphSignal1;
                }
                finally
                {
                    Monitor.Exit(signalsLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphData: SwapSignals() failed to obtain lock!");
            }

            OnPropertyChanged(nameof(ActiveSignals));
            OnPropertyChanged(nameof(AvailableSignals));
            OnPropertyChanged("AvailableSignalsGrouped");
        }

        public void MoveActiveSignalUp()
        {
            if (activeActiveSignal != null)
            {
                // Each ActiveSignals access builds a new filtered copy. The swap exchanges the two
                // signals in allSignals, even when inactive signals lie between them. For example,
                // [A, x, B] with x inactive becomes [B, x, A] when B moves up. Index 0 or -1
                // changes nothing.
                int indexCurrentSignal = ActiveSignals.IndexOf(activeActiveSignal);
                if (indexCurrentSignal > 0)
                {
                    GraphSignal swapSignal = ActiveSignals[indexCurrentSignal - 1];
                    SwapSignals(activeActiveSignal, swapSignal);
                }
            }
        }

        public void MoveActiveSignalDown()
        {
            // Mirrors MoveActiveSignalUp. The neighbour is the next entry in the filtered active
            // list.
            if (activeActiveSignal != null)
            {
                int indexCurrentSignal = ActiveSignals.IndexOf(activeActiveSignal);
                // A signal not in ActiveSignals gives index -1 and is left where it is.
                if (indexCurrentSignal >= 0 && indexCurrentSignal < ActiveSignals.Count - 1)
                {
                    GraphSignal swapSignal = ActiveSignals[indexCurrentSignal + 1];
                    SwapSignals(activeActiveSignal, swapSignal);
                }
            }
        }

        public void DeactivateSignal()
        {
            // The signal is captured before its state changes, so the same signal stays selected
            // after it moves to the available list. With no selection the call does nothing and
            // the available selection becomes null.
            GraphSignal signal = ActiveActiveSignal;

            ChangeSignalActiveState(ActiveActiveSignal, false);
            ActiveAvailableSignal = signal;
        }

        public void ActivateSignal()
        {
            // Mirrors DeactivateSignal. The signal that has just been activated becomes the
            // active-list selection.
            GraphSignal signal = ActiveAvailableSignal;

            ChangeSignalActiveState(ActiveAvailableSignal, true);
            ActiveActiveSignal = signal;
        }

        public void ChangeSignalActiveState(GraphSignal graphSignal, bool active)
        {
            if (graphSignal == null)
            {
                return;
            }

            // Only ECG signals trigger a scale visibility update directly here. Every state change
            // raises the list notifications.
            graphSignal.Active = active;

            if (graphSignal.ViewSignal.IsEcgSignal)
            {
                UpdateScalesYVisibility();
            }

            OnPropertyChanged(nameof(ActiveSignals));
            OnPropertyChanged(nameof(AvailableSignals));
            OnPropertyChanged("AvailableSignalsGrouped");
        }

        /// <summary>
        /// Brings allSignals in line with viewSignals. Graph signals whose view signal is missing
        /// from the input are removed. Each new view signal gets a GraphSignal on an existing
        /// matching scale, or on a new scale built from its range. The method runs under
        /// signalsLock, and the nested RemoveSignal calls take the same lock again on this thread.
        /// </summary>
        public void SetModelSignals(ReadOnlyCollection<ViewSignal> viewSignals)
        {
            if (Monitor.TryEnter(signalsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    // remove old GraphSignals
                    List<GraphSignal> graphSignalsToRemove = new List<GraphSignal>(allSignals.Where(graphSignal => !viewSignals.Contains(graphSignal.ViewSignal)));
                    foreach (GraphSignal graphSignal in graphSignalsToRemove)
                    {
                        RemoveSignal(graphSignal);
                    }

                    // add new GraphSignals
                    List<ViewSignal> currentsignals = allSignals.ConvertAll(gs => gs.ViewSignal);
                    List<ViewSignal> viewSignalsNotYetPresent = viewSignals.Where(vs => !currentsignals.Contains(vs)).ToList();
                    foreach (ViewSignal viewSignal in viewSignalsNotYetPresent)
                    {
                        GraphScaleY graphScaleY = FindGraphScaleY(viewSignal);

                        if (graphScaleY == null)
                        {
                            // AddScaleY also runs a visibility update, so the new scale is sorted
                            // and shown at once.
                            graphScaleY = new GraphScaleY(this, viewSignal.ViewSignalData.Range);
                            AddScaleY(graphScaleY);
                        }

                        GraphSignal graphSignal = new GraphSignal(this, viewSignal, graphScaleY);
                        graphSignal.PropertyChanged += OnGraphSignalPropertyChanged;
                        // The handler subscribed here is removed again in RemoveSignal.
                        allSignals.Add(graphSignal);
                    }

                    // redraw & update screen
                    MarkAllDirty();
                }
                finally
                {
                    Monitor.Exit(signalsLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphData: SetModelSignals() failed to obtain lock!");
            }
        }

        /// <summary>
        /// A scale already in the list is ignored. Only a newly added scale triggers the visibility
        /// update, which also marks the graph dirty.
        /// </summary>
        public void AddScaleY(GraphScaleY graphScaleY)
        {
            if (Monitor.TryEnter(scalesYLock, FactorySettings.LockTimeout))
            {
                try
                {
                    if (!scalesY.Contains(graphScaleY))
                    {
                        scalesY.Add(graphScaleY);
                        UpdateScalesYVisibility();
                    }
                }
                finally
                {
                    Monitor.Exit(scalesYLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphData: AddScaleY() failed to obtain lock!");
            }
        }

        /// <summary>
        /// A null scale is ignored. A scale that isn't in the list still causes a visibility
        /// update.
        /// </summary>
        public void RemoveScaleY(GraphScaleY graphScaleY)
        {
            if (graphScaleY == null)
            {
                return;
            }

            if (Monitor.TryEnter(scalesYLock, FactorySettings.LockTimeout))
            {
                try
                {
                    scalesY.Remove(graphScaleY);
                    UpdateScalesYVisibility();
                }
                finally
                {
                    Monitor.Exit(scalesYLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphData: RemoveScaleY() failed to obtain lock!");
            }
        }

        /// <summary>
        /// Pads the scale list with empty placeholder scales with range 0..0, or removes surplus
        /// empty scales, until active plus empty scales equals maxActiveScalesCount. A scale whose
        /// signals are all inactive counts in neither group. For example, a maximum of 4 with 1
        /// active and 1 empty scale adds 2 placeholders. A maximum of 2 with 1 active and 3 empty
        /// scales removes the first 2 empty scales.
        /// </summary>
        public void UpdateYScales(int maxActiveScalesCount)
        {
            IEnumerable<GraphScaleY> empty = null;
            int activeCount = 0;
            int emptyCount = 0;
            if (Monitor.TryEnter(scalesYLock, FactorySettings.LockTimeout))
            {
                try
                {
                    IEnumerable<GraphScaleY> scalesYWithActiveSignals = scalesY.Where(scaleY => scaleY.Signals.Any(graphSignal => graphSignal.Active));
                    // This stays a deferred query. It runs again when the removal list is built,
                    // outside the lock, against the scale list as it is at that moment.
                    empty = scalesY.Where(scaleY => scaleY.Signals.Count == 0);

                    activeCount = scalesYWithActiveSignals.Count();
                    emptyCount = empty.Count();
                }
                finally
                {
                    Monitor.Exit(scalesYLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphData: UpdateYScales() failed to obtain lock!");
            }

            // The loop starts at the current total, so it adds exactly the number of scales
            // missing.
            if (activeCount + emptyCount < maxActiveScalesCount)
            {
                for (int i = activeCount + emptyCount; i < maxActiveScalesCount; i++)
                {
                    AddScaleY(new GraphScaleY(this, new GraphRange(0, 0)));
                }
            }

            // The surplus is the number of empty scales minus the slots left after the active
            // scales. Removal runs only when padding did not.
            int remove = emptyCount - (maxActiveScalesCount - activeCount);
            if (remove > 0 && empty != null)
            {
                List<GraphScaleY> emptyScaleYList = new List<GraphScaleY>(empty);
                for (int i = 0; i < remove; i++)
                {
                    RemoveScaleY(emptyScaleYList[i]);
                }
            }
        }

        /// <summary>
        /// Sorts first, then docks every scale on the left. A scale is shown when it has an active
        /// signal or no signals at all, so a scale whose signals are all inactive is hidden.
        /// Sorting takes and releases scalesYLock on its own before this method takes it again.
        /// </summary>
        public void UpdateScalesYVisibility()
        {
            SortScalesY();

            if (Monitor.TryEnter(scalesYLock, FactorySettings.LockTimeout))
            {
                try
                {
                    foreach (GraphScaleY graphScaleY in scalesY)
                    {
                        bool hasActiveSignal = graphScaleY.Signals.Any(graphSignal => graphSignal.Active);

                        graphScaleY.DockingPosition = EScaleYDockingPosition.Left;
                        graphScaleY.Show = hasActiveSignal || graphScaleY.Signals.Count == 0;
                    }

                    // assign first y-axis for grid lines
                    if (scalesY.Count > 0)
                    {
                        // After sorting, the first scale is the one that carries the Y grid lines.
                        GridY.Scale = ScalesY[0];
                        GridY.Scale.CalcTicks(1);
                    }
                    else
                    {
                        GridY.Scale = null;
                    }

                    MarkAllDirty();
                }
                finally
                {
                    Monitor.Exit(scalesYLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphData: UpdateScalesYVisibility() failed to obtain lock!");
            }
        }

        public void SetPixelRange(Rect drawArea)
        {
            if (Monitor.TryEnter(scalesYLock, FactorySettings.LockTimeout))
            {
                try
                {
                    // Maps the draw rectangle to pixel ranges. For example, Rect(10, 20, 300, 200)
                    // gives X 10..310 and each Y scale 20..220. A scale added later gets a range
                    // only on the next call.
                    ScaleX.SetPixelRange(new GraphRange(drawArea.Left, drawArea.Right));

                    foreach (GraphScaleY graphScaleY in scalesY)
                    {
                        graphScaleY.SetPixelRange(new GraphRange(drawArea.Top, drawArea.Bottom));
                    }
                }
                finally
                {
                    Monitor.Exit(scalesYLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphData: SetPixelRange() failed to obtain lock!");
            }
        }

        #endregion

        #region internal methods

        internal void ApplySettings(GraphSettings graphSettings, bool isLive)
        {
            // SignalType from the settings also changes which signals the list properties include.
            SignalType = graphSettings.SignalType;

            // Live waveforms roll, other live signals scroll, and recorded data is fitted
            // whatever the signal type.
            EGraphPlotStrategy graphPlotStrategy = isLive ? (SignalType == ESignalType.Waveform ? EGraphPlotStrategy.Roll
                                                                                           : EGraphPlotStrategy.Scroll)
                                                          : EGraphPlotStrategy.Fit;

            // The strategy is passed to the X scale before any signal is touched.
            ScaleX.UpdatePlotStrategy(graphPlotStrategy);

            if (Monitor.TryEnter(signalsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    // deactivate all signals and make them invisible
                    foreach (GraphSignal graphSignal in allSignals)
                    {
                        // Signals not named in the settings stay inactive.
                        graphSignal.Active = false;
                    }

                    // Each signal found is moved to the next front slot in settings order. For
                    // example, [A, B, C] with settings [C, A] becomes [C, A, B], with C and A
                    // active and B inactive.
                    int signalIndex = 0; // signals are sorted by index
                    foreach (ViewSignalData signalSetting in graphSettings.SignalList)
                    {
                        // A setting with no matching SignalIdentifier is skipped. When several
                        // signals match, only the first is used.
                        var signalsFound = allSignals.Where(signalLookup => signalSetting.SignalId == signalLookup.ViewSignal.Signal.SignalIdentifier);

                        if (signalsFound.Any())
                        {
                            GraphSignal graphSignal = signalsFound.First();

                            // re-sort signals
                            allSignals.Remove(graphSignal);
                            allSignals.Insert(signalIndex++, graphSignal);

                            // With a null ScaleY the comparison gives null, not false, so the
                            // scale is not reassigned.
                            if (graphSignal.ScaleY?.UnitRange.Equals(graphSignal.ViewSignal.ViewSignalData.Range) == false)
                            {
                                GraphScaleY graphScaleY = FindGraphScaleY(graphSignal.ViewSignal);
                                if (graphScaleY != null)
                                {
                                    graphSignal.ScaleY = graphScaleY;
                                }
                                else
                                {
                                    GraphScaleY newScaleY = new GraphScaleY(this, graphSignal.ViewSignal.ViewSignalData.Range);
                                    graphSignal.ScaleY = newScaleY;
                                    // Added straight to the list. The UpdateScalesYVisibility call
                                    // after the loop sorts the new scale and sets its visibility.
                                    scalesY.Add(newScaleY);
                                }
                            }

                            graphSignal.Active = true;
                        }
                    }

                    UpdateScalesYVisibility();
                }
                finally
                {
                    Monitor.Exit(signalsLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphData: ParseSettingsNode() failed to obtain lock!");
            }

            OnPropertyChanged(nameof(ActiveSignals));
            OnPropertyChanged(nameof(AvailableSignals));
            OnPropertyChanged("AvailableSignalsGrouped");

            // Marker colours and print colours from the settings. SetPrintMode later uses
            // PrintColor.
            Markers.Show = graphSettings.Markers.Show;
            Markers.Color = graphSettings.Markers.Color;
            Markers.PrintColor = graphSettings.Markers.PrintColor;

            RecordingMarkers.Show = graphSettings.RecordingMarkers.Show;
            RecordingMarkers.Color = graphSettings.RecordingMarkers.Color;
            RecordingMarkers.PrintColor = graphSettings.RecordingMarkers.PrintColor;

            ScaleX.Show = graphSettings.ShowScaleX;
        }
        #endregion

        #region protected methods

        /// <summary>
        ///     Dispose pattern to release objects held by GraphData.
        ///     Normally this is done by the MainWindow.OnClosed
        ///     event handler, which should be called at application
        ///     exit. But due to the garbage collector, this call
        ///     might not have been in time when the application
        ///     was shut down.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only the first call does the work. The flag is set on both the Dispose and the
            // finalizer path.
            if (!disposed)
            {
                if (disposing)
                {
                    // The cursor and range selection are detached, so the model objects drop this
                    // graph's handlers. Each signal then goes through RemoveSignal, which also
                    // empties and drops its scales and disposes it.
                    Markers?.Dispose();

                    // clear the GraphCursor and GraphRangeSelection and their weak event handlers
                    SetCursor(null);
                    SetRangeSelection(null);

                    // this may happen when destroying a GraphData with wich signals are being shared
                    // so remove them first
                    // allSignals as private store for graph signals
                    List<GraphSignal> sharedSignals = new List<GraphSignal>(allSignals);
                    // The loop walks a copy because RemoveSignal changes allSignals.
                    foreach (GraphSignal graphSignal in sharedSignals)
                    {
                        RemoveSignal(graphSignal);
                    }
                    sharedSignals.Clear();

                    // now dispose all of them
                    foreach (GraphSignal graphSignal in allSignals)
                    {
                        // Reaches only signals the loop above left in the list, for example after
                        // a lock timeout in RemoveSignal.
                        graphSignal.Dispose();
                    }

                    allSignals.Clear();

                    if (Draw != null)
                    {
                        // Every delegate is removed, including the empty one from initialization,
                        // which leaves Draw null.
                        foreach (Delegate d in Draw.GetInvocationList())
                        {
                            Draw -= d as EventHandler<EventArgs>;
                        }

                        Logger.Error(id + ": Draw event was not released, trying to release now...");

                        if (Draw != null)
                        {
                            Logger.Error(id + ": Draw event was not released!");
                        }
                    }
                }
                else
                {
                    // On the finalizer path other managed objects may already be gone, so this
                    // only logs.
                    Logger.Error(id + ": Dispose(false) was called, please call IDisposable.Dispose()!");
                }
            }
            disposed = true;
        }

        /// <summary>
        ///     Helper function to notification listeners that a specific property has been changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // Listeners run at once on the calling thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region private methods

        /// <summary>
        /// Moves OnCursorPropertyChanged from the old model cursor to the new one, so only the
        /// current cursor causes redraws. A null cursor just detaches the handler.
        /// </summary>
        private void SetCursor(Model.Cursor cursor)
        {
            if (Cursor.Cursor != null)
            {
                Cursor.Cursor.PropertyChanged -= OnCursorPropertyChanged;
            }

            Cursor.Cursor = cursor;

            if (Cursor.Cursor != null)
            {
                Cursor.Cursor.PropertyChanged += OnCursorPropertyChanged;
            }
        }

        /// <summary>
        /// Works like SetCursor, for the model range behind the range selection.
        /// </summary>
        private void SetRangeSelection(Model.Range range)
        {
            if (RangeSelection.Range != null)
            {
                RangeSelection.Range.PropertyChanged -= OnRangePropertyChanged;
            }

            RangeSelection.Range = range;

            if (RangeSelection.Range != null)
            {
                RangeSelection.Range.PropertyChanged += OnRangePropertyChanged;
            }
        }

        /// <summary>
        /// ECG signals match a scale whose EcgScaling lies within 0.0001 of their own. For example,
        /// 1.0 and 1.00005 match. Other signals need a UnitRange equal to their range. Returns null
        /// when nothing matches or the lock times out, and callers then create a new scale.
        /// </summary>
        private GraphScaleY FindGraphScaleY(ViewSignal viewSignal)
        {
            GraphScaleY result = null;

            if (Monitor.TryEnter(scalesYLock, FactorySettings.LockTimeout))
            {
                try
                {
                    if (viewSignal.IsEcgSignal)
                    {
                        // An ECG scaling below 0.0001 makes this method set the signal's range Min
                        // and Max to 0.5 before the search.
                        if (viewSignal.ViewSignalData.Range.EcgScaling < 0.0001)
                        {
                            viewSignal.ViewSignalData.Range.Min =
                                viewSignal.ViewSignalData.Range.Max = 0.5;
                        }

                        result = scalesY.FirstOrDefault(scaleY => Math.Abs(scaleY.EcgScaling -
                                                                           viewSignal.ViewSignalData.Range.EcgScaling) < 0.0001);
                    }
                    else
                    {
                        result = scalesY.FirstOrDefault(scaleY => scaleY.UnitRange.Equals(viewSignal.ViewSignalData.Range));
                    }
                }
                finally
                {
                    Monitor.Exit(scalesYLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphData: CreateGraphSignal() failed to obtain lock!");
            }

            return result;
        }

        /// <summary>
        /// Pass 1 moves each active signal's scale to the next front slot in signal order. A scale
        /// already placed is skipped, so a shared scale keeps its first slot. For example, scales
        /// [S1, S2, S3] with active signals on S3, S1 and S3 again give [S3, S1, S2]. ActiveSignals
        /// takes signalsLock while scalesYLock is held.
        /// </summary>
        private void SortScalesY()
        {
            if (Monitor.TryEnter(scalesYLock, FactorySettings.LockTimeout))
            {
                try
                {
                    // we sort the scales y in following order:
                    //
                    // 1. scales with active signals, in the order of signals list
                    int index = 0;
                    foreach (GraphSignal graphSignal in ActiveSignals)
                    {
                        for (int i = 0; i < scalesY.Count; i++)
                        {
                            GraphScaleY scaleY = scalesY[i];

                            if (ReferenceEquals(scaleY, graphSignal.ScaleY))
                            {
                                // i < index means this scale was already placed for an earlier
                                // signal.
                                if (i >= index)
                                {
                                    if (i > index)
                                    {
                                        scalesY.RemoveAt(i);
                                        scalesY.Insert(index, scaleY);
                                    }
                                    index++;
                                }
                            }
                        }
                    }

                    // 2. scales with ECG scaling on it, regardless active or not (extended DAT machine feature, hidden yet).
                    foreach (GraphScaleY scaleY in new List<GraphScaleY>(scalesY.Where(scaleY => scaleY.HasActiveEcgSignal)))
                    {
                        scalesY.Remove(scaleY);
                        scalesY.Insert(0, scaleY);
                    }

                    // 3. scales with no signal, in the current order
                    foreach (GraphScaleY scaleY in new List<GraphScaleY>(scalesY.Where(scaleY => scaleY.Signals.Count == 0)))
                    {
                        scalesY.Remove(scaleY);
                        scalesY.Insert(index, scaleY);
                        index++;
                    }
                }
                finally
                {
                    Monitor.Exit(scalesYLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphData: SortScalesY() failed to obtain lock!");
            }
        }

        #endregion

        #region event handling

        /// <summary>
        /// Only Active changes matter, because visibility depends on which signals are active.
        /// </summary>
        private void OnGraphSignalPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // when active state changes -> update y-scale visibility
            if (e.PropertyName == nameof(GraphSignal.Active))
            {
                UpdateScalesYVisibility();
            }
        }

        /// <summary>
        /// Any property change on the model cursor causes a full redraw through Dirty.All.
        /// </summary>
        private void OnCursorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // redraw
            MarkAllDirty();
        }

        /// <summary>
        /// Works like the cursor handler, for the range selection's model range.
        /// </summary>
        private void OnRangePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // redraw
            MarkAllDirty();
        }

        #endregion
    }
}
