/*
 * Reads application-specific UI configuration from a child element named after this settings
 * object's Name: the initial live page, an icon source, a brush taken from the running
 * application's resources, an initial tab page and the list of enabled tab pages.
 * CreateSettingsNode returns null, so these values are never written back to XML. The properties
 * have private setters and change only through ParseSettingsNode and CopyFrom.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using Jalmetor.NovaScope.General.Enums;
using static Jalmetor.NovaScope.General.XmlExtensions;
using static Jalmetor.NovaScope.Logging.Logger;

namespace Jalmetor.NovaScope.Settings;

public sealed class ApplicationConfigSettings : SettingsBase, ISettings
{
    private const string InitialLivePageXAttributeName = "InitialLivePage";
    private const string IconSourceXAttributeName = "IconSource";
    private const string BrushXAttributeName = "Brush";
    private const string InitialTabPageXAttributeName = "InitialTabPage";
    private const string EnabledTabPageXElementName = "EnabledTabPage";

    public ApplicationConfigSettings(
        string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps
    )
        : base(name, settingType, profileSpecific, supportedApps)
    {
        this.InitialTabPage = EMeasurementSettingsTabPage.None;
        this.EnabledTabPages = new SettingsValueTypeList<EMeasurementSettingsTabPage>(name, settingType);
        // Until parsing succeeds, these defaults stay: None tab, no enabled tabs, empty page and
        // icon, red brush.
        this.InitialLivePage = String.Empty;
        this.IconSource = String.Empty;
        this.Brush = Brushes.Red;
    }

    public ApplicationConfigSettings(ApplicationConfigSettings other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
    {
        CopyFrom(other);
    }

    #region properties

    /// <summary>
    /// None until an InitialTabPage attribute is parsed.
    /// </summary>
    public EMeasurementSettingsTabPage InitialTabPage { get; private set; }

    public SettingsValueTypeList<EMeasurementSettingsTabPage> EnabledTabPages { get; private set; }

    public string InitialLivePage { get; private set; }

    public string IconSource { get; private set; }

    public Brush Brush { get; private set; }

    #endregion

    #region Settings implementation

    /// <summary>
    /// Returns null for every settings type, so callers must accept a null node.
    /// </summary>
    public XElement CreateSettingsNode(ESettingsType settingsToStore)
    {
        return null;
    }

    public void ParseSettingsNode(XElement settingsRootNode)
    {
        // The child is looked up under this.Name. If the root or the child is missing, an error
        // naming "<empty>" is logged and all properties keep their values.
        XElement settingsNode = settingsRootNode?.Element(this.Name);
        if (settingsNode == null || settingsNode.Name != this.Name)
        {
            string wrongNode = settingsNode != null ? settingsNode.Name.ToString() : "<empty>";

            Error(
                CultureInfo.InvariantCulture,
                $"{nameof(ApplicationConfigSettings)}.{nameof(this.ParseSettingsNode)}: '{this.Name}' expected, but '{wrongNode}' found.");

            return;
        }

        // When CheckEditable returns false, nothing is assigned.
        if (this.CheckEditable())
        {
            // A missing attribute gives an empty string, not the previous value.
            this.InitialLivePage =
                settingsNode.Attribute(InitialLivePageXAttributeName).ParseString(String.Empty);
            this.IconSource = settingsNode.Attribute(IconSourceXAttributeName).ParseString(String.Empty);
            object brush = null;
            try
            {
                // Without a running Application, brush stays null. With no Brush attribute, the
                // "App.NovaScope.Brush" resource key is used.
                if (Application.Current != null)
                {
                    brush = Application.Current.FindResource(
                        settingsNode.Attribute(BrushXAttributeName).ParseString("App.NovaScope.Brush")
                    );
                }
            }
            catch (ResourceReferenceKeyNotFoundException)
            {
                // An unknown resource key is caught here, leaving brush null.
                brush = null;
            }
            // A resource that is not a Brush also becomes null, so after parsing Brush can be null
            // and the red default is lost.
            this.Brush = brush as Brush;

            EMeasurementSettingsTabPage parsed =
                settingsNode.Attribute(InitialTabPageXAttributeName)
                    .ParseEnum(EMeasurementSettingsTabPage.None);
            this.InitialTabPage = parsed;
            // The enabled list is replaced, not merged; an entry that cannot be parsed is added as
            // None.
            this.EnabledTabPages.Clear();

            IEnumerable<XElement> enabledTabPages = settingsNode.Elements(EnabledTabPageXElementName);
            foreach (XElement enabledTabPage in enabledTabPages)
            {
                // Each element's own value is parsed, and unparsable entries are added as None.
                this.EnabledTabPages.Add(enabledTabPage.ParseEnum(EMeasurementSettingsTabPage.None));
            }
        }
    }

    /// <summary>
    /// A null argument also fails the type test and throws after logging.
    /// </summary>
    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        if (settingsToCopy is not ApplicationConfigSettings appConfigToCopy)
        {
            Error($"{nameof(ApplicationConfigSettings)}.{nameof(this.CopyFrom)}: settingsToCopy was not ApplicationConfigSettings");
            throw new ArgumentException($"settingsToCopy was not {nameof(ApplicationConfigSettings)}");
        }

        base.CopyFrom(appConfigToCopy);

        this.InitialTabPage = appConfigToCopy.InitialTabPage;
        // A new list instance is built from the other's list, so the two objects do not share one
        // list. The Brush reference, however, is assigned as is.
        this.EnabledTabPages = new SettingsValueTypeList<EMeasurementSettingsTabPage>(appConfigToCopy.EnabledTabPages);
        this.InitialLivePage = appConfigToCopy.InitialLivePage;
        this.IconSource = appConfigToCopy.IconSource;
        this.Brush = appConfigToCopy.Brush;
    }

    #endregion
}
