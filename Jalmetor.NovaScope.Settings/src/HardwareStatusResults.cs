namespace Jalmetor.NovaScope.Settings
{
	using System;
	using System.Collections.ObjectModel;
	using System.Globalization;

	using Jalmetor.NovaScope.General.Enums;
	using Jalmetor.NovaScope.Logging;
	using Jalmetor.NovaScope.Settings.SettingsFiles;

	/// <summary>
	/// This contains remote information needed for the Hardware update UI.
	/// </summary>
	public class HardwareStatusResults : SettingsBase
	{
		#region Constructors

		public HardwareStatusResults(String name, ESettingsType settingType, Boolean profileSpecific, Collection<EApplication> supportedApps)
			: base(name, settingType, profileSpecific, supportedApps)
		{
			// Assigned through the property, so the value is kept only if CheckEditable allows it.
			this.ConfirmationRequired = false;
		}

		public HardwareStatusResults(HardwareStatusResults other)
			: base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
		{
			// CopyFrom is sealed, so a derived class cannot change what this constructor runs.
			this.CopyFrom(other);
		}

		#endregion Constructors


		#region Variables

		/// <summary>
		/// Is a local confirmation requierd
		/// </summary>
		private Boolean confirmationRequired;

		#endregion Variables


		#region Properties

		/// <summary>
		/// Is a local confirmation required
		/// </summary>
		public Boolean ConfirmationRequired
		{
			get { return this.confirmationRequired; }
			set
			{
				if (this.CheckEditable())
				{
					this.confirmationRequired = value;
				}
			}
		}

		#endregion Properties


		#region Methods

		/// <summary>
		/// Copy all values from ApplicationSettings to this
		/// </summary>
		/// <param name="settingsToCopy">Data to be copied to this instance</param>
		public sealed override void CopyFrom(SettingsBase settingsToCopy)
		{
			// Nothing happens on a non-editable instance, not even the type check below, so a
			// wrong source type does not throw in that case.
			if (this.CheckEditable())
			{
				// An editable source is only logged; the copy still goes ahead.
				if (settingsToCopy.IsEditable)
				{
					Logger.Error(CultureInfo.InvariantCulture, "SettingsBase.CopyFrom: settingsTo is editable");
				}

				if (settingsToCopy is not HardwareStatusResults settings)
				{
					Logger.Error("HardwareStatusResults.CopyFrom: settingsToCopy was not HardwareStatusResults");
					throw new ArgumentException("HardwareStatusResults was not HardwareStatusResults");
				}

				this.confirmationRequired = settings.confirmationRequired;
			}
		}

		#endregion Methods
	}
}
