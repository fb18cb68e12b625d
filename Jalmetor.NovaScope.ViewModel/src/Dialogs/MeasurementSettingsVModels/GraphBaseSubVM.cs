/*
 * Lets the user edit the ordered list of graphs for one signal type (waveform or trend) and choose
 * which signals each graph shows. GetAllGraphInformation loads the graphs from the matching
 * settings, links their signals to the shared ViewSignalData instances and builds, for each graph,
 * a list of the signals that can still be added. AvailableSignalLists and SelectedGraphIndex stay
 * aligned by position with GraphOptions.Items. Before the selection leaves a graph, that graph's
 * edited lists are written back to it, and UpdateVisibleAndAvailableSignals rebuilds the lists for
 * the new selection. Add, delete and move detach GraphOptions_SelectedItemChanged while they
 * change the items, so that write-back never runs against a stale index.
 */
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Jalmetor.NovaScope.ViewModel.Navigation;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.HardwareInterface;

namespace Jalmetor.NovaScope.ViewModel.Dialogs.MeasurementSettingsVModels
{
	/// <summary>
	/// The constructor leaves GraphOptions empty, so no graphs exist until a derived class calls
	/// GetAllGraphInformation.
	/// </summary>
	public abstract class GraphBaseSubVM : MeasurementSettingsBaseSubVM
	{
		#region private fields

		/// <summary>
		/// Holds the shared graph counters: the per-type counts are set on load and changed by add
		/// and delete, and CanAddGraph reads its limit from here.
		/// </summary>
		private readonly LiveViewSettings liveViewSettings;

		/// <summary>
		/// Set by the last GetAllGraphInformation call; add and delete use it to pick which counter
		/// to change and which signals a new graph may offer.
		/// </summary>
		private ESignalType signalType;
		#endregion private fields

		#region protected properties

		/// <summary>
		/// Position in GraphOptions.Items of the graph whose edits are currently shown; -1 means
		/// none, and the selection handler then skips the write-back.
		/// </summary>
		protected int SelectedGraphIndex { get; set; } = -1;

		/// <summary>
		/// Holds the available Signals per graph, so they can be re-used.
		/// </summary>
		protected List<List<ViewSignalData>> AvailableSignalLists { get; set; } = new List<List<ViewSignalData>>();

		#endregion

		#region constructors
		/// <summary>
		/// The command predicates are lambdas, so each check reads the current GraphOptions and
		/// counts rather than values captured here.
		/// </summary>
		protected GraphBaseSubVM(string name, IViewManager viewManager, ViewSignalDataSettings viewSignalDataSettings, WaveformGraphSettings waveformGraphSettings, TrendGraphSettings trendGraphSettings, LiveViewSettings liveViewSettings)
			: base(name, viewManager, viewSignalDataSettings)
		{
			WaveformGraphSettings = waveformGraphSettings;
			TrendGraphSettings = trendGraphSettings;
			this.liveViewSettings = liveViewSettings;

			GraphOptions = new OptionEnumList<GraphSettings>("GraphOptions", new List<GraphSettings>());
			AddGraph = new RelayCommand(new Predicate<object>(o => CanAddGraph), new Action<object>((o) => DoAddGraph()));
			DeleteGraph = new RelayCommand(new Predicate<object>(o => CanDeleteGraph), new Action<object>((o) => DoDeleteGraph()));
			MoveUpGraph = new RelayCommand(new Predicate<object>(o => CanMoveUpGraph), new Action<object>((o) => DoMoveUpGraph()));
			MoveDownGraph = new RelayCommand(new Predicate<object>(o => CanMoveDownGraph), new Action<object>((o) => DoMoveDownGraph()));
		}
		#endregion

		#region commands
		public ICommand MoveUpGraph { get; private set; }
		public ICommand MoveDownGraph { get; private set; }
		public ICommand AddGraph { get; private set; }
		public ICommand DeleteGraph { get; private set; }
		#endregion commands

		public OptionEnumList<GraphSettings> GraphOptions { get; private set; }
		/// <summary>
		/// The limit comes from liveViewSettings, not from the number of items in GraphOptions.
		/// </summary>
		public bool CanAddGraph => liveViewSettings.NumberOfGraphs < liveViewSettings.MaxNumberOfGraphs;
		public bool CanDeleteGraph => this.GraphOptions.Items.Count > 0;
		/// <summary>
		/// Uses the same test as CanDeleteGraph; DoAddGraph and DoDeleteGraph raise change
		/// notifications for it.
		/// </summary>
		public bool HasTrendGraphs => this.GraphOptions.Items.Count > 0;

		protected WaveformGraphSettings WaveformGraphSettings { get; set; }


		/// <summary>
		/// Indicates whether the graph can be moved up
		/// </summary>
		private bool CanMoveUpGraph
		{
			get
			{
				if (GraphOptions.SelectedItem == null)
					return false;

				// The first graph (index 0) cannot move up, and an item missing from Items gives
				// -1, which also returns false.
				return GraphOptions.Items.IndexOf(GraphOptions.SelectedItem) >= 1;
			}
		}

		/// <summary>
		/// Indicates whether the graph can be moved down
		/// </summary>
		private bool CanMoveDownGraph
		{
			get
			{
				if (GraphOptions.SelectedItem == null)
					return false;

				var index = GraphOptions.Items.IndexOf(GraphOptions.SelectedItem);
				// With three graphs, only indices 0 and 1 qualify; the last graph (index 2) cannot
				// move down, and -1 is rejected.
				return index >= 0 && index < GraphOptions.Items.Count - 1;
			}
		}

		protected TrendGraphSettings TrendGraphSettings { get; set; }


		#region methods

		/// <summary>
		/// Replaces GraphOptions, AvailableSignalsOptionList, VisibleSignals and AvailableSignals
		/// with new objects, so event handlers must be attached after this call returns.
		/// </summary>
		protected void GetAllGraphInformation(ESignalType signalType)
		{
			this.signalType = signalType;

			SettingsBaseList<GraphSettings> GraphList;

            if (signalType == ESignalType.Waveform)
			{
                GraphList = WaveformGraphSettings.WaveformGraphs;
                // Setting the count from the loaded list keeps the counter in step with
                // GraphOptions; DoAddGraph and DoDeleteGraph then adjust it.
                liveViewSettings.NumberOfWaveformGraphs = GraphList.Count;
			}
			else
			{
                GraphList = TrendGraphSettings.TrendGraphs;
                liveViewSettings.NumberOfTrendGraphs = GraphList.Count;
			}

            foreach (GraphSettings gs in GraphList)
			{
				// get signal details
				var availableSignalDatas = new List<ViewSignalData>();
				foreach (var signalData in gs.SignalList)
				{
					// Each stored signal is swapped for the ViewSignalData with the same SignalId.
					// An unknown ID is logged in hex (for example 255 as "0xFF") and dropped.
					var sd = ViewSignalDataSettings.ViewSignalDatas.FirstOrDefault(vsd => vsd.SignalId == signalData.SignalId);
					if (sd != null)
						availableSignalDatas.Add(sd);
					else
						Logger.Error("SignalData " + signalData.ShortDisplayName + " with ID: " + signalData.SignalId.ToString("X").Insert(0, "0x") + " not found.");
				}

				// The graph's list is refilled in place, so the graph keeps the same
				// SettingsBaseList object.
				gs.SignalList.Clear();
				foreach (var sd in availableSignalDatas)
				{
					gs.SignalList.Add(sd);
				}
			}

			// Get available signals for all graphs
			var availableSignalLists = new List<List<ViewSignalData>>();

			for (var i = 0; i < GraphList.Count; i++)
			{
				availableSignalLists.Add(new List<ViewSignalData>());
				// Candidates are signals of this type that are visible and pass the license and
				// hardware check, ordered by GroupId and then SignalId.
				availableSignalLists[i].AddRange(ViewSignalDataSettings.ViewSignalDatas
					.Where(vsd => vsd.SignalType == signalType && vsd.SignalVisibility != ESignalVisibility.None && SignalChecker.CheckLicenseAndHardware(vsd.SignalId))
					.OrderBy(vsd => vsd.GroupId)
					.ThenBy(vsd => vsd.SignalId));

				foreach (var sd in GraphList[i].SignalList)
				{
					// Removing the graph's own signals leaves only those that can still be added.
					// The match works because the graph now holds the very instances taken from
					// ViewSignalDatas.
					availableSignalLists[i].Remove(sd);
				}
			}

			AvailableSignalLists = availableSignalLists;

			GraphOptions = new OptionEnumList<GraphSettings>("GraphOptions", GraphList);

			// Graph 0 is selected when any graphs exist; otherwise the index stays -1 and both
			// signal lists start empty.
			SelectedGraphIndex = -1;

			if (GraphList.Count > 0)
			{
				SelectedGraphIndex = 0;
				this.AvailableSignalsOptionList = new OptionEnumList<ViewSignalData>("AvailableSignals", AvailableSignalLists[SelectedGraphIndex]);
				// Visible signals are filtered again by the license and hardware check. A stored
				// signal that fails it is hidden now and is dropped from the graph once the
				// visible list is written back.
				VisibleSignals = new OptionEnumList<ViewSignalData>("VisibleSignals", GraphOptions.Items[SelectedGraphIndex].SignalList.Where(vsd =>
									SignalChecker.CheckLicenseAndHardware(vsd.SignalId)));
			}
			else
			{
				this.AvailableSignalsOptionList = new OptionEnumList<ViewSignalData>("AvailableSignals", new List<ViewSignalData>());
				VisibleSignals = new OptionEnumList<ViewSignalData>("VisibleSignals", new List<ViewSignalData>());
			}

			// The view groups by GroupDisplayName and sorts by GroupId and then SignalId, so the
			// underlying collection needs no sorting of its own.
			var view = new ListCollectionView(this.AvailableSignalsOptionList.Items);
			AvailableSignals = view;
			this.AvailableSignals.GroupDescriptions.Add(new PropertyGroupDescription("GroupDisplayName"));
			this.AvailableSignals.SortDescriptions.Add(new SortDescription("GroupId", ListSortDirection.Ascending));
			this.AvailableSignals.SortDescriptions.Add(new SortDescription("SignalId", ListSortDirection.Ascending));
		}

		#region eventHandlers
		/// <summary>
		/// Occurs when a graph is selected
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void GraphOptions_SelectedItemChanged(object sender, EventArgs e)
		{
			if (GraphOptions.SelectedItem == null)
			{
				Logger.Error($"GraphBaseSubMachine.GraphOptions_SelectedItemChanged: this.GraphOptions.SelectedItem was null");
				return;
			}

			// The index is the newly selected graph; SelectedGraphIndex still points at the
			// previous one, which the write-back below needs.
			var index = GraphOptions.Items.IndexOf(GraphOptions.SelectedItem);

			// Save available signals for current graph
			if (SelectedGraphIndex > -1)
			{
				// With a single graph at index 0, its available list is not saved back, so it
				// keeps the list built at load time.
				if (AvailableSignalLists.Count != 1 || SelectedGraphIndex != 0) // consider graph 1 static - always exists, only settings are changed, equal for both graph views
					AvailableSignalLists[SelectedGraphIndex] = AvailableSignalsOptionList.Items.ToList();

				// set current options.....
				GraphOptions.SelectedItemChanged -= this.GraphOptions_SelectedItemChanged;
				// VisibleSignals.Items becomes the previous graph's stored signal list. The
				// handler is detached around this write so it is not re-entered while the graph
				// changes.
				GraphOptions.Items[SelectedGraphIndex].SignalList = new SettingsBaseList<ViewSignalData>("VisibleSignals", ESettingsType.Profile, VisibleSignals.Items);
				GraphOptions.SelectedItemChanged += this.GraphOptions_SelectedItemChanged;
			}

			// Loads the new graph's lists; SelectedGraphIndex must then point at the new graph so
			// the next switch writes back to the right place.
			UpdateVisibleAndAvailableSignals(index);
			SelectedGraphIndex = index;

			// Tells bindings that the move commands may have changed state after the selection
			// moved.
			OnPropertyChanged(nameof(MoveUpGraph));
			OnPropertyChanged(nameof(MoveDownGraph));
		}

		/// <summary>
		/// Moves the selected graph up
		/// </summary>
		private void DoMoveUpGraph()
		{
			if (GraphOptions.SelectedItem == null)
			{
				Logger.Error("GraphBaseSubMachine.DoMoveUpGraph: this.GraphOptions.SelectedItem was null");
				return;
			}

			var selectedItem = GraphOptions.SelectedItem;
			var index = GraphOptions.Items.IndexOf(selectedItem);
			List<ViewSignalData> availableList = AvailableSignalLists[index];

			if (index >= 1)
			{
				// The handler is detached during the reorder and reselect; otherwise it would
				// write the current edits into the graph at the stale SelectedGraphIndex.
				GraphOptions.SelectedItemChanged -= GraphOptions_SelectedItemChanged;
				// The current edits are saved into the moving graph first, just as the selection
				// handler would do on a switch.
				AvailableSignalLists[index] = AvailableSignalsOptionList.Items.ToList();
				availableList = AvailableSignalLists[index];
				GraphOptions.Items[index].SignalList = new SettingsBaseList<ViewSignalData>("VisibleSignals", ESettingsType.Profile, VisibleSignals.Items);
				GraphOptions.Items.RemoveAt(index);
				// For example, [A, B, C] with B selected becomes [B, A, C], and Items is then
				// replaced with a new collection holding that order.
				GraphOptions.Items.Insert(index - 1, selectedItem);
				GraphOptions.Items = new System.Collections.ObjectModel.ObservableCollection<Settings.Helpers.GraphSettings>(GraphOptions.Items);
				GraphOptions.SelectedItem = selectedItem;
				GraphOptions.SelectedItemChanged += GraphOptions_SelectedItemChanged;

				// The available list moves with its graph to keep both lists aligned; in the
				// example it goes from index 1 to 0, and SelectedGraphIndex becomes 0.
				AvailableSignalLists.RemoveAt(index);
				AvailableSignalLists.Insert(index - 1, availableList);
				SelectedGraphIndex = index - 1;

				UpdateVisibleAndAvailableSignals(SelectedGraphIndex);

				OnPropertyChanged(nameof(MoveUpGraph));
				OnPropertyChanged(nameof(MoveDownGraph));
			}
		}

		/// <summary>
		/// Moves the selected graph down
		/// </summary>
		private void DoMoveDownGraph()
		{
			if (this.GraphOptions.SelectedItem == null)
			{
				Logger.Error("GraphBaseSubMachine.DoMoveDownGraph: this.GraphOptions.SelectedItem was null");
				return;
			}

			var selectedItem = this.GraphOptions.SelectedItem;
			var index = GraphOptions.Items.IndexOf(selectedItem);
			List<ViewSignalData> availableList = AvailableSignalLists[index];

			if (index >= 0 && index < this.GraphOptions.Items.Count - 1)
			{
				GraphOptions.SelectedItemChanged -= GraphOptions_SelectedItemChanged;
				AvailableSignalLists[index] = AvailableSignalsOptionList.Items.ToList();
				availableList = AvailableSignalLists[index];
				GraphOptions.Items[index].SignalList = new SettingsBaseList<ViewSignalData>("VisibleSignals", ESettingsType.Profile, VisibleSignals.Items);
				GraphOptions.Items.RemoveAt(index);
				// This mirrors the move up: [A, B, C] with B selected becomes [A, C, B], and the
				// available list and SelectedGraphIndex move to 2.
				GraphOptions.Items.Insert(index + 1, selectedItem);
				GraphOptions.Items = new System.Collections.ObjectModel.ObservableCollection<Settings.Helpers.GraphSettings>(GraphOptions.Items);
				GraphOptions.SelectedItem = selectedItem;
				GraphOptions.SelectedItemChanged += GraphOptions_SelectedItemChanged;

				AvailableSignalLists.RemoveAt(index);
				AvailableSignalLists.Insert(index + 1, availableList);
				SelectedGraphIndex = index + 1;

				UpdateVisibleAndAvailableSignals(SelectedGraphIndex);

				OnPropertyChanged(nameof(MoveUpGraph));
				OnPropertyChanged(nameof(MoveDownGraph));
			}
		}

		/// <summary>
		/// Adds a graph
		/// </summary>
		private void DoAddGraph()
		{
			// This list is appended first so its position matches the graph added below. It holds
			// every eligible signal in source order; the AvailableSignals view supplies grouping
			// and sorting.
			AvailableSignalLists.Add(ViewSignalDataSettings.ViewSignalDatas
				.Where(vsd => vsd.SignalVisibility != ESignalVisibility.None && vsd.SignalType == signalType
				&& SignalChecker.CheckLicenseAndHardware(vsd.SignalId)).ToList());

			GraphOptions.SelectedItemChanged -= this.GraphOptions_SelectedItemChanged;

			GraphSettings gs = new GraphSettings(signalType);
			GraphOptions.Items.Add(gs);

			GraphOptions.SelectedItemChanged += this.GraphOptions_SelectedItemChanged;

			if (signalType == ESignalType.Waveform)
			    liveViewSettings.NumberOfWaveformGraphs++;
			else if (signalType == ESignalType.Trend)
			    liveViewSettings.NumberOfTrendGraphs++;

			// The handler is attached again by now, so this selection runs
			// GraphOptions_SelectedItemChanged. That saves the previous graph's edits and loads
			// the new graph at the last index.
			GraphOptions.SelectedItem = gs;

			OnSignalOrGraphSelectionChanged();
			OnPropertyChanged(nameof(CanAddGraph));
			OnPropertyChanged(nameof(HasTrendGraphs));
		}

		/// <summary>
		/// Deletes a graph
		/// </summary>
		private void DoDeleteGraph()
		{
			if (this.GraphOptions.SelectedItem == null)
			{
				Logger.Error("GraphBaseSubMachine.DoDeleteGraph: this.GraphOptions.SelectedItem was null");
				return;
			}

			var index = GraphOptions.Items.IndexOf(this.GraphOptions.SelectedItem);

			// The handler stays detached for the whole deletion. Otherwise it would write the
			// current edits at the old SelectedGraphIndex, which after the removal belongs to
			// another graph or lies past the end.
			this.GraphOptions.SelectedItemChanged -= this.GraphOptions_SelectedItemChanged;
			this.GraphOptions.Items.RemoveAt(index);
			// The graph and its available list are removed at the same index to keep the lists
			// aligned.
			AvailableSignalLists.RemoveAt(index);

			if (signalType == ESignalType.Waveform)
			    liveViewSettings.NumberOfWaveformGraphs--;
			else if (signalType == ESignalType.Trend)
			    liveViewSettings.NumberOfTrendGraphs--;

			if (this.GraphOptions.Items.Count > 0)
			{
				// The first remaining graph is selected, and its lists are loaded directly because
				// the handler is detached.
				this.GraphOptions.SelectedItem = this.GraphOptions.Items[0];
				SelectedGraphIndex = 0;
				UpdateVisibleAndAvailableSignals(SelectedGraphIndex);
				OnSignalOrGraphSelectionChanged();
			}
			else
			{
				// Index -1 gives an empty available list when no graphs remain.
				UpdateVisibleAndAvailableSignals(-1);
			}
			this.GraphOptions.SelectedItemChanged += this.GraphOptions_SelectedItemChanged;

			OnPropertyChanged(nameof(CanAddGraph));
			OnPropertyChanged(nameof(HasTrendGraphs));
		}

		#region update signal options when switch between unavailable signals
		/// <summary>
		/// Available signals come from a copy of AvailableSignalLists[index], so edits stay out of
		/// the saved list until a write-back stores them; visible signals come from the selected
		/// graph's SignalList.
		/// </summary>
		private void UpdateVisibleAndAvailableSignals(int index)
		{
			// Handlers are detached while the lists are replaced and then reattached to the new
			// objects.
			this.AvailableSignalsOptionList.SelectedItemChanged -= this.AvailableSignalsOptionList_SelectedItemChanged;
			if (index > -1)
			{
				this.AvailableSignalsOptionList.Items = new System.Collections.ObjectModel.ObservableCollection<ViewSignalData>(from sd in AvailableSignalLists[index] select sd);
			}
			else
			{
				this.AvailableSignalsOptionList.Items = new System.Collections.ObjectModel.ObservableCollection<ViewSignalData>();
			}
			this.AvailableSignalsOptionList.SelectedItemChanged += this.AvailableSignalsOptionList_SelectedItemChanged;

			var view = new ListCollectionView(this.AvailableSignalsOptionList.Items);
			view.GroupDescriptions.Add(new PropertyGroupDescription("GroupDisplayName"));
			this.AvailableSignals = view;
			// This is raised before the sort descriptions are added; the same view object stays
			// bound, so the later sorting still applies to it.
			OnPropertyChanged(nameof(AvailableSignals)); // force GUI update
			this.AvailableSignals.SortDescriptions.Add(new SortDescription("GroupId", ListSortDirection.Ascending));
			this.AvailableSignals.SortDescriptions.Add(new SortDescription("SignalId", ListSortDirection.Ascending));

			// update visibleSignals
			this.VisibleSignals.SelectedItemChanged -= this.VisibleSignals_SelectedItemChanged;
			// With no selected graph, the existing visible list is cleared in place; otherwise a
			// new list is built from the graph's SignalList.
			if (this.GraphOptions.SelectedItem == null)
				this.VisibleSignals.Items.Clear();
			else
				this.VisibleSignals = new OptionEnumList<ViewSignalData>("VisibleSignals", GraphOptions.SelectedItem.SignalList);
			this.VisibleSignals.SelectedItemChanged += this.VisibleSignals_SelectedItemChanged;

			OnPropertyChanged(nameof(VisibleSignals));
			// The signal move, show and hide commands are notified because the lists they act on
			// have changed.
			OnPropertyChanged(nameof(MoveDownSignal));
			OnPropertyChanged(nameof(MoveUpSignal));
			OnPropertyChanged(nameof(ShowSignal));
			OnPropertyChanged(nameof(HideSignal));
		}
		#endregion
		#endregion eventHandlers
		#endregion methods
	}
}
