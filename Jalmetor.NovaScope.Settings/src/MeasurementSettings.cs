/*
 * Holds where measurements are stored, whether a local copy is kept, and the template for
 * measurement identifiers. When FactorySettings.Instance.IsNovaScopeApplication is true, the
 * constructor takes the directory from FactorySettings. Otherwise it uses a folder under My
 * Documents and writes that folder back into FactorySettings, so both hold the same root. XML is
 * written as child elements of an element named after the runtime class, and parsing checks that
 * the stored directory exists on disk before accepting it.
 */
namespace Jalmetor.NovaScope.Settings
{
	using System;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Xml.Linq;

	using Jalmetor.NovaScope.General;
	using Jalmetor.NovaScope.General.Enums;
	using Jalmetor.NovaScope.Logging;
	using Jalmetor.NovaScope.Settings.SettingsFiles;

	/// <summary>
	/// Settings class used to manage the different setting in the NOVAScope Measurements module
	/// </summary>
	public sealed class MeasurementSettings : SettingsBase, ISettings
	{
		#region Constructors

		public MeasurementSettings(String name, ESettingsType settingType, Boolean profileSpecific, Collection<EApplication> supportedApps)
			: base(name, settingType, profileSpecific, supportedApps)
		{
			if (FactorySettings.Instance.IsNovaScopeApplication)
			{
				this.measurementDirectory = FactorySettings.Instance.MeasurementRootDirectory;
			}
			else
			{
				this.measurementDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "NOVAScope measurements");
				FactorySettings.Instance.MeasurementRootDirectory = this.MeasurementDirectory;
			}

			// With the wildcard constants below, this yields [REF]_[PROC]_[DATE]_[TIME].
			this.identifierTemplate = String.Format("{1}{0}{2}{0}{3}{0}{4}", Separator, ReferenceWildCard, ProcedureWildCard, DateWildCard, TimeWildCard);
		}

		public MeasurementSettings(MeasurementSettings other)
			: base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
		{
			this.identifierTemplate = null; // This suppress warning CA1806
			this.measurementDirectory = null; // This suppress warning CA1806
			this.CopyFrom(other);
		}

		#endregion Constructors


		#region Variables

		private const String FileDirectoryXElementName = "MeasurementDirectory";
		private const String KeepLocalCopyXElementName = "KeepLocalCopy";
		private const String IdentifierTemplateXElementName = "IdentifierTemplate";
		public const String ReferenceWildCard = "[REF]";
		public const String ProcedureWildCard = "[PROC]";
		public const String DateWildCard = "[DATE]";
		public const String TimeWildCard = "[TIME]";
		public const String Separator = "_";

		private String identifierTemplate;
		private String measurementDirectory;
		private Boolean keepLocalCopy = true;

		#endregion Variables


		#region Properties

		/// <summary>
		/// Strips the FactorySettings root from the front of the directory, ignoring case, and
		/// appends a backslash. For example, root C:\Data and directory C:\Data\Site give \Site\,
		/// and a directory equal to the root gives just \. A directory that does not start with the
		/// root is returned unchanged.
		/// </summary>
		public String RootedMeasurementDirectory
		{
			get
			{
				if (this.measurementDirectory.StartsWith(FactorySettings.Instance.MeasurementRootDirectory, StringComparison.OrdinalIgnoreCase))
				{
					return this.measurementDirectory[FactorySettings.Instance.MeasurementRootDirectory.Length..] + "\\";
				}

				return this.measurementDirectory;
			}
		}

		/// <summary>
		/// Gets or sets the file measurements directory
		/// </summary>
		public String MeasurementDirectory
		{
			get => this.measurementDirectory;
			set
			{
				if (this.CheckEditable())
				{
					this.measurementDirectory = value;
					// Trailing backslashes are removed, e.g. C:\Data\Site\ becomes C:\Data\Site,
					// so RootedMeasurementDirectory yields \Site\ rather than ending in two
					// separators.
					this.measurementDirectory = this.measurementDirectory.TrimEnd('\\');
				}
			}
		}

		/// <summary>
		/// Gets or sets if network measurements should we written locally as well
		/// </summary>
		public Boolean KeepLocalCopy
		{
			get => this.keepLocalCopy;
			set
			{
				if (this.CheckEditable())
				{
					this.keepLocalCopy = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the template to use for measurement identifier
		/// </summary>
		public String IdentifierTemplate
		{
			get => this.identifierTemplate;
			set
			{
				if (this.CheckEditable())
				{
					this.identifierTemplate = value;
				}
			}
		}

		#endregion Properties


		#region Methods

		public XElement CreateSettingsNode(ESettingsType settingsToStore)
		{
			// Other settings types get null, so no element is produced for them.
			if (settingsToStore != this.SettingType)
			{
				return null;
			}

			XElement measurementSettings = new(this.GetType().Name);

			measurementSettings.Add(new XElement(FileDirectoryXElementName, this.MeasurementDirectory));
			measurementSettings.Add(new XElement(KeepLocalCopyXElementName, this.KeepLocalCopy));
			measurementSettings.Add(new XElement(IdentifierTemplateXElementName, this.IdentifierTemplate));

			return measurementSettings;
		}

		public void ParseSettingsNode(XElement settingsRootNode)
		{
			if (this.CheckEditable())
			{
				XElement measurementSettingsNode = settingsRootNode.Element(this.GetType().Name);
				if (measurementSettingsNode != null)
				{
					XElement element = measurementSettingsNode.Element(FileDirectoryXElementName);
					// A missing directory element falls back to the FactorySettings root, and the
					// next check also falls back when the stored path does not exist on this
					// machine. Both assignments go through the property, so trailing backslashes
					// are trimmed.
					this.MeasurementDirectory = element != null ? element.Value : FactorySettings.Instance.MeasurementRootDirectory;
					if (!Directory.Exists(this.MeasurementDirectory))
					{
						this.MeasurementDirectory = FactorySettings.Instance.MeasurementRootDirectory;
					}

					element = measurementSettingsNode.Element(KeepLocalCopyXElementName);
					// An absent element means true; a present one goes through Convert.ToBoolean,
					// which accepts True or False in any case and throws FormatException for other
					// text.
					this.KeepLocalCopy = element == null || Convert.ToBoolean(element.Value);

					element = measurementSettingsNode.Element(IdentifierTemplateXElementName);
					// Without this element the template keeps its current value, which for a
					// freshly constructed instance is the default built in the constructor.
					if (element != null)
					{
						this.IdentifierTemplate = element.Value;
					}
				}
			}
		}

		public override void CopyFrom(SettingsBase settingsToCopy)
		{
			if (settingsToCopy is not MeasurementSettings ms)
			{
				Logger.Error("MeasurementSettings.CopyFrom: settingsToCopy was not MeasurementSettings");
				throw new ArgumentException("MeasurementSettings was not MeasurementSettings");
			}

			base.CopyFrom(settingsToCopy);

			// Fields are copied directly, bypassing both the trim in the MeasurementDirectory
			// setter and the CheckEditable test.
			this.measurementDirectory = ms.measurementDirectory;
			this.keepLocalCopy = ms.keepLocalCopy;
			this.identifierTemplate = ms.identifierTemplate;
		}

		#endregion Methods
	}
}
