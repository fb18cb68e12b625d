using System;
using System.Collections.Generic;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using Jalmetor.NovaScope.ViewModel.Navigation;

namespace Jalmetor.NovaScope.ViewModel.Dialogs.MeasurementSettingsVModels
{
    /// <summary>
    /// SubViewModel class for the Waveform graphs page of our measurement settings dialog.
    /// </summary>
    public sealed class GraphWaveformSubVM : GraphBaseSubVM
    {
        private const double DefaultRollTime = 15;
        private readonly List<double?> traceSpeedOptions;
        private double? rollTime;

        public GraphWaveformSubVM(IViewManager viewManager, ViewSignalDataSettings viewSignalDataSettings, WaveformGraphSettings waveformGraphSettings, TrendGraphSettings trendGraphSettings, LiveViewSettings liveViewSettings)
            : base(DialogNames.GraphWaveform, viewManager, viewSignalDataSettings, waveformGraphSettings, trendGraphSettings, liveViewSettings)
        {
            // The usual paper speeds in mm/s; 25 mm/s is the settings' default.
            traceSpeedOptions = new List<double?> { 6.25, 12.5, 25.0, 50.0 };
            TraceSpeed = new OptionEnumList<double?>(nameof(TraceSpeed), traceSpeedOptions);
            TraceSpeed.SelectedItemChanged += TraceSpeed_SelectedItemChanged;
        }

        /// <summary>
        /// Gets all the possible trace speed values for the waveform graphs.
        /// </summary>
        public OptionEnumList<double?> TraceSpeed { get; }

        /// <summary>
        /// Gets or sets the roll time for the waveform graphs.
        /// When set, the TraceSpeed (ComboBox) will be unselected.
        /// </summary>
        public double? RollTime
        {
            // rollTime stays null while a trace speed is selected; Accept uses that null to decide
            // which of the two values to write back.
            get { return rollTime; }
            set
            {
                // Selecting a roll time clears the trace speed selection, so only one horizontal
                // range mode is active at a time.
                TraceSpeed.UnselectItem();
                rollTime = value;
                OnPropertyChanged(nameof(RollTime));
            }
        }

        /// <summary>
        /// Updates the settings of the dialog. This is called each time the dialog is opened.
        /// </summary>
        /// <param name="waveformGraphSettings">The new waveform graph settings.</param>
        /// <param name="viewSignalDataSettings">The new view signal data settings.</param>
        public void UpdateSettings(WaveformGraphSettings waveformGraphSettings, ViewSignalDataSettings viewSignalDataSettings)
        {
            WaveformGraphSettings = waveformGraphSettings;
            ViewSignalDataSettings = viewSignalDataSettings;

            // Fills GraphOptions, AvailableSignalsOptionList and VisibleSignals for waveform
            // signals; it must run before the handlers below are attached.
            GetAllGraphInformation(ESignalType.Waveform);

            // Only the value for the stored range mode is loaded; the other control keeps whatever
            // state it already had.
            if (WaveformGraphSettings.HorizontalRangeConfigType == EHorRangeConfigType.TraceSpeed)
            {
                TraceSpeed.SelectedItem = WaveformGraphSettings.TraceSpeed;
            }
            else
            {
                RollTime = WaveformGraphSettings.RollTime;
            }

            // Handlers are attached on every UpdateSettings call, so each open must be paired with
            // exactly one Accept or Cancel to avoid duplicate subscriptions.
            GraphOptions.SelectedItemChanged += GraphOptions_SelectedItemChanged;
            AvailableSignalsOptionList.SelectedItemChanged += AvailableSignalsOptionList_SelectedItemChanged;
            VisibleSignals.SelectedItemChanged += VisibleSignals_SelectedItemChanged;
        }

        /// <summary>
        /// When the user confirms, this will update the settings and unregister itself.
        /// </summary>
        public void Accept()
        {
            // Handlers are detached first so that writing the results back does not fire selection
            // logic while the dialog closes.
            GraphOptions.SelectedItemChanged -= GraphOptions_SelectedItemChanged;
            AvailableSignalsOptionList.SelectedItemChanged -= AvailableSignalsOptionList_SelectedItemChanged;
            VisibleSignals.SelectedItemChanged -= VisibleSignals_SelectedItemChanged;

            // update settings for currently selected graph.
            if ((GraphOptions.Items.Count > 0) && (GraphOptions.Items[SelectedGraphIndex] != null))
            {
                // The visible list is copied into the selected graph here because it is held only
                // in VisibleSignals until the user switches graph or accepts.
                GraphOptions.Items[SelectedGraphIndex].SignalList = new SettingsBaseList<Jalmetor.NovaScope.Settings.Helpers.ViewSignalData>(nameof(VisibleSignals), ESettingsType.Profile, VisibleSignals.Items);
            }

            // need to distinguish between the Ruler/ComboBox controls, if the UserControl or its code changes this must be fixed.
            if (rollTime == null)
            {
                WaveformGraphSettings.TraceSpeed = Convert.ToDouble(TraceSpeed.SelectedItem, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                WaveformGraphSettings.RollTime = Convert.ToDouble(RollTime, System.Globalization.CultureInfo.InvariantCulture);
            }

            // All graphs are written back as a new list, so edits made on other graphs also take
            // effect on accept.
            WaveformGraphSettings.WaveformGraphs = new SettingsBaseList<GraphSettings>(nameof(WaveformGraphSettings.WaveformGraphs), ESettingsType.Profile, GraphOptions.Items);
        }

        /// <summary>
        /// When the user cancels, this will unregister itself.
        /// </summary>
        public void Cancel()
        {
            GraphOptions.SelectedItemChanged -= GraphOptions_SelectedItemChanged;
            AvailableSignalsOptionList.SelectedItemChanged -= AvailableSignalsOptionList_SelectedItemChanged;
            VisibleSignals.SelectedItemChanged -= VisibleSignals_SelectedItemChanged;
        }

        /// <summary>
        /// A trace speed selection clears the roll time, mirroring the RollTime setter, so only one
        /// mode is left set.
        /// </summary>
        private void TraceSpeed_SelectedItemChanged(object sender, EventArgs e)
        {
            rollTime = null;
            OnPropertyChanged(nameof(RollTime));
        }
    }
}
