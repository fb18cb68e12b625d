/*
 * Connects the sit-or-lay-down choices for the first step of the stand test to the
 * ManeuverSettingsVM in the data context. The constructor lists every
 * EFirstStepOfStandTestConfiguration value. The selected value is refreshed from the selected
 * maneuver when the data context is set and each time SelectedManeuverChanged fires. Changes to it
 * flow back through the property-changed callback to UpdateStandTestConfiguration. The cached
 * typedDataContext is shared state: it decides which view model receives updates and which one is
 * subscribed.
 */
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.ViewModel.Dialogs.GAT;
using System.Collections.ObjectModel;
using System.Windows;

namespace Jalmetor.NovaScope.View.Dialogs
{
    /// <summary>
    /// Interaction logic for SitOrLayDownConfiguration.xaml
    /// </summary>
    public partial class SitOrLayDownConfiguration
    {
        /// <summary>
        /// The default collection in the metadata is one instance shared by every control of this
        /// type, which is why the constructor assigns a fresh one.
        /// </summary>
        public static readonly DependencyProperty SitOrLayDownConfigurationsProperty = DependencyProperty.Register(nameof(SitOrLayDownConfigurations), typeof(ObservableCollection<EFirstStepOfStandTestConfiguration>), typeof(SitOrLayDownConfiguration), new PropertyMetadata(new ObservableCollection<EFirstStepOfStandTestConfiguration>()));
        /// <summary>
        /// Changes to the selection are pushed to the view model through the callback; Supine
        /// is the starting value when nothing is loaded.
        /// </summary>
        public static readonly DependencyProperty SelectedSitOrLayDownConfigurationProperty = DependencyProperty.Register(nameof(SelectedSitOrLayDownConfiguration), typeof(EFirstStepOfStandTestConfiguration), typeof(SitOrLayDownConfiguration), new PropertyMetadata(EFirstStepOfStandTestConfiguration.Supine, SelectedSitOrLayDownConfigurationPropertyChangedCallback));

        /// <summary>
        /// The view model currently subscribed to; it stays null unless the data context is a
        /// ManeuverSettingsVM.
        /// </summary>
        private ManeuverSettingsVM typedDataContext;

        public SitOrLayDownConfiguration()
        {
            InitializeComponent();

            // Each control gets its own collection, so filling it cannot change the shared
            // metadata default.
            SitOrLayDownConfigurations = new ObservableCollection<EFirstStepOfStandTestConfiguration>();

            // Every declared value is added in Enum.GetValues order, which is ascending by
            // underlying value.
            foreach (EFirstStepOfStandTestConfiguration scenario in EFirstStepOfStandTestConfiguration.GetValues(typeof(EFirstStepOfStandTestConfiguration)))
            {
                SitOrLayDownConfigurations.Add(scenario);
            }

            DataContextChanged += SitOrLayDownConfiguration_DataContextChanged;
        }

        public ObservableCollection<EFirstStepOfStandTestConfiguration> SitOrLayDownConfigurations
        {
            get { return (ObservableCollection<EFirstStepOfStandTestConfiguration>)GetValue(SitOrLayDownConfigurationsProperty); }
            private set { SetValue(SitOrLayDownConfigurationsProperty, value); }
        }

        public EFirstStepOfStandTestConfiguration SelectedSitOrLayDownConfiguration
        {
            get { return (EFirstStepOfStandTestConfiguration)GetValue(SelectedSitOrLayDownConfigurationProperty); }
            private set { SetValue(SelectedSitOrLayDownConfigurationProperty, value); }
        }

        /// <summary>
        /// WPF calls this only for a real change, so assigning the value already held leaves the
        /// view model untouched.
        /// </summary>
        private static void SelectedSitOrLayDownConfigurationPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SitOrLayDownConfiguration dialog)
            {
                var value = e.NewValue;
                if (value is EFirstStepOfStandTestConfiguration configurationValue)
                {
                    // While no view model is attached, a new selection is kept on the control
                    // only. A value loaded from the maneuver that differs from the previous one is
                    // written straight back to the same view model.
                    dialog.typedDataContext?.UpdateStandTestConfiguration(configurationValue);
                }
            }
        }

        private void SitOrLayDownConfiguration_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old subscription is removed through the cached field, so a view model that is no
            // longer the context stops driving this control.
            if (typedDataContext != null)
            {
                typedDataContext.SelectedManeuverChanged -= TypedDataContext_SelectedManeuverChanged;
                // Reset before the type check, so a context of another type leaves the control
                // detached.
                typedDataContext = null;
            }

            if (e.NewValue is ManeuverSettingsVM typedNewDataContext)
            {
                // Assigned before subscribing and refreshing, so the callback raised by the
                // refresh already targets the new view model.
                typedDataContext = typedNewDataContext;
                typedDataContext.SelectedManeuverChanged += TypedDataContext_SelectedManeuverChanged;
                // Loads the selection at once instead of waiting for the next maneuver change.
                UpdateSitOrLayDownConfiguration();
            }
        }

        private void TypedDataContext_SelectedManeuverChanged(object sender, System.EventArgs e)
        {
            // Each newly selected maneuver replaces the displayed choice with its own stand-test
            // configuration.
            UpdateSitOrLayDownConfiguration();
        }

        private void UpdateSitOrLayDownConfiguration()
        {
            // Throws if a view model is present but no maneuver is selected; with no view model
            // the result falls back to Supine.
            var maneuverConfiguration = typedDataContext?.ManeuversList.SelectedItem.DetermineCurrentStandTestConfiguration();
            // For example, if Supine is already selected and the maneuver also reports Supine,
            // nothing is set and the view model is not called again.
            SelectedSitOrLayDownConfiguration = maneuverConfiguration ?? EFirstStepOfStandTestConfiguration.Supine;
        }
    }
}
