/*
 * Settings dialog that hands each child section its own sub-view-model instead of the whole
 * MeasurementSettingsVM. When the DataContext changes, OnDataContextChanged first clears the child
 * sections bound to the old view model. It then gives eight sections the matching sub-view-models
 * of the new one. Once the DataContext becomes null, the handler unsubscribes itself.
 */
using System.Windows;
using Jalmetor.NovaScope.ViewModel.Dialogs;

namespace Jalmetor.NovaScope.View.Dialogs
{
    public partial class MeasurementSettings
    {
        public MeasurementSettings()
        {
            InitializeComponent();
            // Without this subscription, the child sections would not receive their matching
            // sub-view-models when the DataContext is set.
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Children are cleared only when the old value was a MeasurementSettingsVM; the null
            // checks skip sections that already have no DataContext.
            if (e.OldValue is MeasurementSettingsVM)
            {
                if (NumericalValues.DataContext != null)
                {
                    NumericalValues.DataContext = null;
                }

                if (SignalSettings.DataContext != null)
                {
                    SignalSettings.DataContext = null;
                }

                if (WaveformGraphs.DataContext != null)
                {
                    WaveformGraphs.DataContext = null;
                }

                if (TrendGraphs.DataContext != null)
                {
                    TrendGraphs.DataContext = null;
                }

                if (MarkerDefinitions.DataContext != null)
                {
                    MarkerDefinitions.DataContext = null;
                }

                if (AvDelaySettings.DataContext != null)
                {
                    AvDelaySettings.DataContext = null;
                }

                if (CrtSettings.DataContext != null)
                {
                    CrtSettings.DataContext = null;
                }

                if (ManeuverSettings.DataContext != null)
                {
                    ManeuverSettings.DataContext = null;
                }
            }

            // Each section receives only its own part, e.g. TrendGraphs gets
            // MeasurementSettingsTrendSubVM; a DataContext of any other type leaves the sections
            // unset.
            if (e.NewValue is MeasurementSettingsVM measurementSettingsVM)
            {
                NumericalValues.DataContext = measurementSettingsVM.MeasurementSettingsNumericSubVM;
                SignalSettings.DataContext = measurementSettingsVM.MeasurementSettingsSignalSettingsSubVM;
                WaveformGraphs.DataContext = measurementSettingsVM.MeasurementSettingsWaveformSubVM;
                TrendGraphs.DataContext = measurementSettingsVM.MeasurementSettingsTrendSubVM;
                MarkerDefinitions.DataContext = measurementSettingsVM.MarkerDefinitionsSubVM;
                AvDelaySettings.DataContext = measurementSettingsVM.AvDelaySettingsVM;
                CrtSettings.DataContext = measurementSettingsVM.CrtSettingsVM;
                ManeuverSettings.DataContext = measurementSettingsVM.ManeuverSettingsVM;
            }

            // After this unsubscription, setting a new DataContext no longer pushes
            // sub-view-models to the child sections.
            if (DataContext == null)
            {
                DataContextChanged -= OnDataContextChanged;
            }
        }
    }
}
