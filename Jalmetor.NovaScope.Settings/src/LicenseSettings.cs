/*
 * Holds six on/off license flags for feature modules and moves them between three sources: XML
 * attributes on a settings element, another LicenseSettings instance, and a License object whose
 * modules each carry an Active flag. CreateSettingsNode writes one attribute per flag, named after
 * the PropertyNames entries, and ParseSettingsNode reads the same names back. Property setters and
 * parsing change values only when CheckEditable passes. Both CopyFrom overloads assign the fields
 * directly, except HasGAT, which goes through its property.
 */
namespace Jalmetor.NovaScope.Settings
{
	using System;
	using System.Collections.ObjectModel;
	using System.Xml.Linq;

	using Jalmetor.Algorithms.License;
	using Jalmetor.NovaScope.General;
	using Jalmetor.NovaScope.General.Enums;
	using Jalmetor.NovaScope.Logging;
	using Jalmetor.NovaScope.Settings.SettingsFiles;

	public sealed class LicenseSettings : SettingsBase, ISettings
	{
		#region Constructors

		public LicenseSettings(String name, ESettingsType settingType, Boolean profileSpecific, Collection<EApplication> supportedApps)
			: base(name, settingType, profileSpecific, supportedApps)
		{
		}

		public LicenseSettings(LicenseSettings other)
			: base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
		{
			this.CopyFrom(other);
		}

		#endregion Constructors


		#region Variables

		/// <summary>
		/// Five flags start as true and only the remote connection flag starts as false, so a fresh
		/// instance reports every module except remote connection as licensed until a parse or copy
		/// replaces them.
		/// </summary>
		private Boolean hasBasic = true;
		private Boolean hasAdvancedHemodynamics = true;
		private Boolean hasAT = true;
		private Boolean hasGAT = true;
		private Boolean hasCRTTrueMax = true;
		private Boolean hasRemoteConnection;

		#endregion Variables


		#region Properties

		public Boolean HasBasic
		{
			get => this.hasBasic;
			set
			{
				if (this.CheckEditable())
				{
					this.hasBasic = value;
				}
			}
		}

		public Boolean HasAdvancedHemodynamics
		{
			get => this.hasAdvancedHemodynamics;
			set
			{
				if (this.CheckEditable())
				{
					this.hasAdvancedHemodynamics = value;
				}
			}
		}

		public Boolean HasAT
		{
			get => this.hasAT;
			set
			{
				if (this.CheckEditable())
				{
					this.hasAT = value;
				}
			}
		}

		public Boolean HasGAT
		{
			get => this.hasGAT;
			set
			{
				if (this.CheckEditable())
				{
					this.hasGAT = value;
				}
			}
		}

		public Boolean HasCRTTrueMax
		{
			get => this.hasCRTTrueMax;
			set
			{
				if (this.CheckEditable())
				{
					this.hasCRTTrueMax = value;
				}
			}
		}

		public Boolean HasRemoteConnection
		{
			get => this.hasRemoteConnection;
			set
			{
				if (this.CheckEditable())
				{
					this.hasRemoteConnection = value;
				}
			}
		}

		#endregion Properties


		#region StaticData

		/// <summary>
		/// The member names are used as the XML attribute names, so renaming a member changes the
		/// saved format and existing data would no longer match.
		/// </summary>
		private enum PropertyNames
		{
			HasBasic,
			HasAdvancedHemodynamics,
			HasAT,
			HasGAT,
			HasCRTTrueMax,
			HasRemoteConnection
		}

		#endregion StaticData


		#region Methods

		/// <summary>
		/// Builds the element for any value of settingsToStore, which is never inspected. The
		/// element takes its name from Name, and each bool becomes an attribute value.
		/// </summary>
		public XElement CreateSettingsNode(ESettingsType settingsToStore)
		{
			XElement licenseElement = new(this.Name);

			licenseElement.Add(new XAttribute(PropertyNames.HasBasic.ToString(), this.HasBasic));
			licenseElement.Add(new XAttribute(PropertyNames.HasAdvancedHemodynamics.ToString(), this.HasAdvancedHemodynamics));
			licenseElement.Add(new XAttribute(PropertyNames.HasAT.ToString(), this.HasAT));
			licenseElement.Add(new XAttribute(PropertyNames.HasGAT.ToString(), this.HasGAT));
			licenseElement.Add(new XAttribute(PropertyNames.HasCRTTrueMax.ToString(), this.HasCRTTrueMax));
			licenseElement.Add(new XAttribute(PropertyNames.HasRemoteConnection.ToString(), this.HasRemoteConnection));

			return licenseElement;
		}

		public void ParseSettingsNode(XElement settingsRootNode)
		{
			if (this.CheckEditable())
			{
				// The element is looked up by the runtime class name, not by Name, so data is
				// found only when the stored element carries that name.
				XElement licenseElement = settingsRootNode.Element(this.GetType().Name);
				if (licenseElement != null)
				{
					// HasBasic gets true as the ParseBoolean argument while the other five get
					// false, unlike the field initializers, where five flags start true.
					this.hasBasic = licenseElement.Attribute(PropertyNames.HasBasic.ToString()).ParseBoolean(true);
					this.hasAdvancedHemodynamics = licenseElement.Attribute(PropertyNames.HasAdvancedHemodynamics.ToString()).ParseBoolean(false);
					this.hasAT = licenseElement.Attribute(PropertyNames.HasAT.ToString()).ParseBoolean(false);
					// This goes through the HasGAT setter, so it repeats the CheckEditable test
					// already passed above.
					this.HasGAT = licenseElement.Attribute(PropertyNames.HasGAT.ToString()).ParseBoolean(false);
					this.hasCRTTrueMax = licenseElement.Attribute(PropertyNames.HasCRTTrueMax.ToString()).ParseBoolean(false);
					this.hasRemoteConnection = licenseElement.Attribute(PropertyNames.HasRemoteConnection.ToString()).ParseBoolean(false);
				}
			}
		}

		public override void CopyFrom(SettingsBase settingsToCopy)
		{
			if (settingsToCopy is not LicenseSettings other)
			{
				Logger.Error("LicenseSettings.CopyFrom: settingsToCopy was not LicenseSettings");
				throw new ArgumentException("LicenseSettings was not LicenseSettings");
			}

			base.CopyFrom(settingsToCopy);
			this.hasBasic = other.HasBasic;
			this.hasAdvancedHemodynamics = other.HasAdvancedHemodynamics;
			this.hasAT = other.HasAT;
			this.HasGAT = other.HasGAT;
			this.hasCRTTrueMax = other.HasCRTTrueMax;
			this.hasRemoteConnection = other.HasRemoteConnection;
		}

		/// <summary>
		/// Each flag is true only when the matching module exists and its Active is true; a null
		/// module yields false through the null-conditional, e.g. AT null gives hasAT false.
		/// </summary>
		public void CopyFrom(License license)
		{
			this.hasBasic = license.Basic?.Active == true;
			this.hasAdvancedHemodynamics = license.AdvancedHemodynamics?.Active == true;
			this.hasAT = license.AT?.Active == true;
			this.HasGAT = license.GAT?.Active == true;
			this.hasCRTTrueMax = license.CRTTrueMax?.Active == true;
			this.hasRemoteConnection = license.RemoteConnection?.Active == true;
		}

		#endregion Methods
	}
}
