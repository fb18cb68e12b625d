/*
 * Keeps live-view display settings: a delay in seconds, a cap on the number of graphs, and a
 * Screen whose own XML is nested inside this one. CreateSettingsNode writes the delay and the cap
 * as attributes of an element named Name and appends the Screen node. ParseSettingsNode reads them
 * back from the child with that name and hands that element on to Screen.ParseSettingsNode. The
 * copy constructor and CopyFrom take the values from another LiveViewSettings.
 */
namespace Jalmetor.NovaScope.Settings
{
	using System;
	using System.Collections.ObjectModel;
	using System.Xml.Linq;

	using Jalmetor.NovaScope.General;
	using Jalmetor.NovaScope.General.Enums;
	using Jalmetor.NovaScope.Logging;
	using Jalmetor.NovaScope.Settings.Helpers;
	using Jalmetor.NovaScope.Settings.SettingsFiles;

	public sealed class LiveViewSettings : SettingsBase, ISettings
	{
		#region Constructors

		public LiveViewSettings(String name, ESettingsType settingType, Boolean profileSpecific, Collection<EApplication> supportedApps)
			: base(name, settingType, profileSpecific, supportedApps)
		{
		}

		public LiveViewSettings(LiveViewSettings other)
			: base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
		{
			this.CopyFrom(other);
		}

		#endregion Constructors


		#region Variables

		private const String DelaySecXAttributeName = "Delay";
		private const String MaxNumberOfGraphsXAttributeName = "MaxNumberOfGraphs";
		private Double liveDelaySec = 1;
		private Int32 maxNumberOfGraphs = 5;

		#endregion Variables
		

		#region Properties

		/// <summary>
		/// The setter is private, so within this class the Screen object is replaced only by
		/// CopyFrom; its contents change through its own ParseSettingsNode.
		/// </summary>
		public Screen Screen { get; private set; } = new();

		/// <summary>
		/// Gets or sets the number of waveform graphs visible
		/// </summary>
		public Int32 NumberOfWaveformGraphs { get; set; }

		/// <summary>
		/// Gets or sets the number of trend graphs visible
		/// </summary>
		public Int32 NumberOfTrendGraphs { get; set; }

		/// <summary>
		/// Gets the number of graphs visible on the screen
		/// </summary>
		public Int32 NumberOfGraphs => this.NumberOfWaveformGraphs + this.NumberOfTrendGraphs;

		/// <summary>
		/// Gets or sets the live delay in seconds
		/// </summary>
		public Double LiveDelaySec
		{
			get => this.liveDelaySec;
			set
			{
				if (this.CheckEditable())
				{
					this.liveDelaySec = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the max number of graphs supported on screen
		/// </summary>
		public Int32 MaxNumberOfGraphs
		{
			get => this.maxNumberOfGraphs;
			set
			{
				if (this.CheckEditable())
				{
					this.maxNumberOfGraphs = value;
				}
			}
		}

		#endregion Properties


		#region Methods

		public XElement CreateSettingsNode(ESettingsType settingsToStore)
		{
			XElement liveView = null;
			// Returns null when the requested settings type is not this instance's SettingType, so
			// no element is produced for other types.
			if (settingsToStore == this.SettingType)
			{
				liveView = new XElement(this.Name);

				liveView.Add(new XAttribute(DelaySecXAttributeName, this.liveDelaySec));
				liveView.Add(new XAttribute(MaxNumberOfGraphsXAttributeName, this.maxNumberOfGraphs));

				liveView.Add(this.Screen.CreateSettingsNode());
			}

			return liveView;
		}

		public void ParseSettingsNode(XElement settingsRootNode)
		{
			if (this.CheckEditable())
			{
				XElement liveViewElement = settingsRootNode.Element(this.Name);
				if (liveViewElement != null)
				{
					// The values 1 and 5 passed here match the field initializers.
					this.liveDelaySec = liveViewElement.Attribute(DelaySecXAttributeName).ParseDouble(1);
					this.maxNumberOfGraphs = liveViewElement.Attribute(MaxNumberOfGraphsXAttributeName).ParseNumber(5);

					this.Screen.ParseSettingsNode(liveViewElement);
				}
			}
		}

		public override void CopyFrom(SettingsBase settingsToCopy)
		{
			if (settingsToCopy is not LiveViewSettings settings)
			{
				Logger.Error("LiveViewSettings.CopyFrom: settingsToCopy was not LiveViewSettings");
				throw new ArgumentException("LiveViewSettings was not LiveViewSettings");
			}

			base.CopyFrom(settingsToCopy);
			// A new Screen is built from the source's width and height, so the two instances do
			// not share a Screen object and later edits to one leave the other alone.
			this.Screen = new Screen(settings.Screen.WidthMm, settings.Screen.HeightMm);
			this.liveDelaySec = settings.liveDelaySec;
			this.maxNumberOfGraphs = settings.maxNumberOfGraphs;
		}

		#endregion Methods
	}
}
