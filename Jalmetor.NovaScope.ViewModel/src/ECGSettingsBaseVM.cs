using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Model.CRT;
using System;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.Ecg;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel.Navigation;
using Jalmetor.NovaScope.ViewModel.Views;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.ViewModel
{
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Windows.Input;

    /// <summary>Provides the base class for the view model for the ECG settings</summary>
    public abstract class EcgSettingsBaseVM : ViewModelBase
    {
        private readonly ViewMeasurement viewMeasurement;

        protected EcgSettingsBaseVM(string name, IViewManager viewManager, ViewMeasurement viewMeasurement, SettingReference<EcgMelrotorSettings> ecgMelrotorSettingsRef, IEcg ecgDriver)
            : base(name, viewManager)
        {
            this.viewMeasurement = viewMeasurement;
            this.EcgMelrotorSettingsRef = ecgMelrotorSettingsRef;
            // Refreshes the reference before copying, so the editable copy starts from the current
            // stored settings.
            this.EcgMelrotorSettingsRef.Update();
            // The view edits a copy; the stored setting changes only in Accept.
            this.EcgMelrotorSettings = new EcgMelrotorSettings(this.EcgMelrotorSettingsRef.Setting);

            this.EcgDriver = ecgDriver;

            this.EcgCable = new OptionEnumList<EEcgCable>("EcgCable", this.EcgMelrotorSettingsRef.Setting.EcgCableOptions);
            // Items[0] assumes each option list is non-empty.
            this.EcgCable.SelectedItem = this.EcgCable.Items[0];

            this.EcgChannel = new OptionEnumList<EEcgChannel>("EcgChannel", this.EcgMelrotorSettingsRef.Setting.EcgChannelOptions);
            this.EcgChannel.SelectedItem = this.EcgChannel.Items[0];

            this.EcgLineFilter = new OptionEnumList<EEcgLineFrequencyFilter>("EcgLineFrequencyFilter", this.EcgMelrotorSettingsRef.Setting.EcgLineFrequencyFilterOptions);
            this.EcgLineFilter.SelectedItem = this.EcgLineFilter.Items[0];

            this.EcgAmplification = new OptionEnumList<EEcgAmplificationStage>("EcgAmplification", this.EcgMelrotorSettingsRef.Setting.EcgAmplificationStageOptions);
            this.EcgAmplification.SelectedItem = this.EcgAmplification.Items[0];

            // Dispatched so the bound setter runs on the UI thread; null input becomes empty text.
            this.SetAlarmLow = new RelayCommandAlways(p => this.Dispatch(() => 
                    this.EcgAlarmLowerBound = p?.ToString() ?? string.Empty));

            this.SetAlarmHigh = new RelayCommandAlways(p => this.Dispatch(() => 
                    this.EcgAlarmUpperBound = p?.ToString() ?? string.Empty));

            this.AlarmLevelsValid = true;

            this.Rescan = new RelayCommandAlways(_ => this.ApplySettingsAndScanElectrodes());
        }

        /// <summary>Gets or sets a value indicating whether the view is active</summary>
        /// <remarks>Becoming active causes the property changes regarding the visibility of items on view to be raised</remarks>
        public override bool IsActive
        {
            get
            {
                return base.IsActive;
            }

            set
            {
                // The selections are synced before the handlers are attached, so setting them does
                // not write back into the settings.
                base.IsActive = value;
                if (value)
                {
                    this.AlarmLevelsValid = this.EcgMelrotorSettings.IsBoundaryValid;
                    this.EcgCable.SelectedItem = this.EcgMelrotorSettings.EcgCable;
                    // Handlers are removed on deactivation; each activation must be paired with a
                    // deactivation, or the handlers fire twice.
                    this.EcgCable.SelectedItemChanged += this.EcgCableSelectedItemChanged;
                    // The channel options depend on the cable, so the list is rebuilt before the
                    // channel is selected.
                    this.EcgChannel.Items = new ObservableCollection<EEcgChannel>(this.EcgMelrotorSettings.EcgChannelOptions);
                    this.EcgChannel.SelectedItem = this.EcgMelrotorSettings.EcgChannel;
                    this.EcgChannel.SelectedItemChanged += this.EcgChannelSelectedItemChanged;
                    this.EcgLineFilter.SelectedItem = this.EcgMelrotorSettings.EcgLineFrequencyFilter;
                    this.EcgLineFilter.SelectedItemChanged += this.EcgLineFilterSelectedItemChanged;
                    this.EcgAmplification.SelectedItem = this.EcgMelrotorSettings.EcgAmplificationStage;
                    this.EcgAmplification.SelectedItemChanged += this.EcgAmplificationSelectedItemChanged;
                    // An empty property name tells bindings that every property changed.
                    this.OnPropertyChanged(string.Empty);
                }
                else
                {
                    this.EcgCable.SelectedItemChanged -= this.EcgCableSelectedItemChanged;
                    this.EcgChannel.SelectedItemChanged -= this.EcgChannelSelectedItemChanged;
                    this.EcgLineFilter.SelectedItemChanged -= this.EcgLineFilterSelectedItemChanged;
                    this.EcgAmplification.SelectedItemChanged -= this.EcgAmplificationSelectedItemChanged;
                }
            }
        }

        /// <summary>Gets the ECG alarm upper bound</summary>
        public string EcgAlarmUpperBound
        {
            get
            {
                return this.EcgMelrotorSettings.EcgAlarmUpperBound.ToString(CultureInfo.InvariantCulture);
            }

            set
            {
                // Adding 0.5 before truncating rounds half up for positive values, so 59.5 becomes
                // 60; for negative values it moves toward zero.
                this.EcgMelrotorSettings.EcgAlarmUpperBound = (int)(ConvertToDouble(value) + 0.5);
                this.OnPropertyChanged(nameof(EcgAlarmUpperBound));
                this.ValidateAlarmLevels();
            }
        }

        /// <summary>Gets the ECG alarm lower bound</summary>
        public string EcgAlarmLowerBound
        {
            get
            {
                return this.EcgMelrotorSettings.EcgAlarmLowerBound.ToString(CultureInfo.InvariantCulture);
            }

            set
            {
                this.EcgMelrotorSettings.EcgAlarmLowerBound = (int)(ConvertToDouble(value) + 0.5);
                this.OnPropertyChanged(nameof(EcgAlarmLowerBound));
                this.ValidateAlarmLevels();
            }
        }

        /// <summary>Gets a value indicating whether alarm bound have valid settings</summary>
        public bool AlarmLevelsValid { get; protected set; }

        /// <summary>Gets a value indicating whether the five lead cable is selected</summary>
        public bool IsFiveLead
        {
            get
            {
                return this.EcgMelrotorSettings.EcgCable == EEcgCable.FiveLeads;
            }
        }

        /// <summary>Gets a value indicating whether a cable other than none is selected</summary>
        public bool IsCableValid
        {
            get
            {
                return this.EcgMelrotorSettings.EcgCable != default(EEcgCable);
            }
        }

        /// <summary>Gets the ECG driver</summary>
        protected IEcg EcgDriver { get; }

        /// <summary>Gets or sets a reference to the (unconfirmed) ECG settings</summary>
        protected SettingReference<EcgMelrotorSettings> EcgMelrotorSettingsRef { get; set; }

        /// <summary>Gets or sets the (unconfirmed) ECG settings that is bound to the GUI</summary>
        protected EcgMelrotorSettings EcgMelrotorSettings { get; set; }

        /// <summary>Gets the command for setting the lower alarm bound</summary>
        public ICommand SetAlarmLow { get; private set; }

        /// <summary>Gets the command for setting the higher alarm bound</summary>
        public ICommand SetAlarmHigh { get; private set; }

        /// <summary>Gets the command for Rescan button</summary>
        public ICommand Rescan { get; private set; }

        /// <summary>Gets the ECG cable option list and handles the current item</summary>
        public OptionEnumList<EEcgCable> EcgCable { get; }

        /// <summary>Gets the ECG channel option list and handles the current item</summary>
        public OptionEnumList<EEcgChannel> EcgChannel { get; private set; }

        /// <summary>Gets the ECG line frequency filter option list and handles the current item</summary>
        public OptionEnumList<EEcgLineFrequencyFilter> EcgLineFilter { get; }

        public bool IsEcgAmplificationAvailable
        { 
            // Amplification is offered only when the active application is not a CRT protocol,
            // including when there is no active measurement.
            get { return this.viewMeasurement.ActiveMeasurement?.ActiveApplication as AppCrtProtocol == null; }
        }

        /// <summary>Gets the ECG amplification level option list and handles the current item</summary>
        public OptionEnumList<EEcgAmplificationStage> EcgAmplification { get; }

        /// <summary>Reloads the ECG melrotor settings from the stored settings</summary>
        public void UpdateSettings()
        {
            this.EcgMelrotorSettingsRef.Update();
            this.EcgMelrotorSettings = new EcgMelrotorSettings(this.EcgMelrotorSettingsRef.Setting);
        }

        /// <summary>Accepts the changes to the ECG melrotor settings</summary>
        public void Accept()
        {
            if (this.EcgMelrotorSettings.HasChanges)
            {
                // Only saved when the copy has changes. A fresh copy is then made so that later
                // edits do not alter the saved object.
                this.EcgMelrotorSettingsRef.Setting = this.EcgMelrotorSettings;
                this.EcgMelrotorSettings = new EcgMelrotorSettings(this.EcgMelrotorSettingsRef.Setting);
            }
        }

        /// <summary>Cancels the changes to the ECG melrotor settings</summary>
        public void Cancel()
        {
            this.EcgMelrotorSettingsRef.Update();
            // Copies into the existing instance, so the bound object stays the same while its
            // values are reverted.
            this.EcgMelrotorSettings.CopyFrom(this.EcgMelrotorSettingsRef.Setting);
        }

        /// <summary>Validates the input for the alarm bounds</summary>
        /// <returns>True if values for both bounds are valid</returns>
        protected bool ValidateAlarmLevels()
        {
            bool validation = this.EcgMelrotorSettings.IsBoundaryValid;
            this.AlarmLevelsValid = validation;
            this.OnPropertyChanged(nameof(this.AlarmLevelsValid));
            return validation;
        }

        private void ApplySettingsAndScanElectrodes()
        {
            // Invalid alarm bounds block both saving and the electrode scan.
            if (ValidateAlarmLevels())
            {
                this.Accept();
                // Accept runs first, so the scan uses the newly saved settings.
                this.EcgDriver.ScanElectrodes();
            }
        }

        private void EcgCableSelectedItemChanged(object sender, EventArgs e)
        {
            this.EcgMelrotorSettings.EcgCable = this.EcgCable.SelectedItem;
            // A new cable can allow different channels; Lead II is preferred, otherwise the first
            // option is used.
            this.EcgChannel.Items = new ObservableCollection<EEcgChannel>(this.EcgMelrotorSettings.EcgChannelOptions);
            if (this.EcgChannel.Items.Contains(EEcgChannel.Ecg2))
            {
                this.EcgChannel.SelectedItem = EEcgChannel.Ecg2;
            }
            else
            {
                this.EcgChannel.SelectedItem = this.EcgChannel.Items[0];
            }

            this.OnPropertyChanged("EcgChannel");
            this.OnPropertyChanged("IsFiveLead");
            this.OnPropertyChanged("IsCableValid");
        }

        private void EcgChannelSelectedItemChanged(object sender, EventArgs e)
        {
            this.EcgMelrotorSettings.EcgChannel = this.EcgChannel.SelectedItem;
        }

        private void EcgLineFilterSelectedItemChanged(object sender, EventArgs e)
        {
            this.EcgMelrotorSettings.EcgLineFrequencyFilter = this.EcgLineFilter.SelectedItem;
        }

        private void EcgAmplificationSelectedItemChanged(object sender, EventArgs e)
        {
            this.EcgMelrotorSettings.EcgAmplificationStage = this.EcgAmplification.SelectedItem;
        }
    }
}
