using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Windows.Input;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel.Navigation;

namespace Jalmetor.NovaScope.ViewModel.Dialogs.MeasurementSettingsVModels
{
    /// <summary>
    /// SubViewModel for the MarkerDefinitions page of the measurement settings dialog.
    /// </summary>
    public sealed class MarkerDefinitionsSubVM : ViewModelBase
    {
        /// <summary>
        /// Replaced on each UpdateSettings; Accept writes MarkerList back into whichever instance
        /// is held at that moment.
        /// </summary>
        private MarkerSettings markerSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="MarkerDefinitionsSubVM"/> class.
        /// </summary>
        /// <param name="viewManager">The shared view manager of the measurement settings dialog.</param>
        /// <param name="markerSettings">The initial marker settings.</param>
        public MarkerDefinitionsSubVM(IViewManager viewManager, MarkerSettings markerSettings)
            : base(DialogNames.MarkerDefinitions, viewManager)
        {
            this.markerSettings = markerSettings;
            RenewMarkerListFromSettings();
            // PredefinedMarkers is built from the same settings list, while MarkerList is the
            // collection the page edits.
            PredefinedMarkers = new OptionEnumList<PredefinedMarkerSetting>(nameof(PredefinedMarkers), this.markerSettings.GetPredefinedMarkers());
            AddPredefinedMarker = new RelayCommandAlways(_ =>
            {
                DoAddLabel();
            });
            DeleteMarker = new RelayCommandAlways(DoDeleteLabel);
        }

        /// <summary>
        /// Event raised when a predefined marker is added.
        /// </summary>
        public event EventHandler PredefinedMarkerAdded = (_, _) => { };

        /// <summary>
        /// Gets or sets a value indicating whether this page is the active one; the page refreshes
        /// fully when it becomes active, as MarkerList was replaced while it was inactive.
        /// </summary>
        public override bool IsActive
        {
            get => base.IsActive;
            set
            {
                base.IsActive = value;
                if (base.IsActive)
                {
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets a list of all predefined markers.
        /// </summary>
        public ObservableCollection<PredefinedMarkerSetting> MarkerList { get; private set; } = [];

        private OptionEnumList<PredefinedMarkerSetting> PredefinedMarkers { get; }

        /// <summary>
        /// Gets the command which executes the action to add a predefined marker.
        /// </summary>
        public ICommand AddPredefinedMarker { get; private set; }

        /// <summary>
        /// Gets the command which executes the action to delete a predefined marker.
        /// </summary>
        public ICommand DeleteMarker { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the current predefined marker key settings are valid.
        /// </summary>
        public bool KeySettingsValid => IsValid(false);

        /// <summary>
        /// Determines if our settings are valid or not.
        /// </summary>
        /// <param name="showErrors">Show an error dialog when the settings are invalid.</param>
        /// <returns>True when valid, false otherwise.</returns>
        public bool IsValid(bool showErrors)
        {
            // Keys already taken; a second marker that uses the same key makes the settings
            // invalid.
            List<Keys> keyList = new List<Keys>();

            // For every key, if the key != None and exists, mark invalid. Otherwise add to the list.
            foreach (PredefinedMarkerSetting predefinedMarker in MarkerList)
            {
                // Keys.None means the marker has no hotkey, so any number of markers may leave it
                // unset.
                if (predefinedMarker.FunctionKey != Keys.None)
                {
                    if (keyList.Contains(predefinedMarker.FunctionKey))
                    {
                        if (showErrors)
                        {
                            var title = LanguageStore.Instance.GetString("SettingsTab.MarkerDefinitions");
                            var message = LanguageStore.Instance.GetString("MeasurementSettingsMarkerDefinitions.DuplicateKeyMessage");
                            ViewManager.ShowExceptionWindow(title, message);
                        }

                        // Returns at the first duplicate, so at most one error window is shown per
                        // check.
                        return false;
                    }
                    else
                    {
                        keyList.Add(predefinedMarker.FunctionKey);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Updates the settings of this measurement settings sub viewmodel page.
        /// </summary>
        /// <param name="settings">The new marker settings.</param>
        public void UpdateSettings(MarkerSettings settings)
        {
            markerSettings = settings;
            PredefinedMarkers.Items = new ObservableCollection<PredefinedMarkerSetting>(markerSettings.GetPredefinedMarkers());

            RenewMarkerListFromSettings();
        }

        /// <summary>
        /// When the user confirms, this will update the settings and unregister itself.
        /// </summary>
        public void Accept()
        {
            // Replaces the stored contents in place instead of assigning a new list, so other
            // holders of the same list see the new markers.
            markerSettings.GetPredefinedMarkers().Clear();
            foreach (var marker in MarkerList)
            {
                markerSettings.GetPredefinedMarkers().Add(marker);
            }
        }

        /// <summary>
        /// When the user cancels, this will unregister itself.
        /// </summary>
        public void Cancel()
        {
        }

        private void DoAddLabel()
        {
            // The default name counts from the current list size: with 3 markers the new one is
            // "User marker 4". After a deletion this can repeat an existing name.
            PredefinedMarkerSetting predefinedMarker = new PredefinedMarkerSetting($"User marker {MarkerList.Count + 1}");
            // Subscribed so that changing this marker's hotkey re-evaluates KeySettingsValid.
            predefinedMarker.KeyChanged += marker_KeyChanged;
            MarkerList.Add(predefinedMarker);
            OnPredefinedMarkerAdded();
        }

        private void DoDeleteLabel(object parameter)
        {
            // confirm the choice
            if (parameter is PredefinedMarkerSetting predefinedMarkerSetting)
            {
                string title = LanguageStore.Instance.GetString("DeleteMarkerDialog.Caption");
                string text = LanguageStore.Instance.GetFormattedString("DeleteMarkerDialog.AreYouSureToDeleteMarker", predefinedMarkerSetting);
                if (ViewManager.ShowConfirmationWindow(title, text))
                {
                    // Unsubscribed before removal, so a deleted marker no longer triggers
                    // validation.
                    predefinedMarkerSetting.KeyChanged -= marker_KeyChanged;
                    MarkerList.Remove(predefinedMarkerSetting);
                }

                // Raised even when the deletion is declined, so validity is re-checked in both
                // cases.
                OnPropertyChanged(nameof(KeySettingsValid));
            }
        }

        /// <summary>
        /// Rebuilds MarkerList from the settings, moving the KeyChanged subscriptions from the old
        /// items to the new ones.
        /// </summary>
        private void RenewMarkerListFromSettings()
        {
            // remove the keychanged from all the elements
            foreach (PredefinedMarkerSetting predefinedMarkerSetting in MarkerList)
            {
                // Detaching from the old items first keeps an item that stays in the settings from
                // being subscribed twice.
                predefinedMarkerSetting.KeyChanged -= marker_KeyChanged;
            }

            // add all predefinedmarkers that are defined in the settings to a *new* list so that the KeyChanged and other
            // editing only happens in MarkerDefinitionsSubVM.
            MarkerList = new ObservableCollection<PredefinedMarkerSetting>();
            foreach (PredefinedMarkerSetting predefinedMarkerSetting in markerSettings.GetPredefinedMarkers())
            {
                predefinedMarkerSetting.KeyChanged += marker_KeyChanged;
                MarkerList.Add(predefinedMarkerSetting);
            }

            OnPropertyChanged(nameof(KeySettingsValid));
            // MarkerList is replaced, not cleared, so bindings must be told that the collection
            // reference changed.
            OnPropertyChanged(nameof(MarkerList));
        }

        private void OnPredefinedMarkerAdded()
        {
            PredefinedMarkerAdded.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every hotkey edit re-runs the duplicate check through the KeySettingsValid binding.
        /// </summary>
        private void marker_KeyChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(KeySettingsValid));
        }
    }
}
