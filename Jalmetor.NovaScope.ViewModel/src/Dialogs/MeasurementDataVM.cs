/*
 * A dialog view model shows patient and measurement details and lets the user edit the comments.
 * Each time it becomes active, it refreshes the patient and regional setting references and
 * reloads Comments from the stored patient settings. Most read-only properties pass straight
 * through to the measurement view, the language store or those two references. Accept stores a
 * copy of the patient settings with the new comments. If a measurement was assigned, Accept also
 * gives that measurement its own copy and saves its metadata, then closes the dialog with true.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel.Dialogs;
using Jalmetor.NovaScope.ViewModel.Views;
using System;
using System.Windows.Input;

namespace Jalmetor.NovaScope.ViewModel.Dialogs
{
	public sealed class MeasurementDataVM : ViewModelBase
	{
		public String Comments	{ get; set; } = String.Empty;

		public MeasurementDataVM(IViewManager viewManager, ViewMeasurement viewMeasurement)
			: base(DialogNames.MeasurementData, viewManager)
		{
			this.viewMeasurement = viewMeasurement;
			this.patientSettingsRef = SettingsManager.Instance.GetSetting<PatientSettings>("PatientSettings");
			this.regionalSettingsRef = SettingsManager.Instance.GetSetting<RegionalSettings>("RegionalSettings");
			Accept = new RelayCommandAlways(_ => DoAccept());
			Cancel = new RelayCommandAlways(_ => DoCancel());
		}

		public override bool IsActive {
			get {
				return base.IsActive;
			}
			set {
				base.IsActive = value;

				// The reload runs only on activation, and Update comes before the reads so
				// Comments shows the stored value, discarding any unsaved edit.
				if(this.IsActive == true)
				{
					this.patientSettingsRef.Update();
					this.regionalSettingsRef.Update();
					this.Comments = this.patientSettingsRef.Setting.Comments;
					// An empty property name signals that every property changed, so bindings
					// reread all the pass-through values.
					this.OnPropertyChanged(String.Empty);
				}
			}
		}

		public ICommand Accept { get; private set; }
		public ICommand Cancel { get; private set; }

		/// <summary>
		/// The property is write-only, and while it is null Accept updates only the patient
		/// settings.
		/// </summary>
		public Measurement ActiveMeasurement { set { this.activeMeasurement = value; this.OnPropertyChanged(String.Empty); } }

		public string MeasurementIdentifier => this.viewMeasurement.MeasurementIdentifier;
		public DateTime MeasurementBegin => this.viewMeasurement.MeasurementBegin;
		public string DateFormat => LanguageStore.Instance.DateFormat;
		public string TimeFormat => LanguageStore.Instance.TimeFormat;
		public TimeSpan MeasurementLength => this.viewMeasurement.MeasurementLength;

		public string Identification => this.patientSettingsRef.Setting.Identification;
		public int FlowCalibrationFactor => this.patientSettingsRef.Setting.FlowCalibrationFactor;
		public string Name => this.patientSettingsRef.Setting.FullName;
		public string Physician => this.patientSettingsRef.Setting.Physician;
		public string Procedure => this.patientSettingsRef.Setting.Procedure;
		public EGender Gender => this.patientSettingsRef.Setting.Gender;
		public int Age => this.patientSettingsRef.Setting.Age;
		public int Weight => this.patientSettingsRef.Setting.Weight;
		public int Height => this.patientSettingsRef.Setting.Height;
		public EAgeUnit AgeUnits => this.regionalSettingsRef.Setting.AgeUnit;
		public EWeightUnit WeightUnits => this.regionalSettingsRef.Setting.WeightUnit;
		public EHeightUnit HeightUnits => this.regionalSettingsRef.Setting.HeightUnit;

		private readonly SettingReference<PatientSettings> patientSettingsRef;
		private readonly SettingReference<RegionalSettings> regionalSettingsRef;
		private readonly ViewMeasurement viewMeasurement;
		private Measurement? activeMeasurement = null;




		private void DoAccept()
		{
			// A new object is built from the current settings with Comments replaced, instead of
			// changing the shared instance, and is then assigned back to the reference.
			PatientSettings settings = new PatientSettings(this.patientSettingsRef.Setting)
			{
				Comments = this.Comments,
			};
			this.patientSettingsRef.Setting = settings;
			if (activeMeasurement != null)
			{
				// The measurement receives a separate object built from settings, not the same
				// instance held by the reference.
				activeMeasurement.PatientData = new PatientSettings(settings);
				activeMeasurement.SaveMetadata();
			}
			this.ViewManager.CloseDialog(true);
		}

		private void DoCancel()
		{
			// Saves nothing; the edited Comments are overwritten on the next activation.
			this.ViewManager.CloseDialog(false);
		}
	}
}
