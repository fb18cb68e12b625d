/*
 * Backs a dialog for editing the maneuvers held in a GATSettings object and the steps of the
 * selected maneuver. The maneuver list is rebuilt from the settings, without Idle and Unknown,
 * when the dialog becomes active or new settings arrive. Picking a maneuver rebuilds and renumbers
 * the visible step list and raises SelectedManeuverChanged. Step commands and configuration
 * updates call into the selected ManeuverSettings object and then rebuild the step list.
 * SetActiveMeasurement supplies the measurement whose running state disables step editing and
 * hides the stand and sinus massage options.
 */
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.ViewModel.Dialogs.GAT
{
    using Jalmetor.NovaScope.General.Enums;

    public class ManeuverSettingsVM : ViewModelBase
    {
        /// <summary>
        /// Null until SetActiveMeasurement is called; a null measurement counts as not running in
        /// every check below.
        /// </summary>
        private Measurement activeMeasurement;
        private GATSettings gatSettings;
        
        public event EventHandler SelectedManeuverChanged = delegate { };

        public ManeuverSettingsVM(IViewManager viewManager, GATSettings gatSettings)
            : base(DialogNames.ManeuverSettings, viewManager)
        {
            this.activeMeasurement = null;

            this.AddFunctionalStep = new RelayCommand(_ => this.CanAddFunctionalStep(), _ => this.DoAddFunctionalStep());
            this.DeleteStep = new RelayCommand(_ => this.CanDeleteStep(), _ => this.DoDeleteStep());
            
            this.gatSettings = gatSettings;
            // Starts as an empty list so UpdateManeuversList can detach its handler from a
            // non-null instance before replacing it.
            this.ManeuversList = new OptionEnumList<ManeuverSettings>("ManeuversList", new ObservableCollection<ManeuverSettings>(), false);
            // Created once and kept; rebuilds replace its Items rather than the list itself, so
            // the handler attached below stays in place.
            this.StepSettingsList = new OptionEnumList<ManeuverStepSettings>("StepSettingsList", new ObservableCollection<ManeuverStepSettings>(), false);

            this.StepSettingsList.SelectedItemChanged += this.StepSettingsList_SelectedItemChanged;
            this.UpdateManeuversList();
        }

        public ICommand AddFunctionalStep { get; private set; }

        public ICommand DeleteStep { get; private set; }

        public override bool IsActive
        {
            get
            {
                return base.IsActive;
            }
            set
            {
                base.IsActive = value;

                if (base.IsActive)
                {
                    this.UpdateManeuversList();
                    this.OnPropertyChanged(string.Empty);
                }
            }
        }

        public OptionEnumList<ManeuverSettings> ManeuversList { get; private set; }

        public OptionEnumList<ManeuverStepSettings> StepSettingsList { get; }

        public bool ShowAddRemoveStepControls
        {
            // Add and remove step buttons are shown only for Valsalva and HandGripTest; with
            // no selection both comparisons are false.
            get => this.ManeuversList.SelectedItem?.ManeuverName == EGATManeuver.Valsalva || this.ManeuversList.SelectedItem?.ManeuverName == EGATManeuver.HandGripTest;
        }

        /// <summary>
        /// True for every maneuver other than Valsalva, including when nothing is selected.
        /// </summary>
        public bool ShowAddRestStepControl
        {
            get
            {
                if (this.ManeuversList.SelectedItem?.ManeuverName == EGATManeuver.Valsalva)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Shown only for the carotid sinus massage maneuver while no measurement is running;
        /// ShowSitOrLaydownConfiguration applies the same rule to the stand test.
        /// </summary>
        public bool ShowSinusMassageConfiguration
        {
            get
            {
                if (this.ManeuversList.SelectedItem?.ManeuverName == EGATManeuver.CarotidSinusMassageTest)
                {
                    return this.activeMeasurement?.IsRunning != true;
                }

                return false;
            }
        }

        public bool ShowSitOrLaydownConfiguration
        {
            get
            {
                if (this.ManeuversList.SelectedItem?.ManeuverName == EGATManeuver.StandTest)
                {
                    return this.activeMeasurement?.IsRunning != true;
                }

                return false;
            }
        }
        
        public bool IsEnabled
        {
            get => this.ManeuversList.SelectedItem?.IsEnabled ?? false;
            // Ignored when no maneuver is selected or the value is unchanged, so no redundant
            // notification is raised.
            set
            {
                if (this.ManeuversList.SelectedItem != null && this.ManeuversList.SelectedItem.IsEnabled != value)
                {
                    // Set the value and signal the change
                    this.ManeuversList.SelectedItem.IsEnabled = value;

                    // Turning StabilizeAndCalibrate off also clears CalibrateEnable on the selected step, but
                    // only when that step holds StabilizeStepDetails.
                    if (this.ManeuversList.SelectedItem.ManeuverName == EGATManeuver.StabilizeAndCalibrate && value == false &&
                        this.StepSettingsList.SelectedItem?.StepDetails is StabilizeStepDetails stepDetails)
                    {
                        stepDetails.CalibrateEnable = false;
                    }

                    this.OnPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Deletion is blocked during a running measurement, and the first visible step, index 0,
        /// cannot be deleted; -1 means no step is selected.
        /// </summary>
        private bool CanDeleteStep()
        {
            if (this.activeMeasurement?.IsRunning == true)
            {
                return false;
            }

            return (this.StepSettingsList.SelectedIndex != 0) && (this.StepSettingsList.SelectedIndex != -1);
        }

        private bool CanAddFunctionalStep()
        { 
            return this.activeMeasurement?.IsRunning != true;
        }
        
        /// <summary>
        /// Rebuilding the maneuver list also resets the selection to the first maneuver.
        /// </summary>
        public void UpdateSettings(GATSettings gatSettings)
        {
            this.gatSettings = gatSettings;
            this.UpdateManeuversList();
            this.OnPropertyChanged(string.Empty);
        }

        public void UpdateSinusMassageStepConfiguration(ESinusMassageConfigurations newSideConfiguration)
        {
            this.ManeuversList.SelectedItem?.UpdateSinusMassageStepConfiguration(newSideConfiguration);
            this.UpdateStepSettingsList();
        }

        public void UpdateStandTestConfiguration(EFirstStepOfStandTestConfiguration newPositionConfiguration)
        {
            this.ManeuversList.SelectedItem?.UpdateStandTestConfiguration(newPositionConfiguration);
            this.UpdateStepSettingsList();
        }

        /// <summary>
        /// Nothing is committed here: edits have already been applied to the ManeuverSettings
        /// objects taken from gatSettings, and Cancel below does not revert them.
        /// </summary>
        public void Accept()
        {
        }

        public void Cancel()
        {
        }

        private void DoAddFunctionalStep()
        {
            // The new non-rest step is inserted relative to the selected step and passed on so it
            // becomes the selection if visible; with no maneuver selected the result is null and
            // the first step is chosen.
            var stepSetting = this.ManeuversList.SelectedItem?.InsertStep(this.StepSettingsList.SelectedItem, isRestStep: false);
            this.UpdateStepSettingsList(stepSetting);
        }

        private void DoDeleteStep()
        {
            // After deletion the first visible step is selected, since no step is passed to the
            // rebuild.
            var stepSetting = this.StepSettingsList.SelectedItem;
            this.ManeuversList.SelectedItem?.DeleteStep(stepSetting);
            this.UpdateStepSettingsList();
        }

        private void UpdateManeuversList()
        {
            // Detaching from the old list first stops a replaced list from driving this dialog;
            // the new list gets the handler before the first item is selected, so that selection
            // is handled like any other.
            this.ManeuversList.SelectedItemChanged -= this.ManeuversList_SelectedItemChanged;

            // Idle and Unknown maneuvers are never offered in this dialog.
            this.ManeuversList = new OptionEnumList<ManeuverSettings>("ManeuversList", new ObservableCollection<ManeuverSettings>(this.gatSettings.ManeuverSettingsList.Where(ms => ms.ManeuverName != EGATManeuver.Idle && ms.ManeuverName != EGATManeuver.Unknown)), true);

            this.ManeuversList.SelectedItemChanged += this.ManeuversList_SelectedItemChanged;

            if (this.ManeuversList.Items.Count > 0)
            {
                this.ManeuversList.SelectedItem = this.ManeuversList.Items[0];
            }
        }

        /// <summary>
        /// Keeps theStepSettings selected when it is still visible, otherwise the first visible
        /// step; with no maneuver selected the list stays empty.
        /// </summary>
        private void UpdateStepSettingsList(ManeuverStepSettings theStepSettings = null)
        {
            // Only this dialog's copy is emptied; the maneuver's own steps are untouched, as Items
            // is a separate ObservableCollection copied from them.
            this.StepSettingsList.Items.Clear();
            if (this.ManeuversList.SelectedItem != null)
            {
                // StepRelax and Start steps stay in the maneuver but are
                // hidden here.
                this.StepSettingsList.Items = new ObservableCollection<ManeuverStepSettings>(this.ManeuversList.SelectedItem.StepSettingsList.Where(ms => ms.StepName != EGATStepName.StepRelax && ms.StepName != EGATStepName.Start));
                if (theStepSettings == null || !this.StepSettingsList.Items.Contains(theStepSettings))
                {
                    theStepSettings = this.StepSettingsList.Items.FirstOrDefault();
                }

                if (theStepSettings != null)
                {
                    this.StepSettingsList.SelectedItem = theStepSettings;
                }
                else if (this.StepSettingsList.Items.Count > 0)
                {
                    this.StepSettingsList.SelectedItem = this.StepSettingsList.Items[0];
                }
                else
                {
                    // Reached when the selected maneuver has no visible steps.
                    this.StepSettingsList.UnselectItem();
                }
            }

            // Set the indexes of all maneuver steps to be shown.
            var msIndex = 1;
            // Visible steps are numbered from 1 in list order, so steps A, B and C get 1, 2 and 3
            // whatever hidden steps lie between them.
            foreach (var mss in this.StepSettingsList.Items.Where(mss => mss.StepName != EGATStepName.StepRelax && mss.StepName != EGATStepName.Start))
            {
                mss.StepIndex = msIndex;
                msIndex++;
            }

            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Rebuilds the steps before raising the event, so subscribers to SelectedManeuverChanged
        /// see the new step list.
        /// </summary>
        private void ManeuversList_SelectedItemChanged(object sender, EventArgs e)
        {
            this.UpdateStepSettingsList();
            this.SelectedManeuverChanged?.Invoke(this, EventArgs.Empty);
        }

        private void StepSettingsList_SelectedItemChanged(object sender, EventArgs e)
        {
            // No work to do.
        }

        /// <summary>
        /// Stores the measurement whose IsRunning state the commands and visibility properties
        /// read; no change notification is raised here.
        /// </summary>
        internal void SetActiveMeasurement(Measurement activeMeasurement)
        {
            this.activeMeasurement = activeMeasurement;
        }
    }
}
