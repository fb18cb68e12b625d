/*
 * Trend-graph variant of the graph editor. UpdateSettings loads the trend graphs and attaches the
 * selection handlers, and Accept or Cancel detaches them to end the edit. Accept saves the graph
 * under edit and stores the whole graph list, with its order, additions and deletions, as the new
 * TrendGraphs; Cancel does not reassign TrendGraphs.
 */
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.ViewModel.Dialogs.MeasurementSettingsVModels
{
	public sealed class GraphTrendSubVM : GraphBaseSubVM
	{
		#region constructors
		public GraphTrendSubVM(IViewManager viewManager, ViewSignalDataSettings viewSignalDataSettings, WaveformGraphSettings waveformGraphSettings, TrendGraphSettings trendGraphSettings, LiveViewSettings liveViewSettings)
			: base(DialogNames.GraphTrend, viewManager, viewSignalDataSettings, waveformGraphSettings, trendGraphSettings, liveViewSettings)
		{
		}
		#endregion constructors

		#region methods


		/// <summary>
		/// Handlers are attached only after GetAllGraphInformation, because that call replaces the
		/// objects they attach to.
		/// </summary>
		public void UpdateSettings(TrendGraphSettings trendGraphSettings, ViewSignalDataSettings viewSignalDataSettings)
		{
			TrendGraphSettings = trendGraphSettings;
			ViewSignalDataSettings = viewSignalDataSettings;
			GetAllGraphInformation(ESignalType.Trend);
			GraphOptions.SelectedItemChanged += this.GraphOptions_SelectedItemChanged;
			AvailableSignalsOptionList.SelectedItemChanged += this.AvailableSignalsOptionList_SelectedItemChanged;
			VisibleSignals.SelectedItemChanged += this.VisibleSignals_SelectedItemChanged;
		}

		#region action methods
		/// <summary>
		/// Accepts the graph configuration
		/// </summary>
		public void Accept()
		{
			this.GraphOptions.SelectedItemChanged -= this.GraphOptions_SelectedItemChanged;
			this.AvailableSignalsOptionList.SelectedItemChanged -= this.AvailableSignalsOptionList_SelectedItemChanged;
			this.VisibleSignals.SelectedItemChanged -= this.VisibleSignals_SelectedItemChanged;

			// Only the graph under edit needs saving here; the others were written back when the
			// selection left them.
			if (GraphOptions.Items.Count > 0 && GraphOptions.Items[SelectedGraphIndex] != null)
			{

				GraphOptions.Items[SelectedGraphIndex].SignalList = new SettingsBaseList<ViewSignalData>("VisibleSignals", ESettingsType.Profile, VisibleSignals.Items);
			}

			// A new list wraps GraphOptions.Items, so the settings keep the order after moves and
			// any added or deleted graphs.
			TrendGraphSettings.TrendGraphs = new SettingsBaseList<GraphSettings>("TrendGraphs", ESettingsType.Profile, GraphOptions.Items);
		}

		/// <summary>
		/// Cancels the changes made in the settings
		/// </summary>
		public void Cancel()
		{
			// Only detaches the handlers attached by UpdateSettings;
			// TrendGraphSettings.TrendGraphs is not reassigned.
			GraphOptions.SelectedItemChanged -= this.GraphOptions_SelectedItemChanged;
			AvailableSignalsOptionList.SelectedItemChanged -= this.AvailableSignalsOptionList_SelectedItemChanged;
			VisibleSignals.SelectedItemChanged -= this.VisibleSignals_SelectedItemChanged;
		}
		#endregion action methods

		#endregion methods
	}
}
