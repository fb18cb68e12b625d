/*
 * Keeps StepSettingsPanel showing the step settings selected in the view model's StepSettingsList.
 * On each data-context change the SelectedItemChanged subscription moves from the old view model
 * to the new one, and the panel is filled once straight away. If the new context is not a
 * ManeuverSettingsVM, the panel is cleared.
 */
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.ViewModel.Dialogs.GAT;
using Jalmetor.NovaScope.ViewModel.Navigation;
using System;
using System.Windows;

namespace Jalmetor.NovaScope.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ManeuverSettingsDialog.xaml
    /// </summary>
    public partial class ManeuverSettingsDialog
    {
        public ManeuverSettingsDialog()
        {
            InitializeComponent();
            DataContextChanged += ManeuverSettingsDialog_DataContextChanged;
        }

        private void ManeuverSettingsDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(e.OldValue is ManeuverSettingsVM oldValue)
            {
                oldValue.StepSettingsList.SelectedItemChanged -= StepSettingsList_SelectedItemChanged;
            }

            if (e.NewValue is ManeuverSettingsVM newValue)
            {
                newValue.StepSettingsList.SelectedItemChanged += StepSettingsList_SelectedItemChanged;

                StepSettingsPanel.DataContext = newValue.StepSettingsList?.SelectedItem;
            }
            else
            {
                StepSettingsPanel.DataContext = null;
            }
        }

        private void StepSettingsList_SelectedItemChanged(object sender, EventArgs e)
        {
            // Only a list of ManeuverStepSettings updates the panel; events from any other sender
            // are ignored.
            if (sender is OptionEnumList<ManeuverStepSettings> castSender)
            {
                StepSettingsPanel.DataContext = castSender.SelectedItem;
            }
        }
    }
}
