/*
 * Backs a dialog that picks one reference AV delay, a set of further delays and a repetition
 * count. The delays come from a grid running from the system settings' MinDelay to MaxDelay in
 * DelayInterval steps. UpdateSettings rebuilds that grid from a CrtProtocolSettings, flags each
 * delay as selected or reference, and hooks every item, so an IsSelected change reruns the
 * validity and spacing check and rebuilds the reference, selected and available lists. Accept
 * copies the choices back into that same CrtProtocolSettings object, and only when more than three
 * delays, counting the reference, are chosen. The constructor leaves all lists empty, so
 * UpdateSettings must run before the dialog shows data.
 */
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Crt;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel.Navigation.CRT;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.ViewModel.Dialogs.CRT
{
    public class AVDelaySettingsVM : ViewModelBase
    {
        /// <summary>
        /// Bounds used both by the NumberOfRepetitions setter and by the enabled state of the add
        /// and remove repetition commands.
        /// </summary>
        private const int MinNumberOfRepetitions = 1;
        private const int MaxNumberOfRepetitions = 100;

        private readonly List<AVDelay> allAVDelays;
        private readonly CrtSystemSettings crtSystemSettings;

        private CrtProtocolSettings crtProtocolSettings;
        private int numberOfRepetitions;

        
        public AVDelaySettingsVM(IViewManager viewManager, CrtProtocolSettings crtProtocolSettings)
            : base(DialogNames.AvDelaySettings, viewManager)
        {
            this.allAVDelays = new List<AVDelay>();
            // Runs against the still empty list, so ReferenceDelay is null and both option lists
            // start empty; crtProtocolSettings is not read on this path.
            this.UpdateDelayLists();

            this.crtProtocolSettings = crtProtocolSettings;
            this.crtSystemSettings = SettingsManager.Instance.GetSettingOnly<CrtSystemSettings>("CrtSystemSettings");

            // Both commands change the field directly rather than through the clamping setter, so
            // these enable conditions are what keep the count within 1 to 100.
            this.AddRepetition = new RelayCommand(_ => this.NumberOfRepetitions < MaxNumberOfRepetitions, _ => this.DoAddRepetition());
            this.RemRepetition = new RelayCommand(_ => this.NumberOfRepetitions > MinNumberOfRepetitions, _ => this.DoRemRepetition());

            this.SelectDelay = new RelayCommandAlways(_ => this.DoSelectDelay());
            this.DeselectDelay = new RelayCommandAlways(_ => this.DoDeselectDelay());

            this.SelectReference = new RelayCommandAlways(_ => this.DoSelectReference());
        }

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
                    // An empty property name tells bindings that every property may have changed,
                    // so the whole dialog refreshes each time it is activated.
                    this.OnPropertyChanged(string.Empty);
                }
            }
        }

        public ICommand AddRepetition { get; private set; }

        public ICommand RemRepetition { get; private set; }

        public ICommand SelectDelay { get; private set; }

        public ICommand DeselectDelay { get; private set; }

        public ICommand SelectReference { get; private set; }

        public int NumberOfRepetitions
        {
            get
            {
                return this.numberOfRepetitions;
            }

            // Clamps out-of-range values to the nearest bound, for example 0 becomes 1 and 250
            // becomes 100; no change notification is raised here.
            set
            {
                this.numberOfRepetitions = value;

                if (this.numberOfRepetitions < MinNumberOfRepetitions)
                {
                    this.numberOfRepetitions = MinNumberOfRepetitions;
                }
                else if (this.numberOfRepetitions > MaxNumberOfRepetitions)
                {
                    this.numberOfRepetitions = MaxNumberOfRepetitions;
                }
            }
        }

        public OptionAVDelayList AvailableDelays { get; private set; }

        public OptionAVDelayList SelectedDelays { get; private set; }

        public AVDelay ReferenceDelay { get; private set; }

        public bool DelaysValid { get; private set; }

        public bool AreAvDelaysEquidistant { get; private set; }

        /// <summary>
        /// Replaces the edited settings object and resets all dialog state from it; the repetition
        /// count is copied without clamping.
        /// </summary>
        public void UpdateSettings(CrtProtocolSettings crtProtocolSettings)
        {
            this.crtProtocolSettings = crtProtocolSettings;

            this.numberOfRepetitions = this.crtProtocolSettings.NumberOfRepetitions;

            // Unhook the handlers for all the old AV delays
            foreach (AVDelay delay in this.allAVDelays)
            {
                delay.PropertyChanged -= this.DelayItem_PropertyChanged;
            }

            this.allAVDelays.Clear();

            // For MinDelay 0, MaxDelay 200 and DelayInterval 20 this yields eleven delays, 0, 20,
            // up to 200; a delay is preselected only if the protocol's Delays list contains it,
            // and a null list selects none.
            for (int delayVal = this.crtSystemSettings.MinDelay; delayVal <= this.crtSystemSettings.MaxDelay; delayVal += this.crtSystemSettings.DelayInterval)
            {
                bool isReference = delayVal == this.crtProtocolSettings.ReferenceDelay;
                bool isSelected = this.crtProtocolSettings.Delays?.Contains(delayVal) ?? false;
                AVDelay avDelay = new AVDelay(delayVal, isSelected, isReference);

                avDelay.PropertyChanged += this.DelayItem_PropertyChanged;

                this.allAVDelays.Add(avDelay);
            }

            // Runs the check once by hand, with no sender, so DelaysValid, AreAvDelaysEquidistant
            // and the three lists match the freshly built grid.
            this.DelayItem_PropertyChanged(null, new PropertyChangedEventArgs("IsSelected"));

            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Returns true and writes repetitions, reference and selected delays into the settings
        /// object only after all null checks pass and DelaysValid holds; equidistance is not
        /// required, and on false nothing is written.
        /// </summary>
        public bool Accept()
        {
            if (this.crtProtocolSettings.Delays == null)
            {
                Logger.Error("AVDelaySettingsVM.Accept: crtProtocolSettings.Delays was null");
                return false;
            }

            if (this.ReferenceDelay == null)
            {
                Logger.Error("AVDelaySettingsVM.Accept: this.ReferenceDelay was null");
                return false;
            }

            if (this.SelectedDelays == null)
            {
                Logger.Error("AVDelaySettingsVM.Accept: this.SelectedDelays was null");
                return false;
            }

            if (this.DelaysValid)
            {
                this.crtProtocolSettings.NumberOfRepetitions = this.numberOfRepetitions;

                // The existing Delays list is cleared and refilled in place rather than replaced.
                this.crtProtocolSettings.Delays.Clear();
                this.crtProtocolSettings.ReferenceDelay = this.ReferenceDelay.Delay;
                foreach (AVDelay delay in this.SelectedDelays.Items)
                {
                    this.crtProtocolSettings.Delays.Add(delay.Delay);
                }

                return true;
            }

            return false;
        }

        public void Cancel()
        {
        }

        private void DoAddRepetition()
        {
            this.numberOfRepetitions += 1;
            this.OnPropertyChanged("NumberOfRepetitions");
        }

        private void DoRemRepetition()
        {
            this.numberOfRepetitions -= 1;
            this.OnPropertyChanged("NumberOfRepetitions");
        }

        /// <summary>
        /// Only flips IsSelected on the highlighted available delay; the lists are rebuilt solely
        /// through DelayItem_PropertyChanged, which reacts to IsSelected changes.
        /// </summary>
        private void DoSelectDelay()
        {
            if (this.AvailableDelays?.SelectedItem == null)
            {
                Logger.Error("AVDelaySettingsVM.DoSelectDelay: this.AvailableDelays was null");
                return;
            }

            this.AvailableDelays.SelectedItem.IsSelected = true;
        }

        private void DoDeselectDelay()
        {
            if (this.SelectedDelays?.SelectedItem == null)
            {
                Logger.Error("AVDelaySettingsVM.DoDeselectDelay: this.SelectedDelays was null");
                return;
            }

            this.SelectedDelays.SelectedItem.IsSelected = false;
        }

        /// <summary>
        /// Moves the reference flag to the highlighted available delay and clears it on all others,
        /// so at most one delay is the reference; the handler filters on IsSelected, so this change
        /// alone does not rerun the check.
        /// </summary>
        private void DoSelectReference()
        {
            if (this.AvailableDelays?.SelectedItem == null)
            {
                Logger.Error("AVDelaySettingsVM.DoSelectReference: this.AvailableDelays was null");
                return;
            }

            AVDelay selectedDelay = this.AvailableDelays.SelectedItem;

            foreach (AVDelay delay in this.allAVDelays)
            {
                delay.IsReferenceDelay = false;
            }

            selectedDelay.IsReferenceDelay = true;
        }

        /// <summary>
        /// Walks the chosen delays, the selected ones plus the reference, in grid order. For
        /// reference 100 and selected 40, 70 and 130 it sees 40, 70, 100, 130: the first gap, 30,
        /// becomes expectedSpacing, both later gaps match it, so AreAvDelaysEquidistant stays true,
        /// and the count of 4 makes DelaysValid true.
        /// </summary>
        private void DelayItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName?.Equals("IsSelected") == true)
            {
                int avDelaysCount = 0;
                double expectedSpacing = 0;
                double previousDelay = 0;

                this.AreAvDelaysEquidistant = true;

                foreach (AVDelay avDelay in this.allAVDelays)
                {
                    if ((avDelay.IsSelected == true) || (avDelay.IsReferenceDelay == true))
                    {
                        avDelaysCount++;

                        // Zero marks that no previous delay exists, so a chosen delay of 0 is
                        // never used as the start of a gap.
                        if (previousDelay != 0)
                        {
                            if (expectedSpacing == 0)
                            {
                                expectedSpacing = avDelay.Delay - previousDelay;
                            }
                            else
                            {
                                if (avDelay.Delay - previousDelay != expectedSpacing)
                                {
                                    this.AreAvDelaysEquidistant = false;
                                }
                            }
                        }
                        previousDelay = avDelay.Delay;
                    }
                }

                // At least four chosen delays are needed, the reference included; three leaves the
                // set invalid.
                this.DelaysValid = avDelaysCount > 3;

                this.OnPropertyChanged("DelaysValid");
                this.OnPropertyChanged("AreAvDelaysEquidistant");

                this.UpdateDelayLists();
            }
        }

        private void UpdateDelayLists()
        {
            this.ReferenceDelay = this.allAVDelays.FirstOrDefault(avd => avd.IsReferenceDelay);
            this.SelectedDelays = new OptionAVDelayList("SelectedDelays", this.allAVDelays.Where(avd => avd.IsSelected));

            if (this.ReferenceDelay == null)
            {
                this.AvailableDelays = new OptionAVDelayList("AvailableDelays", this.allAVDelays.Where(avd => (avd != null) && (avd.IsSelected == false) && (avd.IsReferenceDelay == false)));
            }
            else
            {
                // Selected delays within 5 of the reference are deselected, with one information
                // window shown for the whole batch.
                List<AVDelay> delaysToRemove = this.allAVDelays.Where(avd => avd.IsSelected && (Math.Abs(avd.Delay - this.ReferenceDelay.Delay) <= 5)).ToList();

                if (delaysToRemove.Count > 0)
                {
                    this.ViewManager.ShowInformationWindow(LanguageStore.Instance.GetString("App.CRT.AvDelaySettings.DelayRemovalNotificationTitle"), LanguageStore.Instance.GetString("App.CRT.AvDelaySettings.DelayRemovalNotification"));
                }

                foreach (AVDelay delay in delaysToRemove)
                {
                    delay.IsSelected = false;
                }

                // A delay is offered only if it is neither selected nor the reference and lies
                // more than 5 away from the reference and from every selected delay; for reference
                // 100, 105 is withheld and 106 is offered unless a selected delay lies within 5 of
                // it.
                this.AvailableDelays = new OptionAVDelayList("AvailableDelays", this.allAVDelays.Where(avd => (avd.IsSelected == false) && (avd.IsReferenceDelay == false) && (Math.Abs(avd.Delay - this.ReferenceDelay.Delay) > 5) && (!this.SelectedDelays.Items.Any(sd => Math.Abs(avd.Delay - sd.Delay) <= 5))));
            }

            this.OnPropertyChanged("AvailableDelays");
            this.OnPropertyChanged("SelectedDelays");
            this.OnPropertyChanged("ReferenceDelay");
            this.OnPropertyChanged("DelaysValid");
        }
    }
}
