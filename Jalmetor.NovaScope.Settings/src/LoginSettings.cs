/*
 * Stores whether login is enabled, plus a user password and an admin password. All three are
 * written as plain attribute strings on an element named Name when the requested settings type
 * matches SettingType. Parsing looks for a child named after the runtime class name and runs only
 * while CheckEditable passes, the same rule the property setters follow. CopyFrom first delegates
 * to the base class and then copies the three values.
 */
namespace Jalmetor.NovaScope.Settings
{
	using System;
	using System.Collections.ObjectModel;
	using System.Xml.Linq;

	using Jalmetor.NovaScope.General;
	using Jalmetor.NovaScope.General.Enums;
	using Jalmetor.NovaScope.Logging;
	using Jalmetor.NovaScope.Settings.SettingsFiles;

	public sealed class LoginSettings : SettingsBase, ISettings
	{
		#region Constructors

		public LoginSettings(String name, ESettingsType settingType, Boolean profileSpecific, Collection<EApplication> supportedApps)
			: base(name, settingType, profileSpecific, supportedApps)
		{
		}

		public LoginSettings(LoginSettings other)
			: base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
		{
			this.CopyFrom(other);
		}

		#endregion Constructors


		#region Variables

		private const String LoginTurnedOnXAttributeName = "IsLoginTurnedOn";
		private const String UserPasswordXAttributeName = "UserPassword";
		private const String AdminPasswordXAttributeName = "AdminPassword";
		private Boolean isLoginTurnedOn;
		private String adminPassword = String.Empty;
		private String userPassword = String.Empty;

		#endregion Variables


		#region Properties

		/// <summary>
		/// Is login turned on?
		/// </summary>
		public Boolean IsLoginTurnedOn
		{
			get => this.isLoginTurnedOn;
			set
			{
				if (this.CheckEditable())
				{
					this.isLoginTurnedOn = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the user password
		/// </summary>
		public String UserPassword
		{
			get => this.userPassword;
			set
			{
				if (this.CheckEditable())
				{
					this.userPassword = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the admin password
		/// </summary>
		public String AdminPassword
		{
			get => this.adminPassword;
			set
			{
				if (this.CheckEditable())
				{
					this.adminPassword = value;
				}
			}
		}

		#endregion Properties


		#region Methods

		public XElement CreateSettingsNode(ESettingsType settingsToStore)
		{
			// Stays null when settingsToStore differs from SettingType, so nothing is emitted for
			// other types.
			XElement login = null;
			if (this.SettingType == settingsToStore)
			{
				login = new XElement(this.Name);

				login.Add(new XAttribute(LoginTurnedOnXAttributeName, this.isLoginTurnedOn));
				login.Add(new XAttribute(UserPasswordXAttributeName, this.userPassword));
				login.Add(new XAttribute(AdminPasswordXAttributeName, this.adminPassword));
			}

			return login;
		}

		public void ParseSettingsNode(XElement settingsRootNode)
		{
			if (this.CheckEditable())
			{
				// The null-conditional lets a null root pass through: the parameter becomes null,
				// the block below is skipped, and the current values stay untouched.
				settingsRootNode = settingsRootNode?.Element(this.GetType().Name);
				if (settingsRootNode != null)
				{
					this.isLoginTurnedOn = settingsRootNode.Attribute(LoginTurnedOnXAttributeName).ParseBoolean(false);
					// Both passwords get String.Empty as the ParseString argument, matching their
					// field initializers.
					this.userPassword = settingsRootNode.Attribute(UserPasswordXAttributeName).ParseString(String.Empty);
					this.adminPassword = settingsRootNode.Attribute(AdminPasswordXAttributeName).ParseString(String.Empty);
				}
			}
		}

		public override void CopyFrom(SettingsBase settingsToCopy)
		{
			base.CopyFrom(settingsToCopy);

			// Unlike the sibling classes, a source of another type raises no exception here: only
			// the base copy happens, and the three login values keep their current state.
			if (settingsToCopy is LoginSettings settings)
			{
				this.isLoginTurnedOn = settings.IsLoginTurnedOn;
				this.userPassword = settings.UserPassword;
				this.adminPassword = settings.AdminPassword;
			}
		}

		#endregion Methods
	}
}
