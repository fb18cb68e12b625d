/*
 * Keeps an ordered list of predefined markers, each made of a label, a function key and a marker
 * type. The list round-trips through XML as one PredefinedMarker child per entry under an element
 * named Name. ParseSettingsNode rebuilds the list in place, while SetPredefinedMarkers and
 * CopyFrom replace the list object itself. ParseSettingsNode and SetPredefinedMarkers act only
 * when CheckEditable passes; CopyFrom does not test it.
 */
namespace Jalmetor.NovaScope.Settings
{
	using System;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using System.Windows.Forms;
	using System.Xml.Linq;

	using Jalmetor.NovaScope.General;
	using Jalmetor.NovaScope.General.Enums;
	using Jalmetor.NovaScope.Logging;
	using Jalmetor.NovaScope.Settings.SettingsFiles;

	/// <summary>
	/// Contains marker related settings like the predefined marker list
	/// </summary>
	public sealed class MarkerSettings : SettingsBase, ISettings
	{
		#region Constructors

		public MarkerSettings(String name, ESettingsType settingType, Boolean profileSpecific, Collection<EApplication> supportedApps)
			: base(name, settingType, profileSpecific, supportedApps)
		{
			this.predefinedMarkers = new SettingsBaseList<PredefinedMarkerSetting>(name, settingType);
		}

		public MarkerSettings(MarkerSettings other)
			: base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
		{
			this.predefinedMarkers = null; // This suppress warning CA1806. It will be CopyFrom anyways
			this.CopyFrom(other);
		}

		#endregion Constructors


		#region Variables

		private const String PredefinedMarkerXNodeName = "PredefinedMarker";
		private const String LabelXAttributeName = "Label";
		private const String FunctionKeyXAttributeName = "FunctionKey";
		private const String MarkerTypeXAttributeName = "MarkerType";
		private SettingsBaseList<PredefinedMarkerSetting> predefinedMarkers;

		#endregion Variables


		#region Methods

		public XElement CreateSettingsNode(ESettingsType settingsToStore)
		{
			XElement markerSettings = null;
			if (this.SettingType == settingsToStore)
			{
				markerSettings = new XElement(this.Name);
				// The FunctionKey and MarkerType enum values go through XAttribute, which writes
				// their names as text; ParseSettingsNode reads them back with ParseEnum.
				foreach (PredefinedMarkerSetting pm in this.predefinedMarkers)
				{
					XElement pmNode = new(PredefinedMarkerXNodeName);
					pmNode.Add(new XAttribute(LabelXAttributeName, pm.Label));
					pmNode.Add(new XAttribute(FunctionKeyXAttributeName, pm.FunctionKey));
					pmNode.Add(new XAttribute(MarkerTypeXAttributeName, pm.Type));
					markerSettings.Add(pmNode);
				}
			}

			return markerSettings;
		}

		public void ParseSettingsNode(XElement settingsRootNode)
		{
			if (this.CheckEditable())
			{
				settingsRootNode = settingsRootNode?.Element(this.Name);
				if (settingsRootNode != null)
				{
					// Existing entries are cleared before reading, so the result holds only the
					// markers under this element, in document order; an element without
					// PredefinedMarker children leaves the list empty.
					this.predefinedMarkers.Clear();

					Int32 markerNo = 0;
					foreach (XElement markerNode in settingsRootNode.Elements(PredefinedMarkerXNodeName))
					{
						// The default label passed to ParseString uses the zero-based position,
						// e.g. the third PredefinedMarker element without a Label attribute is
						// named Marker 2.
						String markerLabel = markerNode.Attribute(LabelXAttributeName).ParseString(String.Format(CultureInfo.InvariantCulture, "Marker {0}", markerNo));
						Keys functionKey = markerNode.Attribute(FunctionKeyXAttributeName).ParseEnum(Keys.None);
						EMarkerType markerType = markerNode.Attribute(MarkerTypeXAttributeName).ParseEnum(EMarkerType.Unknown);
						this.predefinedMarkers.Add(new PredefinedMarkerSetting(markerLabel, functionKey, markerType));
						markerNo++;
					}
				}
			}
		}

		/// <summary>
		/// Gets the local list with predefined markers
		/// </summary>
		public SettingsBaseList<PredefinedMarkerSetting> GetPredefinedMarkers() => this.predefinedMarkers;

		/// <summary>
		/// Sets the local list with predefined markers to the given parameter
		/// </summary>
		/// <param name="value">List with the new predefined markers</param>
		public void SetPredefinedMarkers(SettingsBaseList<PredefinedMarkerSetting> value)
		{
			// Stores the given list object itself, so later changes the caller makes to that list
			// show up here.
			if (this.CheckEditable())
			{
				this.predefinedMarkers = value;
			}
		}

		public override void CopyFrom(SettingsBase settingsToCopy)
		{
			if (settingsToCopy is not MarkerSettings ms)
			{
				Logger.Error("MarkerSettings.CopyFrom: settingsToCopy was not MarkerSettings");
				throw new ArgumentException("MarkerSettings was not MarkerSettings");
			}

			base.CopyFrom(settingsToCopy);
			// Builds a new list from the source's list instead of sharing it, so adding or
			// removing markers on one instance does not change the other.
			this.predefinedMarkers = new SettingsBaseList<PredefinedMarkerSetting>(ms.GetPredefinedMarkers());
		}

		#endregion Methods
	}
}
