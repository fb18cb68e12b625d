/*
 * Connects a list of sinus massage configuration values to the ManeuverSettingsVM in the data
 * context. The constructor fills the list with every enum value. SelectedSinusMassageConfiguration
 * is read from the selected maneuver whenever the context or the selected maneuver changes. Any
 * change to it is passed to the view model through the property-changed callback. The cached
 * typedDataContext links these paths, and the callback does nothing while it is null.
 */
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.ViewModel.Dialogs.GAT;
using System.Collections.ObjectModel;
using System.Windows;

namespace Jalmetor.NovaScope.View.Dialogs
{
    /// <summary>
    /// Interaction logic for SinusMassageConfiguration.xaml
    /// </summary>
    public partial class SinusMassageConfiguration
    {
        /// <summary>
        /// The collection in the metadata is one default instance shared by every control of this
        /// type, so the constructor gives each control its own.
        /// </summary>
        public static readonly DependencyProperty SinusMassageConfigurationsProperty = DependencyProperty.Register(nameof(SinusMassageConfigurations), typeof(ObservableCollection<ESinusMassageConfigurations>), typeof(SinusMassageConfiguration), new PropertyMetadata(new ObservableCollection<ESinusMassageConfigurations>()));
        /// <summary>
        /// The callback runs only when the value actually changes, so setting the same value again
        /// does not reach the view model.
        /// </summary>
        public static readonly DependencyProperty SelectedSinusMassageConfigurationProperty = DependencyProperty.Register(nameof(SelectedSinusMassageConfiguration), typeof(ESinusMassageConfigurations), typeof(SinusMassageConfiguration), new PropertyMetadata(ESinusMassageConfigurations.None, SelectedSinusMassageConfigurationPropertyChangedCallback));

        /// <summary>
        /// Holds the ManeuverSettingsVM this control is subscribed to, or null when the data
        /// context is something else.
        /// </summary>
        private ManeuverSettingsVM typedDataContext;

        public SinusMassageConfiguration()
        {
            InitializeComponent();

            SinusMassageConfigurations = new ObservableCollection<ESinusMassageConfigurations>();

            // Adds every declared value, None included, in the order Enum.GetValues returns them,
            // which is sorted by underlying value.
            foreach (ESinusMassageConfigurations scenario in ESinusMassageConfigurations.GetValues(typeof(ESinusMassageConfigurations)))
            {
                SinusMassageConfigurations.Add(scenario);
            }

            DataContextChanged += SinusMassageConfiguration_DataContextChanged;
        }

        public ObservableCollection<ESinusMassageConfigurations> SinusMassageConfigurations
        {
            get { return (ObservableCollection<ESinusMassageConfigurations>)GetValue(SinusMassageConfigurationsProperty); }
            private set { SetValue(SinusMassageConfigurationsProperty, value); }
        }

        public ESinusMassageConfigurations SelectedSinusMassageConfiguration
        {
            get { return (ESinusMassageConfigurations)GetValue(SelectedSinusMassageConfigurationProperty); }
            private set { SetValue(SelectedSinusMassageConfigurationProperty, value); }
        }

        private static void SelectedSinusMassageConfigurationPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SinusMassageConfiguration dialog)
            {
                var value = e.NewValue;
                if (value is ESinusMassageConfigurations configurationValue)
                {
                    // Setting the selection from the maneuver also lands here, so a value read
                    // from the view model is written back to it whenever it differs from the
                    // previous selection.
                    dialog.typedDataContext?.UpdateSinusMassageStepConfiguration(configurationValue);
                }
            }
        }

        private void SinusMassageConfiguration_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Uses the cached field instead of e.OldValue, so the handler is removed from the view
            // model it was actually attached to.
            if (typedDataContext != null)
            {
                typedDataContext.SelectedManeuverChanged -= TypedDataContext_SelectedManeuverChanged;
                // Cleared first so that, if the new context is not a ManeuverSettingsVM, later
                // selection changes are no longer forwarded.
                typedDataContext = null;
            }

            if (e.NewValue is ManeuverSettingsVM typedNewDataContext)
            {
                typedDataContext = typedNewDataContext;
                typedDataContext.SelectedManeuverChanged += TypedDataContext_SelectedManeuverChanged;
                // The field is assigned before this call, so the resulting callback already
                // forwards to the new view model.
                UpdateSideConfiguration();
            }
        }

        private void TypedDataContext_SelectedManeuverChanged(object sender, System.EventArgs e)
        {
            UpdateSideConfiguration();
        }

        private void UpdateSideConfiguration()
        {
            // With no view model the expression is null; a view model with no selected maneuver
            // fails here.
            var maneuverConfiguration = typedDataContext?.ManeuversList.SelectedItem.DetermineCurrentMassageConfiguration();
            SelectedSinusMassageConfiguration = maneuverConfiguration ?? ESinusMassageConfigurations.None;
        }
    }
}
